using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A state of a profile's state machine, with the results of the action that made it in properties.
	/// </summary>
	[Serializable]
	public class State : BaseState
	{
		public PropertyCollection properties { get; set; }
	}
}

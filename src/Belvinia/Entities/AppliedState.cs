using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// An action applied to a profile's state machine of the given type; the server answers the new State.
	/// It has no id of its own.
	/// </summary>
	[Serializable]
	public class AppliedState : Entity
	{
		public string profile_id { get; set; }
		public string state_machine_type { get; set; }
		public PropertyCollection parameters { get; set; }

		[JsonIgnore]
		public override string ID { get { return null; } set { } }
	}
}

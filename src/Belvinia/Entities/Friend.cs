using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A friend of the current profile: element_id is the friend's profile id.
	/// </summary>
	[Serializable]
	public class Friend : RelationElement
	{
		public override string TypeInFilter { get { return "Friends"; } }
	}
}

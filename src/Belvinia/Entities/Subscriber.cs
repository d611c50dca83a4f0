using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
	/// <summary>
	/// A profile's subscription to a topic, with the push settings of its device. Known by its profile id.
	/// </summary>
	[Serializable]
	public class Subscriber : Entity
	{
		public string profile_id { get; set; }
		public Dictionary<string, string> push_properties { get; set; }

		[JsonIgnore]
		public override string ID { get { return profile_id; } set { profile_id = value; } }
	}
}

using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
	/// <summary>
	/// A profile's progress on the application's achievements. Known by its profile id.
	/// </summary>
	[Serializable]
	public class AchievementProgress : Entity
	{
		/// <summary>
		/// Achievement label to progress.
		/// </summary>
		[Serializable]
		public class ProgressCollection : Dictionary<string, uint>
		{
		}

		public string profile_id { get; set; }
		public ProgressCollection Progress { get; set; }

		[JsonIgnore]
		public override string ID { get { return profile_id; } set { profile_id = value; } }
	}
}

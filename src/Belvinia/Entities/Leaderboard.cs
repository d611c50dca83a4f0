using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A leaderboard of the application; scores are kept per leaderboard id.
	/// </summary>
	[Serializable]
	public class Leaderboard : Entity
	{
		public string id { get; set; }
		public string name { get; set; }
		public string application_id { get; set; }
		public string type { get; set; }
		public bool? is_order_ascending { get; set; }
		public bool? is_worse_score_accepted { get; set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

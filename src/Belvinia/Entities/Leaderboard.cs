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

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

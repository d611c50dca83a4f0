using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A profile's score on a leaderboard, with its rank (1 is the best) and the fields of the profile that
	/// were asked for. A score is known by its profile id.
	/// </summary>
	[Serializable]
	public class Score<TProfile> : Entity where TProfile : AbstractProfile
	{
		public string profile_id { get; set; }
		public int? value { get; set; }
		public int? rank { get; set; }
		public TProfile profile { get; set; }

		[JsonIgnore]
		public override string ID { get { return profile_id; } set { profile_id = value; } }
	}

	/// <summary>
	/// A score whose profile properties are read as a plain collection.
	/// </summary>
	[Serializable]
	public class Score : Score<Profile>
	{
	}
}

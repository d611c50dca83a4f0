using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A push messaging topic of the application.
	/// </summary>
	[Serializable]
	public class Topic : Entity
	{
		public string id { get; set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

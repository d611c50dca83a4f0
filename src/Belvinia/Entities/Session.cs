using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A logged-in session; its token goes with every request while it is the current session.
	/// </summary>
	[Serializable]
	public class Session : Entity
	{
		public string id { get; set; }
		public string token { get; set; }
		public string account_id { get; set; }
		public string application_id { get; set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

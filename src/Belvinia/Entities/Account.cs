using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A player's account: the login of all its profiles. The password is only sent, never answered.
	/// </summary>
	[Serializable]
	public class Account : Entity
	{
		public string id { get; set; }
		public string email_address { get; set; }
		public string password { get; set; }
		public string fullname { get; set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

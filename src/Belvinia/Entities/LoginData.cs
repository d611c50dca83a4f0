using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// The credentials of a login. It has no id.
	/// </summary>
	[Serializable]
	public class LoginData : Entity
	{
		public string email_address { get; set; }
		public string password { get; set; }

		[JsonIgnore]
		public override string ID { get { return null; } set { } }
	}
}

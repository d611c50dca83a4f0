using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A sign-in provider's user linked to the account; the provider name is lower-case.
	/// </summary>
	[Serializable]
	public class OAuthAccount : Entity
	{
		public string provider_name { get; set; }
		public string user_id { get; set; }

		[JsonIgnore]
		public override string ID { get { return user_id; } set { user_id = value; } }
	}
}

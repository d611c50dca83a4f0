using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A message from one profile (sender) to another (destination); status is "new" until it is read.
	/// </summary>
	[Serializable]
	public class Message : Entity
	{
		public string id { get; set; }
		public string application_id { get; set; }
		public string sender { get; set; }
		public string destination { get; set; }
		public string body { get; set; }
		public string status { get; set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

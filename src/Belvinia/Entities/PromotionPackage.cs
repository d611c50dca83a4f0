using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A promotion applied to a purchase; only its label is sent.
	/// </summary>
	[Serializable]
	public class PromotionPackage : Entity
	{
		public string id { get; set; }
		public string label { get; set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

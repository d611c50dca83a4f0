using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// An item that can be bought with in-game currency, known by its label.
	/// </summary>
	[Serializable]
	public class Item : Entity
	{
		public string id { get; set; }
		public string label { get; set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

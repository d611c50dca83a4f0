using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A quantity of an item that a package gives. Known by its item label.
	/// </summary>
	[Serializable]
	public class AddedValue : Entity
	{
		public string item_label { get; set; }
		public uint quantity { get; set; }

		[JsonIgnore]
		public override string ID { get { return item_label; } set { item_label = value; } }
	}
}

using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
	/// <summary>
	/// A package of items sold for in-game currency (a resource of the application).
	/// </summary>
	[Serializable]
	public class ItemPackage : Entity
	{
		/// <summary>
		/// The items the package gives and its prices (one price per way to pay).
		/// </summary>
		[Serializable]
		public class PackageContent
		{
			public List<AddedValue> items { get; set; }
			public List<Price> price { get; set; }
		}

		public string id { get; set; }
		public string label { get; set; }
		public PackageContent content { get; set; }

		[JsonIgnore]
		public List<Price> Prices { get { return content != null ? content.price : null; } }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

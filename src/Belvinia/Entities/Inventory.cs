using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
	/// <summary>
	/// A profile's inventory: the relation whose element is the profile, holding a count per item label.
	/// </summary>
	[Serializable]
	public class Inventory : RelationElement
	{
		/// <summary>
		/// Item label to count, e.g. C_GOLD to 500.
		/// </summary>
		[Serializable]
		public class ItemsCollection : Dictionary<string, uint>
		{
		}

		public ItemsCollection Items { get; set; }

		public override string TypeInFilter { get { return "Inventory"; } }

		/// <summary>
		/// An inventory with no items, to be created on the server for a profile.
		/// </summary>
		public static Inventory CreateEmpty()
		{
			Inventory inventory = new Inventory();
			inventory.Items = new ItemsCollection();
			return inventory;
		}

		public override Dictionary<string, object> ToDictionary(bool skipNulls = false)
		{
			Dictionary<string, object> result = base.ToDictionary(skipNulls);
			AddValueToDictionary("items", Items, skipNulls, ref result);
			return result;
		}
	}
}

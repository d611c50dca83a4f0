using System;
using System.Collections.Generic;
using Belvinia;
using Belvinia.Entities;

/// <summary>
/// A package sold through the app store (a resource of the application): StoreID is its product id in the
/// store, content.added_value what it gives once bought.
/// </summary>
[Serializable]
public class IAPPackage : Entity
{
	[Serializable]
	public class PackageContent
	{
		public List<AddedValue> added_value { get; set; }
	}

	public string id { get; set; }
	public string label { get; set; }
	public string StoreID { get; set; }
	public PackageContent content { get; set; }

	[JsonIgnore]
	public List<AddedValue> AddedValues { get { return content != null ? content.added_value : null; } }

	[JsonIgnore]
	public override string ID { get { return id; } set { id = value; } }
}

using System;
using Belvinia;
using Belvinia.Entities;

/// <summary>
/// A store purchase as the server follows it: started for a package, then bought or validated with the
/// store's receipt. relation_id identifies it.
/// </summary>
[Serializable]
public class IAPTransaction : Entity
{
	public string relation_id { get; set; }
	public string package_id { get; set; }
	public string profile_id { get; set; }

	[JsonIgnore]
	public override string ID { get { return relation_id; } set { relation_id = value; } }
}

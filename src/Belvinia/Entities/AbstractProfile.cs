using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A player's profile in an application: the fields every profile has. Subclasses hold the game's
	/// properties.
	/// </summary>
	[Serializable]
	public abstract class AbstractProfile : Entity
	{
		public string id { get; set; }
		public string account_id { get; set; }
		public string application_id { get; set; }
		public string name { get; set; }
		public uint? ord { get; set; }
		public DateTime? created { get; set; }
		public DateTime? updated { get; set; }
		public bool? is_active { get; set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }

		public abstract T GetKeyValueProperty<T>(string propertyName);
		public abstract void SetKeyValueProperty<T>(string propertyName, T value);
	}
}

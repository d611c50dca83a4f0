using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A profile whose properties are read as a plain collection, e.g. another player's profile.
	/// </summary>
	[Serializable]
	public class Profile : AbstractProfile
	{
		public PropertyCollection properties { get; set; }

		/// <summary>
		/// Throws if the property is missing or not of type T.
		/// </summary>
		public override T GetKeyValueProperty<T>(string propertyName)
		{
			return (T)properties[propertyName];
		}

		public override void SetKeyValueProperty<T>(string propertyName, T value)
		{
			if (properties == null) properties = new PropertyCollection();
			properties[propertyName] = value;
		}
	}
}

using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A named setting of the application (a resource), e.g. the version a client needs.
	/// </summary>
	[Serializable]
	public class Setting : Entity
	{
		[Serializable]
		public class SettingContent
		{
			public object data { get; set; }
		}

		public string id { get; set; }
		public string label { get; set; }
		public SettingContent content { get; set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }
	}
}

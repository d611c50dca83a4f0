using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// The version of the server platform. It has no id.
	/// </summary>
	[Serializable]
	public class PlatformVersion : Entity
	{
		public string version { get; set; }

		[JsonIgnore]
		public override string ID { get { return null; } set { } }
	}
}

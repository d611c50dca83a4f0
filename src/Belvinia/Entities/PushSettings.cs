using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
	/// <summary>
	/// How a device receives push messages (see PushHelpers), by setting name.
	/// </summary>
	[Serializable]
	public class PushSettings : Dictionary<string, string>
	{
	}
}

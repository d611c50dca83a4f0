using System.Collections.Generic;

namespace Belvinia.Request
{
	/// <summary>
	/// HTTP headers by name.
	/// </summary>
	public class HeaderCollection : Dictionary<string, string>
	{
	}
}

using System;

namespace Belvinia
{
	/// <summary>
	/// The server refused the session (none, unknown or ended), the credentials, or access to another account's object (HTTP 401, 403).
	/// </summary>
	public class IllegalAccessException : Exception
	{
		public IllegalAccessException(string message)
			: base(message)
		{
		}
	}
}

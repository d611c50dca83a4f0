using System;

namespace Belvinia
{
	/// <summary>
	/// No answer came from the server: refused connection, unknown host or timeout.
	/// </summary>
	public class ServerUnreachableException : Exception
	{
		public ServerUnreachableException(string message)
			: base(message)
		{
		}
	}
}

using System;

namespace Belvinia
{
	/// <summary>
	/// An argument was refused, by the SDK's checks or by the server (HTTP 400).
	/// </summary>
	public class InvalidArgumentException : Exception
	{
		public InvalidArgumentException(string message)
			: base(message)
		{
		}
	}
}

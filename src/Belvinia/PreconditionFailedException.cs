using System;

namespace Belvinia
{
	/// <summary>
	/// The server already applied a request with the same idempotency key (HTTP 412).
	/// </summary>
	public class PreconditionFailedException : Exception
	{
		public PreconditionFailedException(string message)
			: base(message)
		{
		}
	}
}

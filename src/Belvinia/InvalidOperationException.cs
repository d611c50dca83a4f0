using System;

namespace Belvinia
{
	/// <summary>
	/// The operation is not allowed in the current state, e.g. a provider id already linked to another account
	/// (HTTP 409).
	/// </summary>
	public class InvalidOperationException : Exception
	{
		public InvalidOperationException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// The message is the title followed by the description.
		/// </summary>
		public InvalidOperationException(string title, string description)
			: base(title + ": " + description)
		{
		}
	}
}

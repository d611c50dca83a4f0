using System;

namespace Belvinia
{
	/// <summary>
	/// The object asked for does not exist (HTTP 404).
	/// </summary>
	public class UndefinedObjectException : Exception
	{
		public UndefinedObjectException(string message)
			: base(message)
		{
		}
	}
}

using System;

namespace Belvinia
{
	/// <summary>
	/// The SDK was called in a way it does not support (missing argument, no current profile or leaderboard).
	/// </summary>
	public class InvalidSDKUsageException : Exception
	{
		public InvalidSDKUsageException(string message)
			: base(message)
		{
		}
	}
}

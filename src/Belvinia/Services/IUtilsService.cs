using System;

namespace Belvinia.Services
{
	/// <summary>
	/// Information from the platform.
	/// </summary>
	public interface IUtilsService
	{
		void GetTime(Action<DateTime> callback, Action<Exception> errorCallback = null);
	}
}

/*
 * Declares a current-profile slot plus asynchronous listing, creation and update of profiles, with
 * results delivered through callbacks.
 */
using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Profiles of the application: the current player's and other players'.
	/// </summary>
	public interface IProfilesService
	{
		AbstractProfile CurrentProfile { get; set; }
		/// <summary>
		/// Returns at once; a null result has already been reported to errorCallback, so callers
		/// such as IAPService.Start just return on null.
		/// </summary>
		T GetCurrentProfileOrNullAndNotifyError<T>(Action<Exception> errorCallback) where T : AbstractProfile;
		void Get<T>(Action<T[]> callback, Action<Exception> errorCallback = null) where T : AbstractProfile;
		void Get<T>(Criteria criteria, Action<T[]> callback, Action<Exception> errorCallback = null) where T : AbstractProfile;
		void Create<T>(T profile, Action<T> callback, Action<Exception> errorCallback = null, bool setAsCurrent = false) where T : AbstractProfile;
		void Update<T>(T profile, Action<Exception> errorCallback = null, Action callback = null) where T : AbstractProfile;
	}
}

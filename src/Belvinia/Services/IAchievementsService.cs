/*
 * Declares an asynchronous read and write of the current profile's achievement progress, each
 * reporting through callbacks.
 */
using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// The current profile's achievement progress.
	/// </summary>
	public interface IAchievementsService
	{
		void Get(Action<AchievementProgress> callback, Action<Exception> errorCallback = null);
		/// <summary>
		/// Here the error callback comes before the success callback, the reverse of Get.
		/// </summary>
		void Update(AchievementProgress.ProgressCollection progress, Action<Exception> errorCallback = null, Action callback = null);
	}
}

using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Resources of the application by type: settings, files, item and store packages.
	/// </summary>
	public interface IResourcesService
	{
		void Get<T>(Criteria criteria, Action<T[]> callback, Action<Exception> errorCallback = null) where T : Entity;
		void GetContent(FileHandler fileHandler, Action<byte[]> callback, Action<Exception> errorCallback = null);
	}
}

using System;
using BestHTTP;
using Belvinia.Entities;
using Belvinia.Request;

namespace Belvinia.Services
{
	/// <summary>
	/// Resources of the application under "resources/{application id}/{type}": settings, files, item
	/// packages and store packages, the type being the entity class's name.
	/// </summary>
	public class ResourcesService : BelviniaService, IResourcesService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance.
		/// </summary>
		private static IResourcesService _instance;

		public static IResourcesService Instance
		{
			get
			{
				if (_instance == null) _instance = new ResourcesService();
				return _instance;
			}
		}

		public static void ResetInstance()
		{
			_instance = null;
		}

		protected override string BaseServiceUri
		{
			get { return "resources"; }
		}

		/// <summary>
		/// The resources of type T that match the criteria (an empty criteria gives them all).
		/// </summary>
		public void Get<T>(Criteria criteria, Action<T[]> callback, Action<Exception> errorCallback = null) where T : Entity
		{
			if (!ValidatorTools.ArgumentIsNotNull(criteria, "criteria", errorCallback)) return;
			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
			base.Get(attachCriteria(criteria, typeUri(typeof(T).Name)), delegate(string text)
			{
				callback(EntityFactory<T>.CreateArray(text));
			}, errorCallback);
		}

		/// <summary>
		/// The bytes of a file resource.
		/// </summary>
		public void GetContent(FileHandler fileHandler, Action<byte[]> callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull(fileHandler, "file handler", errorCallback)) return;
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(fileHandler.ID, "file handler id", errorCallback)) return;
			if (!checkSession(errorCallback)) return;
			string uri = attachUrlParameter("content", attachUrlParameter(fileHandler.ID, typeUri(typeof(FileHandler).Name)));
			PerformRequest(uri, HTTPMethods.Get, delegate(IRequest request, IResponse response)
			{
				if (callback != null) callback(response.Data);
			}, errorCallback);
		}

		private string typeUri(string typeName)
		{
			return attachUrlParameter(typeName, attachUrlParameter(Settings.ApplicationID, BaseServiceUri));
		}
	}
}

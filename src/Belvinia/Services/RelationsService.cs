using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Relations under "relations": a profile's inventory, its purchases with in-game currency.
	/// </summary>
	public class RelationsService : BelviniaService, IRelationsService
	{
		/// <summary>
		/// Lazy singleton, cleared by ResetInstance.
		/// </summary>
		private static IRelationsService _instance;

		public static IRelationsService Instance
		{
			get
			{
				if (_instance == null) _instance = new RelationsService();
				return _instance;
			}
		}

		public static void ResetInstance()
		{
			_instance = null;
		}

		protected override string BaseServiceUri
		{
			get { return "relations"; }
		}

		/// <summary>
		/// Creates the relation; the callback gets the body text of the created relation.
		/// </summary>
		public void Create(RelationElement relation, Action<string> callback, Action<Exception> errorCallback = null)
		{
			if (!ValidatorTools.ArgumentIsNotNull(relation, "relation", errorCallback)) return;
			if (!checkSession(errorCallback)) return;
			base.Create(relation, callback, errorCallback);
		}

		/// <summary>
		/// Creates the relation; the callback gets the created relation, with its relation_id.
		/// </summary>
		public void Create<T>(T relation, Action<T> callback, Action<Exception> errorCallback = null) where T : RelationElement
		{
			Create(relation, convertToStringCallback(callback), errorCallback);
		}
	}
}

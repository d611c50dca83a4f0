/*
 * Declares creation of relations, giving either the raw response text or a parsed relation.
 */
using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Relations of profiles: inventories, purchases.
	/// </summary>
	public interface IRelationsService
	{
		void Create(RelationElement relation, Action<string> callback, Action<Exception> errorCallback = null);
		/// <summary>
		/// The generic overload parses the text that the non-generic overload delivers.
		/// </summary>
		void Create<T>(T relation, Action<T> callback, Action<Exception> errorCallback = null) where T : RelationElement;
	}
}

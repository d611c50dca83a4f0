using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
	/// <summary>
	/// Actions applied to the profiles' state machines (e.g. the gacha).
	/// </summary>
	public interface IApplicationStatesService
	{
		void Create(string name, AppliedState state, Action<State> callback, Action<Exception> errorCallback = null);
		void CreateWithRawResponse(string name, AppliedState state, Action<string> callback, Action<Exception> errorCallback = null);
	}
}

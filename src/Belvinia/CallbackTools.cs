/*
 * Wraps the null checks and logging around caller-supplied callbacks. Each Call or Notify helper
 * invokes its delegate only when it is non-null. The NotifyError overloads first write the
 * exception to Log.Error, then report failure in the callback's own form: the exception, false or
 * null. Convert adapts a parameterless callback to the request/response signature, and CallLater
 * defers a callback through a coroutine on a live MonoBehaviour.
 */
using System;
using Belvinia.Request;
using Belvinia.Entities;
using UnityEngine;

namespace Belvinia
{
	public static class CallbackTools
	{
		public static Action<IRequest, IResponse> Convert(Action callback) 
		{
			// A null callback stays null, so callers that null-check the converted delegate still
			// skip it.
			if (callback == null) return null;

			return delegate(IRequest request, IResponse response){ callback(); };
		}

		public static void Call(Action callback) 
		{
			if(callback != null) callback();
		}

		public static void NotifyError(Exception error, Action<Exception> errorCallback) 
		{
			Log.Error(error.ToString ());
			if (errorCallback != null) errorCallback (error);
		}

		public static void NotifyError(Exception error, Action<bool> callback) 
		{
			Log.Error(error.ToString ());
			if (callback != null) callback(false);
		}

		public static void NotifyError<T>(Exception error, Action<T> callback) where T : class
		{
			Log.Error(error.ToString());
			if (callback != null) callback (null);
		}

		public static void NotifySuccess(Action<bool> callback) 
		{
			if (callback != null) callback(true);
		}

		public static void NotifySuccess(string text, Action<string> callback) 
		{
			if (callback != null) callback(text);
		}

		public static void NotifySuccess(string text, HeaderCollection headers, Action<string, HeaderCollection> callback)
		{
			if (callback != null) callback(text, headers);
		}

		public static void NotifySuccess(IRequest request, IResponse response, Action<IRequest, IResponse> callback) 
		{
			if (callback != null) callback(request, response);
		}

		public static void NotifySuccess(uint count, Action<uint> callback) 
		{
			if (callback != null) callback(count);
		}

	    public static void CallLater(MonoBehaviour dispatcher, float delay, Action callback)
		{
			// Coroutines need a host component, so without one the delay cannot be scheduled and
			// the call throws straight away.
			if (dispatcher == null) throw new NullReferenceException ("Callback dispatcher is null. Be sure to start the game loop and provide living MonoBehavior.");

			dispatcher.StartCoroutine (_waitForSecondsCallLater (delay, callback));
		}
		
		static System.Collections.IEnumerator _waitForSecondsCallLater(float delay, Action callback)
		{
			yield return new WaitForSeconds(delay);
			
			CallbackTools.Call(callback);
		}


	}
}

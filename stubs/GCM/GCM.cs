// Stand-in for the Google Cloud Messaging plugin (GCM), as BootManager calls it. There is no push service
// here: Register reports an error through the error callback (on the engine loop, EngineLoop.Post), no
// registration id is ever given and no message arrives.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GCM
{
	static Action<string> onError;

	public static void Initialize()
	{
	}

	public static void SetErrorCallback(Action<string> callback)
	{
		onError = callback;
	}

	public static void SetMessageCallback(Action<Dictionary<string, object>> callback)
	{
	}

	public static void SetRegisteredCallback(Action<string> callback)
	{
	}

	public static void SetUnregisteredCallback(Action<string> callback)
	{
	}

	public static void SetDeleteMessagesCallback(Action<int> callback)
	{
	}

	public static void Register(params string[] senderIds)
	{
		Action<string> callback = onError;
		if (callback != null)
			EngineLoop.Post(() => callback("SERVICE_NOT_AVAILABLE"));
	}

	public static string GetRegistrationId()
	{
		return string.Empty;
	}
}

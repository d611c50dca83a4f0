using System;
using UnityEngine;

/// <summary>
/// The server's clock. Update stores the time the server sent; Now adds the real time elapsed
/// since then. IsUpdated is false until the first Update and again after Invalidate (the app was
/// paused, or a resync is under way); callers check it before trusting Now.
/// </summary>
public static class ServerTime
{
	public delegate void ServerTimeUpdated();
	public static event ServerTimeUpdated OnServerTimeUpdated;

	private static DateTime serverTime;
	private static float realtimeAtUpdate;
	private static bool isUpdated = false;

	public static bool IsUpdated
	{
		get { return isUpdated; }
	}

	public static DateTime Now
	{
		get { return serverTime.AddSeconds(Time.realtimeSinceStartup - realtimeAtUpdate); }
	}

	public static void Update(DateTime time)
	{
		serverTime = time;
		realtimeAtUpdate = Time.realtimeSinceStartup;
		isUpdated = true;

		if (OnServerTimeUpdated != null)
		{
			OnServerTimeUpdated();
		}
	}

	public static void Invalidate()
	{
		isUpdated = false;
	}
}

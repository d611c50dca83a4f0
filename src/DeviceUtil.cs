using UnityEngine;

/// <summary>
/// Checks on the device the game runs on.
/// </summary>
public static class DeviceUtil
{
	/// <summary>
	/// Devices under this much memory, in megabytes, get the low-memory settings (sd bundles, low
	/// performance level).
	/// </summary>
	private const int LOW_SYSTEM_MEMORY_SIZE = 1024;

	public static bool HasLowSystemMemory()
	{
		return SystemInfo.systemMemorySize < LOW_SYSTEM_MEMORY_SIZE;
	}
}

// Stand-ins for Unity's Input, Touch, TouchPhase, KeyCode, DeviceOrientation, Screen, SleepTimeout,
// SystemInfo and LayerMask. The stand-in has no device: no touches, no keys or buttons down, the mouse at
// the origin, a portrait 1080x1920 screen. SystemInfo's device id is stable per data folder,
// its memory size is this machine's.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Input
	{
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Portrait; } }

		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}

	public struct Touch
	{
		public int fingerId { get; }
		public TouchPhase phase { get; }
		public Vector2 position { get; }
	}

	public enum TouchPhase
	{
		Began,
		Ended,
		Canceled
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		FaceUp,
		FaceDown
	}

	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class SystemInfo
	{
		/// <summary>A random id made once per data folder (EngineLoop.Reset) and kept in a file there.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(EngineLoop.dataFolder, "device-id.txt");
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(EngineLoop.dataFolder);
					File.WriteAllText(path, Guid.NewGuid().ToString("N"));
				}
				return File.ReadAllText(path).Trim();
			}
		}

		/// <summary>This machine's memory in megabytes, as the runtime sees it.</summary>
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}
	}

	[Serializable]
	public struct LayerMask
	{
		// Unity's built-in layers; the project's own layer names get free user layers (8-31) as asked.
		static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};

		public int value;

		public static int NameToLayer(string layerName)
		{
			int layer;
			if (layers.TryGetValue(layerName, out layer))
				return layer;
			int next = 8 + layers.Count - 5;
			if (next > 31 || string.IsNullOrEmpty(layerName))
				return -1;
			layers[layerName] = next;
			return next;
		}
	}
}

// Stand-in for Unity's Application: level loading through the scene builders registered with
// EngineLoop.RegisterScene (an unknown scene loads empty), data paths under the folder given to
// EngineLoop.Reset, and the player settings the game reads. OpenURL and Quit only log: the host decides
// when to stop. No Unity build, no platform services.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		public static bool isPlaying { get { return true; } }

		/// <summary>Reports a full build (over 40 scenes), so that no scene is fetched from asset bundles.</summary>
		public static int levelCount { get { return System.Math.Max(41, EngineLoop.sceneOrder.Count); } }

		/// <summary>Index of the last scene loaded non-additively, in the order the scenes were registered.</summary>
		public static int loadedLevel { get { return EngineLoop.loadedLevel; } }

		public static bool isLoadingLevel { get { return EngineLoop.IsLoadingLevel; } }

		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static string persistentDataPath { get { return Folder("persistent"); } }

		public static string temporaryCachePath { get { return Folder("cache"); } }

		/// <summary>StreamingAssets beside the build (empty unless the host puts files there).</summary>
		public static string streamingAssetsPath { get { return Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets"); } }

		static string Folder(string name)
		{
			string path = Path.Combine(EngineLoop.dataFolder, name);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>Loads the scene at the end of the frame, after unloading what DontDestroyOnLoad does not keep.</summary>
		public static void LoadLevel(string name) { EngineLoop.QueueLoad(name, false, null); }

		public static void LoadLevel(int index) { LoadLevel(EngineLoop.SceneName(index)); }

		public static void LoadLevelAdditive(string name) { EngineLoop.QueueLoad(name, true, null); }

		public static AsyncOperation LoadLevelAsync(string name)
		{
			var op = new AsyncOperation();
			EngineLoop.QueueLoad(name, false, op);
			return op;
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			var op = new AsyncOperation();
			EngineLoop.QueueLoad(name, true, op);
			return op;
		}

		/// <summary>A Unity Personal build: no Pro licence.</summary>
		public static bool HasProLicense() { return false; }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		/// <summary>Only logs; the host stops (and sends OnApplicationQuit) when it chooses.</summary>
		public static void Quit() { Debug.Log("Application.Quit"); }
	}

	public enum SystemLanguage
	{
		English
	}

	public enum ThreadPriority
	{
		Low = 0,
		Normal = 2,
		High = 4
	}
}

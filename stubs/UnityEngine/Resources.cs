// Stand-in for Unity's Resources: loads TextAssets from the Resources folder copied beside the build
// (AppContext.BaseDirectory + "Resources/", from src/Resources/), a file of any extension whose name
// without extension is the path. Other asset types (sprites, materials, prefabs, clips) are not
// shipped: their loads return null.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				return null;
			string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
				return null;
			string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*")
				.Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full))
				.OrderBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault();
			return file == null ? null : new TextAsset(Path.GetFileName(full), File.ReadAllBytes(file));
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>The asset is found now; the request is done at the end of the frame.</summary>
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var request = new ResourceRequest();
			request.asset = Load(path, type);
			return EngineLoop.Complete(request);
		}

		/// <summary>Nothing is cached, so nothing is unloaded; done at the end of the frame.</summary>
		public static AsyncOperation UnloadUnusedAssets() { return EngineLoop.Complete(new AsyncOperation()); }
	}
}

// Stand-in for Unity's AssetBundle, AssetBundleManifest and Caching. No bundle format is read, so no bundle
// is ever made: CreateFromMemoryImmediate gives none (null), as Unity does for bytes it cannot parse.
// Nothing is ever in the download cache.
using System;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		/// <summary>No bundle format is understood: returns null (with a warning).</summary>
		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			Debug.LogWarning("AssetBundle: the stand-in reads no asset bundles.");
			return null;
		}

		public Object LoadAsset(string name, Type type) { return null; }

		public AssetBundleRequest LoadAssetAsync(string name) { return EngineLoop.Complete(new AssetBundleRequest()); }

		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
	}

	public sealed class AssetBundleManifest : Object
	{
		public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }

		public string[] GetAllAssetBundlesWithVariant() { return new string[0]; }
	}

	public static class Caching
	{
		public static bool IsVersionCached(string url, int version) { return false; }
	}
}

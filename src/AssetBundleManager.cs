using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps the asset bundles downloaded through WWW, one per url and version, so that each is
/// fetched once and then shared by everything that loads from it.
/// </summary>
public static class AssetBundleManager
{
	private static Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

	private static string BundleKey(string url, int version)
	{
		return url + "?v=" + version;
	}

	/// <summary>
	/// Null until the bundle has been downloaded.
	/// </summary>
	public static AssetBundle GetAssetBundle(string url, int version)
	{
		AssetBundle bundle;
		bundles.TryGetValue(BundleKey(url, version), out bundle);
		return bundle;
	}

	/// <summary>
	/// The callback gets the bundle once it is in memory; after a failure it is not called.
	/// </summary>
	public static IEnumerator DownloadAssetBundle(string url, int version, Action<AssetBundle> callback)
	{
		string key = BundleKey(url, version);
		if (!bundles.ContainsKey(key))
		{
			WWW www = WWW.LoadFromCacheOrDownload(url, version, 0);
			yield return www;
			AssetBundle bundle = string.IsNullOrEmpty(www.error) ? www.assetBundle : null;
			if (bundle == null)
			{
				Debug.LogError("AssetBundleManager : could not download " + url + " " + www.error);
				www.Dispose();
				yield break;
			}
			bundles[key] = bundle;
			www.Dispose();
		}
		if (callback != null)
		{
			callback(bundles[key]);
		}
	}
}

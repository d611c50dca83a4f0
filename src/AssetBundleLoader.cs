/*
 * Downloads Unity asset bundles from a CDN through two queues: a priority queue for bundles that
 * must stay loaded, and a background queue for bundles that are only put into the cache.
 * LoadAndSyncFiles must load the versions file, the CRC file and the dependency manifest before
 * Update starts anything, because every queued entry takes its URL, version and CRC from them.
 * ForceLoadBundle and AddBundlesToPreload put a bundle and its dependencies at the head of a
 * queue. DownloadBundle fetches the head entry, retries it, removes it from its queue and raises
 * the bundle events. A set downloading flag means the head of that list is in flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class AssetBundleLoader : MonoBehaviour
{
	private static AssetBundleLoader instance;

    public delegate void OnBundleEvent(string bundleName);
    public event OnBundleEvent OnBundleInMemoryEvent;
    public event OnBundleEvent OnBundleInCacheEvent;
    public event OnBundleEvent OnBundleFailed;

    public delegate void OnBundleDownloadProgressEvent(string bundleName, float progress);
    public OnBundleDownloadProgressEvent OnBundleDownloadProgress;

	/// <summary>
	/// Indexed by the CDNServer value, so the entries must stay in the same order as the enum
	/// members.
	/// </summary>
	private string[] urlsCDN = { "http://cdn.example/AssetBundles/", "http://cdn.example/AssetBundlesStaging/" };
    public enum CDNServer
    {
        CDN_PROD,
        CDN_STAGING
    };
    /// <summary>
    /// Read only in Awake, so changing it afterwards does not change currentUrlCDN.
    /// </summary>
    public CDNServer serverType;
    string currentUrlCDN;
    string platform;
    /// <summary>
    /// Reset to zero each time a download starts from a queue. With MAX_DOWNLOAD_TRY_COUNT at 2, a
    /// failing bundle gets three attempts: it fails at 0 and retries, fails at 1 and retries, then
    /// fails at 2 and gives up.
    /// </summary>
    int downloadTryCount;

    AssetBundleManifest currentManifest;
	/// <summary>
	/// Maps a bundle's base name (the text before the first '.') to the variant suffix that
	/// RemapVariantName should pick.
	/// </summary>
	public Dictionary<string, string> bundleVariants = new Dictionary<string, string>();

    /// <summary>
    /// keepInMemory decides whether a finished download stays loaded in bundlesInMemory or is
    /// unloaded once it is in the cache.
    /// </summary>
    class AssetBundleDesc
	{
        public string bundleName;
        public string bundleUrl;
		public int bundleVersion;
		public uint bundleCRC;
        public bool keepInMemory;
        public AssetBundle bundle;
	}

    List<AssetBundleDesc> bundlesToDownloadInBackground = new List<AssetBundleDesc>();
    List<AssetBundleDesc> bundlesToDownloadInPriority = new List<AssetBundleDesc>();
    List<AssetBundleDesc> bundlesInMemory = new List<AssetBundleDesc>();

    bool canDownloadInBackground = true;
    bool downloadingInPriority;
    bool downloadingInBackground;
    bool versionFileLoaded;
    bool crcFileLoaded;
    bool manifestFileLoaded;

    /// <summary>
    /// Filled from the versions and CRC files. Looking up a name these files do not contain throws
    /// KeyNotFoundException when a bundle is queued.
    /// </summary>
    Dictionary<string, int> versionsInfo = new Dictionary<string, int>();
    Dictionary<string, uint> crcInfo = new Dictionary<string, uint>();

    private const int MAX_DOWNLOAD_TRY_COUNT = 2;
	
    public bool IsReady()
    {
		return versionFileLoaded && crcFileLoaded && manifestFileLoaded;
    }

    public static AssetBundleLoader Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
		instance = this;
        DontDestroyOnLoad(gameObject);
		Application.backgroundLoadingPriority = ThreadPriority.Low;

        platform = "Android";
        // For example, bundle "x" at version 3 is fetched from currentUrlCDN + "x/3/x".
        currentUrlCDN = urlsCDN[(int)serverType] + platform + "/";

		downloadTryCount = 0;
    }

    void Update()
    {
        // Entries queued before the three files are loaded wait here until IsReady turns true.
        if (!IsReady())
        {
            return;
        }

        // A background download starts only while no priority download is running, but a priority
        // download can start while a background one is running.
        if (!downloadingInPriority)
        {
			if (bundlesToDownloadInPriority.Count > 0)
			{
                AssetBundleDesc bundle = bundlesToDownloadInPriority[0];
                downloadingInPriority = true;
				downloadTryCount = 0;
				// The entry stays at the head of its list until DownloadBundle removes it.
				StartCoroutine(DownloadBundle(bundle));
			}
            else if (canDownloadInBackground && !downloadingInBackground && bundlesToDownloadInBackground.Count > 0)
            {
                AssetBundleDesc bundle = bundlesToDownloadInBackground[0];

				Debug.Log("AssetBundleLoader : Start loading " + bundle.bundleName + " in background");
                downloadingInBackground = true;
				downloadTryCount = 0;
				StartCoroutine(DownloadBundle(bundle));
            }
        }
	}

    /// <summary>
    /// Each loader sets its flag only on success, so if one file fails, IsReady stays false until
    /// this is called again.
    /// </summary>
    public void LoadAndSyncFiles()
    {
        LoadAssetBundleVersionsFile();
        LoadAssetBundleCRCFile();
		LoadAssetBundleManifest();
    }

    public void PauseDownloadInBackground(bool paused)
    {	
        // Only stops new background downloads from starting; one already running goes on.
        canDownloadInBackground = !paused;
    }

    public void ForceLoadBundle(string bundleName)
    {
        // All lookups use the lower-cased name, so keys in the versions and CRC files must be
        // lower case to match.
        string lowerBundleName = bundleName.ToLower();
        if (IsBundleInMemory(lowerBundleName))
        {
            Debug.Log("AssetBundleLoader : " + lowerBundleName + " already in memory");
            if (OnBundleInMemoryEvent != null)
            {
                OnBundleInMemoryEvent(lowerBundleName);
            }
        }
        else if (IsBundleInDownloadInPriorityList(lowerBundleName))
        {
            Debug.Log("AssetBundleLoader : " + lowerBundleName + " already in priority download list");
        }
        else if (IsBundleInDownloadInBackgroundList(lowerBundleName))
        {
            Debug.Log("AssetBundleLoader : " + lowerBundleName + " already in download list, giving priority");
			// The same entry moves to the priority queue, or stays at the head of the background
			// queue if it is already downloading there.
			AssetBundleDesc queuedBundle = bundlesToDownloadInBackground.Find( x => x.bundleName == lowerBundleName);
			GivePriorityToBundle(lowerBundleName);

            // If the bundle is already being loaded in background, update it to 'keepInMemory' mode.
            // Once downloaded, it will be unloaded from memory in DownloadBundle
            queuedBundle.keepInMemory = true;
        }
        else
        {
            AssetBundleDesc bundle = new AssetBundleDesc();
            bundle.bundleName = lowerBundleName;
			bundle.bundleUrl = currentUrlCDN + lowerBundleName + "/" + versionsInfo[lowerBundleName] + "/" + lowerBundleName;
			bundle.bundleVersion = versionsInfo[lowerBundleName];
			bundle.bundleCRC = crcInfo[lowerBundleName];
            bundle.keepInMemory = true;
            // Taken before the insert so that KeepAtHead can put the in-flight entry back in
            // front.
            AssetBundleDesc runningBundle = downloadingInPriority ? bundlesToDownloadInPriority[0] : null;
            bundlesToDownloadInPriority.Insert(0, bundle);

            // Each dependency is inserted at index 0 after the bundle. If A depends on B and C,
            // the list becomes [C, B, A], and with a running R, KeepAtHead makes it [R, C, B, A].
            AddDependenciesToList(lowerBundleName, ref bundlesToDownloadInPriority, true);
            // A download already running keeps the head of the queue.
            KeepAtHead(bundlesToDownloadInPriority, runningBundle);

            // Starts right away instead of waiting for the next Update, so there is no frame of
            // delay.
            if (!downloadingInPriority && bundlesToDownloadInPriority.Count > 0)
            {
                downloadingInPriority = true;
				downloadTryCount = 0;
				StartCoroutine(DownloadBundle(bundlesToDownloadInPriority[0]));
            }
        }
	}

    public void UnloadBundle(string bundleName)
    {
        String lowerBundleName = bundleName.ToLower();
        AssetBundleDesc bundle = bundlesInMemory.Find( x => x.bundleName == lowerBundleName);
        if (bundle != null)
        {
            bundlesInMemory.Remove(bundle);
            // Unload(false) frees the bundle but keeps objects already loaded from it.
            bundle.bundle.Unload(false);
        }
        else
        {
            Debug.LogWarning("AssetBundleLoader : Trying to unload bundle " + lowerBundleName + " that was not in memory");
        }
    }

    public void AddBundlesToPreload(List<string> bundlesToPreload)
    {
        // Walks the input backwards and inserts each bundle at the head, so the queue keeps the
        // caller's order. For example, [X, Y] becomes [X, Y], with each bundle's dependencies
        // placed just before it.
        for (int i = bundlesToPreload.Count - 1; i >= 0; i--)
        {
            String lowerBundleName = bundlesToPreload[i].ToLower();
            if (IsBundleInDownloadInPriorityList(lowerBundleName))
            {
                Debug.Log("AssetBundleLoader : " + lowerBundleName + " already in priority download list");
            }
            else if (IsBundleInDownloadInBackgroundList(lowerBundleName))
            {
                Debug.Log("AssetBundleLoader : " + lowerBundleName + " already in download list, giving priority");
                GivePriorityToBundle(lowerBundleName);
            }
            else
            {
                String bundleUrl = currentUrlCDN + lowerBundleName + "/" + versionsInfo[lowerBundleName] + "/" +
                    lowerBundleName;
                // Bundles already cached at the expected version are reported at once and never
                // queued.
                if (Caching.IsVersionCached(bundleUrl, versionsInfo[lowerBundleName]))
                {
                    Debug.Log("AssetBundleLoader : " + lowerBundleName + " already in cache");
                    if (OnBundleInCacheEvent != null)
                    {
                        OnBundleInCacheEvent(lowerBundleName);
                    }
                }
                else
                {
                    AssetBundleDesc bundle = new AssetBundleDesc();
                    bundle.bundleName = lowerBundleName;
                    bundle.bundleUrl = bundleUrl;
                    bundle.bundleVersion = versionsInfo[lowerBundleName];
                    bundle.bundleCRC = crcInfo[lowerBundleName];
                    // This is a cache-only download, so DownloadBundle unloads the bundle as soon
                    // as it arrives.
                    bundle.keepInMemory = false;
                    AssetBundleDesc runningBundle = downloadingInBackground ? bundlesToDownloadInBackground[0] : null;
                    bundlesToDownloadInBackground.Insert(0, bundle);

                    AddDependenciesToList(lowerBundleName, ref bundlesToDownloadInBackground, false);
                    KeepAtHead(bundlesToDownloadInBackground, runningBundle);
                }
            }
        }
    }

    /// <summary>
    /// GetAllDependencies returns direct and indirect dependencies. Each one is moved to, or
    /// created at, the head of the list, so it downloads before the bundle that needs it. Entries
    /// already queued are moved rather than duplicated, and they keep their own keepInMemory value.
    /// </summary>
    void AddDependenciesToList(string bundleName, ref List<AssetBundleDesc> list, bool keepInMemory)
    {
        string[] dependencies = currentManifest.GetAllDependencies(bundleName);
        for (int i = 0; i < dependencies.Length; i++)
        {
            string remappedName = RemapVariantName(dependencies[i]);

            // If the dependency is already in memory, don't add it, it's already available
            if (bundlesInMemory.Exists( x => x.bundleName == remappedName))
            {
                continue;
            }

            // If the dependency is not already in the download list
            AssetBundleDesc bundle = null;
            if (!list.Exists( x => x.bundleName == remappedName))
            {
                bundle = new AssetBundleDesc();
                bundle.bundleName = remappedName;
                bundle.bundleUrl = currentUrlCDN + remappedName + "/" + versionsInfo[remappedName] + "/" + 
					remappedName;
				bundle.bundleVersion = versionsInfo[remappedName];
				bundle.bundleCRC = crcInfo[remappedName];
                bundle.keepInMemory = keepInMemory;
            }
            else
            {
                bundle = list.Find(x => x.bundleName == remappedName);
                if (bundle != null)
                {
                    list.Remove(bundle);
                }
                else
                {
                    Debug.Log("AssetBundleLoader : can't remove bundle from download list !");
                }
            }
            // Inserting at 0 on each pass puts later dependencies in front of earlier ones.
            list.Insert(0, bundle);
        }
    }

    /// <summary>
    /// Pops the head of a queue only when that queue's flag is set and the head has this bundle's
    /// name, so the same routine serves both queues and its retries. If the bundle is already in
    /// memory, the head is released and the in-memory event is raised without any download.
    /// </summary>
    IEnumerator DownloadBundle(AssetBundleDesc bundle)
    {
        if (bundlesInMemory.Exists( x => x.bundleName == bundle.bundleName))
        {
            if (downloadingInPriority && bundle.bundleName == bundlesToDownloadInPriority[0].bundleName)
            {
                bundlesToDownloadInPriority.RemoveAt(0);
                downloadingInPriority = false;
            }
            if (downloadingInBackground && bundle.bundleName == bundlesToDownloadInBackground[0].bundleName)
            {
                bundlesToDownloadInBackground.RemoveAt(0);
                downloadingInBackground = false;
            }

            Debug.Log("AssetBundleLoader : " + bundle.bundleUrl + " already in memory, Keeping in memory ");
            if (OnBundleInMemoryEvent != null)
            {
                OnBundleInMemoryEvent(bundle.bundleName);
            }
        }
		else
		{
        	// The version and CRC go to the cache: a cached copy of this version loads without
        	// going to the network.
        	WWW www = WWW.LoadFromCacheOrDownload(bundle.bundleUrl, bundle.bundleVersion, bundle.bundleCRC);
        	if (bundle.keepInMemory)
        	{
                www.threadPriority = ThreadPriority.High;
        	}
        	else
        	{
                www.threadPriority = ThreadPriority.Low;
        	}

        	// Reports progress once per frame until the request completes.
        	while (!www.isDone)
        	{
        		if (OnBundleDownloadProgress != null)
        		{
        			OnBundleDownloadProgress(bundle.bundleName, www.progress);
        		}
        		yield return null;
        	}

        	if (!String.IsNullOrEmpty(www.error))
        	{
            	Debug.LogWarning("AssetBundleLoader : error downloading " + bundle.bundleUrl + ", error " + www.error);
            	// Releases anything the failed request loaded before a retry or before giving up.
            	if (www.assetBundle != null)
            	{
                	www.assetBundle.Unload(true);
            	}
            	// A retry starts a new coroutine with the same entry. The queue head and flag stay
            	// set, so Update starts nothing else in that queue meanwhile.
            	if (downloadTryCount < MAX_DOWNLOAD_TRY_COUNT)
            	{
                	downloadTryCount++;
                	StartCoroutine(DownloadBundle(bundle));
            	}
            	else
            	{
                	// After the last attempt the entry is dropped and OnBundleFailed fires; the
                	// next Update moves on to the following entry.
                	if (downloadingInPriority && bundle.bundleName == bundlesToDownloadInPriority[0].bundleName)
                	{
                    	bundlesToDownloadInPriority.RemoveAt(0);
						downloadingInPriority = false;
                	}
					if (downloadingInBackground && bundle.bundleName == bundlesToDownloadInBackground[0].bundleName)
					{
						bundlesToDownloadInBackground.RemoveAt(0);
						downloadingInBackground = false;
					}
                	if (OnBundleFailed != null)
                	{
                    	OnBundleFailed(bundle.bundleName);
                	}
            	}
				yield return null;
        	}
        	else if (bundle.keepInMemory)
        	{
            	// The loaded bundle is kept so that UnloadBundle can release it later.
            	bundle.bundle = www.assetBundle;
            	bundlesInMemory.Add(bundle);
            	if (downloadingInPriority && bundle.bundleName == bundlesToDownloadInPriority[0].bundleName)
            	{
                	bundlesToDownloadInPriority.RemoveAt(0);
					downloadingInPriority = false;
            	}
				if (downloadingInBackground && bundle.bundleName == bundlesToDownloadInBackground[0].bundleName)
				{
					bundlesToDownloadInBackground.RemoveAt(0);
					downloadingInBackground = false;
				}
                
				Debug.Log("AssetBundleLoader : " + bundle.bundleUrl + " downloaded, Keeping in memory ");
            	if (OnBundleInMemoryEvent != null)
            	{
                	OnBundleInMemoryEvent(bundle.bundleName);
            	}
            }
        	else
        	{
				Debug.Log("AssetBundleLoader : " + bundle.bundleUrl + " downloaded, Unloading");
				// Unload(true) frees the bundle and everything loaded from it, while the
				// downloaded data stays in the cache for later loads.
				www.assetBundle.Unload(true);
				if (downloadingInPriority && bundle.bundleName == bundlesToDownloadInPriority[0].bundleName)
				{
					bundlesToDownloadInPriority.RemoveAt(0);
					downloadingInPriority = false;
				}
				if (downloadingInBackground && bundle.bundleName == bundlesToDownloadInBackground[0].bundleName)
				{
					bundlesToDownloadInBackground.RemoveAt(0);
					downloadingInBackground = false;
				}

				if (OnBundleInCacheEvent != null)
				{
					OnBundleInCacheEvent(bundle.bundleName);
				}
            }
        }
    }

    private bool IsBundleInMemory(string bundleName)
    {
        return bundlesInMemory.Exists( x => x.bundleName == bundleName);
    }

    private bool IsBundleInDownloadInBackgroundList(string bundleName)
    {
        return bundlesToDownloadInBackground.Exists( x => x.bundleName == bundleName);
    }
	
    private bool IsBundleInDownloadInPriorityList(string bundleName)
    {
        return bundlesToDownloadInPriority.Exists( x => x.bundleName == bundleName);
    }

    /// <summary>
    /// When a priority download is running, the bundle goes in at index 1 so the in-flight head is
    /// not displaced: [P, Q] becomes [P, X, Q]. Only this entry moves; dependencies queued with it
    /// stay in the background list.
    /// </summary>
    private void GivePriorityToBundle(string bundleName)
    {
        AssetBundleDesc bundle = bundlesToDownloadInBackground.Find( x => x.bundleName == bundleName);
        // A bundle already downloading in background finishes there.
        if (downloadingInBackground && bundlesToDownloadInBackground[0] == bundle)
        {
            return;
        }
        bundlesToDownloadInBackground.Remove(bundle);
        bundlesToDownloadInPriority.Insert(downloadingInPriority ? 1 : 0, bundle);
    }

    /// <summary>
    /// If the running entry is no longer in the list, Remove returns false and the list is left
    /// alone.
    /// </summary>
    private void KeepAtHead(List<AssetBundleDesc> list, AssetBundleDesc runningBundle)
    {
        if (runningBundle != null && list.Remove(runningBundle))
        {
            list.Insert(0, runningBundle);
        }
    }

	/// <summary>
	/// For example, with bundleVariants["terrain"] = "sd", "terrain.hd" becomes "terrain.sd" if the
	/// manifest lists "terrain.sd", and stays unchanged otherwise. A name with no '.' uses the
	/// whole name as its base.
	/// </summary>
	private string RemapVariantName(string assetBundleName)
	{
		string[] bundlesWithoutVariant = assetBundleName.Split('.');
		string variant;

		if (!bundleVariants.TryGetValue(bundlesWithoutVariant[0], out variant))
		{
			return assetBundleName;
		}

		string[] bundlesWithVariant = currentManifest.GetAllAssetBundlesWithVariant();
		string bundleWithVariant = bundlesWithoutVariant[0] + "." + variant;

		// If the dependency matches any of the bundle with variant, remap the name
		if (Array.IndexOf(bundlesWithVariant, bundleWithVariant) >= 0)
		{

			return bundleWithVariant;
		}

		return assetBundleName;
	}

    /// <summary>
    /// Reads the copy in persistentDataPath if there is one, otherwise the text asset under
    /// Resources "Data/". The content is returned only if it is non-empty and matches the expected
    /// MD5. On an empty hash or a mismatch, the value stored under fileName, which is where the
    /// expected hash is read from, is overwritten with "error" and null is returned.
    /// </summary>
    private string GetFileText(string fileName, string fileMD5)
    {
		if (string.IsNullOrEmpty(fileMD5))
		{
            SaveLoadManager.Instance.SetString(fileName, "error");
            return null;	
		}

        string fileContent;
        if (!File.Exists(Path.Combine(Application.persistentDataPath, fileName)))
        {
            TextAsset textAssetData = Resources.Load("Data/" + fileName, typeof(TextAsset)) as TextAsset;
            fileContent = textAssetData.text;
		}
        else
        {
			string filePath = Path.Combine(Application.persistentDataPath, fileName);
            fileContent = File.ReadAllText(filePath);
        }

        if (!string.IsNullOrEmpty(fileContent) && MD5Helper.VerifyMd5Hash(fileContent, fileMD5)) 
        {
            return fileContent;
        }
        Debug.LogError("invalid file MD5 " + MD5Helper.GetMd5Hash(fileContent));
        SaveLoadManager.Instance.SetString(fileName, "error");
        return null;
    }

	/// <summary>
	/// Works like GetFileText on bytes. When ignoreMD5 is true, both the empty-hash check and the
	/// hash check are skipped.
	/// </summary>
	private byte[] GetFileBytes(string fileName, string fileMD5, bool ignoreMD5)
    {
		if (string.IsNullOrEmpty(fileMD5) && !ignoreMD5)
		{
			SaveLoadManager.Instance.SetString(fileName, "error");
			return null;	
		}

        byte[] fileContent;
		if (!File.Exists(Path.Combine(Application.persistentDataPath, fileName)))
        {
			TextAsset textAssetData = Resources.Load("Data/" + fileName, typeof(TextAsset)) as TextAsset;
			fileContent = textAssetData.bytes;
        }
        else
        {
			string filePath = Path.Combine(Application.persistentDataPath, fileName);
			fileContent = File.ReadAllBytes(filePath);
        }

		if ((fileContent != null && MD5Helper.VerifyMd5HashForBytes(fileContent, fileMD5)) || ignoreMD5) 
        {
            return fileContent;
        }
		Debug.LogError("invalid file MD5 " + MD5Helper.GetMd5HashForBytes(fileContent) + " expected : " + fileMD5);
        SaveLoadManager.Instance.SetString(fileName, "error");
        return null;
    }

    private void LoadAssetBundleVersionsFile()
    {
        string fileName = "VersionsInfo";
        // The same key names the file and holds its expected MD5 in SaveLoadManager.
        string fileMd5 = SaveLoadManager.Instance.GetString(fileName, String.Empty);
        string versionsFile = GetFileText(fileName, fileMd5);
        if (!String.IsNullOrEmpty(versionsFile))
        {
            versionsInfo = ParseVersionsInfos(versionsFile);
			versionFileLoaded = true;
        }
    }

	/// <summary>
	/// Each line has the form name:version with spaces removed, so "ui : 12" becomes "ui:12" and
	/// gives ("ui", 12). A repeated name makes Add throw, and a non-numeric version makes
	/// Int32.Parse throw.
	/// </summary>
	private Dictionary<string, int> ParseVersionsInfos(string versionsFile)
    {
        Dictionary<string, int> versions = new Dictionary<string, int>();
		StringReader stringReader = new StringReader(versionsFile);
		string currentLine;
        do
        {
        	currentLine = stringReader.ReadLine();
        	if (currentLine != null)
        	{
        		// Parse the line
        		currentLine = currentLine.Replace(" ", String.Empty);
        		string[] bundleNameAndVersion = currentLine.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        		versions.Add(bundleNameAndVersion[0], Int32.Parse(bundleNameAndVersion[1]));
			}
        } while (currentLine != null);
		stringReader.Close();

		return versions;
	}

	private void LoadAssetBundleCRCFile()
	{
		// With the platform set in Awake, this is "crcAndroid".
		string fileName = "crc" + platform;
		string fileMd5 = SaveLoadManager.Instance.GetString(fileName, String.Empty);
		string crcFile = GetFileText(fileName, fileMd5);
		if (!String.IsNullOrEmpty(crcFile))
		{
			crcInfo = ParseCRCInfos(crcFile);
			crcFileLoaded = true;
		}
	}

	/// <summary>
	/// Uses the same name:value line format as the versions file, but parses the value as an
	/// unsigned CRC.
	/// </summary>
	private Dictionary<string, uint> ParseCRCInfos(string crcFile)
    {
        Dictionary<string, uint> crcs = new Dictionary<string, uint>();
		StringReader stringReader = new StringReader(crcFile);
		string currentLine;
        do
        {
        	currentLine = stringReader.ReadLine();
        	if (currentLine != null)
        	{
        		// Parse the line
        		currentLine = currentLine.Replace(" ", String.Empty);
        		string[] bundleNameAndVersion = currentLine.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        		crcs.Add(bundleNameAndVersion[0], UInt32.Parse(bundleNameAndVersion[1]));
			}
        } while (currentLine != null);
		stringReader.Close();

		return crcs;
	}

	private void LoadAssetBundleManifest()
    {
		string fileName = "AndroidDependencies";
		string fileMd5 = SaveLoadManager.Instance.GetString(fileName, String.Empty);

		byte[] bundleBytes = GetFileBytes(fileName, fileMd5, false);
		if (bundleBytes != null)
        {
			// The manifest comes from raw bytes checked against their stored MD5 in the same way
			// as the text files.
			AssetBundle manifestBundle = AssetBundle.CreateFromMemoryImmediate(bundleBytes);
			if (manifestBundle != null)
			{
				currentManifest = manifestBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
				// Unload(false) releases the container bundle while keeping the loaded manifest
				// object usable.
				manifestBundle.Unload(false);
				manifestFileLoaded = true;
			}
        }
    }
}

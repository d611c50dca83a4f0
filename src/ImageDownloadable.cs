/*
 * Downloads an image from a URL through DownloadManager, stores it in a file named by ImageId in
 * the temporary cache or persistent folder, and shows it on TargetImage. Until then, or on
 * failure, DefaultSprite is shown. SetDownload subscribes to the manager's completion event and
 * validates its input. It then loads the stored file straight away or starts a download.
 * OnDownloadComplete matches its own URL, unsubscribes, writes the bytes and calls LoadImage.
 * LoadImage marks StartedLoadImage and returns early while the object is inactive, and Update
 * retries it on later frames. The in-memory type never loads anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;

public class ImageDownloadable : MonoBehaviour
{
	public Image TargetImage;
	public Sprite DefaultSprite;
	public Sprite LoadingSprite;
	/// <summary>
	/// A sprite built here is named "DownloadedSprite". Only a sprite with that name is destroyed
	/// when it is replaced.
	/// </summary>
	public Sprite DownloadedSprite;

	public enum DownloadType
	{
		DownloadInMemoryCache = 1,
		DownloadInLocalCache = 2,
		DownloadOnPersistentStorage = 3,
	}

	public enum State
	{
		Inactive,
		Downloading,
		Downloaded,
		StartedLoadImage,
		LoadingImage,
		ImageLoaded,
		Failed,
	}

	public DownloadType Type = DownloadType.DownloadInLocalCache;

	public string ImageURL = System.String.Empty;
	public string ImageId = System.String.Empty;
	public bool LoadAsync;

	protected Coroutine loadingCoroutine;
	protected ResourceRequest request;
	protected WWW www;
	private State state;

	/// <summary>
	/// Keeps the completion handler from being added twice, and tells OnDestroy whether it must be
	/// removed.
	/// </summary>
	private bool downloadManagerEventRegistered;

	private void Start ()
	{
		if(TargetImage == null)
		{
			InitTargetImage();
		}
	}

	/// <summary>
	/// Falls back to the Image on the same object. Its current sprite becomes the default only if
	/// no default was set.
	/// </summary>
	private void InitTargetImage()
	{
		if (this != null && gameObject != null && TargetImage == null)
		{
			TargetImage = GetComponent<Image>();
		}

		if (TargetImage != null && DefaultSprite == null)
		{
			DefaultSprite = TargetImage.sprite;
		}
	}
	
	private void OnDestroy()
	{
		if (downloadManagerEventRegistered)
		{
			if (this != null && Singleton<DownloadManager>.Instance != null)
			{
				Singleton<DownloadManager>.Instance.OnDownloadCompleteEvent -= OnDownloadComplete;
				downloadManagerEventRegistered = false;
			}
		}
	}

	/// <summary>
	/// Retries a load that LoadImage put off because the object was inactive.
	/// </summary>
	void Update ()
	{
		if (state == State.StartedLoadImage)
		{
			LoadImage();
		}
	}

	public void SetDownload (string url, string idToStore)
	{
		if (!downloadManagerEventRegistered)
		{
			Singleton<DownloadManager>.Instance.OnDownloadCompleteEvent += OnDownloadComplete;
			downloadManagerEventRegistered = true;
		}

		if (TargetImage == null)
		{
			InitTargetImage();
		}
		
		ImageURL = url;
		ImageId = idToStore;

		// A rejected URL or an empty id clears both fields and goes Inactive, leaving the shown
		// sprite unchanged.
		if (!IsValidUrl(url) || System.String.IsNullOrEmpty(idToStore))
		{
			ImageURL = System.String.Empty;
			ImageId = System.String.Empty;
			state = State.Inactive;
			return;
		}

		switch(Type)
		{
			case DownloadType.DownloadInLocalCache:
			case DownloadType.DownloadOnPersistentStorage:
				if (ImageAlreadyDownloaded())
				{
					Debug.Log("ImageAlreadyDownloaded = " + url + " id = " + this.GetImagePath());
					state = State.Downloaded;
					LoadImage();
				}
				else
				{
					if (TargetImage != null)
					{
						// Restores the default before downloading, so the previous image is not
						// shown while the new one downloads.
						if (TargetImage.sprite != DefaultSprite)
						{
							TargetImage.sprite = DefaultSprite;
						}
					}

					Debug.Log("Download = " + url + " id = " + idToStore);
					// The result arrives through OnDownloadCompleteEvent, not through this call.
					DownloadManager.Download(url, null);
					state = State.Downloading;
				}
				break;
			default:
				{
					Debug.LogWarning("Download Type = " + Type + " not handled yet");
				}
				break;
		}
	}

	/// <summary>
	/// Rejects null or empty URLs, and URLs whose text after the last '.' is "gif" in any case,
	/// such as "a.GIF". A URL with no dot is compared as a whole.
	/// </summary>
	bool IsValidUrl(string url)
	{
		if (System.String.IsNullOrEmpty(url))
		{
			return false;
		}

		string[] urlSplitted = url.Split(new char[] { '.' });
		var compareProvider = System.StringComparer.OrdinalIgnoreCase;

		if (compareProvider.Compare(urlSplitted[urlSplitted.Length-1], "gif") == 0)
		{
			//gif is not supported
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns the chosen folder + "/" + ImageId, or null for the in-memory type.
	/// </summary>
	string GetImagePath()
	{
		string path = string.Empty;

		switch(Type)
		{
			case DownloadType.DownloadInLocalCache:
				{
					path = Application.temporaryCachePath;
					break;
				}
			case DownloadType.DownloadOnPersistentStorage:
				{
					path = Application.persistentDataPath;
					break;
				}
			case DownloadType.DownloadInMemoryCache:
				{
					return null;
				}
			default:
				{
					return null;
				}
		}

		string filePath = path + "/" + ImageId;
		return filePath;
	}

	bool ImageAlreadyDownloaded()
	{
		string path = this.GetImagePath();

		switch(Type)
		{
			case DownloadType.DownloadInLocalCache:
			case DownloadType.DownloadOnPersistentStorage:
				{
					return File.Exists(path);
				}
			case DownloadType.DownloadInMemoryCache:
				{
					return false;
				}
			default:
				{
					return false;
				}
		}
	}

	/// <summary>
	/// The event fires for every download, so only a completion whose URL matches this component's
	/// URL is handled.
	/// </summary>
	void OnDownloadComplete (DownloadManager.Downloadable downloaded)
	{
		Debug.Log("OnDownloadComplete = " + downloaded.url);

		if (!string.IsNullOrEmpty(ImageURL) && downloaded.url == ImageURL)
		{
			Singleton<DownloadManager>.Instance.OnDownloadCompleteEvent -= OnDownloadComplete;
			downloadManagerEventRegistered = false;
			string path = GetImagePath();

			switch(Type)
			{
				case DownloadType.DownloadInLocalCache:
					{
						// An existing file is kept rather than overwritten.
						if (!File.Exists(path))
						{
							File.WriteAllBytes(path, downloaded.wwwData.bytes);
							Debug.Log("Wrote file : " + path);
						}

						state = State.Downloaded;
						LoadImage();
						break;
					}
				case DownloadType.DownloadOnPersistentStorage:
					{
						if (!File.Exists(path))
						{
							File.WriteAllBytes(path, downloaded.wwwData.bytes);
							Debug.Log("Wrote file : " + path);
						}

						state = State.Downloaded;
						LoadImage();
						break;
					}
				case DownloadType.DownloadInMemoryCache:
					{
						break;
					}
				default:
					break;
			}
		}
	}

	/// <summary>
	/// The texture is destroyed along with the sprite because both were created by the loaders
	/// below.
	/// </summary>
	private void ReleaseDownloadedSprite()
	{
		if (DownloadedSprite != null && DownloadedSprite.name == "DownloadedSprite")
		{
			Destroy(DownloadedSprite.texture);
			Destroy(DownloadedSprite);
			DownloadedSprite = null;
		}
	}

	protected IEnumerator LoadTextureFromFileAsync()
	{
		switch(Type)
		{
			case DownloadType.DownloadInLocalCache:
			case DownloadType.DownloadOnPersistentStorage:
				string dataPath = GetImagePath();
			    if (File.Exists(dataPath))
			    {
			        string texturePath = "file://" + dataPath;
			        www = new WWW(texturePath);
					www.threadPriority = ThreadPriority.Normal;

					Debug.LogError("Load Async image : " + texturePath);
			 		yield return www;

					try
					{
						Texture2D myImage = www.texture;

						// An 8×8 result is treated as a decode failure, so a real 8×8 image is
						// also rejected.
						if (myImage.width == 8 && myImage.height == 8)
						{
							Destroy(myImage);
							TargetImage.sprite = DefaultSprite;
							Debug.LogError("Image loading failed cause invalid format");
							state = State.Failed;
						}
						else
						{
							ReleaseDownloadedSprite();
							DownloadedSprite = Sprite.Create(myImage, new Rect(0, 0, myImage.width, myImage.height), new Vector2(0.5f, 0.5f));
							DownloadedSprite.name = "DownloadedSprite";
							TargetImage.sprite = DownloadedSprite;
							state = State.ImageLoaded;
						}
					}
					catch
					{
						// Only persistent storage deletes its file after an exception. A temporary
						// cache file is kept.
						if (Type == DownloadType.DownloadOnPersistentStorage)
						{
							File.Delete(dataPath);
						}
						
						TargetImage.sprite = DefaultSprite;
						state = State.Failed;
					}
				}
				break;
			case DownloadType.DownloadInMemoryCache:
				{
					break;
				}
		}
	}

	/// <summary>
	/// Synchronous version: it reads the bytes and decodes them into a clamped RGBA32 texture. The
	/// texture stays 8×8 when decoding does not resize it, which the size check below catches.
	/// </summary>
	protected void LoadTextureFromFile()
	{
		switch(Type)
		{
			case DownloadType.DownloadInLocalCache:
			case DownloadType.DownloadOnPersistentStorage:
				{
					string dataPath = GetImagePath();
				    if (File.Exists(dataPath))
				    {
						byte[] imageBytes = File.ReadAllBytes(dataPath);

						try
						{
							Texture2D myImage = new Texture2D(8, 8, TextureFormat.RGBA32, false);
							myImage.wrapMode = TextureWrapMode.Clamp;
							myImage.LoadImage(imageBytes);

							if (myImage.width == 8 && myImage.height == 8)
							{
								if (Type == DownloadType.DownloadOnPersistentStorage)
								{
									File.Delete(dataPath);
								}

								Destroy(myImage);
								TargetImage.sprite = DefaultSprite;
								Debug.LogError("Image loading failed cause invalid format");
								state = State.Failed;
							}
							else
							{
								ReleaseDownloadedSprite();
								DownloadedSprite =  Sprite.Create(myImage, new Rect(0, 0, myImage.width, myImage.height), new Vector2(0.5f, 0.5f));
								DownloadedSprite.name = "DownloadedSprite";
								TargetImage.sprite = DownloadedSprite;								
								state = State.ImageLoaded;
							}


						}
						catch
						{
							Debug.LogError("Image loading failed exception caught");
							
							if (Type == DownloadType.DownloadOnPersistentStorage)
							{
								Debug.LogError("Image loading failed delete image");
							}
							
							TargetImage.sprite = DefaultSprite;
							state = State.Failed;
						}
				    }
				}
				break;
			case DownloadType.DownloadInMemoryCache:
				{
					break;
				}
			default:
				break;
		}
	}

	#region public method
	public void LoadImage()
	{
		if (this == null || gameObject == null)
		{
			return;
		}

		// The state is set before the activity check, so an inactive object keeps StartedLoadImage
		// and Update runs this again once the object is active.
		state = State.StartedLoadImage;

		if (this != null && gameObject != null && gameObject.activeInHierarchy == false)
		{
			return;
		}

		if (!System.String.IsNullOrEmpty(ImageId))
		{
		    switch(Type)
			{
				case DownloadType.DownloadInLocalCache:
				case DownloadType.DownloadOnPersistentStorage:
					{
						if (LoadAsync)
						{
							// Stops an earlier async load and releases its WWW before starting the
							// new coroutine.
							if (loadingCoroutine != null)
							{
								StopCoroutine(loadingCoroutine);

								if (request != null)
								{
									request.priority = 0;
									request = null;
								}

								if (www != null)
								{
									www.threadPriority = ThreadPriority.Low;
									www.Dispose();
									www = null;
								}

								Resources.UnloadUnusedAssets();
							}

							state = State.LoadingImage;
							loadingCoroutine = StartCoroutine(LoadTextureFromFileAsync());
						}
						else
						{
							state = State.LoadingImage;
							LoadTextureFromFile();
						}
					}
					break;
				case DownloadType.DownloadInMemoryCache:
					{
						break;
					}
				default:
					break;
			}
		}
	}
	#endregion
}

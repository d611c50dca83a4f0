using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Downloads files one at a time, in the order asked, through WWW. Each finished download is handed
/// to the callback given with it and to every listener of OnDownloadCompleteEvent, which check the
/// url to find their own. A failed download is logged and handed to no one.
/// </summary>
public class DownloadManager : Singleton<DownloadManager>
{
	public class Downloadable
	{
		public string url;
		public WWW wwwData;
		public Action<Downloadable> callback;
	}

	public delegate void DownloadCompleteEventHandler(Downloadable downloaded);
	public event DownloadCompleteEventHandler OnDownloadCompleteEvent;

	private Queue<Downloadable> queue = new Queue<Downloadable>();
	private bool initialized;

	/// <summary>
	/// Starts the download loop once; downloads asked for before it only wait in the queue.
	/// </summary>
	public void Init()
	{
		if (!initialized)
		{
			initialized = true;
			StartCoroutine(Download_Coroutine());
		}
	}

	public static void Download(string url, Action<Downloadable> callback)
	{
		Downloadable downloadable = new Downloadable();
		downloadable.url = url;
		downloadable.callback = callback;
		Instance.queue.Enqueue(downloadable);
	}

	private IEnumerator Download_Coroutine()
	{
		while (true)
		{
			if (queue.Count == 0)
			{
				yield return null;
				continue;
			}

			Downloadable downloadable = queue.Dequeue();
			downloadable.wwwData = new WWW(downloadable.url);
			yield return downloadable.wwwData;

			if (!string.IsNullOrEmpty(downloadable.wwwData.error))
			{
				Debug.LogWarning("Download failed : " + downloadable.url + " error : " + downloadable.wwwData.error);
				continue;
			}

			if (downloadable.callback != null)
			{
				downloadable.callback(downloadable);
			}
			if (OnDownloadCompleteEvent != null)
			{
				OnDownloadCompleteEvent(downloadable);
			}
		}
	}
}

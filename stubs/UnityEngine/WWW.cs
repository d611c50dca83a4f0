// Stand-in for Unity's WWW: a GET over HttpClient (http/https) or a file read (file://), finished on the
// main loop: the result is handed over through EngineLoop.Post at the start of a frame, and an HTTP
// request in flight holds EngineLoop.BeginExternal/EndExternal so frames wait for it. A coroutine that
// yields a WWW resumes once isDone. No POST forms, no headers, no download cache, no asset bundles
// (assetBundle is null: no bundle format is read).
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		byte[] data = new byte[0];
		Texture2D textureValue;
		bool disposed;

		public bool isDone { get; private set; }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get; private set; }
		public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

		public WWW(string url)
		{
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				ReadFile(url.Substring("file://".Length));
			else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				Download(url);
			else
				EngineLoop.Post(() => Deliver(null, "<url> malformed: " + url));
		}

		/// <summary>No download cache: always downloads.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }

		void ReadFile(string path)
		{
			byte[] bytes = null;
			string failure = null;
			try
			{
				bytes = File.ReadAllBytes(Uri.UnescapeDataString(path));
			}
			catch (Exception e)
			{
				failure = "Couldn't open file " + path + ": " + e.Message;
			}
			EngineLoop.Post(() => Deliver(bytes, failure));
		}

		void Download(string url)
		{
			EngineLoop.BeginExternal();
			client.GetAsync(url, cancel.Token).ContinueWith(async task =>
			{
				byte[] bytes = null;
				string failure = null;
				try
				{
					HttpResponseMessage response = task.Result;
					bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e)
				{
					Exception inner = e is AggregateException && e.InnerException != null ? e.InnerException : e;
					failure = inner.Message;
				}
				EngineLoop.Post(() => Deliver(bytes, failure));
				EngineLoop.EndExternal();
			});
		}

		void Deliver(byte[] bytes, string failure)
		{
			if (disposed)
				return;
			data = bytes ?? new byte[0];
			error = failure;
			isDone = true;
		}

		public byte[] bytes { get { return data; } }

		/// <summary>A texture of the downloaded image's size; 8x8 when the data is not a PNG or JPEG, as in Unity.</summary>
		public Texture2D texture
		{
			get
			{
				if (textureValue == null)
				{
					textureValue = new Texture2D(8, 8, TextureFormat.RGBA32, false);
					textureValue.LoadImage(data);
				}
				return textureValue;
			}
		}

		public AssetBundle assetBundle { get { return null; } }

		public void Dispose()
		{
			disposed = true;
			cancel.Cancel();
		}
	}
}

// Stand-in for BestHTTP's HTTPManager: holds the global proxy and the one HttpClient that the stand-in's
// requests share. No connection pool settings, caching or cookies beyond what HttpClient does.
using System;
using System.Net;
using System.Net.Http;

namespace BestHTTP
{
	public static class HTTPManager
	{
		/// <summary>
		/// Requests sent after this is set go through the proxy; null sends them directly.
		/// </summary>
		public static HTTPProxy Proxy { get; set; }

		private static HttpClient client;
		private static HTTPProxy clientProxy;
		private static readonly object clientLock = new object();

		/// <summary>
		/// The client is rebuilt when the proxy changes. Requests that get no answer within 20 seconds fail.
		/// </summary>
		internal static HttpClient Client
		{
			get
			{
				lock (clientLock)
				{
					if (client == null || clientProxy != Proxy)
					{
						HttpClientHandler handler = new HttpClientHandler();
						handler.UseProxy = Proxy != null;
						if (Proxy != null) handler.Proxy = new WebProxy(Proxy.Address);
						client = new HttpClient(handler);
						client.Timeout = TimeSpan.FromSeconds(20);
						clientProxy = Proxy;
					}
					return client;
				}
			}
		}
	}
}

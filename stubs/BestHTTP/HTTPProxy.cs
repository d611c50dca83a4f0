// Stand-in for BestHTTP's HTTPProxy: the address of an HTTP proxy that every request goes through once it is
// set as HTTPManager.Proxy. No proxy authentication and no per-request proxies.
using System;

namespace BestHTTP
{
	public class HTTPProxy
	{
		public HTTPProxy(Uri address)
		{
			Address = address;
		}

		public Uri Address { get; private set; }
	}
}

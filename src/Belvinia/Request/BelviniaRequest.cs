using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;

namespace Belvinia.Request
{
	/// <summary>
	/// IRequest over a BestHTTP request. The callback runs on the main loop with the response when the server
	/// answered (any status), with null when no answer came; it does not run for an aborted request.
	/// </summary>
	public class BelviniaRequest : IRequest
	{
		private readonly HTTPRequest request;
		private bool finished;

		public BelviniaRequest(Uri uri, HTTPMethods method, HeaderCollection headers, string body, Action<BelviniaRequest, IResponse> callback)
		{
			request = new HTTPRequest(uri, method, delegate(HTTPRequest httpRequest, HTTPResponse httpResponse)
			{
				if (finished) return;
				finished = true;
				callback(this, httpResponse != null ? new BelviniaResponse(httpResponse) : null);
			});
			foreach (KeyValuePair<string, string> header in headers)
			{
				request.SetHeader(header.Key, header.Value);
			}
			if (body != null) request.RawData = Encoding.UTF8.GetBytes(body);
		}

		public bool IsFinished { get { return finished; } }

		public void Send()
		{
			request.Send();
		}

		public void Abort()
		{
			if (finished) return;
			finished = true;
			request.Abort();
		}
	}
}

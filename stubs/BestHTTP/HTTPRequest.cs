// Stand-in for BestHTTP's HTTPRequest: sends a real HTTP request with HttpClient and hands the answer to its
// callback on the engine's main loop (UnityEngine.EngineLoop.Post), as BestHTTP does in Unity, never on another
// thread. While it is in flight it counts as an external operation of the loop. It does not retry, stream,
// report progress, send forms or cache.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public class HTTPRequest
	{
		private readonly Uri uri;
		private readonly HTTPMethods method;
		private readonly Action<HTTPRequest, HTTPResponse> callback;
		private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
		private bool inFlight;
		private bool aborted;

		public HTTPRequest(Uri uri, HTTPMethods methodType, Action<HTTPRequest, HTTPResponse> callback)
		{
			this.uri = uri;
			method = methodType;
			this.callback = callback;
		}

		/// <summary>
		/// The body sent with the request, if any (also allowed on GET and DELETE).
		/// </summary>
		public byte[] RawData { get; set; }

		public void SetHeader(string name, string value)
		{
			headers[name] = value;
		}

		/// <summary>
		/// Starts the request. The callback runs once, on the main loop: with the response when an answer came
		/// (whatever its status), with null otherwise (no answer, or aborted).
		/// </summary>
		public HTTPRequest Send()
		{
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
			if (RawData != null) message.Content = new ByteArrayContent(RawData);
			foreach (KeyValuePair<string, string> header in headers)
			{
				if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
				{
					if (message.Content != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
				}
				else
				{
					message.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			inFlight = true;
			EngineLoop.BeginExternal();
			Task.Run(() => run(message));
			return this;
		}

		/// <summary>
		/// Cancels a request in flight; its callback then gets a null response.
		/// </summary>
		public void Abort()
		{
			if (!inFlight) return;
			aborted = true;
			cancellation.Cancel();
		}

		private async Task run(HttpRequestMessage message)
		{
			HTTPResponse response = null;
			try
			{
				// As over a real network, no answer comes back within the millisecond the request left: the game
				// draws its idempotency keys from the clock's milliseconds (BelviniaManager.GetIdemPotency).
				await Task.Delay(1);
				using (HttpResponseMessage answer = await HTTPManager.Client.SendAsync(message, cancellation.Token))
				{
					byte[] data = await answer.Content.ReadAsByteArrayAsync();
					response = new HTTPResponse((int)answer.StatusCode, data);
				}
			}
			catch (Exception)
			{
				// No answer (refused connection, unknown host, timeout, abort): the callback gets null.
			}
			finally
			{
				message.Dispose();
				EngineLoop.Post(() => finish(response));
				EngineLoop.EndExternal();
			}
		}

		private void finish(HTTPResponse response)
		{
			inFlight = false;
			if (callback != null) callback(this, aborted ? null : response);
		}
	}
}

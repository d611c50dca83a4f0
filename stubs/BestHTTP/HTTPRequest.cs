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
		private readonly Action<HTTPRequest, HTTPResponse> callback;
		private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

		public HTTPRequest(Uri uri, HTTPMethods methodType, Action<HTTPRequest, HTTPResponse> callback)
		{
			Uri = uri;
			MethodType = methodType;
			this.callback = callback;
			State = HTTPRequestStates.Initial;
		}

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; private set; }

		/// <summary>
		/// The body sent with the request, if any (also allowed on GET and DELETE).
		/// </summary>
		public byte[] RawData { get; set; }

		public HTTPRequestStates State { get; private set; }
		public HTTPResponse Response { get; private set; }

		/// <summary>
		/// Why no answer came, when State is Error.
		/// </summary>
		public Exception Exception { get; private set; }

		public void SetHeader(string name, string value)
		{
			headers[name] = value;
		}

		/// <summary>
		/// Starts the request. The callback runs once, on the main loop: with the response when an answer came
		/// (State Finished, whatever its status), with null otherwise (State Error or Aborted).
		/// </summary>
		public HTTPRequest Send()
		{
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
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
			State = HTTPRequestStates.Processing;
			EngineLoop.BeginExternal();
			Task.Run(() => run(message));
			return this;
		}

		/// <summary>
		/// Cancels the request; its callback then gets a null response with State Aborted.
		/// </summary>
		public void Abort()
		{
			if (State != HTTPRequestStates.Processing) return;
			State = HTTPRequestStates.Aborted;
			cancellation.Cancel();
		}

		private async Task run(HttpRequestMessage message)
		{
			HTTPResponse response = null;
			Exception error = null;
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
			catch (Exception e)
			{
				error = e;
			}
			finally
			{
				message.Dispose();
				EngineLoop.Post(() => finish(response, error));
				EngineLoop.EndExternal();
			}
		}

		private void finish(HTTPResponse response, Exception error)
		{
			if (State != HTTPRequestStates.Aborted)
			{
				Response = response;
				Exception = error;
				State = response != null ? HTTPRequestStates.Finished : HTTPRequestStates.Error;
			}
			if (callback != null) callback(this, Response);
		}
	}
}

/*
 * Wraps a BestHTTP response so services read the status, success flag, raw bytes and body text
 * through IResponse; every property reads straight from the wrapped response.
 */
using BestHTTP;

namespace Belvinia.Request
{
	/// <summary>
	/// IResponse over a BestHTTP response.
	/// </summary>
	public class BelviniaResponse : IResponse
	{
		private readonly HTTPResponse response;

		public BelviniaResponse(HTTPResponse response)
		{
			this.response = response;
		}

		public int StatusCode { get { return response.StatusCode; } }
		public bool IsSuccess { get { return response.IsSuccess; } }
		public byte[] Data { get { return response.Data; } }
		public string BodyAsText { get { return response.DataAsText; } }
	}
}

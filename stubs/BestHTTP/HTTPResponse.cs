// Stand-in for BestHTTP's HTTPResponse: the status code and the body of an answer. No headers, streaming
// or caching.
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		public HTTPResponse(int statusCode, byte[] data)
		{
			StatusCode = statusCode;
			Data = data;
		}

		public int StatusCode { get; private set; }

		/// <summary>
		/// True for the 2xx statuses.
		/// </summary>
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }

		public byte[] Data { get; private set; }

		public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
	}
}

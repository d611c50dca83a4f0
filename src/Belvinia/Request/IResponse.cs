namespace Belvinia.Request
{
	/// <summary>
	/// The server's answer to a request.
	/// </summary>
	public interface IResponse
	{
		int StatusCode { get; }

		/// <summary>
		/// True for the 2xx statuses.
		/// </summary>
		bool IsSuccess { get; }

		byte[] Data { get; }
		string BodyAsText { get; }
	}
}

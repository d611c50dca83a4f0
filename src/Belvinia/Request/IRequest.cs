namespace Belvinia.Request
{
	/// <summary>
	/// A request the SDK sent to the server.
	/// </summary>
	public interface IRequest
	{
		/// <summary>
		/// True once the answer (or the failure) was handled, or the request aborted.
		/// </summary>
		bool IsFinished { get; }

		/// <summary>
		/// Stops the request; none of its callbacks run afterwards.
		/// </summary>
		void Abort();
	}
}

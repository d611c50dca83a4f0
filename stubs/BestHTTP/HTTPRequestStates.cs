// Stand-in for BestHTTP's HTTPRequestStates: where a request of the stand-in stands. Error covers every
// failure to get an answer (refused connection, unknown host, timeout).
namespace BestHTTP
{
	public enum HTTPRequestStates
	{
		Initial,
		Processing,
		Finished,
		Error,
		Aborted
	}
}

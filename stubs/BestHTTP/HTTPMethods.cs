// Stand-in for BestHTTP's HTTPMethods (the BestHTTP plugin is not here): the HTTP verbs the Belvinia SDK
// sends. Only these four; no Head, Patch or Merge.
namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post,
		Put,
		Delete
	}
}

namespace Belvinia
{
	/// <summary>
	/// The server instances the SDK can talk to; Settings keeps a base URI and an application id for each.
	/// </summary>
	public enum ServerInstanceTypes
	{
		test,
		staging,
		production
	}
}

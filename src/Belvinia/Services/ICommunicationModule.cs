namespace Belvinia.Services
{
	/// <summary>
	/// Marks the services that reach players by push messages.
	/// </summary>
	public interface ICommunicationModule
	{
	}
}

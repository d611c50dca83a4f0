using Belvinia.Entities;

namespace Belvinia
{
	/// <summary>
	/// Builds the push settings that a topic subscription carries.
	/// </summary>
	public static class PushHelpers
	{
		/// <summary>
		/// Settings of an Android device registered with Google Cloud Messaging.
		/// </summary>
		public static PushSettings CreateGCMSettings(string senderId, string registrationId)
		{
			PushSettings settings = new PushSettings();
			settings["os"] = "android";
			settings["service"] = "gcm";
			settings["sender_id"] = senderId;
			settings["registration_id"] = registrationId;
			return settings;
		}
	}
}

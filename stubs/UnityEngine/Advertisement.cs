// Stand-in for the Unity Ads SDK's Advertisement (UnityEngine.Advertisements): the SDK answers as
// supported, but no ad is ever ready, so Show() shows nothing and no ad is ever showing.
namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static bool isSupported
		{
			get { return true; }
		}

		public static bool allowPrecache { get; set; }

		public static bool isShowing
		{
			get { return false; }
		}

		public static void Initialize(string appId, bool testMode)
		{
		}

		public static bool isReady(string zoneId)
		{
			return false;
		}

		public static void Show(string zoneId)
		{
		}
	}
}

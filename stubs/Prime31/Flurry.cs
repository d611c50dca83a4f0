// Stand-in for Prime31's Flurry plugin for Android (FlurryAnalytics, FlurryAds and their event managers),
// as FlurryAndroidAdsProvider calls it. There is no ad network or analytics service here: no ad is ever
// available, so fetchAdsForSpace and checkIfAdIsAvailable answer adNotAvailableForSpaceEvent on the engine
// loop (EngineLoop.Post), displayAd shows nothing and onAdClosedEvent never fires. No session is sent.
using System;
using UnityEngine;

namespace Prime31
{
	public enum FlurryAdPlacement
	{
		TypeBanner,
		TypeInterstitial,
	}

	public static class FlurryAnalytics
	{
		public static void startSession(string apiKey, bool enableCrashReporting)
		{
		}
	}

	public static class FlurryAndroidManager
	{
		public static event Action<string> adAvailableForSpaceEvent;
		public static event Action<string> adNotAvailableForSpaceEvent;
		public static event Action<string> onAdClosedEvent;

		internal static void RaiseAdNotAvailable(string adSpace)
		{
			if (adNotAvailableForSpaceEvent != null)
				adNotAvailableForSpaceEvent(adSpace);
		}
	}

	public static class FlurryAds
	{
		public static void enableAds(bool enableTestAds)
		{
		}

		public static void fetchAdsForSpace(string adSpace, FlurryAdPlacement adSize)
		{
			EngineLoop.Post(() => FlurryAndroidManager.RaiseAdNotAvailable(adSpace));
		}

		public static void checkIfAdIsAvailable(string adSpace, FlurryAdPlacement adSize, int timeout)
		{
			EngineLoop.Post(() => FlurryAndroidManager.RaiseAdNotAvailable(adSpace));
		}

		public static void displayAd(string adSpace, FlurryAdPlacement adSize, int timeout)
		{
		}

		public static void removeAd(string adSpace)
		{
		}
	}
}

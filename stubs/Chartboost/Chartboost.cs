// Stand-in for the Chartboost SDK (ChartboostSDK.Chartboost, CBLocation), as ChartboostAdsProvider calls
// it. There is no ad network here: caching finds no ad, hasInterstitial is always false, showInterstitial
// shows nothing, and didCloseInterstitial never fires.
using System;

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");
		public static readonly CBLocation GameOver = new CBLocation("Game Over");

		readonly string name;

		CBLocation(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	public static class Chartboost
	{
		public static event Action<CBLocation> didCloseInterstitial;

		public static void cacheInterstitial(CBLocation location)
		{
		}

		public static bool hasInterstitial(CBLocation location)
		{
			return false;
		}

		public static void showInterstitial(CBLocation location)
		{
		}
	}
}

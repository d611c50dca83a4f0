/*
 * Serves Flurry banner and interstitial ads on Android through the Prime31 plugin. Start can start
 * a Flurry session, then enables ads and prefetches the banner space and each listed interstitial
 * space; any closed ad triggers a re-fetch of its space. ShowInterstitial asks Flurry whether the
 * placement's space has an ad and waits for an availability event or a timeout. It displays the ad
 * on success and fetches that space again either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;

public class FlurryAndroidAdsProvider : AbstractAdsProvider
{
    public bool enableTestAds = false;
    public string apiKey;
    public bool shouldInitializeFlurry = true;
    public string bannerAdSpace = "POPUP_BANNER_ANDROID";
    public List<string> LAdSpaces = new List<string>();
    private Dictionary<string, bool> adSpacesAvailibility = new Dictionary<string, bool>();
    /// <summary>
    /// Milliseconds: passed to Flurry as-is and converted to seconds for the frame-time wait in
    /// ShowInterstitial.
    /// </summary>
    public int flurryAdsTimeout = 2000;

    void Start()
    {
		if(shouldInitializeFlurry)
		{
			FlurryAnalytics.startSession(apiKey, false);
		}
        FlurryAndroidManager.onAdClosedEvent +=    DismissedAd;
        FlurryAds.enableAds(enableTestAds);

        // banner
        FlurryAds.fetchAdsForSpace(bannerAdSpace, FlurryAdPlacement.TypeBanner);

        // all interstitials
        foreach (var space in LAdSpaces)
        {
            FlurryAds.fetchAdsForSpace(space, FlurryAdPlacement.TypeInterstitial);
        }
	}

    /// <summary>
    /// Every space other than the banner space is re-fetched as an interstitial, including spaces
    /// not listed in LAdSpaces.
    /// </summary>
    private void DismissedAd(string adSpace)
    { 
        if (adSpace == bannerAdSpace)
        { 
            FlurryAds.fetchAdsForSpace(adSpace, FlurryAdPlacement.TypeBanner);
        }
        else
        {
            FlurryAds.fetchAdsForSpace(adSpace, FlurryAdPlacement.TypeInterstitial);
        }
    }

    public override IEnumerator ShowBanner()
    {

        // Displays whatever banner is loaded and immediately requests the next one; success is
        // left unchanged.
        FlurryAds.displayAd(bannerAdSpace, FlurryAdPlacement.TypeBanner, flurryAdsTimeout);
        FlurryAds.fetchAdsForSpace(bannerAdSpace, FlurryAdPlacement.TypeBanner);

        yield return null;
    }

    public override void HideBanner()
    {
        FlurryAds.removeAd(bannerAdSpace);
    }

    public override IEnumerator ShowInterstitial(AdsManager.AdPlacements PlacementID)
    {
        var adSpace = GetAdSpaceFromPlacement(PlacementID);

        if (adSpace == null)
        {
            success = false;
            UnityEngine.Debug.Log("FlurryAndroidAdsProvider::ShowInterstitial unknown placementID " + PlacementID);
            yield break;
        }

        // Both handlers ignore events for other spaces, so a check running for a different space
        // cannot end this wait.
        bool checkFinished = false;
        Action<string> successHandler = delegate(string foundAdSpace) { 

			UnityEngine.Debug.LogWarning("SUCCESS KURWA!");
            if (foundAdSpace == adSpace)
            {
                checkFinished = true;
                success = true;
            }
        };
        FlurryAndroidManager.adAvailableForSpaceEvent += successHandler;

        Action<string> failureHandler = delegate(string missingAdSpace)
        { 
			UnityEngine.Debug.LogWarning("FAILURE KURWA!");
            if (missingAdSpace == adSpace)
            {
                checkFinished = true;
                success = false;
            }
        };
        FlurryAndroidManager.adNotAvailableForSpaceEvent += failureHandler;

        FlurryAds.checkIfAdIsAvailable(adSpace, FlurryAdPlacement.TypeInterstitial, flurryAdsTimeout);

        var timer = 0f;
        while (!checkFinished)
        {
            timer += UnityEngine.Time.deltaTime;
            // With the default of 2000, the loop gives up once more than 2 seconds of frame time
            // have passed and reports failure.
            if (timer > flurryAdsTimeout * 0.001f)
            {
                success = false;
                break;
            }
            yield return null;
        }

        // The handlers are removed on both the answered and the timed-out path, so later
        // availability events no longer reach success through them.
        FlurryAndroidManager.adNotAvailableForSpaceEvent -= failureHandler;
        FlurryAndroidManager.adAvailableForSpaceEvent -= successHandler;

        if (success)
        {
            FlurryAds.displayAd(adSpace, FlurryAdPlacement.TypeInterstitial, flurryAdsTimeout);
        }

        // re-fetch
        FlurryAds.fetchAdsForSpace(adSpace, FlurryAdPlacement.TypeInterstitial);
    }

    private string GetAdSpaceFromPlacement(AdsManager.AdPlacements PlacementID)
    {
        switch (PlacementID)
        {
            
            // Every placement, known or not, resolves to the same end-of-game ad space.
            case AdsManager.AdPlacements.EndOfGame:
            default:
                return "END_OF_GAME_ANDROID";
            
        }
    }
}

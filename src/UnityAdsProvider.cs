/*
 * Shows Unity Ads interstitials. Awake initializes the SDK with precaching when the platform is
 * supported. ShowInterstitial shows the placement only if the platform is supported and the ad is
 * ready, and records the outcome in success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Advertisements;


public class UnityAdsProvider : AbstractAdsProvider
{
    public string IPhoneAppID;
    public string AndroidAppID;
    private string AppID;
    public bool isTestMode;

    void  Awake()
    {
        AppID = AndroidAppID;
        
        if (Advertisement.isSupported)
        {
            Advertisement.allowPrecache = true;
            Advertisement.Initialize(AppID, isTestMode);
            
        }
        else
        {
            Debug.Log("Unity ads: platform not supported");
        }
        
    }

    public override IEnumerator ShowInterstitial(AdsManager.AdPlacements PlacementID)
    {
        var placementName = GetPlacementName(PlacementID);
        // Checking isSupported first keeps isReady from being called when Awake skipped
        // initialization.
        success = Advertisement.isSupported && Advertisement.isReady(placementName);
        if (success)
            Advertisement.Show(placementName);
        yield return null;
    }

    string GetPlacementName(AdsManager.AdPlacements PlacementID)
    {
        // All placements share one placement name.
        switch (PlacementID)
        {
            default:
                return "343561429874009";
        }
    }
} 

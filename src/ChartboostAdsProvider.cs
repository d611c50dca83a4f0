/*
 * Shows Chartboost interstitials for game placements. Start spawns the configured prefab,
 * subscribes a handler that re-caches each interstitial after it closes, and caches the listed
 * placements. ShowInterstitial then displays a location only when one is already cached, and sets
 * success to match.
 */
using System.Collections;
using System.Collections.Generic;
using ChartboostSDK;
using UnityEngine;


public class ChartboostAdsProvider : AbstractAdsProvider
{
    public GameObject ChartboostPrefab;
    public List<AdsManager.AdPlacements> LInterstitialsToCacheAtStart = new List<AdsManager.AdPlacements>();

    // Use this for initialization
    void  Start()
    {
        // Without the prefab, Start returns before caching anything or subscribing the close
        // handler.
        if (ChartboostPrefab == null)
        {
            Debug.Log("ChartboostPrefab not set!");
            return;
        }
        var chartboost = Instantiate(ChartboostPrefab) as GameObject;

        // Re-cache an interstitial once it has been closed
        Chartboost.didCloseInterstitial += (delegate(CBLocation obj)
        {
            Chartboost.cacheInterstitial(obj);
        });
        foreach (var placement in LInterstitialsToCacheAtStart)
        {
            Chartboost.cacheInterstitial(GetLocationByPlacement(placement));
        }
    }

    public override IEnumerator ShowInterstitial(AdsManager.AdPlacements PlacementID)
    {
        var location = GetLocationByPlacement(PlacementID);
        success = Chartboost.hasInterstitial(location);
        if (success)
        {
            Chartboost.showInterstitial(location);
        }

        yield return null;
    }

    /// <summary>
    /// Only EndOfGame maps to GameOver; every other placement uses the Default location.
    /// </summary>
    private CBLocation GetLocationByPlacement(AdsManager.AdPlacements placement)
    {
        switch (placement)
        {
            case AdsManager.AdPlacements.EndOfGame:
                return CBLocation.GameOver;
            default:
                return CBLocation.Default;
        }
    }
} 

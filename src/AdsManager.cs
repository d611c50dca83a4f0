/*
 * Shows banner and interstitial ads through the ad provider components attached to the same
 * GameObject. Each show call tries the providers that support that ad type, one at a time and in
 * component order, and stops at the first one whose success flag is set after its coroutine ends.
 * Init must run first; until it does, every public call logs a warning and returns. Both show
 * calls do nothing while WebViewManager has a live WebViewGo, and only one interstitial sequence
 * can run at a time.
 */
using System.Collections;
using UnityEngine;


public class AdsManager : Singleton<AdsManager>
{
    public enum AdPlacements
    {
        EndOfGame,
    }

    AbstractAdsProvider[] AdsProviders;
    Coroutine showInterstitialCoroutine;

    public void Init()
    {
        // The order GetComponents returns is the fallback order that both show coroutines use.
        AdsProviders = GetComponents<AbstractAdsProvider>();
    }

    public void ShowBanner()
    {
        if (AdsProviders == null)
        {
            Debug.LogWarning("ShowBanner: Ads manager uninitialized!");
            return;
        }
	    if (Singleton<WebViewManager>.Instance.WebViewGo != null)
        {
            return;
        }
        StartCoroutine(ShowBanner_Coroutine());
    }

    IEnumerator ShowBanner_Coroutine()
    {
        foreach (var provider in AdsProviders)
        {
            if (provider.SupportsBanners)
            {
                // Waiting on the provider's own coroutine means success is read only after it has
                // finished, so a provider that fails hands over to the next supporting one.
                yield return StartCoroutine(provider.ShowBanner());
				if (provider.success)
				{
                    break;
				}
            }
        }
	}

    public void HideBanner()
    {
        if (AdsProviders == null)
        {
            Debug.LogWarning("HideBanner: Ads manager uninitialized!");
            return;
        }
        foreach (var provider in AdsProviders)
        {
            provider.HideBanner();
        }
	}

    public void ShowInterstitial(AdPlacements placement) 
    {
        if (AdsProviders == null)
        {
            Debug.LogWarning("ShowInterstitial: Ads manager uninitialized!");
            return;
        }
        if (Singleton<WebViewManager>.Instance.WebViewGo != null)
        {
            return;
        }
        // A request made while an interstitial sequence is still running is dropped, not queued.
        if (showInterstitialCoroutine == null)
        {
            showInterstitialCoroutine = StartCoroutine(ShowInterstitial_Coroutine(placement));
        }
    }

    IEnumerator ShowInterstitial_Coroutine(AdPlacements placement)
    {
        foreach (AbstractAdsProvider provider in AdsProviders)
        {
            if (provider.SupportsInterstitials)
            {
                Debug.Log("AdsManager:Interstitial provider has interstitial: " + provider.GetType().ToString());
                yield return StartCoroutine(provider.ShowInterstitial(placement));
                if (provider.success)
                {
                    break;
                }
            }
        }
        // Clearing the handle at the end is what lets the next ShowInterstitial start a new
        // sequence.
        showInterstitialCoroutine = null;
    }
}

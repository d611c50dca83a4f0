/*
 * Base MonoBehaviour for ad providers: subclasses override the show coroutines and HideBanner, and
 * the default coroutines report that no ad was shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractAdsProvider : MonoBehaviour
{
    public bool SupportsBanners = true;
    public bool SupportsInterstitials = true;
    
    
    /// <summary>
    /// Callers read this after a show coroutine finishes to learn whether an ad was displayed.
    /// </summary>
    public bool success {
        get; protected set; 
    }
	
    public virtual IEnumerator ShowBanner()
    {
        success = false;
        yield return null;
    }
    public virtual void HideBanner()
    {}
    public virtual IEnumerator ShowInterstitial(AdsManager.AdPlacements PlacementID)
    {
        success = false;
        yield return null;
    }
}

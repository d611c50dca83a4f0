/*
 * Holds Flurry settings like the Android provider but overrides nothing, so it keeps the base
 * behaviour of reporting that no ad was shown.
 */
using System.Collections.Generic;

public class FlurryIPhoneAdsProvider : AbstractAdsProvider
{
    public bool enableTestAds = false;
    public string apiKey;
    public bool shouldInitializeFlurry = true;
    public string bannerAdSpace = "POPUP_BANNER_ANDROID";
    public List<string> LAdSpaces = new List<string>();
    private Dictionary<string, bool> adSpacesAvailibility = new Dictionary<string, bool>();
}

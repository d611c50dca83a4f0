/*
 * Draws three stacked buttons every GUI pass that ask the AdsManager singleton to show an
 * end-of-game interstitial, show the banner or hide it.
 */
using UnityEngine;

public class AdsTestController : MonoBehaviour {
    private void OnGUI(){
        AdsManager manager = Singleton<AdsManager>.Instance;
        if (GUILayout.Button("Show Interstitial")) {
            manager.ShowInterstitial(AdsManager.AdPlacements.EndOfGame);
        }

        GUILayout.Space(60);
        if (GUILayout.Button("Show Banner")) {
            manager.ShowBanner();
        }

        GUILayout.Space(60);
        if (GUILayout.Button("Hide Banner")) {
            manager.HideBanner();
        }
    }
}

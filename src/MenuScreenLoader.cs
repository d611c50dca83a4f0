/*
 * Shows and hides one menu screen, found by its MenuScreenType. The screen either already exists
 * and is only re-parented and activated, or it arrives by loading an additive scene, along with
 * any tutorial scene. In that second mode the screen, popups and help objects are looked up after
 * loading and are destroyed again on hide. Because of this, the display coroutine has to run
 * before the hide coroutine. The animating flag rejects overlapping transitions. It is cleared
 * before the caller's callback runs, so the callback may start the next transition.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class MenuScreenLoader : MonoBehaviour {

  public delegate void ScreenDisplayed();
  public delegate void ScreenHidden();

  public enum LoadingMode{
    GAMEOBJECT_ACTIVATION,
    LOAD_SCENE_ADDITIVE
  }

  [Header("Screen identification")]
  public MenuScreenType screenName;
  
  [Header("Loading configuration")]
  public string additiveSceneName; 
  public LoadingMode loadingMode;

  [SerializeField] private MenuScreen screen;
  private List<MenuPopup> popups;
  private List<MenuHelp> helps;
  /// <summary>
  /// Name of the extra tutorial scene loaded with the screen, or null or empty when there is none.
  /// </summary>
  private string helpMenuScreenName;

  private bool animating;

  public bool IsInTransition(){
    return animating;
  }

  public void AnimateScreenToDisplay(ScreenDisplayed callback){
    // A request made during a transition is dropped, and its callback is never invoked.
    if(!IsInTransition()){
      animating = true;
      StartCoroutine(AnimateScreenToDisplay_Coroutine(callback));
    }
  }

  private IEnumerator AnimateScreenToDisplay_Coroutine(ScreenDisplayed callback){
    // Waits one frame before any loading or setup begins.
    yield return null;

    switch (loadingMode) {
      case LoadingMode.GAMEOBJECT_ACTIVATION:
        break;
      case LoadingMode.LOAD_SCENE_ADDITIVE:
                PerformanceManager.Instance.IsLoading = true;
                helpMenuScreenName = HelpManager.Instance.SceneToLoadForTuto(screenName );

                yield return StartCoroutine(SceneManager.Instance.LoadSceneAdditiveASync(additiveSceneName, null));
                if(!string.IsNullOrEmpty(helpMenuScreenName))
                {
                    // The tutorial scene is loaded under the helper's returned name with
                    // "_Additive" appended.
                    helpMenuScreenName += "_Additive";
                    yield return StartCoroutine(SceneManager.Instance.LoadSceneAdditive(helpMenuScreenName));
                }

                // Waits one more frame after the loads before searching the new scenes for
                // screens, popups and helps.
                yield return null;   
                PerformanceManager.Instance.IsLoading = false;
                //Find new screen
                MenuScreen[] menuScreens = FindObjectsOfType<MenuScreen>();
                // Takes the first loaded MenuScreen whose screenName matches. The result is null
                // when none matches, and the null check below handles that case.
                screen = menuScreens.FirstOrDefault(ms => ms.screenName == screenName);

                popups = FindObjectsOfType(typeof(MenuPopup)).Cast<MenuPopup>().ToList();
                helps = FindObjectsOfType(typeof(MenuHelp)).Cast<MenuHelp>().ToList();
                if (popups.Count > 0)
                {
                    Debug.Log(popups.Count);
                }
                break; 
      default:
        Debug.LogError("Should not be in default case!");
        break;
    }

    if(screen == null){
      Debug.LogError("screen is null");
    } else {
      float time = Time.realtimeSinceStartup;
      //Set screen up
      screen._transform.SetParent(MenusScreensManager.Instance.screensLayer);
      // Resets the rect so the screen sits at the layer's origin with no rotation and unit scale.
      RectTransform rectTransform = screen._transform as RectTransform;
      if(rectTransform != null){
        rectTransform.sizeDelta = Vector2.one;
        rectTransform.anchoredPosition3D = Vector3.zero;
        rectTransform.localEulerAngles = Vector3.zero;
        rectTransform.localScale = Vector3.one;
      }
      // Last sibling is drawn on top of the other screens in the layer.
      screen._transform.SetAsLastSibling();
      screen.gameObject.SetActive(true);

      if (popups != null && popups.Count > 0)
        {
            List<MenuPopup> popupToRemove = new List<MenuPopup>();
            for (int i = 0; i < popups.Count; i++)
            {
                // Popups at the scene root are handed to the popup manager's loader of the same
                // name, moved into the popup stack layer with local values kept, and hidden until
                // pushed. Root popups without a matching loader stay in the list and at the root.
                if (popups[i].transform.parent == null)
                {
                  MenuPopupLoader popupLoader = MenusPopupsManager.Instance.menuPopupLoaders.Find(x => x.popupName == popups[i].popupName);
                    if (popupLoader != null)
                    {
                        popupLoader.Popup = popups[i];

                        popups[i].transform.SetParent(MenusPopupsManager.Instance.popupsStackLayer.transform, false);
                        popups[i].gameObject.SetActive(false);
                        Debug.Log(popups[i].popupName);
                    }
                }
                else {
                    popupToRemove.Add(popups[i]);

                }
            }
            // Popups that already had a parent are dropped from the list, so the hide step
            // destroys only the root-level ones.
            if (popupToRemove.Count > 0)
            {
                for (int i = 0; i < popupToRemove.Count; i++)
                {
                    popups.Remove(popupToRemove[i]);
                }

            }
        }
        Debug.Log("Screen set up : " + additiveSceneName);

      //Animate screen
      Debug.Log("Start AnimationToDisplay at "+Time.realtimeSinceStartup);
      yield return StartCoroutine(screen.AnimationToDisplay());
      Debug.Log("End AnimationToDisplay at "+Time.realtimeSinceStartup);

      if (helps != null && helps.Count > 0)
      {
        time = Time.realtimeSinceStartup;
        
        if (helps.Count > 1)
        {
          Debug.LogWarning("more than 1 help screen, something's wrong.");
        }

        // Only the first help gets the screen's highlight target, but every help found is passed
        // to HelpManager.
        helps[0].ToHighlight = screen.ObjectToDisplayInHelp;
        HelpManager.Instance.SetHelpToDisplay(helps);
        // Help is paused on the solo result screen at tutorial step GamePlay_1 and on trial
        // gameplay at GamePlay_2.
        if (screenName == MenuScreenType.SoloResult && Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1)
        {
          HelpManager.Instance.Pausehelp();
        }
        if (screenName == MenuScreenType.TrialGameplay && Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2)
        {
          HelpManager.Instance.Pausehelp();
        }
      }
    }

    Debug.Log("Stop Animating : " + additiveSceneName);
    // Cleared before the callback so the callback sees this loader as idle.
    animating = false;

    if(callback != null) {
      callback.Invoke();
    }
  }

  public void AnimateScreenFromDisplay(ScreenHidden callback){ 
    if(!IsInTransition()){
      animating = true;
      StartCoroutine(AnimateScreenFromDisplay_Coroutine(callback));
    }
  }

  private IEnumerator AnimateScreenFromDisplay_Coroutine(ScreenHidden callback){
    if(screen == null){
      Debug.LogError("screen is null");
    } else {
      // Sending the screen to first sibling before the animation puts it behind the incoming
      // screen, which is added as last sibling.
      if (loadingMode == LoadingMode.GAMEOBJECT_ACTIVATION)
      {
        screen._transform.SetAsFirstSibling();        
      }
      yield return StartCoroutine(screen.AnimationFromDisplay());
      if (loadingMode == LoadingMode.GAMEOBJECT_ACTIVATION)
      {
        screen.gameObject.SetActive(false);
        // In activation mode the screen goes back under this loader and stays assigned, so the
        // next display can reuse it.
        screen._transform.SetParent(transform);
      }
    }

    switch (loadingMode) {
      case LoadingMode.GAMEOBJECT_ACTIVATION:
        break;
      case LoadingMode.LOAD_SCENE_ADDITIVE:
        // In additive mode everything the display step collected is destroyed: the screen, the
        // root popups it re-parented and the helps. Unused assets are then unloaded.
        if (screen != null)
        {
          Destroy(screen.gameObject);
          screen = null;
	        int popupCount = popups.Count;
	        for(int iPopupCount = 0; iPopupCount < popupCount; ++iPopupCount) {
	          DestroyImmediate(popups[iPopupCount].gameObject);
	        }
	        popups = null;

                    Singleton<HelpManager>.Instance.ResetHelps();
                    if(!string.IsNullOrEmpty(helpMenuScreenName))
                        {
                            helpMenuScreenName = null;
                        }
                    Resources.UnloadUnusedAssets();
	      }else{
	        Debug.LogError("screen is already null but the screenLoader is trying to destroy it!");
	      }
        break;
      default:
        Debug.LogError("Should not be in default case!");
        break;
    }

    animating = false;

    if(callback != null) {
      callback.Invoke();
    }
  }
}

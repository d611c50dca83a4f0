/*
 * Switches between menu screens by type, using the MenuScreenLoader of each screen. At most one
 * screen is current and one is loading at a time. Opening a screen plays a covering transition,
 * starts hiding the current screen and starts showing the new one. When both loaders have
 * finished, the loading loader becomes the current one. A history of up to 50 earlier screen types
 * supports back navigation. Opening the most recent entry counts as going back and removes it from
 * the history, while any other open pushes the screen being left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MenusScreensManager : MonoBehaviour
{
    private static MenusScreensManager _Instance;
    public RectTransform screensLayer;
    public RectTransform screensButtonsLayer;
    public RectTransform globalForegroundLayer;
    public CanvasGroup ScreenCanvasGroup;
    public GenericMenuTransition MenuTransition;
    public List<MenuScreenLoader> menuScreenLoaders;

    private MenuScreenLoader currentScreenLoader;
    /// <summary>
    /// Non-null from the moment an open is accepted until both transitions finish, which blocks
    /// further opens in that time.
    /// </summary>
    private MenuScreenLoader loadingScreenLoader;

    public MenuScreenType screenNameToOpenAtStart = MenuScreenType.HubMain;

  /// <summary>
  /// PreviousScreen treats First as the most recently pushed screen type.
  /// </summary>
  private LimitedSizeStack<MenuScreenType> menuHistory = new LimitedSizeStack<MenuScreenType>(50);

    public static MenusScreensManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = FindObjectOfType(typeof(MenusScreensManager)) as MenusScreensManager;
            }
            return _Instance;
        }
        protected set
        {
            _Instance = value;
        }
    }

    void OnEnable()
    {
        if (_Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public MenuScreenType ActualScreen
    {
        get
        {
            if (currentScreenLoader != null)
                return currentScreenLoader.screenName;

            // Login is reported before any screen has become current.
            return MenuScreenType.Login;
        }
    }

    public MenuScreenType PreviousScreen
    {
        get
        {
            if (menuHistory.Count == 0)
                return MenuScreenType.None;

            return menuHistory.First.Value;
        }
    }

    public MenuScreenType PreviousScreenForBackButton
    {
        get
        {
            if (menuHistory.Count == 0)
                return MenuScreenType.HubMain;

            LinkedListNode<MenuScreenType> currentNode = menuHistory.First;
            MenuScreenType currentScreenType = currentNode.Value;
            // Gameplay, result and login entries are skipped by following Previous links. The
            // result falls back to HubMain when the links run out.
            while (currentScreenType == MenuScreenType.TrialGameplay || currentScreenType == MenuScreenType.SoloResult || currentScreenType == MenuScreenType.MultiplayerGameplay || currentScreenType == MenuScreenType.MultiplayerResult || currentScreenType == MenuScreenType.Login)
            {
                currentNode = currentNode.Previous;
                if (currentNode == null)
                    return MenuScreenType.HubMain;
                currentScreenType = currentNode.Value;
            }

            return currentScreenType;
        }
    }

    protected void Start()
    {
        // An expansion-file error replaces the configured start screen with the error screen.
        if (AndroidSplitLoadManager.ObbErrorType != AndroidSplitLoadManager.ErrorType.None)
        {
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.ErrorOBB);
        }
        else
            OpenScreenWithName(screenNameToOpenAtStart);
    }

    [ContextMenu("Fill Loaders List with Children")]
    protected void FillLoadersListWithChildren()
    {
        menuScreenLoaders = GetComponentsInChildren<MenuScreenLoader>().ToList();
    }

    public bool IsInTransition()
    {
        // A transition is reported while either screen loader or the popup manager is animating.
        return (currentScreenLoader != null && currentScreenLoader.IsInTransition()) ||
        (loadingScreenLoader != null && loadingScreenLoader.IsInTransition()) ||
        MenusPopupsManager.Instance.IsInTransition();
    }

    public void OpenScreenWithName(MenuScreenType screenName, bool useBreadcrumbs = false)
    {
        StartCoroutine(OpenScreenWithName_Coroutine(screenName, useBreadcrumbs));
    }

    private IEnumerator OpenScreenWithName_Coroutine(MenuScreenType screenName, bool useBreadcrumbs = false)
    {
        // An open requested during a transition is only logged and never retried.
        if (IsInTransition())
        {
          Debug.LogWarning("Try to open screen(" + screenName + ") with breadcrumbs(" + (useBreadcrumbs ? "YES" : "NO") + ")");
        }
        else
        {
            
            // Asking for the screen that is current or already loading does nothing.
            if ((currentScreenLoader != null && currentScreenLoader.screenName == screenName) || 
            (loadingScreenLoader != null && loadingScreenLoader.screenName == screenName))
            {
                Debug.Log("Screen already opened");
                yield break;
            }

        AnalyticsEvent.Create("Open_menu_" + screenName.ToString()).Send();

            if (loadingScreenLoader != null)
            {
                Debug.LogWarning("loadingScreenLoader is not null on OpenScreenWithName");
                yield break;
            }

            loadingScreenLoader = GetMenuScreenLoaderFromScreenName(screenName);

            if (loadingScreenLoader != null)
            {
                if (currentScreenLoader != null)
                {
                    //update menu history
                    if (loadingScreenLoader.screenName == PreviousScreen)
                    {
                        menuHistory.RemoveFirst();
                    }
                    else
                    {
                        menuHistory.Push(currentScreenLoader.screenName);
                    }

                    MenuTransition.gameObject.SetActive(true);
                    MenuTransition.StartAnimation(null);

                    // The hide starts only after the covering transition has had its full
                    // duration.
                    yield return new WaitForSeconds(MenuTransition.TransitionDuration);

                    currentScreenLoader.AnimateScreenFromDisplay(OneScreenFromDisplayTransitionEnd);
                }
                // When nothing is current, as on the first open, the screen is shown without the
                // covering transition.
                loadingScreenLoader.AnimateScreenToDisplay(OneScreenToDisplayTransitionEnd);
            }
            else
            {
                Debug.LogWarning("Can't find a screen with name : " + screenName);
            }

            if (WebViewManager.Instance != null)
                WebViewManager.Instance.DismissWebView();
        }
    }

    /// <summary>
    /// Whichever of the two transition callbacks runs last promotes the loading loader to current.
    /// Each loader clears its own animating flag before calling back, so the finished side counts
    /// as idle here.
    /// </summary>
    private void OneScreenFromDisplayTransitionEnd()
    {
    if ((currentScreenLoader == null || currentScreenLoader.IsInTransition() == false) && (loadingScreenLoader == null || loadingScreenLoader.IsInTransition() == false))
        {
            currentScreenLoader = loadingScreenLoader;
            loadingScreenLoader = null;
        }
    }

    private void OneScreenToDisplayTransitionEnd()
    {
        // The covering transition is reversed once the new screen has finished appearing.
        StartCoroutine(MenuTransition.StartReverseAnimation());
        if ((currentScreenLoader == null || currentScreenLoader.IsInTransition() == false) && (loadingScreenLoader == null || loadingScreenLoader.IsInTransition() == false))
        {
            currentScreenLoader = loadingScreenLoader;
            loadingScreenLoader = null;
        }
    }

    private MenuScreenLoader GetMenuScreenLoaderFromScreenName(MenuScreenType screenName)
    {
        // Fills the list from child loaders the first time it is needed. The first loader with a
        // matching screen name is returned.
        if (menuScreenLoaders == null)
            FillLoadersListWithChildren();

        if (menuScreenLoaders == null)
        {
            Debug.LogError("menuScreenLoaders is null");
            return null;
        }

        if (menuScreenLoaders.Count <= 0)
        {
            Debug.LogError("menuScreenLoaders has no elements");
            return null;
        }

        return menuScreenLoaders.FirstOrDefault(msl => msl.screenName == screenName);
    }

    public void UpdateScreenCanvasGroupAlpha(float alphaValue)
  {
  	ScreenCanvasGroup.alpha = alphaValue;
  }
}

/*
 * Keeps the stack of open popups and the shared state that goes with them: the overlay that blocks
 * the menu screens, the ad banner and back-key handling. The first push turns off raycasts on the
 * screens and shows a darker overlay. The pop that empties the stack restores both, and the
 * hide-animation callback checks again once the animation ends. Each popup's PopupCount tracks how
 * often it is on the stack. Stackable popups can be pushed repeatedly, while a non-stackable one
 * is pushed only when its count is 0. Escape pops the top popup, and popupJustClosed reports a
 * close made in the current frame until LateUpdate clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;


public class MenusPopupsManager : MonoBehaviour
{
    private static MenusPopupsManager _Instance;
    public RectTransform popupsStackLayer;
    public Graphic darkerOverlay;
    public float darkerOverlay_FadeDuration = 0.5f;

    /// <summary>
    /// Loaders are matched by popupName, and the first loader with the requested name wins.
    /// </summary>
    public List<MenuPopupLoader> menuPopupLoaders;
    public CanvasGroup ScreensCanvasGroup;

    private Stack<MenuPopupLoader> popupsStack;

    private bool animating;
    /// <summary>
    /// Set by every pop request and cleared in LateUpdate, so it stays true for the rest of the
    /// frame in which a popup was closed.
    /// </summary>
    private bool popupJustClosed;
    public static MenusPopupsManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                // Falls back to a scene search when no instance has registered itself in OnEnable.
                _Instance = FindObjectOfType(typeof(MenusPopupsManager)) as MenusPopupsManager;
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

    public bool IsInTransition()
    {
        return animating;
    }

    public void PushPopupOnStackWithName(PopupType popupName)
    {
        if (IsInTransition())
        {
            Debug.LogWarning("Try to open popup(" + popupName + ")");
        }
        else
        {
            if (popupsStack == null)
            {
                popupsStack = new Stack<MenuPopupLoader>();
            }

            // Only the first popup turns on the blocker. First sibling puts the overlay behind
            // every popup in the layer.
            if (popupsStack.Count <= 0)
            {
                //ENABLE BLOCKER

                ScreensCanvasGroup.blocksRaycasts = false;
                if (darkerOverlay != null)
                {
                    LeanTween.cancel(darkerOverlay.gameObject);
                    darkerOverlay.rectTransform.SetAsFirstSibling();
                    darkerOverlay.gameObject.SetActive(true);
                }
            }
            else if (darkerOverlay != null)
            {
                // With popups already open, the overlay moves above them.
                darkerOverlay.rectTransform.SetAsLastSibling();
            }



            MenuPopupLoader menuPopupLoader = GetMenuPopupLoaderFromPopupName(popupName);
            if (menuPopupLoader != null)
            {
                if (menuPopupLoader.Popup.Stackable)
                {
                    this.popupsStack.Push(menuPopupLoader);
                    menuPopupLoader.Popup.PopupCount++;
                    Debug.Log("Push stackable pop up " + menuPopupLoader.popupName + " popup count = " + this.popupsStack.Count);
                }
                else if (menuPopupLoader.Popup.PopupCount == 0)
                {
                    this.popupsStack.Push(menuPopupLoader);
                    menuPopupLoader.Popup.PopupCount++;
                    Debug.Log("Push non stackable pop up " + menuPopupLoader.popupName + " popup count = " + this.popupsStack.Count);
                }
                menuPopupLoader.AnimatePopupToDisplay(PopupAnimationEnd);
                if (PopupHasBanner(popupName))
                {
                    AdsManager.Instance.ShowBanner();
                }
            }
            else
            {
                Debug.LogWarning("Could not load pop up " + popupName);
            }

        }
    }

    public void PopPopupOnStack()
    {
      // Set even when the stack is empty, so back handling is skipped for this frame in either
      // case.
      popupJustClosed = true;
        if (popupsStack == null)
        {
            popupsStack = new Stack<MenuPopupLoader>();
        }

        if (popupsStack.Count <= 0)
        {
            Debug.LogWarning("popupsStack has no elements");
            ScreensCanvasGroup.blocksRaycasts = true;
            darkerOverlay.gameObject.SetActive(false);

        }
        else
        {
            MenuPopupLoader menuPopupLoader = popupsStack.Pop();
            Debug.Log("Poped popup " + menuPopupLoader.popupName + " popup count " + this.popupsStack.Count);
            // A stackable popup loses one occurrence. A non-stackable one is back to 0, matching
            // the single push it allows.
            if (menuPopupLoader.Popup.Stackable)
            {
                menuPopupLoader.Popup.PopupCount--;
            }
            else
                menuPopupLoader.Popup.PopupCount = 0;

            if (popupsStack.Count <= 0)
            {
                ScreensCanvasGroup.blocksRaycasts = true;

                if (darkerOverlay != null)
                {
                    ScreensCanvasGroup.blocksRaycasts = true;
                    darkerOverlay.gameObject.SetActive(false);
                }
                AdsManager.Instance.HideBanner();
            }
            else
            {
                // The popup revealed underneath comes to the front, and the banner follows that
                // popup's type.
                MenuPopupLoader nextMenuPopup = popupsStack.Peek();
                nextMenuPopup.BringPopupToFront();

                if (PopupHasBanner(nextMenuPopup.popupName))
                {
                    AdsManager.Instance.ShowBanner();
                }
                else
                {
                    AdsManager.Instance.HideBanner();
                }
            }
            // The closing popup is brought in front again so its hide animation draws above the
            // popup now on top.
            menuPopupLoader.BringPopupToFront();
            menuPopupLoader.AnimatePopupFromDisplay(PopupAnimationFromDisplayEnd);
        }
    }
    public void PopPopupWithType(PopupType type)
    {
        Debug.Log("PopPopupWithType " + type);
        if (popupsStack.Count > 0)
        {
            MenuPopupLoader popupLoader = popupsStack.Peek();
            if (popupLoader.popupName == type)
            {
                Debug.Log("pop popup on stack " + type);
                PopPopupOnStack();
            }
            else
            {
                // Entries above the target are moved into a temporary stack, then put back in
                // their old order. For example, with A, B, C from top to bottom and type C: A and
                // B are moved out, C is lifted out, B and A are restored, and C is pushed on top
                // and popped, which leaves A, B. If no entry matches, the stack is restored
                // unchanged.
                Stack<MenuPopupLoader> popupStack = new Stack<MenuPopupLoader>();
                MenuPopupLoader tempPopup = popupsStack.Peek();
                // The loop stops when one entry remains, and the bottom entry is then checked by
                // the test below.
                while (popupsStack.Count > 1 && tempPopup.popupName != type)
                {
                    popupStack.Push(popupsStack.Pop());
                    tempPopup = popupsStack.Peek();
                }
                //SI on trouve le popup dans la pile on le retire de la pile.
                if (tempPopup.popupName == type)
                    tempPopup = popupsStack.Pop();

                while (popupStack.Count > 0)
                {
                    popupsStack.Push(popupStack.Pop());
                }
                // si on a trouvé, on le met en haut de la pile et on ferme
                if (tempPopup.popupName == type)
                {
                    popupsStack.Push(tempPopup);
                    PopPopupOnStack();
                    Debug.Log("pop popup on stack " + type + " stack count = " + popupsStack.Count);
                }
            }

        }

    }
    /// <summary>
    /// Removes the top entry and decrements its count, but plays no animation and changes no
    /// overlay, banner or input state.
    /// </summary>
    public void PopDuplicatePopupOnStack()
    {
        MenuPopupLoader menuPopupLoader = popupsStack.Pop();
        menuPopupLoader.Popup.PopupCount--;
    }

    public void ClearPopupStack()
    {

        if (popupsStack == null)
        {
            popupsStack = new Stack<MenuPopupLoader>();
        }

        if (popupsStack.Count <= 0)
        {
            Debug.LogWarning("popupsStack has no elements");
        }
        else
        {
            // Each top popup is closed in turn through the normal pop, so every one of them plays
            // its hide animation.
            while (popupsStack != null && popupsStack.Count > 0)
            {
                var curPop = CurrentMenuPopup();
                curPop.PopupCount = 0;
                if (curPop.popupName == PopupType.Notification)
                {
                    ((MenuPopup_Notification)curPop).NotificationPopups.Clear();
                }
                PopPopupOnStack();
            }
        }
    }

    public MenuPopup CurrentMenuPopup()
    {
        if (popupsStack != null && popupsStack.Count > 0)
        {
            MenuPopupLoader menuPopupLoader = popupsStack.Peek();
            return menuPopupLoader.Popup;
        }

        return null;
    }

    protected void PopupAnimationEnd()
    {
        animating = false;
    }

    protected void PopupAnimationFromDisplayEnd()
    {
        animating = false;
        // Checked again after the hide animation, so the screens become usable and the banner is
        // hidden if the stack is still empty.
        if (popupsStack.Count <= 0)
        {
            ScreensCanvasGroup.blocksRaycasts = true;
            darkerOverlay.gameObject.SetActive(false);
            AdsManager.Instance.HideBanner();
        }
    }

    private MenuPopupLoader GetMenuPopupLoaderFromPopupName(PopupType popupName)
    {
        if (menuPopupLoaders == null)
        {
            Debug.LogError("menuPopupLoaders is null");
            return null;
        }

        if (menuPopupLoaders.Count <= 0)
        {
            Debug.LogError("menuPopupLoaders has no elements");
            return null;
        }

        return menuPopupLoaders.FirstOrDefault(msl => msl.popupName == popupName);
    }

    private bool PopupHasBanner(PopupType popupName)
    {
        // Only these popup types show the ad banner while they are on top.
        switch (popupName)
        {
            case PopupType.FriendOvertaken:
            case PopupType.Cup:
            case PopupType.TournamentReward:
            case PopupType.ConfirmQuitRace:
            case PopupType.Options:
                return true;
            default:
                return false;
        }
    }

    public void PushQuitGamePopUp()
    {
        PushPopupOnStackWithName(PopupType.Notification);
        // Configures whichever popup is on top right after the push. OK quits the application, and
        // Cancel unpauses the trial when one exists.
        MenuPopup_Notification popup = CurrentMenuPopup() as MenuPopup_Notification;
        popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning,
          Localization.Get("QUIT_GAME_POPUP_TITLE"),
          Localization.Get("QUIT_GAME_POPUP_CONTENT"),
          () => { Application.Quit(); },
          () => {
            if (TrialController.Instance != null)
              TrialController.Instance.UnPauseGame();
          },
          MenuPopup_Notification.ImageToDisplayType.None,
          true,
          Localization.Get("OK"),
          Localization.Get("CANCEL"),
          false,
          null);
    }

    public bool CanComputeMenuBackButton()
  {
      // True only when no popup is open and none was closed earlier in this frame. Callers can use
      // it to skip back handling on the frame when a popup closed.
      return !popupJustClosed && CurrentMenuPopup() == null;
  }

    protected void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
          if (Instance.CurrentMenuPopup() != null)
          {
        	  // A loading popup cannot be closed with Escape.
        	  if(Instance.CurrentMenuPopup() as MenuPopup_Loading != null)
        	    {
        		      return; 
        	    }        	   
            PopPopupOnStack();
            // Closing a popup with Escape also resumes a paused trial.
            if (TrialController.Instance != null && TrialController.Instance.IsPaused)
            {
              TrialController.Instance.UnPauseGame();
            }
          }
        }
    }

    protected void LateUpdate()
    {
      // Runs after every Update of the frame, which ends the one-frame window of popupJustClosed.
      popupJustClosed = false;
    }
}

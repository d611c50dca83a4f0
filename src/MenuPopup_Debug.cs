using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents Debug popup
/// </summary>
public class MenuPopup_Debug : MenuPopup
{
    /// <summary>
    /// Logged as gameobject
    /// </summary>
    public Text DebugLoggedAs;

    /// <summary>
    /// Start
    /// </summary>
    public void Start()
    {
        DebugLoggedAs.text = Singleton<FacebookManager>.Instance.GetUserName();
    }

    /// <summary>
    /// Callback when facebook login is enabled
    /// </summary>
    public void EnableFacebookLogin()
    {
        // The loading popup is pushed first and is popped on both outcomes, so it never stays on
        // screen.
        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
        Singleton<BelviniaManager>.Instance.EnableFacebookLogin(delegate
        {
            // Friends are loaded from the server profiles only after a successful login.
            Singleton<GameDataManager>.Instance.PlayerData.LoadFriendsFromServerProfiles(Singleton<BelviniaManager>.Instance.FriendProfileList);
            MenusPopupsManager.Instance.PopPopupOnStack();
            Debug.Log("Facebook login enabled");
        }, delegate
        {
            Debug.Log("Facebook login not enabled");
            MenusPopupsManager.Instance.PopPopupOnStack();
        });
    }

    /// <summary>
    /// Callback when facebook login is disabled
    /// </summary>
    public void DisableFacebookLogin()
    {
        Singleton<BelviniaManager>.Instance.DisableFacebookLogin(delegate
        {
            Debug.Log("Facebook login disabled");
        }, delegate
        {
            Debug.Log("Facebook login not disabled");
        });
    }

    /// <summary>
    /// Callback when delete account is clicked
    /// </summary>
    public void DeleteAccount()
    {
        Singleton<BelviniaManager>.Instance.DeleteAccount();
    }

    /// <summary>
    /// Resets the tuto
    /// </summary>
    public void ResetTuto()
    {
        // Clears the tutorial flag for every menu screen, so each tutorial shows again.
        foreach(MenuScreenType type in Enum.GetValues(typeof(MenuScreenType)))
        {
            HelpManager.Instance.SetTutoAs(type, false);
        }
    }
}

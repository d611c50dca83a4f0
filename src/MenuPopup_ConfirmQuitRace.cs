using UnityEngine;

/// <summary>
/// Confirm quit race
/// </summary>
public class MenuPopup_ConfirmQuitRace : MenuPopup
{
    #region MenuPopup implementation

    /// <summary>
    /// Init the popup
    /// </summary>
    public void Start()
    {
    }

    #endregion

    #region Events handling

    /// <summary>
    /// Hit when the quit race button has been hit
    /// </summary>
    public void OnQuitConfirmButtonHit()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        // Popups are cleared before the battle controller is destroyed and the tournament reset,
        // so none is left showing on the hub.
        MenusPopupsManager.Instance.ClearPopupStack();

        TrialController.Instance.DestroyCardBattleController();
        GameDataManager.Instance.TournamentPlayed = null;

        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain, false);
    }

    #endregion
}

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Runs the help of the screen being opened, one step at a time. A screen whose tutorial is not
/// done gets its help scene loaded with it; step i shows ToDisplay[i] of each help and highlights
/// ToHighlight[i]. The tutorial action of the step (TutoClicked) moves to the next one, and once
/// the last step is passed the screen's tutorial is saved as done, so its help is shown once.
/// </summary>
public class HelpManager : Singleton<HelpManager>
{
	private static readonly Dictionary<MenuScreenType, SaveLoadManager.SaveDataKey> tutoDoneKeys = new Dictionary<MenuScreenType, SaveLoadManager.SaveDataKey>()
	{
		{ MenuScreenType.Login, SaveLoadManager.SaveDataKey.LoginTutoDone },
		{ MenuScreenType.HubMain, SaveLoadManager.SaveDataKey.MainTutoDone },
		{ MenuScreenType.CollectionMain, SaveLoadManager.SaveDataKey.TeamTutoDone },
		{ MenuScreenType.MessageMain, SaveLoadManager.SaveDataKey.MessageTutoDone },
		{ MenuScreenType.Shop, SaveLoadManager.SaveDataKey.ShopTutoDone },
		{ MenuScreenType.Gacha, SaveLoadManager.SaveDataKey.GachaTutoDone },
		{ MenuScreenType.SoloMode, SaveLoadManager.SaveDataKey.SoloModeTutoDone },
		{ MenuScreenType.SoloModeStageSelection, SaveLoadManager.SaveDataKey.SoloModeStageSelectionTutoDone },
		{ MenuScreenType.MultiMode, SaveLoadManager.SaveDataKey.MultiModeTutoDone },
		{ MenuScreenType.TrialGameplay, SaveLoadManager.SaveDataKey.TrialGameplayTutoDone },
		{ MenuScreenType.MultiplayerGameplay, SaveLoadManager.SaveDataKey.MultiplayerGameplayTutoDone },
		{ MenuScreenType.MultiplayerOpponentSelection, SaveLoadManager.SaveDataKey.MultiplayerOpponentSelectionTutoDone },
		{ MenuScreenType.MultiplayerResult, SaveLoadManager.SaveDataKey.MultiplayerResultTutoDone },
		{ MenuScreenType.MultiModeFirstTime, SaveLoadManager.SaveDataKey.MultiModeFirstTimeTutoDone },
		{ MenuScreenType.MultiRewards, SaveLoadManager.SaveDataKey.MultiRewardsTutoDone },
		{ MenuScreenType.MultiLeaderboard, SaveLoadManager.SaveDataKey.MultiLeaderboardTutoDone },
		{ MenuScreenType.SoloResult, SaveLoadManager.SaveDataKey.SoloResultTutoDone },
	};

	private List<MenuHelp> helps;
	private int helpStep;
	private bool isInPause;
	private bool isTutoJustClicked;
	/// <summary>
	/// The last screen whose help scene was asked for; the helps found next belong to it.
	/// </summary>
	private MenuScreenType tutoScreen = MenuScreenType.None;
	private MenuScreenType helpScreen = MenuScreenType.None;
	private List<Selectable> lockedSelectables = new List<Selectable>();

	/// <summary>
	/// True when no step is showing, so code waiting for a pause is not held without a help.
	/// </summary>
	public bool IsInPause {
		get { return isInPause || helps == null; }
	}

	/// <summary>
	/// Set by a tutorial action and cleared when the next step shows or the helps are reset.
	/// </summary>
	public bool IsTutoJustClicked {
		get { return isTutoJustClicked; }
	}

	public bool IsDisplayingHelp() {
		return helps != null && !isInPause;
	}

	/// <summary>
	/// The tutorial scene is named after the screen's done key without "Done", for example
	/// "MainTuto" for the hub. Screens without a key, or whose tutorial is done, have none.
	/// </summary>
	public string SceneToLoadForTuto(MenuScreenType screenName) {
		SaveLoadManager.SaveDataKey key;
		if (!tutoDoneKeys.TryGetValue(screenName, out key) || SaveLoadManager.Instance.GetBool(key)) {
			return null;
		}
		tutoScreen = screenName;
		string keyName = key.ToString();
		return keyName.Substring(0, keyName.Length - "Done".Length);
	}

	public void SetTutoAs(MenuScreenType screenName, bool done) {
		SaveLoadManager.SaveDataKey key;
		if (tutoDoneKeys.TryGetValue(screenName, out key)) {
			SaveLoadManager.Instance.SetBool(key, done);
		}
	}

	public void SetHelpToDisplay(List<MenuHelp> helpsToDisplay) {
		HideStep();
		helps = helpsToDisplay;
		helpScreen = tutoScreen;
		helpStep = 0;
		isInPause = false;
		isTutoJustClicked = false;
		ShowStep();
	}

	/// <summary>
	/// The player did what the current step asked: the next step shows, unless the help is
	/// paused, and after the last one the screen's tutorial is done.
	/// </summary>
	public void TutoClicked() {
		isTutoJustClicked = true;
		if (helps == null) {
			return;
		}
		HideStep();
		helpStep++;
		if (helpStep >= StepCount()) {
			SetTutoAs(helpScreen, true);
			helps = null;
		} else if (!isInPause) {
			ShowStep();
		}
	}

	public void Pausehelp() {
		HideStep();
		isInPause = true;
	}

	public void ResumeHelp() {
		isInPause = false;
		isTutoJustClicked = false;
		ShowStep();
	}

	/// <summary>
	/// The screen is going away: its help overlay goes with it.
	/// </summary>
	public void ResetHelps() {
		HideStep();
		if (helps != null) {
			for (int i = 0; i < helps.Count; i++) {
				if (helps[i] != null) {
					Destroy(helps[i].gameObject);
				}
			}
		}
		helps = null;
		isInPause = false;
		isTutoJustClicked = false;
	}

	private int StepCount() {
		int count = 0;
		for (int i = 0; i < helps.Count; i++) {
			if (helps[i] != null && helps[i].ToDisplay != null) {
				count = Mathf.Max(count, helps[i].ToDisplay.Count);
			}
		}
		return count;
	}

	/// <summary>
	/// Highlighted objects are shown; those of a group that is not Interactable can't be used
	/// while the step shows.
	/// </summary>
	private void ShowStep() {
		if (helps == null || isInPause) {
			return;
		}
		for (int i = 0; i < helps.Count; i++) {
			MenuHelp help = helps[i];
			if (help == null) {
				continue;
			}
			if (help.ToDisplay != null) {
				for (int j = 0; j < help.ToDisplay.Count; j++) {
					if (help.ToDisplay[j] != null) {
						help.ToDisplay[j].SetActive(j == helpStep);
					}
				}
			}
			if (help.ToHighlight != null && helpStep < help.ToHighlight.Count && help.ToHighlight[helpStep] != null) {
				MenuHelp.GameObjects highlight = help.ToHighlight[helpStep];
				for (int j = 0; j < highlight.Gameobjects.Count; j++) {
					GameObject go = highlight.Gameobjects[j];
					if (go == null) {
						continue;
					}
					go.SetActive(true);
					Selectable selectable = go.GetComponent<Selectable>();
					if (!highlight.Interactable && selectable != null && selectable.interactable) {
						selectable.interactable = false;
						lockedSelectables.Add(selectable);
					}
				}
			}
		}
	}

	private void HideStep() {
		if (helps != null) {
			for (int i = 0; i < helps.Count; i++) {
				if (helps[i] != null && helps[i].ToDisplay != null) {
					for (int j = 0; j < helps[i].ToDisplay.Count; j++) {
						if (helps[i].ToDisplay[j] != null) {
							helps[i].ToDisplay[j].SetActive(false);
						}
					}
				}
			}
		}
		for (int i = 0; i < lockedSelectables.Count; i++) {
			if (lockedSelectables[i] != null) {
				lockedSelectables[i].interactable = true;
			}
		}
		lockedSelectables.Clear();
	}
}

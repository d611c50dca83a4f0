/*
 * Sort options popup that edits a local copy of the collection's sort field and direction and
 * commits it only in ApplySortingValues. Start copies the current settings from
 * CollectionSceneController. Each button changes the local copy and calls
 * ApplyHighlightOnSelectedBt, so exactly one field button and one direction button look selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPopup_SortCards : MenuPopup {
	public Sprite SelectedSprite;
	public Sprite UnselectedSprite;

	public Image RarityBtImage;
	public Image XPBtImage;
	public Image TotalStatsBtImage;
	public Image ClimberBtImage;
	public Image SprinterBtImage;
	public Image WheelerBtImage;
	public Image AdventurerBtImage;

	public Image SortUpBtImage;
	public Image SortDownBtImage;

	private CollectionSceneController.SortingValue sortingValue;
	/// <summary>
	/// Local copy of the direction; it is sent to the controller only when ApplySortingValues runs.
	/// </summary>
	private bool isSortingUp = true;

	/// <summary>
	/// The field button highlighted last, remembered so it can be reset before the new one is
	/// highlighted.
	/// </summary>
	private Image SelectedBtImage;

	public void Start() {
		// When either direction image is missing, setup stops, and the controller's settings and
		// the highlight are not loaded.
		if(SortUpBtImage == null || SortDownBtImage == null) {
			Debug.LogWarning("SortUpBtImage and SortDownBtImage are not assigned");
			return;
		}

		isSortingUp = CollectionSceneController.Instance.IsSortingUp;
		sortingValue = CollectionSceneController.Instance.CrtSortingValue;

		ApplyHighlightOnSelectedBt();
	}

	void Update() {
		ComputeBackButton();	
	}

	void ApplyHighlightOnSelectedBt() {

		// Null on the first call, so the reset is skipped.
		if(SelectedBtImage != null) {
			SelectedBtImage.sprite = UnselectedSprite;
		}

		switch(sortingValue) {
			case CollectionSceneController.SortingValue.Rarity:
				SelectedBtImage = RarityBtImage;
				break;

			case CollectionSceneController.SortingValue.XP:
				SelectedBtImage = XPBtImage;
				break;

			case CollectionSceneController.SortingValue.TotalStats:
				SelectedBtImage = TotalStatsBtImage;
				break;

			case CollectionSceneController.SortingValue.Climber:
				SelectedBtImage = ClimberBtImage;
				break;

			case CollectionSceneController.SortingValue.Sprinter:
				SelectedBtImage = SprinterBtImage;
				break;

			case CollectionSceneController.SortingValue.Wheeler:
				SelectedBtImage = WheelerBtImage;
				break;

			case CollectionSceneController.SortingValue.Adventurer:
				SelectedBtImage = AdventurerBtImage;
				break;
		}

		SelectedBtImage.sprite = SelectedSprite;

		// The two direction buttons are always opposite: sorting up selects SortUp and unselects
		// SortDown.
		SortUpBtImage.sprite = isSortingUp ? SelectedSprite : UnselectedSprite;
		SortDownBtImage.sprite = isSortingUp ? UnselectedSprite : SelectedSprite;
	}

	#region Buttons

	public void SortByRarity() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		sortingValue = CollectionSceneController.SortingValue.Rarity;
		ApplyHighlightOnSelectedBt();
	}


	public void SortByXP() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		sortingValue = CollectionSceneController.SortingValue.XP;
		ApplyHighlightOnSelectedBt();
	}


	public void SortByTotalStats() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		sortingValue = CollectionSceneController.SortingValue.TotalStats;
		ApplyHighlightOnSelectedBt();
	}

	public void SortByClimber() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		sortingValue = CollectionSceneController.SortingValue.Climber;
		ApplyHighlightOnSelectedBt();
	}

	public void SortBySprinter() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		sortingValue = CollectionSceneController.SortingValue.Sprinter;
		ApplyHighlightOnSelectedBt();
	}

	public void SortByWheeler() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		sortingValue = CollectionSceneController.SortingValue.Wheeler;
		ApplyHighlightOnSelectedBt();
	}

	public void SortByAdventurer() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		sortingValue = CollectionSceneController.SortingValue.Adventurer;
		ApplyHighlightOnSelectedBt();
	}

	/// <summary>
	/// Sets the direction rather than flipping it, so pressing Up twice keeps it up.
	/// </summary>
	public void ToggleSortingUp() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		isSortingUp = true;
		ApplyHighlightOnSelectedBt();
	}

	public void ToggleSortingDown() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		isSortingUp = false;
		ApplyHighlightOnSelectedBt();
	}

	public void ApplySortingValues() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		// Commits the field and direction, scrolls the collection view back to index 0, and then
		// closes this popup.
		CollectionSceneController.Instance.SortingOptionChanged(sortingValue, isSortingUp);

		CollectionSceneController.Instance.CrtViewPopulator.StartSnappingToIndex(0);

		MenusPopupsManager.Instance.PopPopupOnStack();
	}

	#endregion
}

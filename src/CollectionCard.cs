/*
 * Dresses the base card for one rarity tier and shows whether the card is in the deck, its
 * evolution level and selection. Every per-tier sprite array is indexed by the card's rarity
 * value, and a null slot hides the matching part. Taps and long presses go to the collection scene
 * controller when one exists. Otherwise a tap from the hub switches screens and a long press opens
 * a detail popup.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class CollectionCard : BaseCollectionCard
{
	public Sprite[] FamilyOffroadImage;
	public Sprite[] FamilyPolyvalentImage;
	public Sprite[] FamilySpecialistImage;
	public Sprite[] FamilyTechnicImage;
	
	public Sprite[] BottomPanelColorSprites;
	public Sprite[] BottomPanelSprites;
	public Sprite[] BottomOrnamentSprites;
	public Sprite[] CardBorderSprites;
	public Sprite[] NameContainerSprites;
	public Sprite[] RarityIconSprites;
	public Sprite[] EvolutionEmptySprites;

	public Image BottomPanelColor;
	public Image BottomPanel;
	public Image BottomOrnament;
	public Image CardBorder;
	public Image NameContainer;
	public Image RarityIcon;
	public List<Image> EvolutionEmpty;
	public List<Image> EvolutionFull;
	
	public Image DarkOverlay;
	
	public GameObject SelectIcon;
	public Text RankInTeam;

	/// <summary>
	/// Blocks only OnClick; OnLongPress ignores it. The property is write-only.
	/// </summary>
	protected bool canInteract = true;

	public bool CanInteract
	{
		set
		{
			canInteract = value;
		}
	}

	/// <summary>
	/// Every sprite array must have at least tier + 1 entries, or indexing throws. For example,
	/// tier 2 needs arrays of length 3 or more.
	/// </summary>
	protected override void SetCardSpecificAssets()
	{
		int tier = (int)cardData.CardRarity;

		if(BottomPanelColorSprites[tier] != null)
		{
			BottomPanelColor.gameObject.SetActive(true);
			BottomPanelColor.sprite = BottomPanelColorSprites[tier];
		}
		else
		{
			BottomPanelColor.gameObject.SetActive(false);
		}

		if(BottomPanelSprites[tier] != null)
		{
			BottomPanel.gameObject.SetActive(true);
			BottomPanel.sprite = BottomPanelSprites[tier];
		}
		else
		{
			BottomPanel.gameObject.SetActive(false);
		}

		if(BottomOrnamentSprites[tier] != null)
		{
			BottomOrnament.gameObject.SetActive(true);
			BottomOrnament.sprite = BottomOrnamentSprites[tier];
		}
		else
		{
			BottomOrnament.gameObject.SetActive(false);
		}

		if(CardBorderSprites[tier] != null)
		{
			CardBorder.gameObject.SetActive(true);
			CardBorder.sprite = CardBorderSprites[tier];
		}
		else
		{
			CardBorder.gameObject.SetActive(false);
		}

		if(NameContainerSprites[tier] != null)
		{
			NameContainer.gameObject.SetActive(true);
			NameContainer.sprite = NameContainerSprites[tier];
		}
		else
		{
			NameContainer.gameObject.SetActive(false);
		}

		if(RarityIconSprites[tier] != null)
		{
			RarityIcon.gameObject.SetActive(true);
			RarityIcon.sprite = RarityIconSprites[tier];
		}
		else
		{
			RarityIcon.gameObject.SetActive(false);
		}

		// Walks as many slots as the highest rarity allows, touching only those present in both
		// lists. Slots under this card's rarity maximum show an empty pip and hide the full pip.
		// The other slots hide only their empty pip.
		for(int i=0; i<Singleton<GameDataManager>.Instance.CardsProgress.MaximumEvolutionForRarity(CardRarity.Legendary); ++i)
		{
			if(i < EvolutionEmpty.Count && i < EvolutionFull.Count)
			{
				if(i < Singleton<GameDataManager>.Instance.CardsProgress.MaximumEvolutionForRarity(cardData.StaticData.rarity))
				{
					EvolutionEmpty[i].gameObject.SetActive(true);
					EvolutionFull[i].gameObject.SetActive(false);

					if(EvolutionEmptySprites[tier] != null)
					{
						EvolutionEmpty[i].sprite = EvolutionEmptySprites[tier];
					}
				}
				else
				{
					EvolutionEmpty[i].gameObject.SetActive(false);
				}
			}
		}

		// Lights the first evolutionLevel full pips. For example, with a rarity maximum of 3 and
		// level 2, slots 0–2 show empty pips and slots 0–1 show full ones.
		for(int i=0; i<cardData.evolutionLevel; ++i)
		{
			if(i < EvolutionFull.Count)
			{
				EvolutionFull[i].gameObject.SetActive(true);
			}
		}

		if(SelectIcon != null)
		{
			SelectIcon.SetActive(false);

			// indexInDeck is zero-based, so index 0 shows rank "1". RankInTeam is written only
			// when the card is in the deck.
			if(cardData.indexInDeck != CardData.NOT_IN_DECK_INDEX)
			{
				SelectIcon.SetActive(true);
				RankInTeam.text = (cardData.indexInDeck + 1).ToString();
			}
		}
	}

	/// <summary>
	/// A tier beyond a family's array logs an error and keeps the previous icon. SetNativeSize then
	/// resizes to whatever sprite is present.
	/// </summary>
	protected override void SetFamilyIcon()
	{
		int tier = (int)cardData.CardRarity;

		switch(cardData.Family)
		{
		case CardData.CardFamily.Offroad:
			if(tier < FamilyOffroadImage.Length)
			{
				FamilyIcon.sprite = FamilyOffroadImage[tier];
			}
			else
			{
				Debug.LogError("Family offroad missing");
			}
			break;

		case CardData.CardFamily.Polyvalent:
			if(tier < FamilyPolyvalentImage.Length)
			{
				FamilyIcon.sprite = FamilyPolyvalentImage[tier];
			}
			else
			{
				Debug.LogError("Family polyvalent missing");
			}
			break;

		case CardData.CardFamily.Specialist:
			if(tier < FamilySpecialistImage.Length)
			{
				FamilyIcon.sprite = FamilySpecialistImage[tier];
			}
			else
			{
				Debug.LogError("Family specialist missing");
			}
			break;

		case CardData.CardFamily.Technic:
			if(tier < FamilyTechnicImage.Length)
			{
				FamilyIcon.sprite = FamilyTechnicImage[tier];
			}
			else
			{
				Debug.LogError("Family technic missing");
			}
			break;
		}

		FamilyIcon.SetNativeSize();
	}

	public bool IsCardInDeck()
	{
		return cardData.indexInDeck != CardData.NOT_IN_DECK_INDEX;
	}

	/// <summary>
	/// Mirrors cardData.Selected. The bool overload below sets the overlay directly and leaves the
	/// data unchanged.
	/// </summary>
	protected override void SetSelected()
	{
		if(DarkOverlay != null)
		{
			DarkOverlay.gameObject.SetActive(cardData.Selected);
		}
	}

	public void SetSelected(bool value)
	{
		if(DarkOverlay != null)
		{
			DarkOverlay.gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// The controller is notified on every allowed tap. Only from the hub main screen does the tap
	/// also play a sound, open the collection screen and focus this card there.
	/// </summary>
	public override void OnClick()
	{
		if(!canInteract) { return; }
		if (CollectionSceneController.Instance != null)
		{
			CollectionSceneController.Instance.CollectionCardClicked(this);
		}

		if (MenusScreensManager.Instance.ActualScreen == MenuScreenType.HubMain)
		{
			Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
			MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.CollectionMain);

			if (CollectionSceneController.Instance != null)
			{
				CollectionSceneController.Instance.CrtViewPopulator.ShowTargetDataObject(this);
			}
		}
	}

	public void DisableTeamIcon()
	{
		SelectIcon.gameObject.SetActive(false);
	}

	/// <summary>
	/// Without a scene controller, it opens the card detail popup and fills it with this card. This
	/// relies on the popup just pushed being the current one.
	/// </summary>
	public void OnLongPress()
	{
		if (CollectionSceneController.Instance != null)
		{
			CollectionSceneController.Instance.CollectionCardLongPressed(cardData);
		}
		else
		{
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.CardDetail);
			MenuPopup_CardDetail popup = MenusPopupsManager.Instance.CurrentMenuPopup() as MenuPopup_CardDetail;
			popup.SetPopupCardDetailed(cardData);
		}
	}
}

/*
 * Card view in the deck list of the collection screen: a click or long press hands this card's
 * data to the collection scene controller when one exists, and otherwise a long press opens a card
 * detail popup. It also draws evolution pips, showing as many as the card's rarity allows and
 * filling those already reached, and toggles player or opponent colouring.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;

public class CollectionDeckCard : BaseCollectionCard
{
	public override void OnClick()
	{
		if(CollectionSceneController.Instance != null){
			CollectionSceneController.Instance.DeckCardClicked(cardData ,cardData.indexInDeck);
		}

	}

	public Sprite EvoPointEmpty;
	public Sprite EvoPointFull;
	public GameObject DarkOverlay;
	public GameObject PlayerColor;
	public GameObject OpponentColor;
	public List<GameObject> LEvolutionPoint=new List<GameObject>();

	protected override void SetCardSpecificAssets()
	{
		if (EvoPointFull == null || EvoPointEmpty == null) {
			Debug.LogWarning ("EvoPointFull sprite texture not assigned");
			return;
		}
		int evolutions =cardData.evolutionLevel;
		int maxEvolutions=CardData.GetMaxEvolutionsAvailableForRarity(cardData.StaticData.rarity);
		int i = 0;
		// Each pip up to the Legendary maximum is shown only below this rarity's maximum, and
		// indexes past the list's end are skipped.
		for (i = 0; i < Singleton<GameDataManager>.Instance.CardsProgress.MaximumLevelForRarity(CardRarity.Legendary); ++i)
		{
			if(i < LEvolutionPoint.Count){
				if (i < maxEvolutions) {
					LEvolutionPoint [i].SetActive (true);
				} else {
					LEvolutionPoint [i].SetActive (false);
				}
			}
		}
		// Caps filled pips at the rarity maximum, e.g. level 5 with maximum 3 fills three.
		evolutions = Math.Min (evolutions, maxEvolutions);
		for (i = 0; i < evolutions; ++i)
		{
			LEvolutionPoint[i].GetComponent<Image>().sprite = EvoPointFull;
		}
		for (i = evolutions; i < maxEvolutions; ++i)
		{
			if(i < LEvolutionPoint.Count)
				LEvolutionPoint [i].GetComponent<Image>().sprite = EvoPointEmpty;
		}

	}
	public void SetCardTeamColor(bool opponent)
	{
		// Colours change only when both objects are assigned, otherwise nothing happens.
		if(OpponentColor != null && PlayerColor != null)
		{
			OpponentColor.SetActive(opponent);
			PlayerColor.SetActive(!opponent);
		}
	}

	public void OnLongPress(){
		if(CollectionSceneController.Instance != null)
		{
			CollectionSceneController.Instance.CollectionCardLongPressed(cardData);
		}
		else
		{
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.CardDetail);
			// Reads back the popup just pushed and fills it with this card.
			MenuPopup_CardDetail cardDetail = (MenusPopupsManager.Instance.CurrentMenuPopup()) as MenuPopup_CardDetail;
			cardDetail.SetPopupCardDetailed(cardData);
		}
	}

}

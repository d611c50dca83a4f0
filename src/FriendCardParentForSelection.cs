/*
 * Shows one friend in a selection list: SetFriendData writes the friend's name and displays their
 * leader card, flagged as a friend card, as a battle card view, and OnClick reports this entry to
 * the registered handler. The battle card view is created from the prefab under the placeholder on
 * first use and reused on later calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendCardParentForSelection : MonoBehaviour
{
	public delegate void FriendSelected(FriendCardParentForSelection fcpfs);

	public Text friendNameLabel;

	private PlayerData friendData;

	public GameObject cardRepresentationForBattlePrefab;
	public RectTransform cardRepresentationForBattlePlaceholder;

	public CardRepresentationForBattle cardRepresentationForBattle;

	protected event FriendSelected onFriendSelected;

	public PlayerData GetFriendData()
	{
		return friendData;
	}

	public void SetFriendData(PlayerData friend)
	{
		friendData = friend;

        // A null friend is stored but leaves the name and card of any previous friend on screen.
        if (friendData != null)
		{
			if (friendNameLabel != null)
			{
				friendNameLabel.text = friendData.playerName;
			}
			CardData tmpLeaderCardFriend = friendData.GetLeaderCard();
			// The flag is set on the card object that GetLeaderCard returns, before it is
			// displayed.
			tmpLeaderCardFriend.isFriendCard = true;
			SetCardData(tmpLeaderCardFriend);
		}
	}

	protected void SetCardData(CardData cardData)
	{
		// First we instantiate the card prefab
		if (cardRepresentationForBattle == null && cardRepresentationForBattlePrefab != null)
		{
			GameObject tmpCardRepresentationForBattleGO = GameObject.Instantiate(cardRepresentationForBattlePrefab) as GameObject;

			// Set it as a child of the placeholder
			RectTransform tmpCardRepresentationTransform = tmpCardRepresentationForBattleGO.GetComponent<RectTransform>();
			// SetParent keeps world position by default, so local position, rotation and scale are
			// reset to sit exactly on the placeholder.
			if (tmpCardRepresentationTransform != null)
			{
				tmpCardRepresentationTransform.SetParent(cardRepresentationForBattlePlaceholder);
				tmpCardRepresentationTransform.anchoredPosition3D	= Vector3.zero;
				tmpCardRepresentationTransform.localEulerAngles		= Vector3.zero;
				tmpCardRepresentationTransform.localScale			= Vector3.one;
			}

			// Get the card representation component
			CardRepresentationForBattle tmpCardRepresentation = tmpCardRepresentationForBattleGO.GetComponent<CardRepresentationForBattle>();
			if (tmpCardRepresentation != null)
			{
				cardRepresentationForBattle = tmpCardRepresentation;
			}
			else
			{
				// On failure the field stays null, so the next call instantiates the prefab again.
				Debug.LogError("The new instantiated gameobject has no component CardRepresentationForBattle. Destroying it.");
				Destroy(tmpCardRepresentationForBattleGO);
			}
		}

		// Update data
		if (cardRepresentationForBattle != null)
		{
			// Try to get the card data for trial
			CardDataForTrial tmpCardDataForTrial = cardRepresentationForBattle.cardDataForTrial;
			if (tmpCardDataForTrial == null)
			{
				// A view without trial data gets a new component, which is then filled from the
				// card.
				tmpCardDataForTrial = cardRepresentationForBattle.gameObject.AddComponent<CardDataForTrial>();
			}

			tmpCardDataForTrial.InitWithCardData(cardData);

			cardRepresentationForBattle.InitWithCardDataForTrial(tmpCardDataForTrial, true);
		}
	}

	public void SetFriendSelectedEvent(FriendSelected friendSelectedDelegate)
	{
		// Assignment replaces any earlier handler, so a cell populated many times still calls only
		// one.
		onFriendSelected = friendSelectedDelegate;
	}

	public void OnClick()
	{
		if (onFriendSelected != null)
		{
			onFriendSelected(this);
		}
	}
}

/*
 * Fills one friend cell of the friend list from a PlayerData and handles the cell's button
 * presses. Assigning PlayerData switches the cell between an invite layout, used when the player
 * name is empty, and a profile layout showing the name, the first deck card, the last-connection
 * time and a relation icon. The setter also records a ButtonActionType, which ActionButtonClicked
 * later reads to select the friend, send a help request or open a paid removal confirmation.
 * RemoveFriend spends removeCost coins, then asks BelviniaManager to remove the friend while a
 * loading popup is shown.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class FriendView : MonoBehaviour
{
	/// <summary>
	/// Coin price of removing a friend. Both the confirmation text and the charge in RemoveFriend
	/// use it, so the shown price and the spent amount always match.
	/// </summary>
	private const int removeCost = 3000;

	//Content text and images
	public Text PlayerName;
	public Text LastConnectionDate;
	public Text CardName;
	public Text InviteFriendText;
	public Text ActionButtonText;
	public Image FBImage;
	public Image FriendTypeImage;
	public Sprite DefaultFBPicture;
	public Sprite FBIcon;
	public Sprite FavoriteIcon;
    public GameObject ActionButton;
	public ImageDownloadable FBDownloableImage;
	public RectTransform CardPlaceHolder;
	public GameObject CardPrefab;

	/// <summary>
	/// Card widget created on the first profile assignment and reused on later assignments to this
	/// view, so reassigning data does not add extra cards under CardPlaceHolder.
	/// </summary>
	private CollectionDeckCard collectionCard;
	private PlayerData playerData;

	/// <summary>
	/// Written by the PlayerData setter and read by ActionButtonClicked. The button label and this
	/// action are chosen together, so the two must stay in step.
	/// </summary>
	private ButtonActionType buttonActionType;

	public enum ButtonActionType { None, SelectFriend, Nudge, Unavailable, Remove }

	public PlayerData PlayerData 
	{ 
		get { return playerData; }
		set
		{
			playerData = value;
			// An empty or null player name marks an entry with no friend behind it, and that entry
			// gets the invite layout instead of a profile.
			if(string.IsNullOrEmpty(playerData.playerName))
			{
				ShowFacebookInvite();
				// The invite text depends on FacebookEnabled and IsLoggedIn both holding; if
				// either is false, the find-friends text is used instead.
				if(Singleton<BelviniaManager>.Instance.FacebookEnabled && Singleton<FacebookManager>.Instance.IsLoggedIn)
				{
					InviteFriendText.text = Localization.Get("INVITE_YOUR_FRIENDS");
				}
				else
				{
					InviteFriendText.text = Localization.Get("FIND_FRIENDS");
				}
				FriendTypeImage.gameObject.SetActive(false);
			}
			else
			{
				ShowPlayerProfile();
				PlayerName.text = playerData.playerName;

				//Card
				if(collectionCard == null)
				{
					GameObject cardGO = GameObject.Instantiate(CardPrefab);
					collectionCard = cardGO.GetComponent<CollectionDeckCard>();
					RectTransform cardRT = cardGO.transform as RectTransform;
					// Parenting with worldPositionStays false keeps the prefab's local layout
					// relative to the placeholder.
					cardRT.SetParent(CardPlaceHolder, false);
				}
				// The friend's deck must hold at least one card, because the first card is the one
				// displayed.
				collectionCard.CardData = playerData.Deck.Cards[0];

				//Last Connection
				TimeSpan playerLastConnectionTimeSpan = TimeSpan.Zero;
				// The age is computed only when server time is updated and LastConnected is not
				// DateTime.MaxValue. Otherwise the span stays Zero, which also stops the Remove
				// action from being offered below.
				if( ServerTime.IsUpdated && playerData.LastConnected != DateTime.MaxValue )
				{
					LastConnectionDate.gameObject.SetActive(true);
					playerLastConnectionTimeSpan = ServerTime.Now - playerData.LastConnected;
					// Days are left out when zero, hours when both days and hours are zero, and
					// minutes are always appended. For example, 2 days 3 hours 15 minutes gives
					// "2d 3h15", and 0 days 0 hours 7 minutes gives "7".
					LastConnectionDate.text = string.Format(Localization.Get("LAST_CONNECTED_{0}_AGO"),
						(playerLastConnectionTimeSpan.Days == 0 ? string.Empty : playerLastConnectionTimeSpan.Days.ToString() + "d ") + 
						((playerLastConnectionTimeSpan.Days == 0 && playerLastConnectionTimeSpan.Hours == 0) ? string.Empty : playerLastConnectionTimeSpan.Hours.ToString() + "h") + 
						playerLastConnectionTimeSpan.Minutes.ToString()
					);
				}
				else
				{
					LastConnectionDate.gameObject.SetActive(false);
				}

				//Rarity text
				string rarityTextToken = "GACHA_CARD_COMMON";
				// Common, and any rarity without a case, keeps the common token.
				switch (playerData.Deck.Cards[0].CardRarity)
				{
					case CardRarity.Common:
						break;
					case CardRarity.Uncommon:
						rarityTextToken = "GACHA_CARD_UNCOMMON";
						break;
					case CardRarity.Rare:
						rarityTextToken = "GACHA_CARD_RARE";
						break;
					case CardRarity.Super_Rare:
						rarityTextToken = "GACHA_CARD_SUPER_RARE";
						break;
					case CardRarity.Ultra_Rare:
						rarityTextToken = "GACHA_CARD_ULTRA_RARE";
						break;
					case CardRarity.Epic:
						rarityTextToken = "GACHA_CARD_EPIC";
						break;
					case CardRarity.Legendary:
						rarityTextToken = "GACHA_CARD_LEGEND";
						break;
				}
				CardName.text = playerData.Deck.Cards[0].CardName + " - " + Localization.Get( rarityTextToken.ToUpperInvariant() );
				
				//Player status
				switch(playerData.FriendStatus as PlayerData.FriendRelation?)
				{
					case PlayerData.FriendRelation.Facebook:
						FriendTypeImage.gameObject.SetActive(true);
						FriendTypeImage.sprite = FBIcon;
						break;
					case PlayerData.FriendRelation.Favorite:
						FriendTypeImage.gameObject.SetActive(true);
						FriendTypeImage.sprite = FavoriteIcon;
						break;
					case PlayerData.FriendRelation.Anonymous:
					case PlayerData.FriendRelation.NPC:
						FriendTypeImage.gameObject.SetActive(false);
						break;
					default:
						FriendTypeImage.gameObject.SetActive(false);
						break;
					
				}

                
                // A friend not yet used today can always be selected, while a used friend gets an
                // action that depends on the relation. ShowPlayerProfile has already hidden the
                // button, so a relation with no case here, such as NPC, leaves it hidden.
                if (playerData.alreadyUsedToday)
                {
                    //Check the status to enable the buttons
                    switch (playerData.FriendStatus as PlayerData.FriendRelation?)
                    {
                        case PlayerData.FriendRelation.Facebook:
                            ActionButton.SetActive(true);
                            buttonActionType = ButtonActionType.Nudge;
                            ActionButtonText.text = Localization.Get("NUDGE").ToUpper();
                            break;
                        case PlayerData.FriendRelation.Favorite:
                            // Removal is offered only for favorites last seen at least three full
                            // days ago. For example, 3 days 1 hour gives Remove, while 2 days 23
                            // hours gives Unavailable. A Zero span from unknown timing also gives
                            // Unavailable.
                            if (playerLastConnectionTimeSpan != TimeSpan.Zero && playerLastConnectionTimeSpan.Days >= 3)
                            {
                                ActionButton.SetActive(true);
                                buttonActionType = ButtonActionType.Remove;
                                ActionButtonText.text = Localization.Get("REMOVE").ToUpper();
                            }
                            else
                            {
                                ActionButton.SetActive(true);
                                buttonActionType = ButtonActionType.Unavailable;
                                ActionButtonText.text = Localization.Get("UNAVAILABLE").ToUpper();
                            }
                            break;
                        case PlayerData.FriendRelation.Anonymous:
                            ActionButton.SetActive(true);
                            buttonActionType = ButtonActionType.Unavailable;
                            ActionButtonText.text = Localization.Get("UNAVAILABLE").ToUpper();
						break;
                    }
                }
                else
                {
                    ActionButton.SetActive(true);
                    buttonActionType = ButtonActionType.SelectFriend;
                    ActionButtonText.text = Localization.Get("SELECT").ToUpper();
                }
			}
		}
	}
    
    //The way the game represents a valid user with no friends
	private void ShowFacebookInvite()
	{
		PlayerName.gameObject.SetActive(false);
		LastConnectionDate.gameObject.SetActive(false);
		CardName.gameObject.SetActive(false);
		InviteFriendText.gameObject.SetActive(true);
		FBImage.gameObject.SetActive(true);
        ActionButton.SetActive(false);
        CardPlaceHolder.gameObject.SetActive(false);
	}
	
	private void ShowPlayerProfile()
	{
		PlayerName.gameObject.SetActive(true);
		LastConnectionDate.gameObject.SetActive(true);
		CardName.gameObject.SetActive(true);
		InviteFriendText.gameObject.SetActive(false);
		FBImage.gameObject.SetActive(false);
        // The action button is hidden here and shown again only by the action selection in the
        // PlayerData setter.
        ActionButton.SetActive(false);
		CardPlaceHolder.gameObject.SetActive(true);
	}

    public void FriendClicked()
    {
        // Clicks do nothing when no FriendSelection exists or the friend was already used today,
        // which matches the setter not offering Select in that case.
        if (FriendSelection.Instance != null && !playerData.alreadyUsedToday)
        {
            FriendSelection.Instance.FriendSelected(playerData);
        }
    }

    public void ActionButtonClicked()
    {
        switch (buttonActionType)
        {
            case ButtonActionType.SelectFriend:
                FriendClicked();
                break;
            case ButtonActionType.Remove:
                //Show the popup
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                string description = string.Format(Localization.Get("REMOVE_FRIEND_DESC"), playerData.playerName, " " + removeCost + " " + Localization.Get("soft_currency"));
                // RemoveFriend is passed as the popup's confirm callback, so the charge and the
                // removal start from the popup rather than from this click.
                popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning, Localization.Get("REMOVE_FRIEND"), description, RemoveFriend, null, MenuPopup_Notification.ImageToDisplayType.None, true);
                break;
            case ButtonActionType.Nudge:
                //Must be a Fb user
                Singleton<FacebookManager>.Instance.SendHelpRequest(null, null);
                break;
            default:
                break;
        }
    }

    public void RemoveFriend()
    {
        // The removal request runs inside the SpendCoins callback, so the server call comes after
        // the coin charge. The last argument passes null, so no second callback is given.
        Singleton<GameDataManager>.Instance.PlayerData.SpendCoins(removeCost, () =>
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            // The success and failure callbacks both pop the loading popup pushed just above, and
            // only the success callback refreshes the friend scroll view.
            Singleton<BelviniaManager>.Instance.RemoveFriend(playerData.BelviniaId, () =>
            {
                if (FriendSelection.Instance != null)
                {
                    FriendSelection.Instance.UpdateFriendScrollView();
                }

                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }, null);
    }
}

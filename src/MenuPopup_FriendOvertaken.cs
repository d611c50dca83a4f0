using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the popup to display when a friend has overtaken
/// </summary>
public class MenuPopup_FriendOvertaken : MenuPopup
{
    /// <summary>
    /// Profile picture for the user
    /// </summary>
    public Image userPicture;

    /// <summary>
    /// Profile picture for the friend
    /// </summary>
    public Image friendPicture;

    /// <summary>
    /// Display the profile picture of the user
    /// </summary>
    public ImageDownloadable UserDownloadableImage;

    /// <summary>
    /// Display the profile picture of the friend
    /// </summary>
    public ImageDownloadable FriendDownloadableImage;

    /// <summary>
    /// Facebook id of the overtaken friend
    /// </summary>
    public string friendFacebookID;

    /// <summary>
    /// User card gameobject
    /// </summary>
    public GameObject userCardParent;

    /// <summary>
    /// Friend card gameobject
    /// </summary>
    public GameObject friendCardParent;

    /// <summary>
    /// Card prefab
    /// </summary>
    public GameObject CardPrefab;

    /// <summary>
    /// Shows the congratulation text referring to the overtaken friend
    /// </summary>
    public Text CongratsText;

    /// <summary>
    /// User name
    /// </summary>
    public Text UserName;

    /// <summary>
    /// Friend name
    /// </summary>
    public Text FriendName;

    /// <summary>
    /// Callback when notify is clicked
    /// </summary>
    private void OnNotifyPressed()
    {
        Singleton<FacebookManager>.Instance.SendOvertakeNotification(
            this.friendFacebookID,
            Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id,
            Localization.Get("fbnotification_overtaken_msg"),
            Localization.Get("fbnotification_overtaken_title"),
            null,
            null);
    }

    /// <summary>
    /// Init the infos of the overtaken friend
    /// </summary>
    /// <param name="friend">Player data of the overtaken friend</param>
    public void InitFriendOvertakenPopup(PlayerData friend)
    {
        // A listener is added on every call, so calling this twice sends the notification twice
        // per press.
        this.friendFacebookID = friend.FacebookId;

        // Setting callbacks of buttons
        Button notifyButton = this.gameObject.transform.Find("Window/Notify Button").GetComponent<Button>();
        notifyButton.onClick.AddListener(this.OnNotifyPressed);

        // Adding user leader card
        if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
        {
            // Sprite.Create allocates a new sprite every time this runs.
            if (Singleton<GameDataManager>.Instance.PlayerData.ProfilePicture != null && this.userPicture != null)
            {
                this.userPicture.sprite = Sprite.Create(Singleton<GameDataManager>.Instance.PlayerData.ProfilePicture,
                    new Rect(0, 0, Singleton<GameDataManager>.Instance.PlayerData.ProfilePicture.width, Singleton<GameDataManager>.Instance.PlayerData.ProfilePicture.height),
                    Vector2.zero);
            }
            else
            {
                Debug.LogWarning("No user profil picture");
            }

            // Create card
            if(CardPrefab != null)
            {
                GameObject card = GameObject.Instantiate(this.CardPrefab);
                CollectionCard collectionCardFriend = card.GetComponent<CollectionCard>();
                if (collectionCardFriend != null)
                {
                    collectionCardFriend.CardData = Singleton<GameDataManager>.Instance.PlayerData.GetLeaderCard();
                    collectionCardFriend.DisableTeamIcon();
                }
                else
                {
                    Debug.LogError("userCard == null");
                }
                // With worldPositionStays set to false, the card keeps its prefab layout under the
                // parent.
                card.transform.SetParent(this.userCardParent.transform, false);
            }
            else
            {
                Debug.LogError("No prefab");
            }
        }

        // Adding overtaken friend leader card
        if (this.friendPicture != null && !string.IsNullOrEmpty(friend.FacebookId))
        {
            // The friend's picture is downloaded only when there is a Facebook id; the friend's
            // card is still built without one.
            this.FriendDownloadableImage.SetDownload(Singleton<FacebookManager>.Instance.GetFriendPictureURL(friend.FacebookId), friend.FacebookId);
        }
        else
        {
            Debug.LogWarning("No friend profil picture");
        }

        if (this.CardPrefab != null)
        {
            GameObject card = GameObject.Instantiate(this.CardPrefab);
            CollectionCard collectionCard = card.GetComponent<CollectionCard>();
            if (collectionCard != null)
            {
                collectionCard.CardData = friend.GetLeaderCard();
            }
            else
            {
                Debug.LogError("friendCard == null");
            }

            card.transform.SetParent(this.friendCardParent.transform, false);
        }
        else
        {
            Debug.LogError("No prefab");
        }

        // Personalizing the popup with game infos
        CongratsText.text = string.Format(Localization.Get("FRIEND_OVERTAKEN_DESC"), friend.playerName, Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.StageName);
        this.UserName.text = Singleton<GameDataManager>.Instance.PlayerData.playerName;
        this.FriendName.text = friend.playerName;
        this.UserDownloadableImage.SetDownload(Singleton<FacebookManager>.Instance.GetUserPictureURL(), Singleton<FacebookManager>.Instance.GetUserId());
    }
}

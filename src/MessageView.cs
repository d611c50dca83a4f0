/*
 * Shows one inbox message. Assigning MessageData fills the title, body and button label by message
 * type, then picks the icon from the reward type. ReadButtonClicked opens the message's page for
 * default messages. For other types it asks the messages screen to read the message and reloads
 * the list on success. Sender names are shown in upper case.
 */
using UnityEngine;
using UnityEngine.UI;
using Belvinia.Entities;
using System;

public class MessageView : MonoBehaviour {
    private BelviniaMessageData messageData;

    public Text Message;
    public Text Title;
    public Text ReadButtonText;
    public Image MessageImage;

    public Sprite EnergySprite;
    public Sprite CoinSprite;
    public Sprite GemSprite;
    public Sprite HyperGachaSprite;
    public Sprite SuperGachaSprite;
    public Sprite NormalGachaSprite;
    public Sprite SelrolorIcon;
    public Sprite CyclingStarIcon;
    public Sprite DefaultFBPicture;
    public ImageDownloadable FBDownloableImage;

    public BelviniaMessageData MessageData
    {
        get { return messageData; }
        set
        {
            messageData = value;
            // The body is set first, so types not handled by the switch still show the raw
            // message.
            Message.text = messageData.Message;
            switch (messageData.BelviniaMessageDataType)
            {
                case BelviniaMessageData.BelviniaMessageType.Message:
                    Debug.Log("message type not used yet");
                    Message.text = messageData.Message;

                    ReadButtonText.text = Localization.Get("READ");
                    break;
                case BelviniaMessageData.BelviniaMessageType.OvertakeNotification:
                    Title.text = string.Format(Localization.Get("CHALLENGES_YOU_TITLE"), messageData.Sender.ToUpper());
                    Message.text = string.Format(Localization.Get("CHALLENGES_YOU"), messageData.Sender.ToUpper());

                    if (!string.IsNullOrEmpty(messageData.SenderID))
                    {
                        // Fetches the sender's 64×64 profile picture by SenderID and downloads it
                        // when the URL arrives. This is skipped when SenderID is empty.
                        Singleton<FacebookManager>.Instance.GetPictureURL(messageData.SenderID, 64, 64, null, (url) =>
                        {
                            FBDownloableImage.SetDownload(url,messageData.SenderID);
                        });
                    }

                    ReadButtonText.text = Localization.Get("PLAY");
                    break;
                case BelviniaMessageData.BelviniaMessageType.Request:
                    Title.text = string.Format(Localization.Get("NEEDS_HELP_TITLE"), messageData.Sender.ToUpper());
                    // The reward type's enum name is used as the localization key.
                    Message.text = string.Format(Localization.Get("NEEDS_HELP"), messageData.Sender.ToUpper(), Localization.Get(messageData.RewardType.ToString()).ToUpper());


                    ReadButtonText.text = Localization.Get("HELP");
                    break;
                case BelviniaMessageData.BelviniaMessageType.Reward:
                    Title.text = messageData.RewardAmount.ToString() + " " + Localization.Get(messageData.RewardType.ToString());
                    // The upper-cased title is also inserted into the body, so both show the same
                    // amount and reward name.
                    Title.text = Title.text.ToUpper();
                    Message.text = string.Format(Localization.Get("SENT_YOU"), messageData.Sender.ToUpper(), Title.text);

                    ReadButtonText.text = Localization.Get("COLLECT");
                    break;
                case BelviniaMessageData.BelviniaMessageType.RewardWithThanks:
                    Title.text = messageData.RewardAmount.ToString() + " " + Localization.Get(messageData.RewardType.ToString());
                    Title.text = Title.text.ToUpper();

                    Message.text = string.Format(Localization.Get("SENT_YOU"), messageData.Sender.ToUpper(), Title.text);

                    ReadButtonText.text = Localization.Get("COLLECT&RESEND");

                    // When the lookup returns exactly the key text, spaces are added around the
                    // ampersand for display.
                    if (ReadButtonText.text == "COLLECT&RESEND")
                        ReadButtonText.text = "COLLECT & RESEND";
                    break;
                case BelviniaMessageData.BelviniaMessageType.DefaultMessage:
                    Title.text = string.Empty;
                    Message.text = messageData.Message;

                    ReadButtonText.text = Localization.Get("CHECK");

                    // The icon comes from comparing the body with two localized default messages.
                    // Other text keeps the current sprite unless the reward switch below replaces
                    // it.
                    if (messageData.Message == Localization.Get("DEFAULT_MESSAGE2"))
                        MessageImage.sprite = SelrolorIcon;
                    else if (messageData.Message == Localization.Get("DEFAULT_MESSAGE1"))
                        MessageImage.sprite = CyclingStarIcon;

                    break;
                default:
                    break;
            }

            // Runs for every type after the first switch, so a handled reward type overrides any
            // icon set above, including the default-message ones.
            switch (messageData.RewardType)
            {
                case RewardType.Energy:
                    MessageImage.sprite = EnergySprite;
                    break;
                case RewardType.HyperGacha:
                    MessageImage.sprite = HyperGachaSprite;                                           
                    break;
                case RewardType.SoftCurrency:
                    MessageImage.sprite = CoinSprite;
                    break;
                case RewardType.HardCurrency:
                    MessageImage.sprite = GemSprite;
                    break;
                case RewardType.SuperGacha:
                    MessageImage.sprite = SuperGachaSprite;
                    break;
                case RewardType.NormalGacha:
                    MessageImage.sprite = NormalGachaSprite;
                    break;
                default:
                    Debug.Log("Not handled yet");
                    break;
            }
        }
    }

    public void ReadButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);

        // Default messages open the page given by the localized PageURL value, and no read request
        // is sent.
        if (messageData.BelviniaMessageDataType == BelviniaMessageData.BelviniaMessageType.DefaultMessage)
            Singleton<WebViewManager>.Instance.LoadUrl(Localization.Get(messageData.PageURL));
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            // After a successful read, the message list reloads before the popup closes. On
            // failure, only the popup closes.
            MenuScreen_Messages.Instance.ReadMessage(MessageData, () =>
            {
                MenuScreen_Messages.Instance.LoadMessages();
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }
}

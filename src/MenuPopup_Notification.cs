/*
 * Shows a notification dialog built from a type, title, message, optional image or card, and
 * optional confirm and cancel callbacks. It keeps a stack of PopupNotificationData so that several
 * notifications can share one popup instance. SetNotificationPopup records the request when
 * shouldStack is true and then sets up buttons, text, image and sound. The button handlers pop the
 * top entry and either close the popup through MenusPopupsManager or show the next stacked entry.
 * The two callback fields always belong to the entry on screen and are replaced on every display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuPopup_Notification : MenuPopup {
	public enum NotificationType{
		Error,
		Warning,
		Information
	}

	public enum ImageToDisplayType{
		None,
		Energy,
		Gem,
		Coin,
		NGacha,
		SGacha,
		HGacha,
		Card
	}

	/// <summary>
	/// Callbacks of the entry currently displayed; SetNotificationPopup overwrites both each time
	/// it runs.
	/// </summary>
	System.Action retryCallback;
	System.Action cancelCallback;

	public Text Title;
	public Text Message;
	public Text MessageWithImage;
	public Image PopupTypeImage;
	public Image ImageToDisplay;
	public Transform CardPlaceHolder;
	public GameObject CardPrefab;

	public Sprite ErrorSprite;
	public Sprite WarningSPrite;
	public Sprite InformationSprite;
	public Sprite EnergySprite;
	public Sprite CoinSprite;
	public Sprite GemSprite;
	public Sprite NGachaSprite;
	public Sprite SGachaSprite;
	public Sprite HGachaSprite;

	public Text CancelButton;
	public Text YesButton;
	public Text OkButton;
	public GameObject ExitButton;

	public Button CancelButtonButton;
	public Sprite GreenButton;
	public Sprite GreenButtonActive;
	public Sprite RedButton;
	public Sprite RedButtonActive;
	public Color GreenTextOutline;
	public Color RedTextOutline;

	/// <summary>
	/// Pending notifications, newest on top; the top is the entry on screen, so the handlers pop it
	/// and then Peek the next one to redisplay.
	/// </summary>
	public Stack<PopupNotificationData> NotificationPopups= new Stack<PopupNotificationData>();

	/// <summary>
	/// The stored data keeps the raw callbacks, which may be null, rather than EmptyCallback, so
	/// replaying an entry reaches the same button layout as the first display.
	/// </summary>
	public void SetNotificationPopup(NotificationType type, string title, string message, System.Action retryCallback = null, System.Action cancelCallback = null, ImageToDisplayType imageToDisplay = ImageToDisplayType.None, bool shouldStack = true, string retryButtonName = "", string cancelButtonName = "", bool useExit = false, CardData cardToDisplay = null ) {
		if(shouldStack) {
			PopupNotificationData data = new PopupNotificationData();
			data.type = type;
			data.title = title;
			data.message = message;
			data.retryCallback = retryCallback;
			data.cancelCallback = cancelCallback;
			data.imageToDisplay = imageToDisplay;
			data.retryButtonName = retryButtonName;
			data.cancelButtonName = cancelButtonName;
			data.useExit = useExit;
			data.cardToDisplay = cardToDisplay;

			NotificationPopups.Push(data);
		}

		// A confirm callback shows the Yes and Cancel pair; without one, only the Ok button is
		// shown.
		if(retryCallback != null) {
			this.retryCallback = retryCallback;
			YesButton.transform.parent.gameObject.SetActive(true);
			CancelButton.transform.parent.gameObject.SetActive(true);
			OkButton.transform.parent.gameObject.SetActive(false);
		} else {
			// Null callbacks are replaced with EmptyCallback, so after this call both fields are
			// never null.
			this.retryCallback = EmptyCallback;
			YesButton.transform.parent.gameObject.SetActive(false);
			CancelButton.transform.parent.gameObject.SetActive(false);
			OkButton.transform.parent.gameObject.SetActive(true);
		}

		if(cancelCallback != null) {
			this.cancelCallback = cancelCallback;
		} else {
			this.cancelCallback = EmptyCallback;
		}

		Title.text = title;
		Message.text = message;
		MessageWithImage.text = message;

		// Every image type except None and Card swaps Message for MessageWithImage and hides the
		// card holder.
		switch(imageToDisplay) {
			case ImageToDisplayType.Energy:
				ImageToDisplay.sprite = EnergySprite;
				ImageToDisplay.gameObject.SetActive(true);
				MessageWithImage.gameObject.SetActive(true);
				Message.gameObject.SetActive(false);
				CardPlaceHolder.gameObject.SetActive(false);
			break;

			case ImageToDisplayType.Gem:
				ImageToDisplay.sprite = GemSprite;
				ImageToDisplay.gameObject.SetActive(true);
				MessageWithImage.gameObject.SetActive(true);
				Message.gameObject.SetActive(false);
				CardPlaceHolder.gameObject.SetActive(false);
			break;

			case ImageToDisplayType.Coin:
				ImageToDisplay.sprite = CoinSprite;
				ImageToDisplay.gameObject.SetActive(true);
				MessageWithImage.gameObject.SetActive(true);
				Message.gameObject.SetActive(false);
				CardPlaceHolder.gameObject.SetActive(false);
			break;

			case ImageToDisplayType.NGacha:
				ImageToDisplay.sprite = NGachaSprite;
				ImageToDisplay.gameObject.SetActive(true);
				MessageWithImage.gameObject.SetActive(true);
				Message.gameObject.SetActive(false);
				CardPlaceHolder.gameObject.SetActive(false);
			break;

			case ImageToDisplayType.SGacha:
				ImageToDisplay.sprite = SGachaSprite;
				ImageToDisplay.gameObject.SetActive(true);
				MessageWithImage.gameObject.SetActive(true);
				Message.gameObject.SetActive(false);
				CardPlaceHolder.gameObject.SetActive(false);
			break;

			case ImageToDisplayType.HGacha:
				ImageToDisplay.sprite = HGachaSprite;
				ImageToDisplay.gameObject.SetActive(true);
				MessageWithImage.gameObject.SetActive(true);
				Message.gameObject.SetActive(false);
				CardPlaceHolder.gameObject.SetActive(false);
			break;

			// If both the card and the prefab exist, a card instance is created; if the instance
			// has no CollectionCard, control falls through to the plain-message layout below.
			case ImageToDisplayType.Card:
				if(cardToDisplay != null && CardPrefab != null) {
					// Starts at index 1, so the first child of CardPlaceHolder is kept and only
					// previously added cards are destroyed.
					for(int i = 1; i < CardPlaceHolder.childCount; i++) {
						Destroy(CardPlaceHolder.GetChild(i).gameObject);
					}
					GameObject instance = GameObject.Instantiate(CardPrefab);
					instance.transform.SetParent(CardPlaceHolder, false);
					CardPlaceHolder.gameObject.SetActive(true);
					
					CollectionCard card = instance.GetComponent<CollectionCard>();
					if(card != null) {
						card.CardData = cardToDisplay;
						MessageWithImage.gameObject.SetActive(true);
						ImageToDisplay.gameObject.SetActive(false);
						Message.gameObject.SetActive(false);
						break;
					}
				}

				ImageToDisplay.gameObject.SetActive(false);
				MessageWithImage.gameObject.SetActive(false);
				Message.gameObject.SetActive(true);

			break;

			case ImageToDisplayType.None:
				ImageToDisplay.gameObject.SetActive(false);
				MessageWithImage.gameObject.SetActive(false);
				Message.gameObject.SetActive(true);
				CardPlaceHolder.gameObject.SetActive(false);
			break;
		}

		// Each type picks a default Yes label (Error uses RETRY, Warning uses CONFIRM, Information
		// uses OK), and a non-empty retryButtonName replaces it. Error and Warning play the
		// Incorrect sound.
		switch(type){
			case NotificationType.Error:
				AudioManager.Instance.PlaySound(AudioManager.SoundKey.Incorrect);
				if (string.IsNullOrEmpty(retryButtonName))
				{
					YesButton.text = Localization.Get("RETRY");
				}
				else
				{
					YesButton.text = retryButtonName;
				}
				PopupTypeImage.sprite = ErrorSprite;
				break;

			case NotificationType.Warning:
				AudioManager.Instance.PlaySound(AudioManager.SoundKey.Incorrect);
				if (string.IsNullOrEmpty(retryButtonName))
				{
					YesButton.text = Localization.Get("CONFIRM");
				}
				else
				{
					YesButton.text = retryButtonName;
				}
				PopupTypeImage.sprite = WarningSPrite;
				break;

			case NotificationType.Information:
				AudioManager.Instance.PlaySound(AudioManager.SoundKey.MenuPopup);
				if (string.IsNullOrEmpty(retryButtonName))
				{
					YesButton.text = Localization.Get("OK");
				}
				else
				{
					YesButton.text = retryButtonName;
				}
				PopupTypeImage.sprite = InformationSprite;
				break;
		}

		// One cancelButtonName labels both Cancel and Ok, because only one of the two is visible
		// at a time.
		if (string.IsNullOrEmpty(cancelButtonName))
		{
			CancelButton.text = Localization.Get("CANCEL");
			OkButton.text = Localization.Get("OK");
		}
		else
		{
			CancelButton.text = cancelButtonName;
			OkButton.text = cancelButtonName;
		}

		// With useExit the Exit button appears and Cancel is restyled green, both the normal and
		// pressed sprites and the outline. Otherwise Cancel is red.
		if (useExit)
		{
			ExitButton.SetActive(true);
			Image buttonImage = CancelButtonButton.targetGraphic as Image;
			buttonImage.sprite = GreenButton;
			SpriteState states = CancelButtonButton.spriteState;
			states.pressedSprite = GreenButtonActive;
			CancelButtonButton.spriteState = states;
			CancelButton.GetComponent<NicerOutline>().effectColor = GreenTextOutline;
		}
		else
		{
			ExitButton.SetActive(false);
			Image buttonImage = CancelButtonButton.targetGraphic as Image;
			buttonImage.sprite = RedButton;
			SpriteState states = CancelButtonButton.spriteState;
			states.pressedSprite = RedButtonActive;
			CancelButtonButton.spriteState = states;
			CancelButton.GetComponent<NicerOutline>().effectColor = RedTextOutline;
		}
	}

	/// <summary>
	/// Replays a stored entry; the handlers pass shouldStack false so the entry already on the
	/// stack is not pushed a second time.
	/// </summary>
	public void SetNotificationPopup(PopupNotificationData data, bool shouldStack = true) {
		SetNotificationPopup(data.type, data.title, data.message, data.retryCallback, data.cancelCallback, data.imageToDisplay, shouldStack, data.retryButtonName, data.cancelButtonName, data.useExit, data.cardToDisplay);
	}

	public void YesButtonClick() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		NotificationPopups.Pop();

		// With a count of 1 the popup closes. With more, one duplicate is removed and the next
		// stacked entry is shown.
		if(PopupCount == 1) {
			MenusPopupsManager.Instance.PopPopupOnStack();
			if(retryCallback != null) {
				// The callback runs before the next entry is shown, because SetNotificationPopup
				// overwrites retryCallback.
				retryCallback();
			}
		} else if(PopupCount < 1) {
			Debug.LogWarning("popupcount == 0");
		} else {
			MenusPopupsManager.Instance.PopDuplicatePopupOnStack();
			if(retryCallback != null) {
				retryCallback();
			}
			
			SetNotificationPopup(NotificationPopups.Peek(), false);
		}
	}

	public void CancelClick() {
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);

		// Unlike YesButtonClick, this handler checks for an empty stack before popping.
		if(NotificationPopups.Count > 0) {
			NotificationPopups.Pop();
		} else {
			Debug.LogWarning("NotificationPopups <= 0");
		}

		if(PopupCount == 1) {
			MenusPopupsManager.Instance.PopPopupOnStack();
			if(cancelCallback != null) {
				cancelCallback();
			}
		} else if(PopupCount < 1) {
			Debug.LogWarning("popupcount == 0");
		} else {
			MenusPopupsManager.Instance.PopDuplicatePopupOnStack();
			if(cancelCallback != null) {
				cancelCallback();
			}
			
			SetNotificationPopup(NotificationPopups.Peek(), false);
		}
	}

	/// <summary>
	/// Closes like the other buttons but runs neither callback.
	/// </summary>
	public void ExitButtonClicked()
	{
		AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
		NotificationPopups.Pop();

		if (PopupCount == 1)
		{
			MenusPopupsManager.Instance.PopPopupOnStack();
		}
		else if (PopupCount < 1)
		{
			Debug.LogWarning("popupcount == 0");
		}
		else
		{
			MenusPopupsManager.Instance.PopDuplicatePopupOnStack();
			
			SetNotificationPopup(NotificationPopups.Peek(), false);
		}
	}

	void EmptyCallback() {}

	void Update() {
		ComputeBackButton();	
	}

	/// <summary>
	/// Uses the same keep-first-child rule as the Card case. Destroy is deferred until the end of
	/// the frame, so GetChild(i) still addresses the original children during the loop.
	/// </summary>
	public void OnDisable() {
		int childCount = CardPlaceHolder.childCount;
		for(int i = 1; i < childCount; i++) {
			Destroy(CardPlaceHolder.GetChild(i).gameObject);
		}
	}
}

/*
 * Acts on a drop only while a card drag is reported, switching to change-card view and clicking
 * the slot's deck card.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropHandler : MonoBehaviour, IDropHandler {
	
	public int SlotID;
	private CollectionDeckCard DeckCard;
	private CollectionCard cardDroped;
	public void OnDrop(PointerEventData eventData)
	{
		if ( CollectionSceneController.Instance.isDragging )
		{
			if ( DeckCard == null )
			{
				// Looked up on the first drop and reused afterwards.
				DeckCard = GetComponentInChildren<CollectionDeckCard>();
			}

			CollectionSceneController.Instance.SetMenuState (CollectionSceneController.MenuStateType.COLLECTION_CHANGE_CARD_VIEW);

			DeckCard.OnClick();
		}
	}
}

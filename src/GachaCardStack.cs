/*
 * Keeps gacha cards as a last-in, first-out pile under cardsParent. AddGachaCardAnimated appends a
 * card and places it at its index times stackOffset, either at once or with a LeanTween move, so
 * each card sits offset from the one below it. DrawGachaCardOnTop removes the newest card and
 * cancels its tweens. A click always plays the draw sound, but it raises onGachaCardStackClicked
 * only when the pile is not empty and the event has a subscriber.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GachaCardStack : MonoBehaviour {
	public int indexInGachaGrid;

	public delegate void OnGachaCardStackClicked(GachaCardStack gachaCardStack);
	public event OnGachaCardStackClicked onGachaCardStackClicked;

	protected List<GachaCard> gachaCardsStack;
	public RectTransform cardsParent;
	public Vector2 stackOffset = Vector2.zero;

	public void CardStackClicked() {
		Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.DrawCard );
		if(gachaCardsStack != null && gachaCardsStack.Count > 0 && onGachaCardStackClicked != null)
		{
			onGachaCardStackClicked(this);
		}
	}

	#region PUBLIC METHODS

	public void AddGachaCardAnimated(GachaCard newGachaCard, float animationTime = 1f)
	{
		if( gachaCardsStack == null )
		{
			gachaCardsStack = new List<GachaCard>();
		}

		if(newGachaCard != null)
		{
			int stackIndex = gachaCardsStack.Count;
			gachaCardsStack.Add(newGachaCard);

			RectTransform cardRect = newGachaCard.GetComponent<RectTransform>();
			if(cardRect != null)
			{
				if(animationTime <= 0f)
				{
					cardRect.SetParent(cardsParent, false);
					// For example, a stackOffset of (2, -3) puts the third card, index 2, at local
					// position (4, -6).
					cardRect.localPosition = stackIndex * stackOffset;
				}
				else
				{
					// The target is computed in the card's own space. The card is reparented only
					// when the move completes, keeping its world position, and its scale is then
					// reset to one.
					Vector2 finalPos = cardRect.InverseTransformPoint(cardsParent.position) + stackIndex * new Vector3(stackOffset.x, stackOffset.y, 0f);
					LeanTween.move(cardRect, finalPos, animationTime).setOnComplete(() =>
					{
						cardRect.SetParent(cardsParent, true);
						cardRect.localScale = Vector3.one;
					});
				}
			}
		}
	}

	public GachaCard DrawGachaCardOnTop()
	{
		if( gachaCardsStack != null && gachaCardsStack.Count > 0 )
		{
			GachaCard newCard = gachaCardsStack[gachaCardsStack.Count - 1];
			// Cancels any tween still running on the drawn card before it is handed to the caller.
			LeanTween.cancel(newCard.gameObject);
			gachaCardsStack.RemoveAt(gachaCardsStack.Count - 1);
			return newCard;
		}
		return null;
	}

	#endregion
}

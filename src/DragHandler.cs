/*
 * Decides whether a drag on a collection cell scrolls the view or pulls a copy of the card out.
 * OnBeginDrag forwards to the ScrollRect. OnDrag accumulates movement until it is clearly upward
 * past YThreshold, which for the current card spawns a copy on the scene canvas that follows the
 * pointer and switches the menu state. Clearly sideways movement settles on scrolling instead.
 * OnEndDrag destroys the copy, then either ends the scroll or recentres the view and restores the
 * earlier menu state. CollectionSceneController.isDragging tells drop targets whether a card is
 * being carried.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

	/// <summary>
	/// Upward pixels needed before a card is pulled; sideways movement beyond twice this value
	/// settles on scrolling.
	/// </summary>
	public float YThreshold = 50;
	Vector2 dragFromOrigin = Vector2.zero;

	GameObject miniCard;
	RectTransform rt;
	Canvas sceneCanvas;
	bool isDragging;
	/// <summary>
	/// Becomes true once the gesture is settled, after which isDragging tells whether it is a pull
	/// or a scroll.
	/// </summary>
	bool isDraggingYet;

	CanvasGroup rayCastBlock;
	ScrollRect scrollRect;
	BaseScrollViewPopulator scrollView;

	CollectionSceneController.MenuStateType previousState;

	void Awake()
	{
		if (sceneCanvas == null) 
		{
			sceneCanvas = MenusScreensManager.Instance.ScreenCanvasGroup.transform.parent.GetComponent<Canvas> ();
		}

		if (rayCastBlock == null) 
		{
			// Lets this cell stop blocking raycasts during a scroll; OnEndDrag turns blocking back
			// on.
			rayCastBlock = gameObject.AddComponent<CanvasGroup> ();
		}

		if (scrollRect == null) 
		{
			scrollRect = GetComponentInParent<ScrollRect> ();
		}

		if ( scrollView == null) 
		{
			scrollView = GetComponentInParent<BaseScrollViewPopulator> ();
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		dragFromOrigin = eventData.delta;
		isDraggingYet = false;

		scrollRect.OnBeginDrag (eventData);

		CollectionSceneController.Instance.isDragging = isDragging;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (!isDraggingYet) 
		{
			dragFromOrigin += eventData.delta;

			// The movement must point mostly upward: with threshold 50, an accumulated (10, 60)
			// passes and (70, 60) does not.
			if ( ( Mathf.Abs(dragFromOrigin.x) < dragFromOrigin.y ) && dragFromOrigin.y > YThreshold ) 
			{
				isDraggingYet = true;

				CollectionCard card = GetComponentInChildren<CollectionCard>();

				// Only the cell holding the controller's current card can be pulled; other cells
				// fall back to scrolling.
				if (card != null && card.CardData == CollectionSceneController.Instance.CurrentCard) 
				{
					miniCard = GameObject.Instantiate (card.gameObject);
					isDragging = true;
				} 
				else 
				{
					isDragging = false;
				}

				if (miniCard != null) 
				{
					miniCard.transform.SetParent (sceneCanvas.transform, false);

					previousState = CollectionSceneController.Instance.menuStateType;
					// The copy ignores raycasts so that drop handlers underneath it receive the
					// drop.
					miniCard.AddComponent<CanvasGroup> ().blocksRaycasts = false;
					CollectionSceneController.Instance.SetMenuState (CollectionSceneController.MenuStateType.COLLECTION_CHANGE_CARD_VIEW);
				}

				if (!isDragging) 
				{
					rayCastBlock.blocksRaycasts = false;

					isDragging = false;
					scrollRect.OnDrag(eventData);
					scrollView.OnDrag (eventData);
				}

				CollectionSceneController.Instance.isDragging = isDragging;
			}
			else
			{
				scrollRect.OnDrag(eventData);
				scrollView.OnDrag (eventData);
				// For example, 110 sideways with threshold 50 settles on scrolling, and isDragging
				// keeps its earlier value.
				if (Mathf.Abs(dragFromOrigin.x) > 2*YThreshold) 
				{
					isDraggingYet = true;
					CollectionSceneController.Instance.isDragging = isDragging;
				}
			}
		}
		else if (isDragging) 
		{
			SetDraggedPosition (eventData);
		} 
		else 
		{
			scrollRect.OnDrag(eventData);
			scrollView.OnDrag (eventData);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		rayCastBlock.blocksRaycasts = true;
		Destroy (miniCard);

		if (!isDragging) 
		{
			scrollRect.OnEndDrag (eventData);
			scrollView.OnEndDrag (eventData);
		} 
		else 
		{
			// After a card pull, the view snaps to the nearest cell instead of finishing a scroll.
			scrollView.CenterOnIndex (scrollView.GetClosestIndexToTarget ());

			isDragging = false;
			CollectionSceneController.Instance.SetMenuState (previousState);
		}
	}


	/// <summary>
	/// Uses Input.mousePosition rather than the event's position, converts it into the canvas's
	/// local space and back to world space, and then places the copy there.
	/// </summary>
	private void SetDraggedPosition(PointerEventData data)
	{

		if (rt == null && miniCard!=null)
		{
			rt = miniCard.GetComponent<RectTransform> ();
		}

		Vector2 localPoint;
		if (RectTransformUtility.ScreenPointToLocalPointInRectangle (sceneCanvas.transform as RectTransform, Input.mousePosition, sceneCanvas.worldCamera, out localPoint) && rt != null) 
		{
			rt.position = sceneCanvas.transform.TransformPoint (localPoint);
		}
	}

	/// <summary>
	/// Removes a copy that is still alive if the cell is destroyed in the middle of a drag.
	/// </summary>
	void OnDestroy()
	{
		if ( miniCard != null )
		Destroy (miniCard);
	}
}

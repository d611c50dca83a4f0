/*
 * Fills scroll-view cells with card data and finds the card in the cell at the current snap
 * target; each cell must carry a CollectionCard component.
 */
using UnityEngine;

public class CollectionViewPopulator : BaseScrollViewPopulator
{

	#region Public functions
	protected override void PopulateCell(GameObject Cell, int dataIndex)
	{
		CollectionCard _scriptPart = Cell.GetComponent<CollectionCard>();
		CardData _data = GetDataObjectAtIndex<CardData>(dataIndex);
		_scriptPart.CardData = _data;
	}

	public CollectionCard GetSnappedCard()
	{
		// Returns null when the snapped cell has no CollectionCard among its children.
		RectTransform rectTransform = GetRectTransformAtIndex(snapTargetIndex);
		CollectionCard collectionCard = rectTransform.GetComponentInChildren<CollectionCard>();
		return collectionCard;
	}

	#endregion
}

/*
 * Binds each scroll-list cell to its PlayerData by assigning it to the cell's FriendView, which
 * redraws the cell.
 */
using UnityEngine;

public class FriendsViewPopulator : BaseScrollViewPopulator
{
	protected override void PopulateCell(GameObject Cell, int dataIndex)
	{
		FriendView friendCell = Cell.GetComponent<FriendView>();
		PlayerData player = GetDataObjectAtIndex<PlayerData>(dataIndex);
        friendCell.PlayerData = player;
	}
}

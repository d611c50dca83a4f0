/*
 * Fills each scroll-view cell with the friend at its data index and routes the cell's click to the
 * intro screen's FriendClicked; cells lacking the selection component or data are left as they
 * were.
 */
using UnityEngine;

public class GameplayFriendCardPopulator : BaseScrollViewPopulator
{
	public GameplayIntroScreen gameplayIntroScreen;
	protected override void PopulateCell(GameObject Cell, int dataIndex)
	{
		FriendCardParentForSelection friendCardParentForSelection = Cell.GetComponent<FriendCardParentForSelection>();
		PlayerData friendData = GetDataObjectAtIndex<PlayerData>(dataIndex);
		
		if (friendCardParentForSelection != null && friendData != null)
		{
			friendCardParentForSelection.SetFriendData(friendData);
			if (gameplayIntroScreen != null)
			{
                friendCardParentForSelection.SetFriendSelectedEvent(gameplayIntroScreen.FriendClicked);
			}
		}
	}
}

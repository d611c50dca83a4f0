using UnityEngine;

/// <summary>
/// Fills the stage selection carousel with its current data.
/// </summary>
public class StageSelectionCarouselFiller : BaseCarouselFiller
{
	/// <summary>
	/// Populates the lane at the specified index.
	/// </summary>
	/// <param name="cell">The lane GameObject.</param>
	/// <param name="index">The index of the data array to fill the lane with.</param>
	public override void PopulateCellAtIndex(GameObject cell, int index)
	{
		StageSelectionLane lane = cell.GetComponent<StageSelectionLane>();
		lane.SetLane(GetDataObjectAtIndex<StageData>(index));
	}


	/// <summary>
	/// Gets the stage info at the specified index.
	/// </summary>
	/// <returns>The stage selection info at the specified index</returns>
	/// <param name="index">The index in the data array.</param>
	public StageData GetStageSelectionInfoAtIndex(int index)
	{
		return GetDataObjectAtIndex<StageData>(index);
	}


	/// <summary>
	/// Gets the index of the last stage unlocked.
	/// </summary>
	/// <returns>The index of last stage unlocked.</returns>
	public int GetIndexOfLastStageUnlocked()
	{
		// Stays -1 when no stage is locked, and also when stage 0 is locked; callers cannot tell
		// these apart. Otherwise it is the index just before the first locked stage.
		int unlockedIndex = -1;

		for (int i = 0; i < selectionDatas.Count; i++)
		{
			if (GetDataObjectAtIndex<StageData>(i).Locked)
			{
				unlockedIndex = i - 1;
				break;
			}
		}
		
		return unlockedIndex;
	}
	/// <summary>
	/// Returns the first stage with a progression score of 0, or the last index if every stage has
	/// a score. An empty list returns 0.
	/// </summary>
	public int GetIndexOfLastStageUnplayed()
	{
		int unlockedIndex = 0;
		
		for (int i = 0; i < selectionDatas.Count; i++)
		{
			// Assigned before the check so the loop leaves the matching index, not the one before
			// it.
			unlockedIndex = i;
			
			if (Singleton<GameDataManager>.Instance.PlayerData.ProgressionScoreForStage(GetDataObjectAtIndex<StageData>(i).StageStaticData.Id) == 0)
			{
				break;
			}
		}
		
		return unlockedIndex;
	}
}

/*
 * Fills each recycled leaderboard cell by passing the Score at that cell's data index to the
 * cell's LeaderboardScoreView.
 */
using UnityEngine;
using Belvinia.Entities;

public class LeaderboardViewPopulator : BaseScrollViewPopulator {
    protected override void PopulateCell (GameObject Cell, int dataIndex)
    {
        LeaderboardScoreView tempView = Cell.GetComponent<LeaderboardScoreView>();

        Score tempData = GetDataObjectAtIndex<Score>(dataIndex);
        
        tempView.SetScore(tempData);
    }
}

using UnityEngine;
using System;
using WyrmTale;

/// <summary>
/// Leaderboard entry for one trial, holding the player's score and rank there.
/// </summary>
[Serializable]
public class PlayerDataForTrial {
    /// <summary>
    /// Identifier of the trial / stage (for the leaderboards)
    /// </summary>
    public int trialIdentifier;

    /// <summary>
    /// Score of the current player for this trial (for the leaderboards)
    /// </summary>
    public int playerScore;

    /// <summary>
    /// Rank of the current player for this trial (for the leaderboards)
    /// </summary>
    public int playerRank = 0;

    /// <summary>
    /// Player the score and rank belong to.
    /// </summary>
    public PlayerData playerData;
}

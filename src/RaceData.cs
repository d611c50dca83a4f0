using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Data class containing player informations regarding a race
/// </summary>
public class RaceData
{
    /// <summary>
    /// Races statics data, such as name, longitude, latitude, locked or not, the background image, the map, etc
    /// </summary>
    public RaceStaticData RaceStaticData;

    /// <summary>
    /// The stages
    /// </summary>
    public List<StageData> Stages;

    private int totalStars = 0;
    private int bronzeCount = -1;
    private int silverCount = -1;
    private int goldCount = -1;
    private List<PlayerData> friends;

    /// <summary>
    /// Makes one StageData per static stage in the same order; data and its Stages must not be
    /// null.
    /// </summary>
    public RaceData(RaceStaticData data)
    {
        RaceStaticData = data;
        Stages = new List<StageData>();
        for (int i = 0; i < data.Stages.Count; i++)
        {
            StageData StageData = new StageData(data.Stages[i]);
            Stages.Add(StageData);
        }
    }

    /// <summary>
    /// Whether the race is locked or not
    /// </summary>
    public bool Locked
    {
        // Reads MaxRaceId, the farthest race reached, and compares it with this race's Id, so race
        // Ids must grow in play order.
        get
        {
            // if we have already gone past this one, it is unlocked
            if (Singleton<GameDataManager>.Instance.PlayerData.MaxRaceId > RaceStaticData.Id)
            {
                return false;
            }

            // if it is the one unlocked soon
            if (Singleton<GameDataManager>.Instance.PlayerData.MaxRaceId == RaceStaticData.Id)
            {
                // if startUnlockDate is set, the race is still waiting to be unlocked
                return Singleton<GameDataManager>.Instance.PlayerData.StartUnlockDate != System.DateTime.MinValue;
            }

            // not yet reached
            return true;
        }
    }

    /// <summary>
    /// Gets the time left to unlock this race
    /// </summary>
    /// <returns>The time left to unlock.</returns>
    public System.TimeSpan TimeLeftToUnlock()
    {
        // Without synced server time this gives zero and never triggers an unlock.
        if (ServerTime.IsUpdated)
        {
            if (Singleton<GameDataManager>.Instance.PlayerData.StartUnlockDate != System.DateTime.MinValue) {
                if (Singleton<GameDataManager>.Instance.PlayerData.MaxRaceId == RaceStaticData.Id)
                {
                    // A year equal to DateTime.MaxValue counts as a corrupt date; the race is
                    // unlocked at once, not left waiting forever.
                    if (Singleton<GameDataManager>.Instance.PlayerData.StartUnlockDate.Year == System.DateTime.MaxValue.Year)
                    {
                        Debug.LogError("Error on StartUnlockDate value should not happen");
                        Singleton<GameDataManager>.Instance.UnlockNewRace();
                        return System.TimeSpan.Zero;
                    }
                    // Example: start date plus 2 wait days at 10:00 with server time at 09:00 two
                    // days later leaves one hour.
                    System.DateTime dt = Singleton<GameDataManager>.Instance.PlayerData.StartUnlockDate.AddDays(Singleton<GameDataManager>.Instance.EconomyData.RaceUnlockWaitDays);
                    System.TimeSpan ts = dt - ServerTime.Now;
                    if (ts.TotalSeconds > 0)
                    {
                        return ts;
                    } else
                    {
                        // Calling this getter once the wait is over performs the unlock, so the
                        // getter has side effects.
                        Singleton<GameDataManager>.Instance.UnlockNewRace();
                        return System.TimeSpan.Zero;
                    }
                }
            }
        }

        return System.TimeSpan.Zero;
    }

    /// <summary>
    /// Gets the total stars left to earn to complete the whole race
    /// </summary>
    /// <value>The total stars.</value>
    public int TotalStars
    {
        // Cached once and kept even if Stages changes later; zero stages gives 0, which is simply
        // recomputed each call.
        get
        {
            // 5 stars per stage
            if (totalStars == 0)
            {
                // Example: 4 stages give 20 stars.
                totalStars = Stages.Count * 5;
            }
            return totalStars;
        }
    }

    /// <summary>
    /// Gets the stars earned so far by player
    /// </summary>
    /// <value>The earned stars.</value>
    public int EarnedStars
    {
        get
        {
            return Singleton<GameDataManager>.Instance.PlayerData.StarsForRace(RaceStaticData.Id);
        }
    }

    /// <summary>
    /// Gets the number of bronze trophies earned
    /// </summary>
    /// <value>The bronze trophies.</value>
    public int BronzeTrophies
    {
        get
        {
            // -1 means not yet counted; one call to GetTrophies fills all three counters.
            if (bronzeCount == -1)
            {
                GetTrophies();
            }
            return bronzeCount;
        }
    }

    /// <summary>
    /// Gets the number of silver trophies earned
    /// </summary>
    /// <value>The silver trophies.</value>
    public int SilverTrophies
    {
        get
        {
            if (silverCount == -1)
            {
                GetTrophies();
            }
            return silverCount;
        }
    }

    /// <summary>
    /// Gets the number of gold trophies earned
    /// </summary>
    /// <value>The gold trophies.</value>
    public int GoldTrophies
    {
        get
        {
            if (goldCount == -1)
            {
                GetTrophies();
            }
            return goldCount;
        }
    }

    /// <summary>
    /// Gets the trophies count
    /// </summary>
    private void GetTrophies()
    {
        // Locals hide the fields so the results are written only at the end, all three together.
        int bronzeCount = 0;
        int silverCount = 0;
        int goldCount = 0;

        // Without a manager or player data all counts become 0 and the cache still counts as
        // filled.
        if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
        {
            PlayerData player = Singleton<GameDataManager>.Instance.PlayerData;

            for (int i = 0; i < this.Stages.Count; i++)
            {
                // The return value is not used here.
                player.GetLeaderboardDataForTrial(this.Stages[i].StageStaticData.Id);
                // Rank 1 counts as gold, 2 silver, 3 bronze; any rank above 3 gives no trophy.
                switch (player.GetDataForTrial(this.Stages[i].StageStaticData.Id).playerRank)
                {
                    case 0:
                        Debug.Log("Rank should not be 0");
                        break;
                    case 1:
                        goldCount++;
                        break;
                    case 2:
                        silverCount++;
                        break;
                    case 3:
                        bronzeCount++;
                        break;
                    default:
                        break;
                }
            }
        }

        this.bronzeCount = bronzeCount;
        this.silverCount = silverCount;
        this.goldCount = goldCount;
    }

    /// <summary>
    /// Recalcule les trophées gagnés dans le classement trial
    /// </summary>
    public void UpdateTrophies()
    {
        // Call after leaderboard ranks change, since the trophy getters keep their cached counts.
        GetTrophies();
    }

    /// <summary>
    /// Gets the friends which are on this race
    /// </summary>
    /// <value>The friends.</value>
    public List<PlayerData> Friends
    {
        get
        {
            // Loaded once; later changes to friends are not seen by this object.
            if (friends == null)
            {
                friends = Singleton<GameDataManager>.Instance.PlayerData.GetFriendsOnRace(RaceStaticData.Id);
            }
            return friends;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Data class containing player informations regarding a stage
/// </summary>
public class StageData
{
    /// <summary>
    /// Stage statics data, such as Id, XP gained, race id, xp won for victory, stars to unlock, xp to unlock, name, stars unlocked, etc
    /// </summary>
    public StageStaticData StageStaticData;

    private List<PlayerData> friends;

    /// <summary>
    /// Holds a reference to the static data and does not copy it.
    /// </summary>
    public StageData(StageStaticData data)
    {
        StageStaticData = data;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="StageData"/> is locked or not
    /// </summary>
    /// <value><c>true</c> if locked; otherwise, <c>false</c>.</value>
    public bool Locked
    {
        get
        {
            // Counts stars earned over the whole race, not only earlier stages; a StarsToUnlock of
            // 0 means the stage is never locked.
            return Singleton<GameDataManager>.Instance.PlayerData.StarsForRace(StageStaticData.RaceId) < StageStaticData.StarsToUnlock;
        }
    }

    /// <summary>
    /// Gets how many stars the player earned on this stage
    /// </summary>
    /// <value>The stars earned.</value>
    public int StarsEarned
    {
        get
        {
            return Singleton<GameDataManager>.Instance.PlayerData.StarsForStage(StageStaticData.Id);
        }
    }

    /// <summary>
    /// Gets the friends which are on this stage
    /// </summary>
    /// <value>The friends.</value>
    public List<PlayerData> Friends
    {
        get
        {
            // Loaded once and cached for the life of this object.
            if (friends == null)
            {
                friends = Singleton<GameDataManager>.Instance.PlayerData.GetFriendsOnStage(StageStaticData.Id);
            }
            return friends;
        }
    }
}

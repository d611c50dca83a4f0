using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Class containing stage images, XP gained, race id, xp won for victory, stars to unlock, xp to unlock, name, stars unlocked, etc
/// </summary>
public class StageStaticData
{
    /// <summary>
    /// id for the stage
    /// </summary>
    public int Id;

    /// <summary>
    /// what race this stage is linked to
    /// </summary>
    public int RaceId;

    /// <summary>
    /// what stage number in the race
    /// </summary>
    public int StageNumber;

    /// <summary>
    /// the stage name
    /// </summary>
    public string StageName;

    /// <summary>
    /// x position of button on map
    /// </summary>
    public float PosX;

    /// <summary>
    /// y position of button on map
    /// </summary>
    public float PosY;

    /// <summary>
    /// how many stars are needed from previous stages to unlock this one
    /// </summary>
    public int StarsToUnlock;

    /// <summary>
    /// Stage configuration in string format
    /// </summary>
    public string StageConfiguration;

    /// <summary>
    /// Gets a list of stages from an array of Json objects
    /// </summary>
    /// <returns>The list.</returns>
    /// <param name="array">Array.</param>
    public static List<StageStaticData> List(JSON[] array)
    {
        List<StageStaticData> list = new List<StageStaticData>();
        for (int i = 0; i < array.Length; i++)
        {
            // Each element goes through the explicit conversion below, so a null element becomes a
            // default object.
            list.Add((StageStaticData) array[i]);
        }
        return list;
    }

    /// <summary>
    /// Converts a Json object into a StageData
    /// </summary>
    /// <returns>The stage static data.</returns>
    /// <param name="json">Json.</param>
    public static explicit operator StageStaticData(JSON json)
    {
        // RaceId and StageNumber stay 0 here until RaceStaticData's conversion fills them.
        StageStaticData stage = new StageStaticData();

        if (json != null)
        {
            stage.Id = json.ToInt("Id");
            stage.StageName = json.ToString("StageName");
            stage.PosX = json.ToFloat("PosX");
            stage.PosY = json.ToFloat("PosY");
            stage.StarsToUnlock = json.ToInt("StarsToUnlock");
            stage.StageConfiguration = json.ToString("StageConfiguration");
        }
        else {
            Debug.LogWarning("json is null");
        }

        return stage;
    }
}

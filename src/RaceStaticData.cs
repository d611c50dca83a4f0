using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Class containing race images, names, lists of stages, etc
/// </summary>
public class RaceStaticData
{
    /// <summary>
    /// id for the race
    /// </summary>
    public int Id;

    /// <summary>
    /// name of the race
    /// </summary>
    public string RaceName;

    /// <summary>
    /// name of the map which should be displayed
    /// </summary>
    public string MapName;

    /// <summary>
    /// name of the image which represents the race
    /// </summary>
    public string RaceImage;
    /// <summary>
    /// Map position of the race.
    /// </summary>
    public float Longitude;
    public float Latitude;
    /// <summary>
    /// Raw server flag; RaceData.Locked works from player progress and does not read it.
    /// </summary>
    public bool Locked;

    /// <summary>
    /// top left corner of the map (min longitude, min latitude)
    /// </summary>
    public Vector2 TopLeftMap;

    /// <summary>
    /// bottom right corner of the map (max longitude, max latitude)
    /// </summary>
    public Vector2 BotRightMap;

    /// <summary>
    /// Stages in JSON order; the order sets StageNumber.
    /// </summary>
    public List<StageStaticData> Stages;

    /// <summary>
    /// Gets a list of stages from an array of Json objects
    /// </summary>
    /// <returns>The list.</returns>
    /// <param name="array">Array.</param>
    public static List<RaceStaticData> List(JSON[] array)
    {
        List<RaceStaticData> list = new List<RaceStaticData>();
        for (int i = 0; i < array.Length; i++)
        {
            // Any null element still gives an object with default values, not a null entry.
            list.Add((RaceStaticData) array[i]);
        }
        return list;
    }

    /// <summary>
    /// Converts a Json object into a RaceStaticData
    /// </summary>
    /// <returns>The race static data.</returns>
    /// <param name="json">Json.</param>
    public static explicit operator RaceStaticData(JSON json)
    {
        RaceStaticData race = new RaceStaticData();

        if(json != null) {
            race.Id = json.ToInt("Id");
            race.RaceName = json.ToString("RaceName");
            race.MapName = json.ToString("MapName");
            if (json.fields.ContainsKey("RaceImage")) {
                race.RaceImage = json.ToString("RaceImage");
            } else {
                // Default image name used when the key is absent; an empty value is kept as it is.
                race.RaceImage = "Criterium";
            }
            race.Longitude = json.ToFloat("Longitude");
            race.Latitude = json.ToFloat("Latitude");
            race.Locked = json.ToBoolean("Locked");
            float maxLatitude = json.ToFloat("MapMaxLatitude");
            float maxLongitude = json.ToFloat("MapMaxLongitude");
            float minLatitude = json.ToFloat("MapMinLatitude");
            float minLongitude = json.ToFloat("MapMinLongitude");
            // Top-left holds the minimum longitude and latitude; bottom-right holds the maxima.
            race.TopLeftMap = new Vector2(minLongitude, minLatitude);
            race.BotRightMap = new Vector2(maxLongitude, maxLatitude);
			race.Stages = StageStaticData.List(json.ToArray<JSON>("Stages"));

            // adds easy fields
            for(int i = 0; i < race.Stages.Count; ++i) {
                race.Stages[i].RaceId = race.Id;
                race.Stages[i].StageNumber = i + 1;
            }
        } else {
            // A null input still returns an object with default fields and a null Stages list,
            // which RaceData's constructor would fail on.
            Debug.LogWarning("json is null");
        }
        return race;
    }
}

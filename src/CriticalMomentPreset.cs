/*
 * Inspector-edited settings for a critical moment: grid length and spacing, whether the old
 * peloton is removed, rider entries with integer X and Y, and minigame descriptions.
 */
using UnityEngine;
using System.Collections.Generic;

public class CriticalMomentPreset : MonoBehaviour {
    [System.Serializable]
    public class RiderData {
        public TrialBattleRoadCyclist.RiderTypeEnum type;
        public string name = string.Empty;
        public int X;
        public int Y;
    }
    public int GridLength;
    public bool RemoveOldPeleton;
    public float BaseGridX = 1.0f;
    public float DistanceBetweenGridLines = 1.0f;
    public CriticalMomentPreset.RiderData[] Riders = new CriticalMomentPreset.RiderData[1];

    /// had to serialize for minigame players to show in preset inspectors
    [HideInInspector]
    public List<CriticalMomentMinigameDescription> Minigames = new List<CriticalMomentMinigameDescription>();

    /// <summary>
    /// Example: BaseGridX 1, GridLength 5 and spacing 1 give a length of 6.
    /// </summary>
    public float PeletonLength {
        get { return BaseGridX + GridLength * DistanceBetweenGridLines; }
    }
}

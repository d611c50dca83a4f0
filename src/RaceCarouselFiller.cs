/*
 * Carousel filler for race lanes: each cell's RaceSelectionLane is filled with the RaceData the
 * base filler holds at that index.
 */
using UnityEngine;

public class RaceCarouselFiller : BaseCarouselFiller
{
    public override void PopulateCellAtIndex(GameObject cell, int index)
    {
        RaceSelectionLane raceLane = cell.GetComponent<RaceSelectionLane>();
        raceLane.SetLane(GetRaceSelectionInfoAtIndex(index));
    }

    public RaceData GetRaceSelectionInfoAtIndex(int index)
    {
        return GetDataObjectAtIndex<RaceData>(index);
    }
}

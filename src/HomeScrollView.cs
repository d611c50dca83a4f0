/*
 * Lays out a horizontal grid scroll view from cells that already exist as children of the grid,
 * rather than building cells per data item. PopulateWithList first collects those cells through
 * InitIfNecessary, then sizes the content panel to fit the data, scrolls back to the left edge and
 * marks the whole list as the visible index range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class HomeScrollView : BaseScrollViewPopulator
{

    public void InitIfNecessary()
    {
        base.InitIfNecessary();
        NbCellsPerRow = 5;
        if (CellList == null)
        {
            CellList = new List<RectTransform>();
        }

        // Appends every current grid child to CellList. It does not check whether a child is
        // already in the list.
        for (int i = 0; i < gridLayoutGroup.transform.childCount; i++)
        {
            CellList.Add(gridLayoutGroup.transform.GetChild(i) as RectTransform);
        }

        
       
    }

    /// <summary>
    /// Left empty, so no cell receives per-item data from the base populator.
    /// </summary>
    protected override void PopulateCell(GameObject Cell, int dataIndex)
    {
 
    }

    public void PopulateWithList(ArrayList dataList)
    {
        this.InitIfNecessary();

        this.dataList = dataList;
        // Width is the column count times the column pitch, plus the horizontal padding. For
        // example, 7 items with NbRows 2 make 4 columns. With cellWidth 100, spacing 10 and
        // padding 20 + 20, the width is 4 × 110 + 40 = 480.
        scrollWidth = Mathf.CeilToInt((float)dataList.Count / (float)NbRows) * (cellWidth + gridLayoutGroup.spacing.x) + gridLayoutGroup.padding.left + gridLayoutGroup.padding.right;
        // Keeps the content at least as wide as the viewport when there are only a few items.
        if (scrollWidth < viewWidth)
        {
            scrollWidth = viewWidth;
        }
        contentPanelTransform.sizeDelta = new Vector2(scrollWidth, contentPanelTransform.sizeDelta.y);
        contentPanelTransform.anchoredPosition = new Vector2(0, contentPanelTransform.anchoredPosition.y);
        NbCellsPerRow = dataList.Count;
        leftIndex = 0;
        // An empty list gives leftIndex 0 and rightIndex -1.
        rightIndex = dataList.Count - 1;
    }
}

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;



public abstract class BaseScrollViewPopulator : MonoBehaviour, IDragHandler, IEndDragHandler 
{  
    // Scrollview setup (via Inspector)
    public int NbRows = 1;
    public GameObject CellPrefab;
    public GameObject ContentPanel;
    public Vector2 placeholdersPivot = Vector2.one*0.5f;
    public Canvas ScrollViewCanvas; // assign the root object here


    // Reference to the list of data we display
    // Additional elements could be added to the list on refresh
    [HideInInspector]
    public ArrayList dataList;


    // References to populated objects
    protected RectTransform contentPanelTransform;
    protected GridLayoutGroup gridLayoutGroup;

    // Reference to placholder objects which are used as the parent, used for spacing and sizing
    protected List<RectTransform> CellList;
    // Pool of cell objects, populated with data and parented to the placeholders
    private List<GameObject>CellPool;


    // Size of the pool, updated based on the content panel size
    private int poolSize;
    // Size of the viewable area, determined in Awake
    protected float viewWidth;
    // Size of the cell prefab, used for positioning and sizing
    protected float cellWidth;
    // Width of the content panel
    protected float scrollWidth;

    // Indicies of CellList which are currently in use
    protected int leftIndex;
    protected int rightIndex;

    // Current poolIndex which new cells will use
    private int poolLeftIndex;
    private int poolRightIndex;

    // Number of cells that will fit each row
    protected int NbCellsPerRow;

    // Private flags to determine when repositioning of cells is needed
    bool scrollingLeft;
    bool scrollingRight;
    float previousScrollPosX; 
    bool initialized;
    
    // Prevent additional repositioning during Unity code update calls
    bool dragging;
    
	public float targetOnScreen = 25;
    public float targetZoneSize = 50;
	public float bigScale = 2;
    

    // ScrollRect settings (via Inspector)
    public ScrollRect scrollRect;
    public float velocityMinWithNoSnap = 350;
    public float snappingTargetSpeed = 200;
    public float snappingSpeedChangeCoef = 200.0f;
    public int maxIndexDifferenceForForcedSnap = 25;

    public delegate void RefreshedUpEventHandler(  );
    public delegate void RefreshedDownEventHandler( );
    public delegate void OnSnapDoneOnIndex( int snappedIndex);
    public delegate void OnDragStart();
    public event RefreshedUpEventHandler RefreshedUp;
    public event RefreshedDownEventHandler RefreshedDown;
    public event OnSnapDoneOnIndex onSnapDone;
    public event OnDragStart onDragStart;   
    
    
    // ScrollRect snapping settings (via Inspector)
    bool snapping = false;
    public bool SnapEnabled = true;
    protected int snapTargetIndex = 0;
    float snapTargetX = 0;
    float snapVelocityX = 0;
    
    private int forcedIndex = -1;
    
    [HideInInspector]
    public int snapIndex = -1;// tell that the next changes are due to a snap on an index
    
    



    // It simply sets up some values obtained from layoutGroup, so it can be split into a separately callable method
    public void InitIfNecessary()
    {
        if (!initialized)
        {
            initialized = true;
            contentPanelTransform = ContentPanel.GetComponent<RectTransform>();
            gridLayoutGroup = ContentPanel.GetComponent<GridLayoutGroup>();

            if (scrollRect.horizontal)
            {
                viewWidth = (transform.parent as RectTransform).rect.width;
                cellWidth = gridLayoutGroup.cellSize.x;
                previousScrollPosX = contentPanelTransform.anchoredPosition.x;
            }
            else if (scrollRect.vertical)
            {
                viewWidth = (transform as RectTransform).rect.height;
                cellWidth = gridLayoutGroup.cellSize.y;
                previousScrollPosX = contentPanelTransform.anchoredPosition.y;
            }
        }
    }

    // Populate the data from the data list provided by the designated data populator
    public void PopulateWithList(ArrayList dataList)
    {
        InitIfNecessary();
        this.dataList = dataList; 


        // Using the ArrayList, add new placeholder cells to represent each cell id necessary
        if (scrollRect.horizontal)
        {
            // Content length is the number of columns times the cell pitch plus padding, e.g. 10
            // items in 2 rows with pitch 200 and padding 10+10 gives 5*200+20 = 1020; never
            // shorter than the view.
            scrollWidth = Mathf.CeilToInt((float)dataList.Count/NbRows) * (cellWidth + gridLayoutGroup.spacing.x) + gridLayoutGroup.padding.left + gridLayoutGroup.padding.right;
            if (scrollWidth < viewWidth) scrollWidth = viewWidth;

            contentPanelTransform.sizeDelta = new Vector2(scrollWidth, contentPanelTransform.sizeDelta.y);
            contentPanelTransform.anchoredPosition = new Vector2(0, contentPanelTransform.anchoredPosition.y);

            // Destroy all old placeholder objects
            if (CellList != null)
            {
                foreach (RectTransform r in CellList)
                    DestroyImmediate(r.gameObject);
                CellList.Clear();
            }
            else CellList = new List<RectTransform>(dataList.Count);

            // Place new placeholder objects
            for (int i = 0; i < dataList.Count; i++)
            {
                GameObject RectTransformObject = new GameObject();
                RectTransformObject.name = string.Format("CellPlaceholder{0}", i);

                RectTransform rect = RectTransformObject.AddComponent<RectTransform>();
                rect.pivot = placeholdersPivot;
                rect.SetParent(contentPanelTransform, false);

                CellList.Add(rect);
            }

            // Pool holds enough cells to cover about two view widths per row, e.g. view 800, cell
            // 180 + spacing 20 gives (int)(800/200*2)=8 per row, then times NbRows, capped at the
            // number of placeholders.
            poolSize = (int)(viewWidth/(cellWidth + gridLayoutGroup.spacing.x) * 2) * NbRows;
            poolSize = Mathf.Min(poolSize, CellList.Count);
        }
        else if (scrollRect.vertical)
        {
            scrollWidth = Mathf.CeilToInt((float)dataList.Count/NbRows) * (cellWidth + gridLayoutGroup.spacing.y) + gridLayoutGroup.padding.top + gridLayoutGroup.padding.bottom;
            if (scrollWidth < viewWidth) scrollWidth = viewWidth;

            contentPanelTransform.sizeDelta = new Vector2(contentPanelTransform.sizeDelta.x, scrollWidth);
            // Vertical content starts at -scrollWidth, so every vertical position test below is
            // offset by scrollWidth.
            contentPanelTransform.anchoredPosition = new Vector2(contentPanelTransform.anchoredPosition.x, -scrollWidth);

            // Destroy all old placeholder objects
            if (CellList != null)
            {
                foreach (RectTransform r in CellList)
                    DestroyImmediate(r.gameObject);
                CellList.Clear();
            }
            else CellList = new List<RectTransform>(dataList.Count);

            // Place new placeholder objects
            for (int i = 0; i < dataList.Count; i++)
            {
                GameObject RectTransformObject = new GameObject();
                RectTransformObject.name = string.Format("CellPlaceholder{0}", i);

                RectTransform rect = RectTransformObject.AddComponent<RectTransform>();
                rect.pivot = placeholdersPivot;
                rect.SetParent(contentPanelTransform, false);

                CellList.Add(rect);
            }

            poolSize = (int)(viewWidth/(cellWidth + gridLayoutGroup.spacing.y) * 2) * NbRows;
            poolSize = Mathf.Min(poolSize, CellList.Count);
        }

        // Indices used as bounds below are data indices, so this is the total item count rather
        // than a per-row count.
        NbCellsPerRow = dataList.Count;

        leftIndex = poolLeftIndex = 0;
        // leftIndex..rightIndex is the window of placeholders holding pool cells;
        // poolLeftIndex/poolRightIndex are the pool slots for those two ends and wrap around
        // poolSize.
        rightIndex = poolRightIndex = poolSize - 1;

        // Destroy old cell objects, in case we are repopulating
        if (CellPool != null)
        {
            foreach (GameObject go in CellPool)
                DestroyImmediate(go);
        }

        // Remake the pool of cell objects, in the amount of the poolSize
        CellPool = new List<GameObject>(poolSize);
        for (int i = 0; i < poolSize; i++)
        {
            // Redundant with the Min above, but keeps a short data list from indexing past
            // CellList.
            if (i < dataList.Count)
            {
                GameObject cellObject = Instantiate(CellPrefab) as GameObject;
                RectTransform cellRect = cellObject.GetComponent<RectTransform>();
                cellRect.SetParent(CellList[i], false);
                
                CellPool.Add(cellObject);
                PopulateCell(cellObject, i);
            }
        }
    }

    
    // Refresh the cell pool's data
    public void Refresh()
    {
        // Pool slots are read from poolLeftIndex onward with wraparound so each cell gets the data
        // index of the placeholder it currently sits under.
        for (int i = 0; i < CellPool.Count; i++)
        {
            int nextIndex = poolLeftIndex + i;
            if (nextIndex >= poolSize) nextIndex -= poolSize;

            PopulateCell(CellPool[nextIndex], leftIndex + i);
        }
    }


    // Called by Unity's code to update every frame
    public void Update()
    {
        if (initialized)
        {
            if (scrollRect.horizontal)
            {
                // Are we really scrolling right or left
                if (contentPanelTransform.anchoredPosition.x < previousScrollPosX) {
                    scrollingRight = true; scrollingLeft = false; }
                else if (contentPanelTransform.anchoredPosition.x > previousScrollPosX) {
                    scrollingRight = false; scrollingLeft = true;}
                else
                {
                    // A snap is reported as done on the first frame the content stops moving, and
                    // only if ShowTargetIndex set snapIndex.
                    if ((scrollingLeft || scrollingRight) && snapIndex >-1)
                    {
                        if (onSnapDone != null) onSnapDone(snapIndex);
                        snapIndex = -1;
                    }
                    scrollingRight = false; scrollingLeft = false;                   
                }
                previousScrollPosX = contentPanelTransform.anchoredPosition.x;
            }
            else if (scrollRect.vertical)
            {
                // Are we really scrolling up or down
                if (contentPanelTransform.anchoredPosition.y > previousScrollPosX) {
                    scrollingRight = true; scrollingLeft = false; }
                else if (contentPanelTransform.anchoredPosition.y < previousScrollPosX) {
                    scrollingRight = false; scrollingLeft = true;}
                else
                {
                    if ((scrollingLeft || scrollingRight) && snapIndex >-1)
                    {
                        if (onSnapDone != null) onSnapDone(snapIndex);
                        snapIndex = -1;
                    }
                    scrollingRight = false; scrollingLeft = false;
                }
                previousScrollPosX = contentPanelTransform.anchoredPosition.y;
            }

            // Update cell placement if scrolling
            if (scrollingLeft || scrollingRight)
            {
                RepositionCells();
            }
        }
    }

    // Reposition cells to be re-used if scrolling the scroll view
    protected virtual void RepositionCells()
    {
        // Scrolling right        
        if (scrollingRight)
        {
            // Leading edge of the visible area in content coordinates; cells wholly before it can
            // be recycled to the far end.
            float cachedActualRightSideDistanceFromTarget = 0f;
            if (scrollRect.horizontal)
                cachedActualRightSideDistanceFromTarget = -contentPanelTransform.anchoredPosition.x;
            else if (scrollRect.vertical)
                cachedActualRightSideDistanceFromTarget = -contentPanelTransform.anchoredPosition.y - scrollWidth;

            // Each recycled cell moves the window forward by one, so this loop bound shifts while
            // iterating.
            for (int i = leftIndex; i < rightIndex; i++)
            {
                float cellPos = 0; bool offLeftSide = false;;

                if (scrollRect.horizontal) {
                    cellPos = CellList[i].anchoredPosition.x;
                    offLeftSide = cellPos + cellWidth < cachedActualRightSideDistanceFromTarget;
                }
                else if (scrollRect.vertical) {
                    cellPos = CellList[i].anchoredPosition.y;
                    offLeftSide = cellPos - cellWidth > cachedActualRightSideDistanceFromTarget;
                }

                if (offLeftSide)
                {
                    rightIndex++;
                    // At the last item the window stops growing; the index is pulled back so it
                    // stays within range and no cell is moved.
                    if (rightIndex >= NbCellsPerRow)
                        rightIndex = NbCellsPerRow -1;
                    else
                    {
                        leftIndex++;
                        // The cell at the left end of the pool is reparented to the new right
                        // placeholder and refilled, then both pool ends advance.
                        CellPool[poolLeftIndex].transform.SetParent(CellList[rightIndex], false);
                        PopulateCell(CellPool[poolLeftIndex], rightIndex);

                        poolLeftIndex++;
                        poolRightIndex++;
                        if (poolLeftIndex >= poolSize)
                            poolLeftIndex = 0;
                        if (poolRightIndex >= poolSize)
                            poolRightIndex = 0;
                    }
                }
            }
        }

        // Scrolling left
        else if (scrollingLeft)
        {
            // Trailing edge of the visible area; cells wholly past it are recycled to the near
            // end.
            float cachedActualRightSideDistanceFromTarget = 0f;
            if (scrollRect.horizontal)
                cachedActualRightSideDistanceFromTarget = -contentPanelTransform.anchoredPosition.x + viewWidth;
            else if (scrollRect.vertical)
                cachedActualRightSideDistanceFromTarget = -contentPanelTransform.anchoredPosition.y - scrollWidth - viewWidth;

            for (int i = rightIndex-1; i >= leftIndex; i--)
            {
                float cellPos = 0; bool offRightSide = false;

                if (scrollRect.horizontal) {
                    cellPos =  CellList[i].anchoredPosition.x;
                    offRightSide = cellPos - cellWidth > cachedActualRightSideDistanceFromTarget; }
                else if (scrollRect.vertical) {
                    cellPos =  CellList[i].anchoredPosition.y;
                    offRightSide = cellPos + cellWidth < cachedActualRightSideDistanceFromTarget; }

                if (offRightSide)
                {
                    leftIndex--;
                    // At index 0 the window stops and nothing is moved.
                    if (leftIndex < 0) 
                        leftIndex = 0;
                    else
                    {
                        rightIndex--;
                        CellPool[poolRightIndex].transform.SetParent(CellList[leftIndex], false);
                        PopulateCell(CellPool[poolRightIndex], leftIndex);

                        poolLeftIndex--;
                        poolRightIndex--;
                        if (poolLeftIndex < 0)
                            poolLeftIndex = poolSize - 1;
                        if (poolRightIndex < 0)
                            poolRightIndex = poolSize - 1;
                    }
                }
            }
        }

        // Scale peaks at bigScale when a cell's on-screen x equals targetOnScreen and falls to 1
        // at targetZoneSize away, e.g. target 25, zone 50, bigScale 2: a cell at 50 is 25 off and
        // gets 1.5. This uses x only, so it has no effect in vertical mode.
        if (bigScale != 1)
        {
		    for (int i = leftIndex; i <= rightIndex; i++)
		    {
		        RectTransform r = CellList[i];
		        float distFromCenter = r.anchoredPosition.x + contentPanelTransform.anchoredPosition.x;
		        float scale = Mathf.Lerp(1, bigScale, 1 - Mathf.InverseLerp (0,targetZoneSize, Mathf.Abs (distFromCenter - targetOnScreen)));
		        r.transform.localScale = new Vector3(scale,scale,1);
		    }
        }

       
        if (dragging) // no snapping while draggind
        {
            snapping = false;
        }
        else
        {
        	// here is the snap engager
        	    if (SnapEnabled && !snapping)
                if ( (0.1 <scrollRect.velocity.sqrMagnitude && scrollRect.velocity.sqrMagnitude <velocityMinWithNoSnap*velocityMinWithNoSnap ) ||ForcedIndex !=-1 )
                {

                    snapping = true;
                    snapVelocityX = scrollRect.velocity.x;
                    scrollRect.StopMovement();

                    // Clamped because the closest index can fall outside the list near the ends.
                    snapTargetIndex = ForcedIndex !=-1 ? ForcedIndex  : GetClosestIndexToTarget();
                    snapTargetIndex = Mathf.Clamp(snapTargetIndex,0,NbCellsPerRow-1);
                    
                    snapTargetX = GetContentPanelPositionToTargetIndex(snapTargetIndex);

                    // this resets the forced index
                    ForcedIndex = -1;
                }
            
            if (snapping)
            {
                float pos = scrollRect.horizontal ? contentPanelTransform.anchoredPosition.x : contentPanelTransform.anchoredPosition.y; // actual position

                float cellSize = scrollRect.horizontal ? gridLayoutGroup.spacing.x + gridLayoutGroup.cellSize.x : gridLayoutGroup.spacing.y + gridLayoutGroup.cellSize.y;
                // Snap speed scales with the remaining distance in cells, kept between 1 and
                // maxIndexDifferenceForForcedSnap, so far targets are approached quickly and the
                // final approach never drops below snappingTargetSpeed.
                float deltaCoef = (snapTargetX - pos) / Mathf.Max(cellSize,1);
                deltaCoef = (deltaCoef < 0 ? -1 : 1) * Mathf.Clamp(Mathf.Abs(deltaCoef),1,maxIndexDifferenceForForcedSnap);
                
                // Velocity eases toward the desired speed instead of jumping to it; with a
                // coefficient times deltaTime of 1 or more it jumps outright.
                snapVelocityX = Mathf.Lerp(snapVelocityX,deltaCoef * snappingTargetSpeed,snappingSpeedChangeCoef*Time.deltaTime);               
                
                float VX = pos + snapVelocityX*Time.deltaTime;

                contentPanelTransform.anchoredPosition = scrollRect.horizontal ? new Vector2(VX,contentPanelTransform.anchoredPosition.y) : new Vector2(contentPanelTransform.anchoredPosition.x,VX);
                 
                // The sign flip means this frame moved past the target; the position is then set
                // exactly on it.
                if((snapTargetX - VX) * (snapTargetX - pos) < 0)
                {
                    snapping = false;
                    ShowTargetIndex(snapTargetIndex); 
                }                    
            }            
        }
            
    }


    // Some observers for others to know whether it is currently in a snap or dragging state
    public bool IsDragging()
    {
        return dragging;
    }

    public void OnDrag(PointerEventData eventData)
    {

        dragging = true;
        if (onDragStart != null)
            onDragStart();
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;

        if (scrollRect.vertical)
        {
            // Pulling 150 units beyond either end of a vertical list on release raises the
            // matching refresh event; the upper one wins if both apply.
            if(RefreshedUp != null && contentPanelTransform.anchoredPosition.y < -scrollWidth - 150)
            {
                RefreshedUp(); 
                return;            
            }
            else if (RefreshedDown != null && contentPanelTransform.anchoredPosition.y > -viewWidth + 150)
                RefreshedDown();
        }
        
    }
    public bool IsSnapping()
    {
        return snapping;
    }
    public int ForcedIndex
    {
        set{ forcedIndex = value;}
        get { return forcedIndex;}
    }
    // Snap to the specific target index 
    public void StartSnappingToIndex(int targetIndex)
    {
        if (dragging) return;
        
        snapping = true;
        scrollRect.StopMovement();
        // Measured before the target is set, to know how many cells the snap must cover.
        int closest = GetClosestIndexToTarget();
        snapTargetIndex = targetIndex;

        snapTargetIndex = Mathf.Clamp(snapTargetIndex, 0, NbCellsPerRow-1);
       
        snapTargetX = GetContentPanelPositionToTargetIndex(snapTargetIndex);

        int diff = snapTargetIndex - closest;
        int tmp = diff;
        
        
        diff = (diff < 0 ? -1 : 1) * Mathf.Clamp(Mathf.Abs(diff),0,maxIndexDifferenceForForcedSnap);

        // When the target is more than maxIndexDifferenceForForcedSnap cells away, the view jumps
        // to that many cells short of it and snaps only the rest, so a long snap takes bounded
        // time.
        if (diff != tmp )
        {
            ShowTargetIndex(snapTargetIndex-diff);
            snapTargetIndex = targetIndex;
        }

        // Sign is negative because content moves opposite to increasing index.
        snapVelocityX = -diff* snappingTargetSpeed;
        
        RepositionCells();

    }

    // Get the closest index based on content panel velocity
    public int GetClosestIndexToTarget()
    {
        if (gridLayoutGroup && contentPanelTransform)
        {
        float PaddingLeft = (float)(gridLayoutGroup.padding.left)  + gridLayoutGroup.cellSize.x * 0.5f;

            float cellWidth = gridLayoutGroup.spacing.x + gridLayoutGroup.cellSize.x;
        // A vertical view counts along y from its top, where the content sits at -scrollWidth.
        if (!scrollRect.horizontal)
            return Mathf.RoundToInt((contentPanelTransform.anchoredPosition.y + scrollWidth + targetOnScreen - gridLayoutGroup.padding.top - gridLayoutGroup.cellSize.y * 0.5f) / (gridLayoutGroup.spacing.y + gridLayoutGroup.cellSize.y) * NbRows);
        // Converts the content offset into a cell count from the first cell's centre, e.g. offset
        // -625, target 25, padding 10, cell 180 + spacing 20: (650-100)/200*1 = 2.75, rounds to 3.
        // Abs assumes the content only sits at negative x.
        return Mathf.RoundToInt((Mathf.Abs(contentPanelTransform.anchoredPosition.x - targetOnScreen)- PaddingLeft) / cellWidth * NbRows);
}

        return 0;
    }

    // get the content panel's anchored positon along the horizontal, which would represent this cell being in the center
    public float GetContentPanelPositionToTargetIndex(int index)
    {
        if (CellList != null && 0 <= index && index < CellList.Count)
        {
            if (scrollRect.horizontal)
            {
                // We're basically clamping to the left and right of the content panel.
                // Otherwise we would be positioning beyond these bounds.
                float result = Mathf.Clamp(-CellList[index].anchoredPosition.x + targetOnScreen, -scrollWidth + viewWidth, 0);

                return result;
            }
            else
            {
                return -scrollWidth - CellList[index].anchoredPosition.y - targetOnScreen; // positionned left of center
            }
        }

        return 0;
    }

    // Position the scroll view to the specified cell index, by assume the position within the content panel
    // Does not include Snapping
    public void ShowTargetIndex(int index, bool forceIndex=false)
    {
        snapTargetIndex = index;

        if (scrollRect.horizontal)
        {
            contentPanelTransform.anchoredPosition = new Vector2(
                GetContentPanelPositionToTargetIndex(snapTargetIndex),
                contentPanelTransform.anchoredPosition.y);

        }
        else if (scrollRect.vertical)
        {
            contentPanelTransform.anchoredPosition = new Vector2(
                contentPanelTransform.anchoredPosition.x,                
                GetContentPanelPositionToTargetIndex(snapTargetIndex));
        }
        
        scrollRect.StopMovement();
        if (forceIndex)
            ForcedIndex = index;
        else
            ForcedIndex = -1;
        
        RepositionCells();
        // Picked up by Update to raise onSnapDone once the content stops moving.
        snapIndex = index;
    }

    // Position the scroll view so that the specified cell index is centered in the view
    public void CenterOnIndex(int index)
    {
        if (scrollRect.horizontal)
        {
            contentPanelTransform.anchoredPosition = new Vector2(
                GetContentPanelPositionToTargetIndex(index),
                contentPanelTransform.anchoredPosition.y);
        }
        else if (scrollRect.vertical)
        {
            // Vertical centring places the middle of the cell's slot in the middle of the view.
            float centeredPos = -scrollWidth - CellList[index].anchoredPosition.y - (cellWidth + gridLayoutGroup.spacing.y) / 2 - viewWidth / 2 + cellWidth / 2;
            contentPanelTransform.anchoredPosition = new Vector2(
                contentPanelTransform.anchoredPosition.x,
                centeredPos);
        }

        scrollRect.StopMovement();
        RepositionCells();
    }

    public void SetScrollEnability(bool enable)
    {
        scrollRect.enabled = enable;
    }

    // snap to the specified object
    public void StartSnappingToDataObject(object obj)
    {
        int index = dataList.IndexOf(obj);
        if (index >= 0)
        {
            Debug.Log("StartSnappingToDataObject found index " + index.ToString());
            StartSnappingToIndex(index);
        }
        else
            Debug.LogWarning("Can't find obj in dataList.");

    }

    // ShowTarget the specified object
    public void ShowTargetDataObject(object obj,bool forceTarget=false)
    {
        int index = dataList.IndexOf(obj);
        if (index >= 0)
        {
            Debug.Log("ShowTargetObject found index " + index.ToString());
            ShowTargetIndex(index, forceTarget);
        }
        else
            Debug.LogWarning("Can't find obj in dataList.");
    }


    // Returns the object contained in dataList
    public object GetDataObjectAtIndex(int dataIndex)
    {
        if (dataList != null && 0 <= dataIndex && dataIndex < dataList.Count)
        {
            return dataList[dataIndex];
        }

        return null;
    }
    public T GetDataObjectAtIndex<T>(int dataIndex)
    {
        object result = GetDataObjectAtIndex(dataIndex);

        if (result != null && result is T)
        {
            return (T) result;
        }

        return default(T);
    }

    
   
    // the cellList contains the transforms 
    public RectTransform GetRectTransformAtIndex(int dataIndex)
    {
        if (CellList != null && 0 <= dataIndex && dataIndex < CellList.Count)
        {
            return CellList[dataIndex];
        }

        return null;
    }

    // Must be implemented by subclasses to populate each cell as it is displayed
    protected abstract void PopulateCell(GameObject Cell, int dataIndex);
    
    /// <summary>
    /// Requires every pooled cell to carry a CollectionCard.
    /// </summary>
    public void UpdateSelectedIconDisplay()
    {
    	for (int i = 0 ; i < CellPool.Count ; i++)
    	{
		    CollectionCard cellScript = CellPool[i].gameObject.GetComponent<CollectionCard>();
		    cellScript.SelectIcon.SetActive(false);
		    if(cellScript.CardData.indexInDeck != CardData.NOT_IN_DECK_INDEX)
		    {
		        cellScript.SelectIcon.SetActive(true);
		        cellScript.RankInTeam.text = (cellScript.CardData.indexInDeck + 1).ToString();
		    }
		    // Overrides the visibility set above, so IsCardInDeck alone decides whether the icon
		    // shows.
		    cellScript.SelectIcon.SetActive(cellScript.IsCardInDeck());
	    }
	    	
    }
}

/*
 * Lays a row of pooled UI elements around a virtual drum and spins it by drag or automatically,
 * easing to a halt and snapping to the nearest element. Drag deltas set rotationSpeed, Update
 * decays it each frame, and RotateElements turns firstElementPosition into a per-element angle,
 * placing each item at sin(angle)·radius and squashing it by cos(angle) along the scroll axis.
 * Only elements near actualElementIndex hold objects; the rest are parked in inactiveElements and
 * refilled through carouselFiller when they come back into range. OnCarouselStart and
 * OnCarouselStop fire once on each moving/stopped transition.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class Carousel : MonoBehaviour, IDragHandler  {
	
	public BaseCarouselFiller carouselFiller;
	public GameObject[] carouselArray;
	/// <summary>
	/// Pool of detached element objects; PopulateCarouselWithIndex takes from its front and
	/// DesactivateObjectAtIndex appends to it.
	/// </summary>
	public List<GameObject> inactiveElements = new List<GameObject>();
	public bool horizontal = false;

	public float rotationSpeedDecrease = 10;
    public float radius = 50;
    /// <summary>
    /// Amount added to firstElementPosition each frame; OnDrag sets it from the pointer delta and
    /// Update decays it.
    /// </summary>
    private float rotationSpeed;
    private bool dragging;
    
    public bool autoRoll;
    public float autoRollSpeed = 25;

    private int actualElementIndex;
    public int elementsToDisplayQuantity = 5;
    public int totalElementsNumber;
    public float elementsSize = 100;
    /// <summary>
    /// Scroll offset in the same units as elementsSize, kept between -(totalElementsNumber - 1) *
    /// elementsSize and 0, so -index * elementsSize puts that element at the centre.
    /// </summary>
    public float firstElementPosition = 0;	 
	/// <summary>
	/// Set once the carousel has snapped; it lets Update skip RotateElements while speed stays zero
	/// and makes the stop and start events fire once per transition.
	/// </summary>
	private bool stopped = false;

   private void Start () {
        RotateElements();


        if (onInitDone != null)
            onInitDone();
	}

	//sets the speed of the carousel
	public void OnDrag (PointerEventData data) {
		// Only the delta along the scroll axis is used, and each drag event replaces the speed
		// rather than adding to it.
		if(horizontal)
		{
			rotationSpeed = data.delta.x;
		}
		else
			rotationSpeed = data.delta.y;
	}

    //for the two following methods, unity take them instead of the OnDrag etc of the eventsystems, not because they are attached
    //to a separate script (I tried), but because they are plugged to the carousel element in the editor. the OnDrag require a data
    //and then will be call
    public void OnDragBeginEvent()
    {
        dragging = true;

    }

    public void OnDragEndEvent()
    {
        dragging = false;
    }

	private void Update () {
		if(!autoRoll)
		{
			if(!dragging)
			{
				// Speed falls linearly by rotationSpeedDecrease per frame: 35 with a step of 10
				// gives 25, 15, 5, then 0 because 5 is not above the step.
				if(Mathf.Abs(rotationSpeed) > rotationSpeedDecrease)
				{
					if(rotationSpeed > 0)
					{
						rotationSpeed -= rotationSpeedDecrease;
					}
					else
					{
						rotationSpeed += rotationSpeedDecrease;
					}
				}
				else
					rotationSpeed = 0;
			}
		}
		else
			rotationSpeed = autoRollSpeed;

		if(carouselArray != null)
			if(rotationSpeed != 0 || !stopped)
			RotateElements();
	}

	private void RotateElements()
	{
        if (rotationSpeed == 0 && !dragging)
		{
			if(!stopped)
			{
				// Snaps to the nearest whole element: with elementsSize 100, -170 leaves 70 and
				// moves to -200 (index 2), while -130 leaves 30 and moves to -100 (index 1). This
				// relies on the offset being non-positive, which the clamp below keeps.
				float tmp = Mathf.Abs(firstElementPosition) % elementsSize;
				if(tmp > elementsSize/2)
				{
					firstElementPosition -= elementsSize - tmp ;
					actualElementIndex = Mathf.FloorToInt(Mathf.Abs(firstElementPosition) / elementsSize);
				}
				else
				{
					firstElementPosition += tmp ;
					actualElementIndex = Mathf.FloorToInt(Mathf.Abs(firstElementPosition) / elementsSize);
				}
				stopped = true;
				if(OnCarouselStop != null)
            		OnCarouselStop();
			}
		}
		else
		{
			if(stopped)
			{
				stopped = false;
				if(OnCarouselStart != null)
                	OnCarouselStart();
			}
			firstElementPosition += rotationSpeed;
			// While moving the index rounds up, so any partial step past an element already counts
			// as the next one.
			actualElementIndex = Mathf.CeilToInt(Mathf.Abs(firstElementPosition) / elementsSize);
		}

		//create a conditionnal limit to the carousel	
		if(firstElementPosition > 0)
		{
			firstElementPosition = 0;
			rotationSpeed = 0;
			actualElementIndex = Mathf.CeilToInt(Mathf.Abs(firstElementPosition) / elementsSize);
		}
		// Clamping also zeroes the speed, so the next RotateElements call takes the snapping
		// branch.
		if(firstElementPosition < -(totalElementsNumber - 1) * elementsSize)
		{
			firstElementPosition = -(totalElementsNumber - 1) * elementsSize;
			rotationSpeed = 0;
			actualElementIndex = Mathf.CeilToInt(Mathf.Abs(firstElementPosition) / elementsSize);
		}
			
		// Angle one element spans on the drum: its width is a chord, so half of it against radius
		// gives half the angle; elementsSize 100 and radius 50 give 2·atan(1) = π/2.
		float deltaAngle = Mathf.Atan2(elementsSize * 0.5f, radius) * 2;
		float firstElementAngle =  firstElementPosition / elementsSize * deltaAngle ;

		for (int i = 0 ; i < carouselArray.Length ; i++)
		{
			// Candidate window around actualElementIndex; with elementsToDisplayQuantity 5 the
			// integer (5 + 1) / 2 is 3, so indices actualElementIndex - 2 through + 2 are handled.
			if(i > actualElementIndex - (elementsToDisplayQuantity + 1)/2 && i < actualElementIndex + (elementsToDisplayQuantity + 1)/2) // only elements in range are displayed
			{
				if(i < 0) i = 0;
				if(i > totalElementsNumber -1) i = totalElementsNumber -1;
				if(carouselArray[i] == null)
					PopulateCarouselWithIndex(i);

				if(carouselArray[i] == null)
					Debug.LogError("Ta fonction populatecarouselwithindex est a chier ...");

				RectTransform rt = carouselArray[i].GetComponent<RectTransform>();
				if(rt == null)
				{
					Debug.LogError("no rectTransform for item n°" + i);
					continue;
				}
					
				float itemPosition = firstElementPosition + i * elementsSize;
				float itemAngle = firstElementAngle + i * deltaAngle;
				// Position is sin(angle)·radius and, below, scale is cos(angle), so items shrink
				// toward the edges as on a turning drum.
				float itemWidth = Mathf.Sin(itemAngle) * radius;
				// set the item's size and position
				bool desactivateObject = false;
				
				if(horizontal)
					rt.sizeDelta = new Vector2(elementsSize, rt.sizeDelta.y);
				else
					rt.sizeDelta = new Vector2(rt.sizeDelta.x, elementsSize);

				if(horizontal)
					rt.anchoredPosition = new Vector2(itemWidth, rt.anchoredPosition.y);
				else
					rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, itemWidth);

				float curSize = 1;
				// Items beyond half the display span from the centre, or more than
				// elementsToDisplayQuantity / 2 steps from the current index, are hidden and
				// returned to the pool.
				if( itemPosition > elementsToDisplayQuantity*elementsSize*0.5f || itemPosition < -elementsToDisplayQuantity*elementsSize*0.5f
					|| i < actualElementIndex - Mathf.FloorToInt(elementsToDisplayQuantity*0.5f) || i > actualElementIndex + Mathf.FloorToInt(elementsToDisplayQuantity*0.5f))
				{
					curSize = 0;
					desactivateObject = true;
					carouselArray[i].SetActive(false);
				}
				else
				{
					curSize = Mathf.Cos(itemAngle);
					carouselArray[i].SetActive(true);
				}

				if(!horizontal)
					rt.transform.localScale = new Vector3(1,curSize,1);
				else
					rt.transform.localScale = new Vector3(curSize,1,1);

				// Beyond ±π/2 an item would sit on the far side of the drum, so it is hidden as
				// well.
				if(itemAngle > Mathf.PI / 2.0f || itemAngle < -Mathf.PI/2.0f)
				{
					carouselArray[i].SetActive(false);
					desactivateObject = true;
				}


				if(desactivateObject)
				{
					DesactivateObjectAtIndex(i);
				}

			}	
			else // element is out of range and has to be de-activated
			{
				if(carouselArray[i] != null)
					carouselArray[i].SetActive(false);
			}		
		}      
	}

	internal int GetActualElementIndex()
	{
		return actualElementIndex;
	}
	internal void SetCarouselToIndex(int index)
	{
		firstElementPosition =  - index * elementsSize;
		actualElementIndex = index;
		if(index >= carouselArray.Length || carouselArray[index] == null)
			PopulateCarouselWithIndex(index);
	}
    internal void SetCarouselToElement(GameObject go)
    {
        // If go is not found the current index is kept; with duplicates the last match wins.
        int index = actualElementIndex;

        for (int i = 0 ; i < carouselArray.Length ; i++)
        {
            if(carouselArray[i]!=null && carouselArray[i].Equals(go))
            {
                index = i;
            }
        }
        SetCarouselToIndex(index);
    }
    internal void SetFirstElementRadianAngle(float angle)
    {
		// Converts the angle to arc length on the drum, so the offset is measured in the same
		// units as radius.
		firstElementPosition = angle * radius;
    }
    internal void SetFirstElementDegreeAngle(float angle)
    {
		firstElementPosition = Mathf.Deg2Rad * angle * radius;
    }

	public void SetMaxElementQuantity(int quantity)

	{
		if(carouselArray != null)
        {
            for (int i = 0 ; i != carouselArray.Length ; i++)
            {
                Destroy(carouselArray[i]);
            }
        }
		// Slots start empty and are filled on demand by RotateElements.
		carouselArray = new GameObject[quantity];
        totalElementsNumber = quantity;
	}

    private void PopulateCarouselWithIndex(int index)
    {
        if (index >= totalElementsNumber)
        {
            Debug.LogWarning("populate with index : index > quantity");
            return;         
        }


        // With an empty pool the filler builds a new object, which is added to the pool so the
        // next two lines treat both cases the same way.
        if(inactiveElements.Count == 0) //create a new element
        {           
            inactiveElements.Add(carouselFiller.PopulateNewCellAtIndex(index));
        }
        else //fill an already existing one
        {		
            carouselFiller.PopulateCellAtIndex(inactiveElements[0], index);
        }

        carouselArray[index] = inactiveElements[0];    
        inactiveElements.RemoveAt(0);
    }

    public void RefreshLanes()
	{
		for (int i = 0 ; i < carouselArray.Length ; i++)
		{
            if(carouselArray[i] != null)
            {
                carouselFiller.PopulateCellAtIndex(carouselArray[i], i);
			}
		}
        // Listeners to OnCarouselStop are notified after a refresh as well as after a snap.
        if (OnCarouselStop != null)
            OnCarouselStop();
	}


    private void DesactivateObjectAtIndex(int index) // suppress the object in carouselArray at the index and stock it in inactiveElements
    {
        GameObject tmp = carouselArray[index];
        tmp.SetActive(false);
        inactiveElements.Add(tmp);
        // Nulling the slot makes RotateElements fill it again from the pool when it comes back
        // into range.
        carouselArray[index] = null;
    }

    public delegate void CarouselStop();
    public event CarouselStop OnCarouselStop;
    public delegate void CarouselStart();
    public event CarouselStop OnCarouselStart;

    public delegate void InitDone();

    public event InitDone onInitDone;
}

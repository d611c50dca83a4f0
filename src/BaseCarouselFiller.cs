/*
 * Base for components that feed an ArrayList into a Carousel: PopulateWithData stores the list and
 * sets the carousel's element count, then PopulateNewCellAtIndex clones the lane prefab under this
 * object and hands it to the subclass to fill from the stored data.
 */
using UnityEngine;
using System.Collections;

using System;

public abstract class BaseCarouselFiller : MonoBehaviour {

	public Carousel carousel;
	public GameObject LanePrefab;

	protected ArrayList selectionDatas;
	// Use this for initialization
	private void Start() {
	}
	
	public void PopulateWithData(ArrayList datas)
	{
		this.selectionDatas = datas;
		if(LanePrefab == null){
			Debug.LogError("CarouselFiller, 18 : no Prefab");
		} else {
			// An empty list only logs an error and leaves the carousel's count unchanged.
			if(selectionDatas.Count > 0){
				carousel.SetMaxElementQuantity(selectionDatas.Count);
			} else {
				Debug.LogError("No data found for race selection");
			}
		}
	}
	
	public GameObject PopulateNewCellAtIndex(int index){
		GameObject lane = (GameObject) Instantiate(LanePrefab);
		lane.name = string.Format ("Lane {0}", index.ToString ());
		// Passing false keeps the prefab's local position, rotation and scale under the new parent
		// instead of preserving its world placement.
		lane.transform.SetParent(this.transform, false);

		PopulateCellAtIndex(lane, index);
		return lane;
	}

	public abstract void PopulateCellAtIndex (GameObject Cell, int dataIndex);

	public object GetDataObjectAtIndex(int dataIndex){
		if(selectionDatas != null){
			if (0 <= dataIndex && dataIndex < selectionDatas.Count){
				return selectionDatas[dataIndex];
			}
		}

		return null;
	}

	/// <summary>
	/// Returns default(T) for an out-of-range index, before any data is set, or when the stored
	/// item is not a T.
	/// </summary>
	public T GetDataObjectAtIndex<T>(int dataIndex){
		object result = GetDataObjectAtIndex(dataIndex);
		if(result != null && result is T){
			return (T) result;
		}

		return default(T);
	}
}

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// A point of interest on the race map: the start, a card battle or the arrival. It stands on the
/// road at its km and is activated when the player's rider reaches it; its label shows only once
/// it is activated.
/// </summary>
public class PoIMarker : MonoBehaviour
{
	public GameObject label;
	public Text labelText;
	/// <summary>
	/// One icon per CardData.StatType, shown on a battle marker for the battle's stat.
	/// </summary>
	public List<GameObject> battleStatIcons = new List<GameObject>();

	private float completionToAppear;
	private bool isActivated;

	/// <summary>
	/// Share of the race, from 0 to 1, at which the marker stands.
	/// </summary>
	public float CompletionToAppear
	{
		get { return completionToAppear; }
	}

	public bool IsActivated
	{
		get { return isActivated; }
	}

	/// <summary>
	/// elevation is the height of the point in the race data; the map places the marker on the
	/// road itself. A marker created activated is one the player starts on. Labels stay hidden
	/// until the view shows them.
	/// </summary>
	public void Init(float kmPos, float elevation, string name, bool isBattle, CardData.StatType statType, TrialGeographical3dView geographicalView, bool activated)
	{
		gameObject.name = "PoI - " + name;
		completionToAppear = Mathf.InverseLerp(0f, TrialController.Instance.TrialKmLength, kmPos);
		transform.localPosition = geographicalView.GetPointFromCompletion(completionToAppear);
		if (labelText != null)
		{
			labelText.text = name;
		}
		for (int i = 0; i < battleStatIcons.Count; i++)
		{
			battleStatIcons[i].SetActive(isBattle && i == (int)statType);
		}
		isActivated = activated;
		HideLabel();
	}

	public void OnPlayerActivate()
	{
		isActivated = true;
		ShowLabelIfActive();
	}

	public void ForceActivated()
	{
		isActivated = true;
	}

	public void ShowLabelIfActive()
	{
		if (label != null)
		{
			label.SetActive(isActivated);
		}
	}

	public void HideLabel()
	{
		if (label != null)
		{
			label.SetActive(false);
		}
	}
}

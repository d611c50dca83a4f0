using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows one level of detail of a model, chosen from its distance to the main camera, unless a
/// level has been fixed.
/// </summary>
public class LODSwitcher : MonoBehaviour
{
	/// <summary>
	/// One object per level, the most detailed first.
	/// </summary>
	public List<GameObject> lodLevels = new List<GameObject>();
	/// <summary>
	/// lodDistances[i] is the camera distance from which level i + 1 is used.
	/// </summary>
	public List<float> lodDistances = new List<float>();

	private int fixedLevel = -1;

	void Update()
	{
		if (fixedLevel >= 0 || Camera.main == null)
		{
			return;
		}
		float distance = Vector3.Distance(Camera.main.transform.position, transform.position);
		int level = 0;
		while (level < lodDistances.Count && distance >= lodDistances[level])
		{
			level++;
		}
		ShowLevel(level);
	}

	public void SetFixedLODLevel(int level)
	{
		fixedLevel = level;
		ShowLevel(level);
	}

	private void ShowLevel(int level)
	{
		level = Mathf.Min(level, lodLevels.Count - 1);
		for (int i = 0; i < lodLevels.Count; i++)
		{
			lodLevels[i].SetActive(i == level);
		}
	}
}

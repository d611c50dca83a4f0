/*
 * Collects help highlight groups: on Start it copies ObjectToDisplayInHelp from the scene's
 * MenuScreen matching the manager's current screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MenuHelp : MonoBehaviour
{
	public List<GameObject> ToDisplay;
	[System.Serializable]
	public class GameObjects
	{
		public bool Interactable;
		public List<GameObject> Gameobjects;
	}
	[HideInInspector]
	public List<GameObjects> ToHighlight;

	void Start () {
		List<MenuScreen> listMenuScreen = FindObjectsOfType<MenuScreen>().ToList();
		for (int i = 0; i < listMenuScreen.Count; i++)
		{
			// With several matches the last one found wins; with none, ToHighlight is left
			// unchanged.
			if (listMenuScreen[i].screenName == MenusScreensManager.Instance.ActualScreen)
			{
				ToHighlight = listMenuScreen[i].ObjectToDisplayInHelp;
			}
		}	
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Bar at the top of the menus. Screens hide and show it through the static methods, which act on
/// the bar of the loaded scene. The gacha notifications tell the player that gachas are waiting.
/// </summary>
public class MenuTopBar : MonoBehaviour
{
	public TweenForUi tween;
	public List<GameObject> gachaNotifications = new List<GameObject>();

	private static MenuTopBar _Instance;
	private static MenuTopBar Instance
	{
		get
		{
			if (_Instance == null)
			{
				_Instance = FindObjectOfType(typeof(MenuTopBar)) as MenuTopBar;
			}
			return _Instance;
		}
	}

	void OnDestroy()
	{
		if (_Instance == this)
		{
			_Instance = null;
		}
	}

	/// <summary>
	/// The tween's end is the shown bar, its start the hidden one.
	/// </summary>
	public static void ShowTopBar(bool instant = false)
	{
		if (Instance == null || Instance.tween == null)
		{
			return;
		}
		if (instant)
		{
			Instance.tween.SetAtEnd();
		}
		else
		{
			Instance.tween.Animate();
		}
	}

	public static void HideTopBar(bool instant = false)
	{
		if (Instance == null || Instance.tween == null)
		{
			return;
		}
		if (instant)
		{
			Instance.tween.SetAtStart();
		}
		else
		{
			Instance.tween.AnimateReversed();
		}
	}

	public void ShowGachaNotifications()
	{
		SetGachaNotificationsActive(true);
	}

	public void HideGachaNotifications()
	{
		SetGachaNotificationsActive(false);
	}

	private void SetGachaNotificationsActive(bool active)
	{
		for (int i = 0; i < gachaNotifications.Count; i++)
		{
			gachaNotifications[i].SetActive(active);
		}
	}
}

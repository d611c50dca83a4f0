using UnityEngine;
using System.Collections;

/// <summary>
/// Screen-ratio checks for the layouts made per ratio, and a one-shot UI effect.
/// </summary>
public static class UIUtil
{
	/// <summary>
	/// The screen ratios the layouts are made for, short side to long side.
	/// </summary>
	public enum ScreenRatio
	{
		_9_16,
		_10_16,
		_2_3,
		_3_4
	}

	private static readonly float[] ratioValues = { 9f / 16f, 10f / 16f, 2f / 3f, 3f / 4f };

	/// <summary>
	/// The ratio nearest to the screen's, in portrait or landscape, so exactly one of the
	/// IsScreenRatio checks is true on any screen.
	/// </summary>
	public static ScreenRatio GetScreenRatio()
	{
		float ratio = (float)Mathf.Min(Screen.width, Screen.height) / Mathf.Max(Screen.width, Screen.height);

		int nearest = 0;
		for (int i = 1; i < ratioValues.Length; i++)
		{
			if (Mathf.Abs(ratio - ratioValues[i]) < Mathf.Abs(ratio - ratioValues[nearest]))
			{
				nearest = i;
			}
		}
		return (ScreenRatio)nearest;
	}

	public static bool IsScreenRatio_9_16()
	{
		return GetScreenRatio() == ScreenRatio._9_16;
	}

	public static bool IsScreenRatio_10_16()
	{
		return GetScreenRatio() == ScreenRatio._10_16;
	}

	public static bool IsScreenRatio_2_3()
	{
		return GetScreenRatio() == ScreenRatio._2_3;
	}

	public static bool IsScreenRatio_3_4()
	{
		return GetScreenRatio() == ScreenRatio._3_4;
	}

	/// <summary>
	/// Puts a copy of the effect under parent, moved by the offsets from its own position, and
	/// destroys it after duration seconds. Run it with StartCoroutine.
	/// </summary>
	public static IEnumerator PlayFX_Coroutine(GameObject fxPrefab, RectTransform parent, float duration, float offsetX = 0f, float offsetY = 0f)
	{
		GameObject fx = Object.Instantiate(fxPrefab) as GameObject;
		fx.transform.SetParent(parent, false);
		fx.transform.localPosition += new Vector3(offsetX, offsetY, 0f);

		yield return new WaitForSeconds(duration);

		Object.Destroy(fx);
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the trial's scenes hold for the code that runs on them (scenes are not written), shared by the
/// solo and the multiplayer trials: the gameplay screen's scene with its UI, intro and friend-selection
/// prefabs; the geographical view; the card battle (its loader, road and controller prefab); the
/// critical-moment sprint; and the Downloading popup that their loads show in "Main".
/// </summary>
public static class TrialScenes
{
	public static void AddTrialGameplay(MenusScreensManager screens)
	{
	}
}

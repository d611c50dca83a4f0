/*
 * Serializable settings for a critical-moment minigame; Construct instantiates its prefab,
 * initializes the minigame component with these settings and parents it under the controller.
 */
using UnityEngine;

[System.Serializable]
public class CriticalMomentMinigameDescription  {

	public string name = string.Empty;

	public CriticalMomentMinigameBase.CriticalMomentType type;

	public int sprintEnemyIndex;

	public GameObject minigamePrefab;

	public CriticalMomentMinigameBase Construct(TrialBattleRoadController rc, CriticalMomentSprintCamera cam, CriticalMomentController ctrl) {

		GameObject goMinigame = Object.Instantiate( minigamePrefab ) as GameObject;

		CriticalMomentMinigameBase assetMinigame = goMinigame.GetComponent<CriticalMomentMinigameBase>();
		// Without that component, the spawned object stays unparented and uninitialized, and null
		// is returned.
		if ( assetMinigame != null ) {

			assetMinigame.Initialize( this, rc, cam, ctrl );
			assetMinigame.transform.SetParent( ctrl.transform );
		}

		return assetMinigame;
	}
}

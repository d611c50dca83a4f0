/*
 * Keeps a list of cyclists set up by hand for one peloton. Init moves each cyclist under this
 * object, places it at its StartPosition through the controller, and adds it to the shared entity
 * list. SetPlayerBattleResult turns a win or loss into rider types and switches the matching
 * riders to winner or defeated behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrialBattleRoadPelotonSettings : MonoBehaviour {

	public TrialBattleRoadController Controller;
	public List<TrialBattleRoadCyclist> LCyclist = new List<TrialBattleRoadCyclist> ();

	public void Init(TrialBattleRoadController controller, ref List<TrialBattleRoadEntity> entities)
	{
		foreach (TrialBattleRoadCyclist cyclist in LCyclist) {
			cyclist._transform.SetParent (this.transform);

			float startX = cyclist.StartPosition.x;
			float startY = cyclist.StartPosition.y;

			controller.SetCyclistPosition (cyclist, new Vector2 (startX, startY));
			entities.Add(cyclist);
		}

	}

	private void OnDestroy()
	{

	}


	public void SetPlayerBattleResult(bool isWinner)
	{
		// On a loss, opponents win and the team and player are defeated; on a win it is the
		// reverse. Neutral riders are never changed.
		TrialBattleRoadCyclist.RiderTypeEnum winnerType = TrialBattleRoadCyclist.RiderTypeEnum.Opponent;
		TrialBattleRoadCyclist.RiderTypeEnum defeatedType = TrialBattleRoadCyclist.RiderTypeEnum.Team;

		if (isWinner) {
			winnerType = TrialBattleRoadCyclist.RiderTypeEnum.Team;
			defeatedType = TrialBattleRoadCyclist.RiderTypeEnum.Opponent;
		}

		SetAsWinner(winnerType);
		SetAsDefeated(defeatedType);
	}

	public void SetAsWinner(TrialBattleRoadCyclist.RiderTypeEnum riderType)
	{
		bool isTeam = riderType == TrialBattleRoadCyclist.RiderTypeEnum.Team;

		foreach (var cyclist in LCyclist) {
			
			// Since && binds tighter than ||, choosing Team also selects Player riders, while any
			// other type matches only itself.
			if( cyclist.RiderType == riderType  ||  isTeam && cyclist.RiderType == TrialBattleRoadCyclist.RiderTypeEnum.Player ){
				cyclist.SetWinnerBehaviour();
			}
		}
	}

	public void SetAsDefeated(TrialBattleRoadCyclist.RiderTypeEnum riderType)
	{
		bool isTeam = riderType == TrialBattleRoadCyclist.RiderTypeEnum.Team;
		
		foreach (var cyclist in LCyclist) {
			
			if( cyclist.RiderType == riderType  || isTeam && cyclist.RiderType == TrialBattleRoadCyclist.RiderTypeEnum.Player ){
				cyclist.SetDefeatedBehaviour();
			}
		}
	}


}

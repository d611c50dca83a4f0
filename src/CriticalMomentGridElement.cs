/*
 * A road entity for one grid cell that may hold a rider; x and y are its indices, and each update
 * moves it forward by Speed times deltaTime, ignoring timeScale.
 */
using UnityEngine;

public class CriticalMomentGridElement : TrialBattleRoadEntity {

	public CriticalMomentRider Rider{ get; set; }
	
	public int x;
	public int y;
	public float Speed;

	public override void Init(TrialBattleRoadController controller, Vector2 initialCoords) {
		base.Init (controller, initialCoords);
	}

	public override void UpdateOnRoad(float deltaTime, float timeScale) {
		coords += new Vector2 (Speed * deltaTime, 0.0f);
	}
}  

/*
 * Abstract base for one critical-moment minigame. Subclasses implement start, stop, the per-frame
 * update, the duration limit and the finish and fulfilment checks. Initialize stores the road
 * controller, sprint camera and critical-moment controller for subclasses to use.
 */
using UnityEngine;

public abstract class CriticalMomentMinigameBase : MonoBehaviour
{
	public enum CriticalMomentType
	{
		Sprint
	}

	protected TrialBattleRoadController RC;
	protected CriticalMomentSprintCamera cameraController;
	protected CriticalMomentController CMCtrl;

	public abstract void OnStop();

	public abstract void OnStart();

	public abstract void MinigameUpdate();

	public abstract float GetMaxTotalDuration();

	public abstract bool IsFinished();

	public abstract bool WasFulfilled();

	public virtual float GetMaxAdditionalDistance()
	{
		return 0f;
	}

	public virtual void Initialize(CriticalMomentMinigameDescription desc, TrialBattleRoadController rc, CriticalMomentSprintCamera cam, CriticalMomentController criticalMomentController)
	{
		this.RC = rc;
		this.cameraController = cam;
		this.CMCtrl = criticalMomentController;
	}

	/// <summary>
	/// Both bonuses and the extra distance default to zero unless a subclass overrides them.
	/// </summary>
	public virtual int GetPlayerBonus()
	{
		return 0;
	}

	public virtual int GetEnemyBonus()
	{
		return 0;
	}
}

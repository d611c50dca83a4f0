/*
 * Moves a rider entity along the road relative to a grid element it follows, and drives its sprint
 * animation blend. On each UpdateOnRoad, a detached rider is pushed forward at a multiple of its
 * parent's speed. Otherwise the rider is placed at the parent's coords plus an offset, which
 * either travels toward targetTravelGridElement or eases back to zero. Assigning gridParent resets
 * the travel and shifts the offset so the rider does not jump. Set travelProgress before
 * travelTime, because travelTime derives the speed from the remaining progress.
 */
using System;
using UnityEngine;

public class CriticalMomentRider : TrialBattleRoadEntity
{
	private bool bIsPlayingWin;
	private float returnSpeed = 2f;
	private float travelSpeed = 1f;
	private float _detachedSpeedFactor = 1f;
	private float _travelProgress;
	private float _targetTravelProgress;
	private float minimumMovementX = 0.5f;
	private float previousX;
	public Vector2 offsetFromParent = Vector2.zero;
	private bool bDetachedFromParent;
	private CriticalMomentGridElement _gridParent;
	public float _targetSprintBlend;
	public float _currentSprintBlend;

	public override void UpdateOnRoad(float dt, float timeScale = 1f)
	{
		base.UpdateOnRoad(dt, timeScale);
		if (this.gridParent && this.bDetachedFromParent)
		{
			Vector2 coords = this.coords;
			coords.x += this._detachedSpeedFactor * this.gridParent.Speed * dt;
			this.coords = coords;
		}
		else if (this.gridParent)
		{
			if (this.targetTravelGridElement != null)
			{
				this._travelProgress = Mathf.MoveTowards(this._travelProgress, this._targetTravelProgress, this.travelSpeed * dt);
				this.offsetFromParent = (this.targetTravelGridElement.coords - this.gridParent.coords) * this._travelProgress;
			}
			else
			{
				this.offsetFromParent = Vector2.MoveTowards(this.offsetFromParent, Vector2.zero, this.returnSpeed * dt);
			}
			Vector2 followCoords = this.gridParent.coords + this.offsetFromParent;
			// Forward floor: x gains at least minimumMovementX per second even if the parent or
			// offset would pull it back. For example, previousX 10 and dt 0.1 give an x of at
			// least 10.05.
			followCoords.x = Mathf.Max(this.previousX + this.minimumMovementX * dt, followCoords.x);
			this.coords = followCoords;
			this.previousX = this.coords.x;
		}
		// Eases at 0.5 per second on Time.deltaTime, not on the dt passed in.
		this._currentSprintBlend = Mathf.MoveTowards(this._currentSprintBlend, this._targetSprintBlend, Time.deltaTime * 0.5f);
		AnimationMgr.SetSprintBlendValue(this._currentSprintBlend);
		// Animation speed is zero when the road is frozen and otherwise never below 0.7.
		AnimationMgr.PlaySpeedRatio = ((timeScale != 0f) ? Mathf.Max(0.7f, timeScale) : 0f);
	}

	public float detachedSpeedFactor
	{
		get
		{
			return this._detachedSpeedFactor;
		}
		set
		{
			this._detachedSpeedFactor = value;
		}
	}

	public float travelTime
	{
		set
		{
			// Speed is the remaining progress divided by the given time: going from progress 0 to
			// a target of 1 in 2 seconds gives 0.5 per second.
			this.travelSpeed = Mathf.Abs(this._targetTravelProgress - this._travelProgress) / value;
		}
	}

	public float travelProgress
	{
		get
		{
			return this._targetTravelProgress;
		}
		set
		{
			this._targetTravelProgress = value;
		}
	}

	public CriticalMomentGridElement targetTravelGridElement { get; set; }

	public CriticalMomentGridElement gridParent
	{
		get
		{
			return this._gridParent;
		}
		set
		{
			this.targetTravelGridElement = null;
			this._travelProgress = (this._targetTravelProgress = 0f);
			if (this._gridParent)
			{
				// Subtracting the parent shift keeps parent.coords plus offset at the same spot,
				// so the rider continues from where it was.
				Vector2 parentShift = value.coords - this._gridParent.coords;
				this.offsetFromParent -= parentShift;
			}
			this._gridParent = value;
		}
	}

	public float SprintBlend
	{
		get
		{
			return this._targetSprintBlend;
		}
		set
		{
			this._targetSprintBlend = Mathf.Min(1f, Mathf.Max(0f, value));
		}
	}
	private void PlayRegularAnim()
	{
		this.AnimationMgr.StartRunning();
	}
	public void PlayWin()
	{
		this.AnimationMgr.PlayWinAnim(UnityEngine.Random.Range(1, 3));
		this.bIsPlayingWin = true;
	}
	public void DetachFromGrid()
	{
		this.bDetachedFromParent = true;
	}

	public void InitSprinter (TrialBattleRoadController controller, Vector2 initialCoords, CriticalMomentPreset.RiderData riderData)
	{
		base.Init(controller, initialCoords);
		this.allowPlacementWithRaycast = true;
		GameObject riderModel = base.transform.Find("CHARACTER_01/Coureur_01").gameObject;
		SkinnedMeshRenderer riderRenderer = riderModel.GetComponent<SkinnedMeshRenderer>();
		Material material = Resources.Load<Material>("Materials/Rider" + riderData.type.ToString());
		riderRenderer.material = material;
	}
	
	
}

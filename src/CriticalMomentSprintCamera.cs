/*
 * Places the camera at a base point plus a camera leg vector that eases toward a target at a set
 * speed, then layers temporary effects onto that leg each frame. Callers set CameraLeg and then
 * either CameraLegSpeed or TimeToGetCameraLeg. Nothing moves until LookAtCoords has been assigned
 * once. Effects sit in a sorted list keyed by the effect constants, so each key holds one effect,
 * a new one replaces the old, and they apply in key order. Each effect removes itself when its own
 * end condition is met.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CriticalMomentSprintCamera : MonoBehaviour
{
	public const int SHAKE_EFFECT = 0;
	public const int SWING1_EFFECT = 1;
	public const int SWING2_EFFECT = 2;
	public const int ZOOM_EFFECT = 3;
	private float _cameraLegTargetSpeed;
	private Vector3 _cameraLeg;
	private Vector3 _targetCameraLeg;
	private bool bInitialized;
	private TrialBattleRoadController RC;
	public float shakeForce = 0.2f;
	public Vector3 InitialCameraLeg = new Vector3(5f, 5f, 5f);
	private SortedList<int, ICameraEffect> _cameraEffects = new SortedList<int, ICameraEffect>();

	public float CameraHeight{ get; set; }
	public Vector2 LookAtCoords
	{
		set { 
			bInitialized = true;
		}
	}

	public float CameraLegSpeed
	{
		get
		{
			return this._cameraLegTargetSpeed;
		}
		set
		{
			this._cameraLegTargetSpeed = value;
		}
	}

	public float DistanceToLegTarget
	{
		get
		{
			return Vector3.Distance(this._cameraLeg, this._targetCameraLeg);
		}
	}

	public float TimeToGetCameraLeg
	{
		get
		{
			return this.DistanceToLegTarget / this._cameraLegTargetSpeed;
		}
		set
		{
			// Turns a duration into a speed from the current distance: a target 4 units away
			// reached in 2 seconds gives 2 units per second. Set it after CameraLeg.
			this._cameraLegTargetSpeed = this.DistanceToLegTarget / value;
		}
	}

	public Vector3 CameraLeg
	{
		get
		{
			return this._targetCameraLeg;
		}
		set
		{
			this._targetCameraLeg = value;
		}
	}

	public void InitCamera(TrialBattleRoadController roadController, GameObject oldCamera)
	{
		this.RC = roadController;
		base.transform.position = oldCamera.transform.position;
		base.transform.rotation = oldCamera.transform.rotation;
		base.gameObject.SetActive(true);
		// The new camera copies the old one's pose, takes over the MainCamera tag, and the old
		// camera is disabled.
		base.gameObject.tag = "MainCamera";
		oldCamera.SetActive(false);
		Singleton<PerformanceManager>.Instance.InitCriticalMomentCamera();
	}
	
	public bool IsCameraLegAnimationFinished()
	{
		return Vector3.Distance(this._targetCameraLeg, this._cameraLeg) < 0.1f;
	}
	
	private void Update()
	{
		if (!this.bInitialized)
		{
			return;
		}
		float deltaTime = Time.deltaTime;
		// Uses the target speed set through CameraLegSpeed or TimeToGetCameraLeg.
		float maxStep = deltaTime * this._cameraLegTargetSpeed;
		// Effects work on a copy of the leg, so shakes and swings never build up in _cameraLeg.
		Vector3 cameraLegVector = this._cameraLeg = Vector3.MoveTowards(this._cameraLeg, this._targetCameraLeg, maxStep);
		this.ApplyCameraEffects(ref cameraLegVector);
		// The camera sits at (-0.5, CameraHeight, 0) plus the leg in local space and looks back
		// along the leg toward that point.
		base.transform.localPosition = new Vector3(-0.5f, this.CameraHeight, 0f) + cameraLegVector;
		base.transform.localRotation = Quaternion.LookRotation(-cameraLegVector);
		if (cameraLegVector != Vector3.zero)
		{
			base.transform.localRotation = Quaternion.LookRotation(-cameraLegVector);
		}
		else
		{
			base.transform.localRotation = Quaternion.Euler(Vector3.zero);
		}
	}
	
	public void MoveInstantly()
	{
		this._cameraLeg = this._targetCameraLeg;
	}
	
	private void ApplyCameraEffects(ref Vector3 cameraLegVector)
	{
		// Expired keys are collected first because removing from the SortedList while enumerating
		// it would throw.
		List<int> keysToRemove = new List<int>();
		foreach (KeyValuePair<int, ICameraEffect> keyValuePair in this._cameraEffects)
		{
			if (keyValuePair.Value.ShouldRemove())
			{
				keysToRemove.Add(keyValuePair.Key);
			}
		}
		foreach (int key in keysToRemove)
		{
			this._cameraEffects.Remove(key);
		}
		foreach (KeyValuePair<int, ICameraEffect> keyValuePair in this._cameraEffects)
		{
			keyValuePair.Value.ApplyEffect(ref cameraLegVector);
		}
	}
	
	public void ApplyShake()
	{
		Shake shake = new Shake
		{
			shakeAmount = this.shakeForce
		};
		// Replacing a running shake restarts its 0.4 second life.
		this._cameraEffects[SHAKE_EFFECT] = shake;
	}
	
	public void ApplyZoomEffect(float time, float zoomPower)
	{
		Debug.Log("zoom power" + zoomPower.ToString());
		ZoomOutIn zoomOutIn = null;
		if (this._cameraEffects.ContainsKey(ZOOM_EFFECT))
		{
			zoomOutIn = this._cameraEffects[ZOOM_EFFECT] as ZoomOutIn;
		}
		else
		{
			zoomOutIn = new ZoomOutIn();
		}
		// A running zoom keeps its timer, so the new call continues from the current phase. It
		// uses the new power and sets maxTime to the current timer plus time.
		zoomOutIn.maxTime = zoomOutIn.timer + time;
		zoomOutIn.maxZoomOut = zoomPower;
		this._cameraEffects[ZOOM_EFFECT] = zoomOutIn;
	}
	
	public void StopSinusoidalSwing(int key)
	{
		RandomSinusoidalSwing randomSinusoidalSwing = this._cameraEffects[key] as RandomSinusoidalSwing;
		if (randomSinusoidalSwing != null)
		{
			randomSinusoidalSwing.Stop();
		}
	}
	
	public void ApplySinusoidalSwing(Vector3 maxSwing, int key)
	{
		RandomSinusoidalSwing swing = new RandomSinusoidalSwing
		{
			MaxSwing = maxSwing
		};
		// Replacing an existing swing on the same key restarts it from t = 0, with no fade-out of
		// the old one.
		this._cameraEffects[key] = swing;
	}
	
	private class Shake : ICameraEffect
	{
		public float lifeTimer = 0.4f;
		public float shakeAmount = 0.4f;
		
		void CriticalMomentSprintCamera.ICameraEffect.ApplyEffect(ref Vector3 cameraLeg)
		{
			this.lifeTimer -= Time.deltaTime;
			// Adds a fresh random offset within shakeAmount each frame until the 0.4 seconds run
			// out.
			cameraLeg += UnityEngine.Random.insideUnitSphere * this.shakeAmount;
		}
		
		bool CriticalMomentSprintCamera.ICameraEffect.ShouldRemove()
		{
			return this.lifeTimer <= 0f;
		}
	}
	
	private class RandomSinusoidalSwing : ICameraEffect
	{
		private float t;
		private bool bIsStopping;
		public Vector3 MaxSwing = new Vector3(0.5f, 0.5f, 0.5f);

		private Vector3 currentSwing = new Vector3(0.5f, 0.5f, 0.5f);

		private float a = 1f;
		private float b = 1f;

		public void Stop()
		{
			this.bIsStopping = true;
		}

		void ICameraEffect.ApplyEffect(ref Vector3 cameraLeg)
		{
			if (!this.bIsStopping)
			{
				this.currentSwing = Mathf.Sin(this.t * this.b) * this.MaxSwing;
				cameraLeg += this.a * this.currentSwing;
				this.t += Time.deltaTime;
			}
			else
			{
				// Once stopped, the last offset shrinks toward zero at one unit per second, and
				// the effect is removed at or below 0.01.
				this.currentSwing = Vector3.MoveTowards(this.currentSwing, Vector3.zero, Time.deltaTime);
				cameraLeg += this.currentSwing;
			}
		}

		bool ICameraEffect.ShouldRemove()
		{
			return this.bIsStopping && this.currentSwing.magnitude <= 0.01f;
		}
	}

	private interface ICameraEffect
	{
		void ApplyEffect(ref Vector3 cameraLeg);

		bool ShouldRemove();
	}
	
	private class ZoomOutIn : ICameraEffect
	{	
		public float timer;		
		public float maxZoomOut = 0.5f;		
		public float maxTime = 1f;

		public void ApplyEffect(ref Vector3 cameraLeg)
		{
			if (!this.ShouldRemove())
			{
				// timer runs from 0 to 1 over maxTime seconds, and sin(timer·π) rises from 0 to 1
				// and back to 0. At the midpoint the camera moves up to maxZoomOut toward the look
				// point along the leg, then returns.
				float zoomCurve = Mathf.Sin(this.timer * Mathf.PI);
				cameraLeg -= cameraLeg.normalized * Mathf.Lerp(0f, this.maxZoomOut, zoomCurve);
				this.timer += Time.deltaTime / this.maxTime;
			}
		}
		
		public bool ShouldRemove()
		{
			return this.timer >= 1f;
		}
	}
		
}

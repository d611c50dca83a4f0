// Stand-in for the LeanTween tweening plugin (LeanTween, LTDescr, LeanTweenType), as the game calls it.
// Each tween moves its value from where it is when it starts (after its delay; or from setFrom / value's
// start) to the target over its time, with the named easing, one step a frame of the engine stand-in:
// a driver component on a DontDestroyOnLoad object, made on first use and again after EngineLoop.Reset,
// updates every tween in its Update. move tweens a RectTransform's anchoredPosition3D, moveLocal(X) the
// localPosition, scale the localScale, rotate / rotateZ the local z angle, alpha the colour alpha of the
// object's Graphic, value calls its callback. setRepeat(n) runs n times (below 0: for ever), each run
// from the start again; setOnComplete runs when the last run ends; cancel drops tweens without it; a
// tween whose object was destroyed is dropped. Estimated time steps EngineLoop.FixedStep a frame,
// whatever Time.timeScale. Only the easings and loop type the game names.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
	linear,
	easeInQuad,
	easeOutQuad,
	easeOutCubic,
	easeInQuart,
	easeOutQuart,
	easeInOutSine,
	easeInCirc,
	easeOutCirc,
	easeOutBounce,
	easeOutElastic,
	once,
}

public class LTDescr
{
	internal readonly GameObject target;
	readonly Func<Vector3> read;
	readonly Action<Vector3> write;
	readonly Vector3 to;
	readonly float time;
	Vector3 from;
	bool hasFrom;
	bool started;
	float delay;
	float passed;
	LeanTweenType easeType = LeanTweenType.linear;
	int runs = 1;
	bool useEstimatedTime;
	Action onComplete;
	Action<object> onCompleteWithParameter;

	internal LTDescr(GameObject target, Vector3 to, float time, Func<Vector3> read, Action<Vector3> write)
	{
		this.target = target;
		this.to = to;
		this.time = time;
		this.read = read;
		this.write = write;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	public LTDescr setFrom(Vector3 from)
	{
		this.from = from;
		hasFrom = true;
		return this;
	}

	public LTDescr setLoopType(LeanTweenType loopType)
	{
		if (loopType == LeanTweenType.once)
			runs = 1;
		return this;
	}

	public LTDescr setRepeat(int repeat)
	{
		runs = repeat;
		return this;
	}

	public LTDescr setUseEstimatedTime(bool useEstimatedTime)
	{
		this.useEstimatedTime = useEstimatedTime;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		onCompleteWithParameter = null;
		return this;
	}

	public LTDescr setOnComplete(Action<object> onComplete)
	{
		onCompleteWithParameter = onComplete;
		this.onComplete = null;
		return this;
	}

	/// <summary>
	/// Advances the tween by one frame; true once its last run has ended.
	/// </summary>
	internal bool Step(float deltaTime, float estimatedDeltaTime)
	{
		float step = useEstimatedTime ? estimatedDeltaTime : deltaTime;
		if (delay > 0f)
		{
			delay -= step;
			if (delay > 0f)
				return false;
			step = -delay;
			delay = 0f;
		}
		if (!started)
		{
			started = true;
			if (!hasFrom)
				from = read();
		}
		passed += step;
		float ratio = time > 0f ? Math.Min(passed / time, 1f) : 1f;
		write(from + (to - from) * Ease(easeType, ratio));
		if (ratio < 1f)
			return false;
		if (runs > 1 || runs < 0)
		{
			if (runs > 1)
				runs--;
			passed = 0f;
			return false;
		}
		return true;
	}

	internal void Complete()
	{
		if (onComplete != null)
			onComplete();
		else if (onCompleteWithParameter != null)
			onCompleteWithParameter(null);
	}

	static float Ease(LeanTweenType easeType, float t)
	{
		switch (easeType)
		{
			case LeanTweenType.easeInQuad:
				return t * t;
			case LeanTweenType.easeOutQuad:
				return t * (2f - t);
			case LeanTweenType.easeOutCubic:
				return (t - 1f) * (t - 1f) * (t - 1f) + 1f;
			case LeanTweenType.easeInQuart:
				return Easing.Quartic.easeIn(t);
			case LeanTweenType.easeOutQuart:
				return Easing.Quartic.easeOut(t);
			case LeanTweenType.easeInOutSine:
				return Easing.Sinusoidal.easeInOut(t);
			case LeanTweenType.easeInCirc:
				return 1f - (float)Math.Sqrt(1f - t * t);
			case LeanTweenType.easeOutCirc:
				return Easing.Circular.easeOut(t);
			case LeanTweenType.easeOutBounce:
				return EaseOutBounce(t);
			case LeanTweenType.easeOutElastic:
				if (t <= 0f || t >= 1f)
					return t;
				return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * 2 * Math.PI / 0.3)) + 1f;
			default:
				return t;
		}
	}

	static float EaseOutBounce(float t)
	{
		const float n = 7.5625f;
		const float d = 2.75f;
		if (t < 1f / d)
			return n * t * t;
		if (t < 2f / d)
			return n * (t -= 1.5f / d) * t + 0.75f;
		if (t < 2.5f / d)
			return n * (t -= 2.25f / d) * t + 0.9375f;
		return n * (t -= 2.625f / d) * t + 0.984375f;
	}
}

public static class LeanTween
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static LeanTweenDriver driver;

	public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
	{
		return Add(rectTransform.gameObject, to, time, () => rectTransform.anchoredPosition3D, v => rectTransform.anchoredPosition3D = v);
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		Transform transform = gameObject.transform;
		return Add(gameObject, to, time, () => transform.localPosition, v => transform.localPosition = v);
	}

	public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
	{
		Transform transform = gameObject.transform;
		return Add(gameObject, new Vector3(to, 0f, 0f), time, () => new Vector3(transform.localPosition.x, 0f, 0f), v =>
		{
			Vector3 position = transform.localPosition;
			position.x = v.x;
			transform.localPosition = position;
		});
	}

	public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time)
	{
		return scale(rectTransform.gameObject, to, time);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Transform transform = gameObject.transform;
		return Add(gameObject, to, time, () => transform.localScale, v => transform.localScale = v);
	}

	public static LTDescr rotate(RectTransform rectTransform, float to, float time)
	{
		return rotateZ(rectTransform.gameObject, to, time);
	}

	public static LTDescr rotateZ(GameObject gameObject, float to, float time)
	{
		Transform transform = gameObject.transform;
		return Add(gameObject, new Vector3(to, 0f, 0f), time, () => new Vector3(transform.localEulerAngles.z, 0f, 0f), v =>
		{
			Vector3 angles = transform.localEulerAngles;
			angles.z = v.x;
			transform.localEulerAngles = angles;
		});
	}

	public static LTDescr alpha(RectTransform rectTransform, float to, float time)
	{
		Graphic graphic = rectTransform.GetComponent<Graphic>();
		return Add(rectTransform.gameObject, new Vector3(to, 0f, 0f), time, () => new Vector3(graphic != null ? graphic.color.a : 0f, 0f, 0f), v =>
		{
			if (graphic == null)
				return;
			Color color = graphic.color;
			color.a = v.x;
			graphic.color = color;
		});
	}

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return Add(gameObject, new Vector3(to, 0f, 0f), time, null, v => callOnUpdate(v.x)).setFrom(new Vector3(from, 0f, 0f));
	}

	public static void cancel(GameObject gameObject)
	{
		tweens.RemoveAll(tween => ReferenceEquals(tween.target, gameObject));
	}

	public static bool isTweening(GameObject gameObject)
	{
		return tweens.Exists(tween => ReferenceEquals(tween.target, gameObject));
	}

	static LTDescr Add(GameObject target, Vector3 to, float time, Func<Vector3> read, Action<Vector3> write)
	{
		if (driver == null)
		{
			tweens.Clear();
			GameObject driverObject = new GameObject("LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(driverObject);
			driver = driverObject.AddComponent<LeanTweenDriver>();
		}
		LTDescr tween = new LTDescr(target, to, time, read, write);
		tweens.Add(tween);
		return tween;
	}

	internal static void Update(float deltaTime, float estimatedDeltaTime)
	{
		foreach (LTDescr tween in tweens.ToArray())
		{
			if (!tweens.Contains(tween))
				continue;
			if (tween.target == null)
			{
				tweens.Remove(tween);
			}
			else if (tween.Step(deltaTime, estimatedDeltaTime))
			{
				tweens.Remove(tween);
				tween.Complete();
			}
		}
	}
}

/// <summary>
/// Steps every tween once a frame; lives on the hidden "LeanTween" object.
/// </summary>
class LeanTweenDriver : MonoBehaviour
{
	void Update()
	{
		LeanTween.Update(Time.deltaTime, EngineLoop.FixedStep);
	}
}

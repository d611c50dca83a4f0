using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Starts several UI tweens together; the animation lasts as long as the latest of them to end.
/// </summary>
public class TweenParallel : MonoBehaviour
{
	public List<TweenForUi> tweens = new List<TweenForUi>();

	public float AnimationDuration
	{
		get
		{
			float duration = 0f;
			for (int i = 0; i < tweens.Count; i++)
			{
				duration = Mathf.Max(duration, tweens[i].delay + tweens[i].animationDuration);
			}
			return duration;
		}
	}

	public void Animate()
	{
		for (int i = 0; i < tweens.Count; i++)
		{
			tweens[i].Animate();
		}
	}
}

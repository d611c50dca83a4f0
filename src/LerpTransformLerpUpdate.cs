/*
 * Eases a LerpTransform each frame toward targetLerpPercentage, which is given on a 0 to 100
 * scale.
 */
using UnityEngine;

public class LerpTransformLerpUpdate : MonoBehaviour_CustomBase
{
	public LerpTransform				lerpTransform;
	public float						targetLerpPercentage;
	public float						lerpTimeCoef = 1.0f;

	public void Start()
	{
		if(lerpTransform == null)
			lerpTransform = GetComponent<LerpTransform>();

		if(lerpTransform == null)
		{
			Debug.LogWarning("lerpTransform is null");
			enabled = false;
			return;
		}
	}

	public void Update()
	{
		if(lerpTransform != null)
			lerpTransform.lerpValue = Mathf.Lerp(lerpTransform.lerpValue, Mathf.Clamp01(targetLerpPercentage * 0.01f), Time.deltaTime * lerpTimeCoef);
	}
}

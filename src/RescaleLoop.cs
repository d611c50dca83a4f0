/*
 * Pulses the object's scale between its starting scale and targetScaleCoef times it for
 * durationAnimLoop seconds, restores it, waits durationPause, then starts again.
 */
using UnityEngine;
using System.Collections;

public class RescaleLoop : MonoBehaviour {
	
	public float durationAnimLoop;
	public float durationPause;
	public float targetScaleCoef;
	
	Vector3 initScale;
	
	private IEnumerator Animate() {
		float elapsedTime = 0f;
		
		while(elapsedTime < durationAnimLoop) {
			float k = Mathf.Repeat(elapsedTime / durationAnimLoop, 1f);
			// |sin(2πk)| peaks at k 0.25 and 0.75, so each loop swells twice.
			transform.localScale = Vector3.Lerp (initScale, targetScaleCoef*initScale, Mathf.Abs(Mathf.Sin(k * 2f * Mathf.PI)));
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		transform.localScale = initScale;
		yield return new WaitForSeconds(durationPause);
		StartCoroutine(Animate());
	}
	
	void OnDestroy() {
		StopAllCoroutines();
		transform.localScale = initScale;
	}

	// Use this for initialization
	void Start () {
		initScale = transform.localScale;
		StartCoroutine(Animate());
	}
}

/*
 * Uses the CameraEarthViewRotation found on this object when none is assigned, then every
 * frequency seconds calls SetCameraSpheralPosition with 2 and random integer angles.
 */
using UnityEngine;

public class CameraEarthTester : MonoBehaviour {
	public CameraEarthViewRotation earthView;
	private float timer = 0;
	public float frequency = 2f;

	private bool IsEnabled = true;

	// Use this for initialization
	void Start () {
		if (earthView == null) {
			earthView = GetComponent<CameraEarthViewRotation>();
		}
		if (earthView == null) {
			Debug.LogError("no CameraEarthViewRotation detected");
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (IsEnabled) {
			timer += Time.deltaTime;
			if (timer >= frequency){
				// Subtracting keeps the leftover time, so the average interval stays at frequency.
				timer -= frequency;
				earthView.SetCameraSpheralPosition(2, Random.Range(-90, 90), Random.Range(-180, 180));
			}
		}
	}
}

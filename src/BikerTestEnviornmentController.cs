/*
 * Test-scene setup: on Start it sets game time to a quarter speed, finds the RiderWithBike object
 * and initializes the AdsManager singleton.
 */
using UnityEngine;


public class BikerTestEnviornmentController : MonoBehaviour {
	public bool testMoveLeft = false;

	public GameObject TestedBiker;
	public float timeScale = 0.25f;

	public float TimeScale {
		get { return timeScale; }
		set { 
			timeScale = value;
			Time.timeScale = timeScale;
		}
	}

	/* Biker Testing */
	private void Start (){
		Time.timeScale = 0.25f; // slow motion

		TestedBiker = GameObject.Find ("RiderWithBike");

		Singleton<AdsManager>.Instance.Init();
	}
}

/*
 * Passes Unity's renderer visibility callbacks on to the TrialBattleRoadCyclist on this object's
 * great-grandparent.
 */
using UnityEngine;

public class RiderVisibilityChecker : MonoBehaviour {
	
	private TrialBattleRoadCyclist cyclist;
	
	// Use this for initialization
	void Start () {
	    // If that ancestor lacks the component, cyclist stays null and both callbacks do nothing.
	    cyclist = transform.parent.parent.parent.GetComponent<TrialBattleRoadCyclist>();
	}

    void OnBecameVisible()
    {
        if (cyclist != null)
        {
            cyclist.OnBecameVisible();
        }
    }

    void OnBecameInvisible()
    {
        if (cyclist != null)
        {
            cyclist.OnBecameInvisible();
        }
    }
}

/*
 * On Start, waits for the end of the frame, then loads the next scene in build order if
 * loadNextLevelAfterStart is still true.
 */
using UnityEngine;
using System.Collections;

public class LoadNextLevelAfterStart : MonoBehaviour {
	
	public bool loadNextLevelAfterStart = true;

	protected void Start ()    {
		if (loadNextLevelAfterStart){
			StartCoroutine (LoadNextLevel_Coroutine ());
		}
	}

	protected IEnumerator LoadNextLevel_Coroutine ()  {
		yield return new WaitForEndOfFrame ();
		
		if (loadNextLevelAfterStart) {
			Application.LoadLevel (Application.loadedLevel + 1);
		}
	}
}

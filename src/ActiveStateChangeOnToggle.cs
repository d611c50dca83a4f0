/*
 * Flips the own active state of each listed game object, skipping null entries, so two calls
 * restore the original states.
 */
using UnityEngine;

public class ActiveStateChangeOnToggle : MonoBehaviour 
{
    public GameObject[] gameObjectsToToggle;

	public void ToggleActiveState ()
    {
        if (gameObjectsToToggle != null
            && gameObjectsToToggle.Length > 0)
        {
            for (int i = 0; i < gameObjectsToToggle.Length; i++)
            {
                if (gameObjectsToToggle[i] != null)
                {
                    gameObjectsToToggle[i].SetActive(!gameObjectsToToggle[i].activeSelf);
                }
            }
        }
	}
}

using UnityEngine;

/// <summary>
/// Base of the game's managers. Instance finds the one in the scene, or creates it on a new
/// GameObject, and keeps it across scene loads. Once the application quits it returns null, so code
/// running while objects are torn down does not create a new manager.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;
	private static bool applicationIsQuitting = false;

	public static T Instance
	{
		get
		{
			if (applicationIsQuitting)
			{
				return null;
			}

			// A destroyed instance compares equal to null, so it is looked up again.
			if (instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));

				if (instance == null)
				{
					GameObject singleton = new GameObject();
					singleton.name = typeof(T).ToString() + " (Singleton)";
					instance = singleton.AddComponent<T>();
				}

				// Managers live for the whole session, including the ones placed in a scene or
				// instantiated from a prefab.
				DontDestroyOnLoad(instance.gameObject);
			}

			return instance;
		}
	}

	/// <summary>
	/// Unity destroys the objects in any order when it quits; from then on Instance is null.
	/// </summary>
	protected void OnApplicationQuit()
	{
		applicationIsQuitting = true;
	}
}

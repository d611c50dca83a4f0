/*
 * Loads scenes through one shared loader, either with a direct asynchronous load or by first
 * opening an intermediate loading scene. Awake makes the first instance the static manager,
 * optionally kept across scene loads, and later instances remove this component. Every path ends
 * in SceneLoading_Coroutine. It sets isLoading so that a request made during a load does nothing,
 * and invokes onSceneLoaded once the target scene has loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AsyncSceneLoader : MonoBehaviour_CustomBase 
{
	public string sceneToLoad;
	private static AsyncSceneLoader _manager;

	public System.Action onSceneLoaded;

	public bool dontDestroyGameObjectOnLoad = true;

	public bool startLoadingAtStart = true;

	public string loadingSceneName = string.Empty;

	[Range(0f, 10f)]
	public float defaultWaitingTimeOnLoadingScene = 1f;

	public bool unloadOnLoadingScene = true;

	public static AsyncSceneLoader manager
	{
		get
		{
			return _manager;
		}
		private set
		{
			_manager = value;
		}
	}

	public bool isLoading
	{
		get;
		private set;
	}

	void Awake ()
	{
		if (manager == null)
		{
			manager = this;
			
			if (dontDestroyGameObjectOnLoad)
			{
				DontDestroyOnLoad(gameObject);
			}
		}
		else
		{
			// Only this component is destroyed; the duplicate's game object and its other
			// components stay.
			Destroy(this);
		}
	}

	void Start ()
	{
		if (startLoadingAtStart)
		{
			StartSceneLoading();
		}
	}

	/// <summary>
	/// Uses the loading scene then load new scene.
	/// </summary>
	public void UseLoadingSceneThenLoadNewScene (string nameOfTheSceneToLoad)
	{
		UseLoadingSceneThenLoadNewScene(nameOfTheSceneToLoad, loadingSceneName, defaultWaitingTimeOnLoadingScene);
	}
	
	public void UseLoadingSceneThenLoadNewScene (string nameOfTheSceneToLoad, string nameOfTheLoadingScene)
	{
		UseLoadingSceneThenLoadNewScene(nameOfTheSceneToLoad, nameOfTheLoadingScene, defaultWaitingTimeOnLoadingScene);
	}

	public void UseLoadingSceneThenLoadNewScene (string nameOfTheSceneToLoad, string nameOfTheLoadingScene, float timeToWaitOnLoadingScene)
	{
		StartCoroutine(UseLoadingSceneThenLoadNewScene_Coroutine(nameOfTheSceneToLoad, nameOfTheLoadingScene, timeToWaitOnLoadingScene));
	}

	/// <summary>
	/// Uses the loading scene then load new scene.
	/// </summary>
	protected IEnumerator UseLoadingSceneThenLoadNewScene_Coroutine (string nameOfTheSceneToLoad, string nameOfTheLoadingScene, float timeToWaitOnLoadingScene)
	{
		IEnumerator coroutine = null;

		Application.LoadLevel(nameOfTheLoadingScene);
		
		// The loop and the extra frame after it let the loading scene replace the previous one
		// before unused assets are released.
		while(Application.isLoadingLevel)
		{
			yield return null;
		}
		
		yield return null;
		
		if(unloadOnLoadingScene)
		{
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		
		// Real time ignores Time.timeScale. With the default of 1, the target load starts after
		// about one second plus two frames.
		float waitUntil = Time.realtimeSinceStartup + timeToWaitOnLoadingScene;
		
		while(Time.realtimeSinceStartup < waitUntil)
		{
			yield return null;
		}
		
		yield return null;

		coroutine = SceneLoading_Coroutine(nameOfTheSceneToLoad);

		// Forwarding each yielded value, including the AsyncOperation, makes this coroutine wait
		// on the target load just as if that load had been started directly.
		while(coroutine.MoveNext())
		{
			yield return coroutine.Current;
		}
	}

	public void StartSceneLoading (string nameOfTheSceneToLoad)
	{
		StartCoroutine(SceneLoading_Coroutine(nameOfTheSceneToLoad));
	}

	public void StartSceneLoading ()
	{
		StartCoroutine(SceneLoading_Coroutine(sceneToLoad));
	}

	private IEnumerator SceneLoading_Coroutine (string newSceneName)
	{
		if (! isLoading)
		{
			isLoading = true;
			
			AsyncOperation async = Application.LoadLevelAsync(newSceneName);

			yield return async;

			if (onSceneLoaded != null)
			{
				onSceneLoaded.Invoke();
			}
			
			isLoading = false;
		}
	}
}

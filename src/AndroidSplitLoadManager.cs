using UnityEngine;

public class AndroidSplitLoadManager : MonoBehaviour
{
public static AndroidSplitLoadManager Instance;
    public enum ErrorType
	{
		None,
		StorageUnavailable,
		NoWifi
	}

	public static ErrorType ObbErrorType;

	private bool obbIsOK;
	private bool obbCheckDone;
	private string expPath;

	void OnEnable()
	{
        Instance = this;
	}


	// Use this for initialization
	void Awake()
	{
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

	}

	// Update is called once per frame
	void Update()
	{
        // On the first frame this loads "Main", then disables itself so Update does not load it
        // again.
        Singleton<SceneManager>.Instance.LoadScene("Main", false);
        this.enabled = false;
	}

	/// <summary>
	/// On quit confirm.
	/// </summary>
	public void OnQuitConfirm()
	{
	    Debug.Log("Leaving application");
		Application.Quit();
	}
}

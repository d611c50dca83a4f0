/*
 * Keeps the first instance as the static Instance. The Awake of every instance, not only the
 * first, passes LevelScale to the performance manager's cull-distance setup.
 */
using UnityEngine;

public class DistancesCull : MonoBehaviour
{

	public float LevelScale = 1;

    public static DistancesCull Instance = null;

	void Awake ()
    {
        if(Instance == null)
        {
            Instance = this;
        }

        Singleton<PerformanceManager>.Instance.InitCullDistances(LevelScale);  
    }


    void Start()
    {
    }
}

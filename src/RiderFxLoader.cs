/*
 * Spawns a winner effect as a child of this object at its local origin. Players get the particle
 * or the no-particle prefab depending on whether the performance level is low, every other rider
 * type gets WinnerFxPrefab, and a null prefab spawns nothing.
 */
using UnityEngine;


public class RiderFxLoader : MonoBehaviour
{

    public GameObject PlayerWinnerFxPrefab;
    public GameObject PlayerWinnerFxPrefabNoParticles;
    public GameObject WinnerFxPrefab;

    public void InstantiateWinnerFx(TrialBattleRoadCyclist.RiderTypeEnum riderType)
    {


        GameObject prefab = WinnerFxPrefab;

        if (riderType == TrialBattleRoadCyclist.RiderTypeEnum.Player)
        {
            if (PerformanceManager.Instance.HasLowPerfLevel())
            {
                prefab = PlayerWinnerFxPrefabNoParticles;
            }
            else
            {
                prefab = PlayerWinnerFxPrefab;
            }
        }

        if (prefab != null)
        {
            GameObject fx = Instantiate(prefab);
            fx.transform.parent = transform;
            fx.transform.localPosition = Vector3.zero;
            fx.transform.localRotation = Quaternion.identity;
        }
    }
}

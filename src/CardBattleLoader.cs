using UnityEngine;

/// <summary>
/// 
/// CardBattleLoader
/// 
/// 
/// FR:
/// Ce scripts sert à charger les composants nécessaire à l'affrontement en Trial
/// Une fois l'affrontement terminé, il supprime la liaison que le booster fait avec les composants de mini-jeu.
/// (ça évite de charger les données du mini-jeu à chaque partie de Trial)
/// </summary>

public class CardBattleLoader : MonoBehaviour
{
	// Core elements for the battle
	public GameObject cardBattleControllerPrefab;

    // Here you can find a variable with the cardBattleController present in the game.
    [HideInInspector]
    private CardBattleController cardBattleController;

    #region public 

    /// <summary>
    /// MonoBehaviour Awake
    /// </summary>
    void Awake()
    {
        if (cardBattleControllerPrefab == null)
        {
            Debug.LogError("please assign the CardBattleController prefab");
            // Falls back to loading the controller prefab from a Resources path, so the battle can
            // still start when the inspector field is empty; the error is still logged first.
            cardBattleControllerPrefab = Resources.Load("Prefabs/Menus/CardBattle/Card Battle - Controller") as GameObject;
        }

        GameObject go = Instantiate(cardBattleControllerPrefab) as GameObject;
        go.name = "Card Battle Controller";
        this.cardBattleController = go.GetComponent<CardBattleController>();
        go.transform.parent = this.transform;
        go.transform.localPosition = Vector3.zero;

        // The road controller must already be a child of this loader when Awake runs, since it is
        // looked up among this object's children.
        this.cardBattleController.trialBattleRoadController = this.transform.GetComponentInChildren<TrialBattleRoadController>();
        // Reparenting the road controller under the battle controller means destroying the battle
        // controller also takes the road with it.
        this.cardBattleController.trialBattleRoadController.transform.parent = this.cardBattleController.transform;
    }

    /// <summary>
    /// Destroys the card battle controller first, then destroys this game object.
    /// </summary>
    public void Destroy()
    {
        // The battle controller is torn down through its own Destroy before this object goes, so
        // its cleanup runs while the hierarchy still exists.
        this.cardBattleController.Destroy();
        Destroy(this.gameObject);
    }

    #endregion
}

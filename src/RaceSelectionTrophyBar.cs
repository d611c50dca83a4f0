using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class that represent the trophies gauge in the race selection screen
/// It contains the visual representation of the L-M-R "Trophies" integer
/// </summary>
public class RaceSelectionTrophyBar : MonoBehaviour
{
    public Text bronze;
    public Text silver;
    public Text gold;

    /// <summary>
    /// Each setter prefixes the count with "x" and no space, so 3 shows "x3", unlike
    /// DailyOfferView's "x 3".
    /// </summary>
    public void SetBronze(int number)
    {
        bronze.text = "x" + number.ToString();
    }


    public void SetSilver(int number)
    {
        silver.text = "x" + number.ToString();
    }

    public void SetGold(int number)
    {
        gold.text = "x" + number.ToString();
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}

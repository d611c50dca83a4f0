using UnityEngine;

/// <summary>
/// A card dealt on a gacha grid; the panel finds the grid slot back from its index when the card
/// is drawn.
/// </summary>
public class GachaCard : MonoBehaviour
{
	public int gachaCardIndex;
}

/*
 * Shows the family icon for a card. SetFamily first hides all four family images, then enables
 * only the one matching the given family. Image fields left unassigned are skipped, so a missing
 * icon leaves nothing shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaCardSpecific : MonoBehaviour {

	public Image offroad;
	public Image specialist;
	public Image polyvalent;
	public Image technic;

	public void SetFamily(global::CardData.CardFamily family) {
		if (offroad != null) {
			offroad.enabled = false;
		}
		
		if (specialist != null) {
			specialist.enabled = false;
		}
		
		if (polyvalent != null) {
			polyvalent.enabled = false;
		}
		
		if (technic != null) {
			technic.enabled = false;
		}
		
		// Hiding everything first clears an icon left by an earlier call before the new one is
		// shown.
		switch (family) {
		case global::CardData.CardFamily.Offroad:
			if (offroad != null) {
				offroad.enabled = true;
			}
			break;
		case global::CardData.CardFamily.Polyvalent:
			if (polyvalent != null) {
				polyvalent.enabled = true;
			}
			break;
		case global::CardData.CardFamily.Specialist:
			if (specialist != null) {
				specialist.enabled = true;
			}
			break;
		case global::CardData.CardFamily.Technic:
			if (technic != null) {
				technic.enabled = true;
			}
			break;
		}
	}
}

/*
 * Shows an opponent's bonus as a "+N" label that pulses in size, then fades and drifts away. It
 * reuses the static coroutine helpers of CriticalMomentPlayerBonusUI on one label kept in the
 * scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CriticalMomentEnemyBonusUI : MonoBehaviour {

    public Text plusText;

	// Use this for initialization
	void Start () {
	
	}

    IEnumerator UITests() {
        yield return new WaitForEndOfFrame();
        SetEnemyBonus(2);
    }

    /// <summary>
    /// For example, SetEnemyBonus(2) shows "+2". Alpha is reset to 1 because an earlier fade leaves
    /// it near 0 and the label hidden. The move passes false, so the label snaps back and can be
    /// shown again.
    /// </summary>
    public void SetEnemyBonus(int bonus) {
        plusText.gameObject.SetActive(true);
        CriticalMomentPlayerBonusUI.SetTextAlpha(plusText, 1.0f);
        plusText.text = string.Format("+{0}", bonus);
        StartCoroutine(CriticalMomentPlayerBonusUI.ScaleInOut(plusText.gameObject, 1.3f));
        StartCoroutine(CriticalMomentPlayerBonusUI.FadeOutAfterWait(plusText, 1.0f, 1.0f));
        StartCoroutine(CriticalMomentPlayerBonusUI.MoveOutAfterWait(plusText.transform, 0.8f, 1.2f, new Vector3(8.0f, 25.0f, 25.0f), false));
    }
}

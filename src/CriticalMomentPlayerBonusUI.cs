/*
 * Plays feedback for player bonuses: a congratulation label and, for a positive bonus, a spawned
 * "+N" label. Both use the static ScaleInOut, FadeOutAfterWait and MoveOutAfterWait coroutines,
 * which enemy UI also starts on its own labels.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Easing;

public class CriticalMomentPlayerBonusUI : MonoBehaviour {

    public GameObject PlayerPlusTextPrefab; 
    public Text PlayerCongratzText;
    private Coroutine congratzFadeCoroutine;
    private Coroutine congratzScaleCoroutine;
    private float originalScale;
    public RectTransform PlusTextHolder;

	// Use this for initialization
	void Start () {
        // Kept so SetCongratzText can restore the label's scale after a pulse has been cut off
        // midway.
        originalScale = PlayerCongratzText.transform.localScale.x;
	}

    /// <summary>
    /// Each half advances t by twice deltaTime, so it takes about 0.5 s; with maxScale 1.3 and a
    /// start scale of 1, the object grows to 1.3 and shrinks back. The base is read from the
    /// current scale, so a pulse started mid-pulse would grow from an enlarged size.
    /// </summary>
    public static IEnumerator ScaleInOut(GameObject objToScale, float maxScale) {
        float t = 0.0f;
        float originalScale = objToScale.transform.localScale.x;
        while (t <= 1.0f) {
            objToScale.transform.localScale = Vector3.one * Mathf.Lerp(originalScale, originalScale * maxScale, Sinusoidal.easeInOut(t));
            t += Time.deltaTime * 2.0f;
            yield return null;
        }

        t = 0.0f;
        while (t <= 1.0f) {
            objToScale.transform.localScale = Vector3.one * Mathf.Lerp(originalScale * maxScale, originalScale, Sinusoidal.easeInOut(t));
            t += Time.deltaTime * 2.0f;
            yield return null;
        }
    }

    /// <summary>
    /// After the wait, the offset goes linearly from zero to maxMoveOut over moveOutTime seconds.
    /// destroy removes a spawned object; otherwise the start position is restored so a reused label
    /// comes back in place.
    /// </summary>
    public static IEnumerator MoveOutAfterWait(Transform trans, float seconds, float moveOutTime, Vector3 maxMoveOut, bool destroy = false) {
        yield return new WaitForSeconds(seconds);
        Vector3 originalPosition = trans.localPosition;
        float t = 0.0f;
        while (t <= 1.0f) {
            trans.localPosition = originalPosition + Vector3.Lerp(Vector3.zero, maxMoveOut, t);
            t += Time.deltaTime / moveOutTime;
            yield return null;
        }
        if (destroy) {
            Destroy(trans.gameObject);
        }
        else {
            trans.localPosition = originalPosition;
        }
    }
    /// <summary>
    /// The text and its optional NicerOutline fade together. Afterwards the outline alpha goes back
    /// to 1 but the text alpha stays near 0, so callers set it to 1 before showing the text again.
    /// </summary>
    public static IEnumerator FadeOutAfterWait(Text text, float seconds, float fadeTime) {
        yield return new WaitForSeconds(seconds);
        float t = 0.0f;
        NicerOutline outline = text.GetComponent<NicerOutline>();
        
        while (t <= 1.0f) {
            SetTextAlpha(text, 1.0f - t);
            if (outline != null) {
                Color color = outline.effectColor;
                color.a = 1.0f - t;
                outline.effectColor = color; 
            }
            t += Time.deltaTime / fadeTime;
            yield return null;
        }
        text.gameObject.SetActive(false);
        if (outline != null) {
            Color color = outline.effectColor;
            color.a = 1.0f;
            outline.effectColor = color;
        }
    }

    public static void SetTextAlpha(Text text, float alpha) {
        var color = text.color;
        color.a = alpha;
        text.color = color;
    }

    /// <summary>
    /// congratzFadeCoroutine holds the scale pulse and congratzScaleCoroutine the fade; both are
    /// stopped and the scale reset, so a quick second call restarts cleanly instead of two
    /// animations fighting.
    /// </summary>
    public void SetCongratzText(string text, int bonus) {
        PlayerCongratzText.gameObject.SetActive(true);
        SetTextAlpha(PlayerCongratzText, 1.0f);
        if(congratzFadeCoroutine != null) {
            StopCoroutine(congratzFadeCoroutine);
        }
        if (congratzScaleCoroutine != null) {
            StopCoroutine(congratzScaleCoroutine);
        }
        PlayerCongratzText.transform.localScale = Vector3.one * originalScale;
        PlayerCongratzText.text = text;
        congratzFadeCoroutine = StartCoroutine(ScaleInOut(PlayerCongratzText.gameObject, 1.3f));
        congratzScaleCoroutine = StartCoroutine(FadeOutAfterWait(PlayerCongratzText, 0.8f, 1.0f));

        // Each call spawns a fresh label under PlusTextHolder with a zeroed local transform. It
        // finishes fading at about 2 s and is destroyed at about 2.1 s (0.8 s wait plus 1.3 s
        // move).
        if (bonus > 0) {
            GameObject temp = GameObject.Instantiate(PlayerPlusTextPrefab);
            temp.transform.SetParent(PlusTextHolder);
            temp.transform.localPosition = Vector3.zero;
            temp.transform.localScale = Vector3.one;
            temp.transform.localRotation = Quaternion.Euler(Vector3.zero);
            Text tempText = temp.GetComponent<Text>();
            SetTextAlpha(tempText, 1.0f);
            tempText.text = string.Format("+{0}", bonus);
            StartCoroutine(ScaleInOut(tempText.gameObject, 1.3f));
            StartCoroutine(FadeOutAfterWait(tempText, 1.0f, 1.0f));
            StartCoroutine(MoveOutAfterWait(tempText.transform, 0.8f, 1.3f, new Vector3(4.0f, 45.0f, 25.0f), true));
        }
    }

}

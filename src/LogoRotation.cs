/*
 * Swaps a UI image's sprite as this object's Y rotation enters or leaves the 90 to 270 degree
 * band, giving a spinning logo two faces. The cs flag makes each swap run once per crossing.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogoRotation : MonoBehaviour
{
	public Image Logo;
	public Sprite CSLogo;
	public Sprite TDFLogo;
	RectTransform rectTransform;
	/// <summary>
	/// True while the front sprite is shown.
	/// </summary>
	bool cs = true;
	void Start()
	{
		rectTransform = GetComponent<RectTransform>();
	}
	// Update is called once per frame
	void Update()
	{
		if (rectTransform.localRotation.eulerAngles.y >= 90 && rectTransform.localRotation.eulerAngles.y <= 270 && cs)
		{
			cs = false;

			Vector3 vect = Vector3.zero;
			// Turning the back sprite 180 degrees keeps it from appearing mirrored while the
			// parent faces away.
			vect.y = 180;
			Logo.sprite = TDFLogo;
			Logo.gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 1);
			Logo.rectTransform.localEulerAngles = vect;
		}
		if (rectTransform.localRotation.eulerAngles.y < 90 || rectTransform.localRotation.eulerAngles.y > 270)
		{
			if (!cs)
			{
				cs = true;

				Logo.sprite = CSLogo;
				Logo.gameObject.transform.localScale = new Vector3(1, 1, 1);
				Logo.rectTransform.localEulerAngles = Vector3.zero;
			}
		}
	}
}

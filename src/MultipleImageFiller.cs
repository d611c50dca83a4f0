using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Fills a row of images, such as stars, from one amount: each image takes one unit of it, so 2.5
/// fills the first two images and half of the third.
/// </summary>
public class MultipleImageFiller : MonoBehaviour
{
	public List<Image> images = new List<Image>();

	/// <summary>
	/// When set, a sound plays each time an image becomes full.
	/// </summary>
	[HideInInspector]
	public bool PlaySFX = false;

	public void SetFillAmount(float amount)
	{
		for (int i = 0; i < images.Count; i++)
		{
			float fillAmount = Mathf.Clamp01(amount - i);
			if (PlaySFX && fillAmount >= 1f && images[i].fillAmount < 1f)
			{
				Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Point);
			}
			images[i].fillAmount = fillAmount;
		}
	}
}

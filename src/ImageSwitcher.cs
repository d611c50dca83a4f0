/*
 * Swaps an Image's sprite among alternatives, remembering in Start the sprite to restore later.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageSwitcher : MonoBehaviour
{
	public Image targetImage;
	public Sprite[] alternativeSprites;

	private Sprite originalSprite;

	private void Start()
	{
		if(targetImage==null){ targetImage = gameObject.GetComponent<Image>(); }
		
		if(targetImage==null)
		{
			Debug.LogWarning("ImageSwitcher: target image not set...");
			return;
		}
		
		originalSprite = targetImage.sprite;
	}
	
	
	public void SetOriginalSprite()
	{
		targetImage.sprite = originalSprite;
	}
	
	
	/// <summary>
	/// An index at or above the array length logs a warning and changes nothing. Any negative
	/// index, such as -1, restores the original sprite.
	/// </summary>
	public void SetSprite(int spriteIndex)
	{
		if(spriteIndex>=alternativeSprites.Length)
		{
			Debug.LogWarning("Set sprite: sprite index too high");
			return;
		}
		
		if(spriteIndex<0){ SetOriginalSprite(); return; }
		
		targetImage.sprite = alternativeSprites[spriteIndex];
	}
}

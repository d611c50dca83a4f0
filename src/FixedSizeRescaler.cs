/*
 * Uniformly scales the first child to fit this object's rect while keeping the child's aspect
 * ratio; Rescale triggers it.
 */
using UnityEngine;

public class FixedSizeRescaler : MonoBehaviour {
	
	private void ScaleFirstChildToFit(){
		RectTransform itemToScale = this.transform.GetChild(0) as RectTransform;
		if(itemToScale != null)
		{
			RectTransform myRT = this.transform as RectTransform;
			
			Vector2 mySize = myRT.rect.size;
			
			float xRatio = Mathf.Abs(mySize.x / itemToScale.rect.width);
			float yRatio = Mathf.Abs(mySize.y / itemToScale.rect.height);
			
			// The smaller ratio wins: a 200x100 box and a 400x100 child give 0.5 and 1, so the
			// scale is 0.5.
			float toRatio = (xRatio > yRatio ? yRatio : xRatio);
			
			itemToScale.localScale = new Vector3(toRatio, toRatio, 1f);   
		}
	}

    public void Rescale()
    {
        ScaleFirstChildToFit();
    }
    
}

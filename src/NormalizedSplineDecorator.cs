/*
 * Instantiates the items prefabs along a spline at even distance steps, as children of this
 * object, either on Awake or from the context menu.
 */
using UnityEngine;

public class NormalizedSplineDecorator : MonoBehaviour
{
	public BezierSpline spline;
	public BezierSplineNormalizedPath normalizedPath;
	public Transform[] items;
	public bool decorateOnAwake;
	public float step = 1f;
	public bool lookForward = true;

	private void Awake()
	{
		if(decorateOnAwake)
			Decorate();
	}

	[ContextMenu("Delete Decorations")]
	public void DeleteDecorations ()
	{
		Transform container = transform;
		// Children are destroyed only in play mode; in edit mode nothing is removed.
		for(int i = container.childCount - 1; i >= 0; i--)
			if(Application.isPlaying)
				Destroy(container.GetChild(i).gameObject);
	}

	[ContextMenu("Decorate")]
	public void Decorate()
	{
		if(spline != null && normalizedPath != null && step > 0 && items != null && items.Length > 0)
		{
			Transform container = transform;
			// i counts placed copies, and each copy sits at distance i × step. The limit is
			// checked only after a whole pass over items, so each pass places every item once.
			for (int i = 0; i < normalizedPath.processedLength; )
			{
				for(int itemIndex = 0; itemIndex < items.Length; itemIndex++)
				{
					Transform item = Instantiate(items[itemIndex]);
					float completion = normalizedPath.GetValueFromDistance(i*step);
					Vector3 position = spline.GetPoint(completion);
					item.transform.localPosition = position;
					if (lookForward) {item.transform.LookAt(position + spline.GetDirection(completion));}
					// Assigning parent after placement keeps the world pose, so the spline points
					// end up as world positions.
					item.transform.parent = container;
					i++;
				}
			}
		}
	}
}

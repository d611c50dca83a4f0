// Stand-in for Unity's UI ScrollRect: holds the scroll directions and the velocity that the code
// reads and stops. It takes the drag events but moves no content and has no inertia: the
// velocity stays as set until StopMovement.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public bool horizontal { get; set; } = true;

		public bool vertical { get; set; } = true;

		public Vector2 velocity { get; set; }

		public void OnBeginDrag(PointerEventData eventData)
		{
		}

		public void OnDrag(PointerEventData eventData)
		{
		}

		public void OnEndDrag(PointerEventData eventData)
		{
		}

		public void StopMovement()
		{
			velocity = Vector2.zero;
		}
	}
}

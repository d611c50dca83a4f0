// Stand-in for Unity's PointerEventData: holds the pointer's move since the last event (delta),
// set by whoever sends the event. It is not filled from any input device.
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 delta { get; set; }
	}
}

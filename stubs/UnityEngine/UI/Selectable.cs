// Stand-in for Unity's UI Selectable and Button: hold the interactable flag, the target graphic
// and the pressed sprite; a Button's onClick runs its listeners when invoked. No pointer input
// reaches them and no transition is shown: a click is an onClick.Invoke() from the code, a host
// or a test.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public SpriteState spriteState { get; set; }

		public Graphic targetGraphic { get; set; }
	}

	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}
}

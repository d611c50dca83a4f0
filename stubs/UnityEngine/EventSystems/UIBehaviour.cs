// Stand-in for Unity's UIBehaviour, the base of the UI components: a MonoBehaviour that tells
// whether it is active and enabled. It takes none of the layout or canvas callbacks.
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}

// Stand-in for Unity's Animator: keeps the speed that the code sets. No state machine runs and nothing
// is animated, so the float parameters and triggers it is given are dropped.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public static int StringToHash(string name)
		{
			return name.GetHashCode();
		}

		public float speed { get; set; } = 1f;

		public void SetFloat(int id, float value)
		{
		}

		public void SetTrigger(int id)
		{
		}
	}
}

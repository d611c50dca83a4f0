// Stand-in for Unity's Animator: keeps the speed, the float parameters and the triggers that the
// code sets. No state machine runs and nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly HashSet<int> triggers = new HashSet<int>();

		public static int StringToHash(string name)
		{
			return name.GetHashCode();
		}

		public float speed { get; set; } = 1f;

		public void SetFloat(int id, float value)
		{
			floats[id] = value;
		}

		public void SetTrigger(int id)
		{
			triggers.Add(id);
		}
	}
}

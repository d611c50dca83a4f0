// Stand-in for Unity's legacy Animation, with AnimationClip and AnimationState. No clip is added or
// played here, so an Animation has no states to walk, RemoveClip has nothing to remove and Stop()
// nothing to stop.
using System.Collections;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		public void Stop()
		{
		}

		public void RemoveClip(string clipName)
		{
		}

		public IEnumerator GetEnumerator()
		{
			yield break;
		}
	}

	public class AnimationState
	{
		public AnimationClip clip { get; }
	}

	public class AnimationClip : Object
	{
	}
}

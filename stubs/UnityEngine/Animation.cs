// Stand-in for Unity's legacy Animation, with AnimationClip and AnimationState: an Animation
// holds the states of its clips, which can be walked and removed by clip name. No clip is
// played: nothing here adds a state, and Stop() has nothing to stop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		private readonly List<AnimationState> states = new List<AnimationState>();

		public void Stop()
		{
		}

		public void RemoveClip(string clipName)
		{
			states.RemoveAll(state => state.clip.name == clipName);
		}

		public IEnumerator GetEnumerator()
		{
			return states.GetEnumerator();
		}
	}

	public class AnimationState
	{
		public AnimationClip clip { get; set; }
	}

	public class AnimationClip : Object
	{
	}
}

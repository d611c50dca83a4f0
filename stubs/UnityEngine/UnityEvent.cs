// Stand-in for Unity's UnityEvent and UnityAction: a list of listeners called in order. Only runtime
// listeners (AddListener): there is no inspector, so no persistent calls; Instantiate gives the clone an
// event without listeners, as Unity does for runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized]
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { listeners.Add(call); }

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
				call();
		}
	}
}

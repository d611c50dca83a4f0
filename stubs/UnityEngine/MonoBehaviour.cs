// Stand-in for Unity's MonoBehaviour: the base of the game's scripts. The engine loop (EngineLoop) sends
// its messages (Awake, Start, Update, ...) by name; Invoke and coroutines run on simulated time.
// No SendMessage, no print, no useGUILayout.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool startQueued;
		// OnEnable ran and OnDisable has not yet.
		internal bool enabledRunning;

		/// <summary>Calls the method by name after the delay in game seconds.</summary>
		public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }

		/// <summary>Calls the method by name after the delay, then every repeatRate game seconds.</summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineLoop.AddInvoke(this, methodName, time, repeatRate);
		}

		/// <summary>Runs the enumerator's first step now, the rest on later frames.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }

		/// <summary>Starts the IEnumerator method of that name (StopCoroutine(name) can stop it).</summary>
		public Coroutine StartCoroutine(string methodName)
		{
			var method = EngineLoop.FindMethod(GetType(), methodName);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
		}

		public void StopCoroutine(Coroutine routine) { EngineLoop.StopCoroutines(this, c => c == routine); }

		public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, c => c.methodName == methodName); }

		public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, c => true); }
	}
}

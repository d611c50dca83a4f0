/*
 * Lets any code receive per-frame Update and FixedUpdate calls through static events, without
 * being a component itself. Adding a delegate creates, when none exists, a single dispatcher
 * GameObject kept across scene loads; its Update and FixedUpdate raise the events.
 */
using UnityEngine;

public class UpdateEventDispatcher : MonoBehaviour_CustomBase
{
	#region Update
	public delegate void UpdateMethod();

	protected static UpdateEventDispatcher instance = null;

	protected static event UpdateMethod UpdateEvent;

	protected static void SpawnGameObjectIfNeeded()
	{
		// Unity's null check also reports a destroyed instance as null, so a new dispatcher is
		// spawned in that case.
		if (instance == null)
		{
			GameObject gameObject = new GameObject();
			gameObject.name = typeof(UpdateEventDispatcher).ToString() + " (AutoInstantiated)";
			DontDestroyOnLoad(gameObject);

			instance = gameObject.AddComponent<UpdateEventDispatcher>();
		}
	}

	protected void Update()
	{
		if (UpdateEvent != null)
			UpdateEvent();
	}

	public static void AddUpdateDelegate(UpdateMethod updateMethod)
	{
		// A delegate added twice runs twice per frame, and each removal takes off one occurrence.
		UpdateEvent += updateMethod;
		SpawnGameObjectIfNeeded();
	}
	
	public static void RemoveUpdateDelegate(UpdateMethod updateMethod)
	{
		// Removing a delegate leaves the dispatcher object alive, even with no subscribers left.
		UpdateEvent -= updateMethod;
	}
	#endregion

	#region FixedUpdate
	public delegate void FixedUpdateMethod();

	protected static event FixedUpdateMethod FixedUpdateEvent;

	protected void FixedUpdate()
	{
		if (FixedUpdateEvent != null)
			FixedUpdateEvent();
	}

	public static void AddFixedUpdateDelegate(FixedUpdateMethod fixedUpdateMethod)
	{
		FixedUpdateEvent += fixedUpdateMethod;
		SpawnGameObjectIfNeeded();
	}
	
	public static void RemoveFixedUpdateDelegate(FixedUpdateMethod fixedUpdateMethod)
	{
		FixedUpdateEvent -= fixedUpdateMethod;
	}
	#endregion
}

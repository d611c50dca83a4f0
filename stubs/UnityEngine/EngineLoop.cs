// The host side of the Unity stand-in (not a Unity type): the frame loop that the start and the tests
// drive on their own thread, as Unity's player loop does. It sends the script messages (Awake, OnEnable,
// Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit) by name,
// runs coroutines and Invoke on simulated time, destroys objects at the end of the frame and loads the
// scenes that the host registered. No threads of its own, no rendering, no physics, no input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>Simulated seconds per frame (Time.deltaTime at time scale 1).</summary>
		public static float FixedStep { get; set; } = 0.02f;

		/// <summary>Whether Debug.Log* lines are written to Console.Out.</summary>
		public static bool LogToConsole { get; set; } = true;

		/// <summary>Called with (type, message) for every log line; type is Log, Warning, Error or Exception.</summary>
		public static Action<string, string> LogHook { get; set; }

		/// <summary>Number of Debug.LogError and Debug.LogException lines (game exceptions included) since Reset.</summary>
		public static int LoggedErrors { get; private set; }

		internal static readonly List<Transform> roots = new List<Transform>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();
		static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly List<string> sceneOrder = new List<string>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static int building;

		static readonly object gate = new object();
		static readonly Queue<Action> posted = new Queue<Action>();
		static int externals;
		static int externalEvents;
		// externalEvents when a wait last ran out: frames do not wait again until something happens.
		static int timedOutAt = -1;

		internal static string dataFolder = Path.Combine(Path.GetTempPath(), "unity-standin");
		internal static int loadedLevel;

		sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public MethodInfo method;
			public double due;
			public float repeat;
			public int frame;
		}

		sealed class PendingLoad
		{
			public string name;
			public bool additive;
			public AsyncOperation operation;
			public int framesLeft;
		}

		// ---------------------------------------------------------------- host API

		/// <summary>
		/// Destroys every object (OnDisable/OnDestroy run), forgets scenes, time, queues and the PlayerPrefs
		/// in memory; persistentDataPath, temporaryCachePath and the PlayerPrefs file live under dataFolder.
		/// </summary>
		public static void Reset(string dataFolder)
		{
			// An OnDestroy may make an object (a manager's Instance asked for once it is gone): it goes too.
			while (roots.Count > 0)
				foreach (Transform root in roots.ToArray())
					DestroyNow(root.gameObject);
			behaviours.Clear();
			startQueue.Clear();
			pendingAwake.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			pendingLoads.Clear();
			pendingOperations.Clear();
			scenes.Clear();
			sceneOrder.Clear();
			building = 0;
			// Operations still in flight keep their count: each ends (EndExternal) whatever was reset.
			lock (gate)
				posted.Clear();
			Time.timeValue = 0f;
			Time.realtimeValue = 0f;
			Time.frameCountValue = 0;
			Time.timeScaleValue = 1f;
			loadedLevel = 0;
			LoggedErrors = 0;
			EngineLoop.dataFolder = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(EngineLoop.dataFolder);
			PlayerPrefs.Load();
		}

		/// <summary>The builder that Application.LoadLevel* runs for that scene name (its index is the order of registration).</summary>
		public static void RegisterScene(string name, Action build)
		{
			if (!scenes.ContainsKey(name))
				sceneOrder.Add(name);
			scenes[name] = build;
		}

		/// <summary>
		/// A prefab asset: a GameObject that is not in the scene (never active, no messages, kept through
		/// scene loads) and that Instantiate clones into the scene. Parent its children to it before adding
		/// their components.
		/// </summary>
		public static GameObject Prefab(string name)
		{
			var go = new GameObject(name);
			go.isPrefabAsset = true;
			return go;
		}

		/// <summary>Runs one frame; time advances by FixedStep.</summary>
		public static void Frame()
		{
			WaitForExternal();
			Time.frameCountValue++;
			Time.timeValue += (double)FixedStep * Time.timeScaleValue;
			Time.realtimeValue += FixedStep;

			RunPosted();
			RunStarts();
			SendToRunning("FixedUpdate");
			RunStarts();
			SendToRunning("Update");
			RunInvokes();
			RunCoroutines(false);
			SendToRunning("LateUpdate");
			RunDestroyQueue();
			RunLoads();
			RunCoroutines(true);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
				Frame();
		}

		/// <summary>Runs frames until done() is true or maxFrames have run; returns done().</summary>
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !done(); i++)
				Frame();
			return done();
		}

		/// <summary>Thread-safe: runs the action on the main loop at the start of the next frame.</summary>
		public static void Post(Action action)
		{
			lock (gate)
			{
				posted.Enqueue(action);
				externalEvents++;
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Thread-safe: an external operation (an HTTP request) is in flight.</summary>
		public static void BeginExternal()
		{
			lock (gate)
				externals++;
		}

		/// <summary>Thread-safe: an external operation has ended (Post its result first).</summary>
		public static void EndExternal()
		{
			lock (gate)
			{
				if (externals > 0)
					externals--;
				externalEvents++;
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Sends OnApplicationQuit to every running script: the host calls it when it stops the game.</summary>
		public static void SendApplicationQuit()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.enabledRunning && !mb.destroyed)
					Send(mb, "OnApplicationQuit");
		}

		// ---------------------------------------------------------------- frame parts

		// While external operations are in flight, waits (up to 5 s of real time) for one to end or for a
		// Post, so that simulated time does not run ahead of real I/O. After a wait that ran out, frames
		// run freely until the next Post or end.
		static void WaitForExternal()
		{
			lock (gate)
			{
				if (externals == 0 || posted.Count > 0 || externalEvents == timedOutAt)
					return;
				int seen = externalEvents;
				DateTime deadline = DateTime.UtcNow.AddSeconds(5);
				while (externalEvents == seen)
				{
					int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
					if (left <= 0)
					{
						timedOutAt = seen;
						break;
					}
					Monitor.Wait(gate, left);
				}
			}
		}

		static void RunPosted()
		{
			Action[] actions;
			lock (gate)
			{
				actions = posted.ToArray();
				posted.Clear();
			}
			foreach (Action a in actions)
			{
				try
				{
					a();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		static void RunStarts()
		{
			while (startQueue.Count > 0)
			{
				MonoBehaviour[] batch = startQueue.ToArray();
				startQueue.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.startQueued = false;
					if (mb.started || !Object.IsAlive(mb) || !mb.enabledRunning)
						continue;
					mb.started = true;
					Send(mb, "Start");
				}
			}
		}

		static void SendToRunning(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && mb.enabledRunning && !mb.destroyed)
					Send(mb, message);
		}



		// ---------------------------------------------------------------- messages

		/// <summary>The parameterless method of that name on the type or a base type (any visibility).</summary>
		internal static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methodCache.TryGetValue(type, out byName))
				methodCache[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (byName.TryGetValue(name, out found))
				return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			byName[name] = found;
			return found;
		}

		static void Send(MonoBehaviour mb, string message)
		{
			MethodInfo m = FindMethod(mb.GetType(), message);
			if (m != null)
				Call(mb, m);
		}

		static void Call(MonoBehaviour mb, MethodInfo m)
		{
			try
			{
				m.Invoke(mb, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		internal static void WriteLog(string type, string message)
		{
			if (type == "Error" || type == "Exception")
				LoggedErrors++;
			if (LogToConsole)
				Console.Out.WriteLine(type == "Log" ? message : type + ": " + message);
			Action<string, string> hook = LogHook;
			if (hook != null)
				hook(type, message);
		}

		// ---------------------------------------------------------------- activation

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
				return;
			behaviours.Add(mb);
			Activate(mb);
		}

		internal static void Register(MonoBehaviour mb) { behaviours.Add(mb); }

		// Awake once (the object being active), then OnEnable when enabled; Start is queued.
		static void Activate(MonoBehaviour mb)
		{
			if (!Object.IsAlive(mb) || !mb.gameObject.activeInHierarchy)
				return;
			if (!mb.awoken)
			{
				if (building > 0)
				{
					if (!pendingAwake.Contains(mb))
						pendingAwake.Add(mb);
					return;
				}
				mb.awoken = true;
				Send(mb, "Awake");
				if (!Object.IsAlive(mb) || !mb.gameObject.activeInHierarchy)
					return;
			}
			if (mb.enabledValue && !mb.enabledRunning)
			{
				mb.enabledRunning = true;
				Send(mb, "OnEnable");
				if (!mb.started && !mb.startQueued)
				{
					mb.startQueued = true;
					startQueue.Add(mb);
				}
			}
		}

		static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
		{
			if (mb.enabledRunning)
			{
				mb.enabledRunning = false;
				Send(mb, "OnDisable");
			}
			if (stopCoroutines)
				StopCoroutines(mb, c => true);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.awoken)
				return;
			if (mb.enabledValue)
				Activate(mb);
			else
				Deactivate(mb, false);
		}

		/// <summary>Sends the activation messages below go after its activeInHierarchy changed.</summary>
		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now && !wasActive)
				ActivateTree(go);
			else if (!now && wasActive)
				DeactivateTree(go);
		}

		internal static void ActivateTree(GameObject go)
		{
			if (!go.activeInHierarchy)
				return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour)
					Activate((MonoBehaviour)c);
			foreach (Transform child in go.transformComponent.children.ToArray())
				if (child.gameObject.activeSelf)
					ActivateTree(child.gameObject);
		}

		static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour)
					Deactivate((MonoBehaviour)c, true);
			foreach (Transform child in go.transformComponent.children.ToArray())
				if (child.gameObject.activeSelf)
					DeactivateTree(child.gameObject);
		}

		// ---------------------------------------------------------------- destruction

		// Whether simulated time has reached t (float steps do not add up exactly).
		static bool Reached(double t) { return Time.timeValue >= t - 1e-6; }

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.timeValue + delay));
		}

		static void RunDestroyQueue()
		{
			var due = destroyQueue.Where(e => Reached(e.Value)).ToList();
			destroyQueue.RemoveAll(e => Reached(e.Value));
			foreach (var e in due)
				if (Object.IsAlive(e.Key))
					DestroyNow(e.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				go.transformComponent.Siblings().Remove(go.transformComponent);
				DestroyTree(go);
				return;
			}
			Component c = obj as Component;
			if (c == null)
			{
				obj.destroyed = true;
				return;
			}
			if (c is Transform)
			{
				Debug.LogError("Destroying the Transform component of '" + c.name + "' is not permitted; destroy the GameObject instead.");
				return;
			}
			DestroyComponent(c);
			c.gameObject.components.Remove(c);
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				DestroyComponent(c);
			foreach (Transform child in go.transformComponent.children.ToArray())
				DestroyTree(child.gameObject);
			go.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Deactivate(mb, true);
				invokes.RemoveAll(i => i.owner == mb);
				if (mb.awoken)
					Send(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		/// <summary>Every GameObject in the loaded scenes (and prefab assets), roots first, depth first.</summary>
		internal static IEnumerable<GameObject> SceneObjects()
		{
			var stack = new Stack<Transform>(roots.AsEnumerable().Reverse());
			while (stack.Count > 0)
			{
				Transform t = stack.Pop();
				if (t.destroyed)
					continue;
				yield return t.gameObject;
				for (int i = t.children.Count - 1; i >= 0; i--)
					stack.Push(t.children[i]);
			}
		}

		// ---------------------------------------------------------------- Invoke

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay, float repeat)
		{
			MethodInfo m = FindMethod(owner.GetType(), methodName);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			invokes.Add(new InvokeEntry { owner = owner, method = m, due = Time.timeValue + delay, repeat = repeat, frame = Time.frameCountValue });
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (!Object.IsAlive(e.owner))
				{
					invokes.Remove(e);
					continue;
				}
				if (!Reached(e.due) || e.frame >= Time.frameCountValue || !invokes.Contains(e))
					continue;
				if (e.repeat < 0f)
					invokes.Remove(e);
				else
					e.due = e.repeat > 0f ? e.due + e.repeat : Time.timeValue;
				Call(e.owner, e.method);
			}
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, methodName = methodName };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.owner == (object)owner && !co.done && which(co))
					co.done = true;
		}

		// Runs the coroutine until its next yield (or its end).
		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (co.done)
					return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
					{
						Finish(co);
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					co.stack.Push((IEnumerator)y);
					continue;
				}
				if (y is Coroutine && ((Coroutine)y).done)
					continue;
				co.waitingFor = y;
				co.yieldFrame = Time.frameCountValue;
				if (y is WaitForSeconds)
					co.resumeTime = Time.timeValue + ((WaitForSeconds)y).seconds;
				return;
			}
		}

		// A coroutine that ran to its end resumes those that yielded it.
		static void Finish(Coroutine co)
		{
			co.done = true;
			foreach (Coroutine waiter in coroutines.ToArray())
			{
				if (!waiter.done && waiter.waitingFor == co)
				{
					waiter.waitingFor = null;
					Step(waiter);
				}
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done)
					continue;
				if (!Object.IsAlive(co.owner))
				{
					co.done = true;
					continue;
				}
				if (IsReady(co, endOfFrame))
					Step(co);
			}
		}

		static bool IsReady(Coroutine co, bool endOfFrame)
		{
			object y = co.waitingFor;
			if (y is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame)
				return false;
			if (y is Coroutine)
				return ((Coroutine)y).done;
			if (y is AsyncOperation)
				return ((AsyncOperation)y).isDone;
			if (y is WWW)
				return ((WWW)y).isDone;
			if (co.yieldFrame >= Time.frameCountValue)
				return false;
			if (y is WaitForSeconds)
				return Reached(co.resumeTime);
			return true;
		}

		// ---------------------------------------------------------------- scenes

		/// <summary>Queues a level load; it happens at the end of the frame (async ones over two frames).</summary>
		internal static void QueueLoad(string name, bool additive, AsyncOperation operation)
		{
			pendingLoads.Add(new PendingLoad { name = name, additive = additive, operation = operation, framesLeft = operation != null ? 1 : 0 });
		}

		internal static bool IsBuildingScene { get { return building > 0; } }

		internal static bool IsLoadingLevel { get { return pendingLoads.Count > 0; } }

		internal static string SceneName(int index) { return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : ""; }

		/// <summary>Marks the operation done at the end of the frame.</summary>
		internal static T Complete<T>(T operation) where T : AsyncOperation
		{
			pendingOperations.Add(operation);
			return operation;
		}

		static void RunLoads()
		{
			foreach (AsyncOperation operation in pendingOperations)
			{
				operation.progress = 1f;
				operation.isDone = true;
			}
			pendingOperations.Clear();
			foreach (PendingLoad load in pendingLoads.ToArray())
			{
				if (load.framesLeft > 0)
				{
					load.framesLeft--;
					load.operation.progress = 0.5f;
					continue;
				}
				pendingLoads.Remove(load);
				LoadNow(load.name, load.additive);
				if (load.operation != null)
				{
					load.operation.progress = 1f;
					load.operation.isDone = true;
				}
			}
		}

		// Unloads what DontDestroyOnLoad does not keep (unless additive), then runs the scene's builder;
		// the scripts it adds get Awake/OnEnable once it has returned, as when Unity loads a scene.
		static void LoadNow(string name, bool additive)
		{
			if (!additive)
			{
				foreach (Transform root in roots.ToArray())
				{
					GameObject go = root.gameObject;
					if (!go.keepOnLoad && !go.isPrefabAsset && !go.destroyed)
						DestroyNow(go);
				}
				loadedLevel = sceneOrder.IndexOf(name);
			}
			Action build;
			if (!scenes.TryGetValue(name, out build))
				return;
			building++;
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				building--;
			}
			if (building > 0)
				return;
			MonoBehaviour[] awake = pendingAwake.ToArray();
			pendingAwake.Clear();
			foreach (MonoBehaviour mb in awake)
				Activate(mb);
		}
	}
}

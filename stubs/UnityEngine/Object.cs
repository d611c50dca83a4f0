// Stand-in for Unity's Object: names, instance ids, the "destroyed object equals null" rule, Destroy,
// DontDestroyOnLoad, FindObjectOfType(s) and Instantiate. No serialization to disk, no editor, no hide flags.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 1;
		int instanceId = nextInstanceId++;
		string objectName = "";
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public int GetInstanceID() { return instanceId; }

		// A field-by-field copy with its own id (Instantiate of an asset).
		internal Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = nextInstanceId++;
			copy.name = name + "(Clone)";
			return copy;
		}

		internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static implicit operator bool(Object o) { return IsAlive(o); }

		// A destroyed object compares equal to null (and to any other destroyed object), as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool aLive = IsAlive(a), bLive = IsAlive(b);
			if (!aLive || !bLive)
				return aLive == bLive;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return this == (Object)other;
		}

		public override int GetHashCode() { return instanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Destroys at the end of the frame, or after t seconds of game time.</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsAlive(obj))
				EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsAlive(obj))
				EngineLoop.DestroyNow(obj);
		}

		/// <summary>Keeps a root GameObject (and all below it) through Application.LoadLevel; not a child.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go == null)
				return;
			if (go.transformComponent.parentTransform != null)
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
			else
				go.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		/// <summary>Components (or GameObjects) of live, active objects in the loaded scenes.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in EngineLoop.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && IsAlive(c))
						found.Add(c);
			}
			return found.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		/// <summary>
		/// Clones a GameObject (or the GameObject of a component) with its components and children, then
		/// runs Awake/OnEnable on the clones that are active; other objects are copied field by field.
		/// </summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			if (!IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			return (T)Cloner.Clone(original);
		}
	}
}

// Stand-in for Unity's GameObject: a named holder of components in a Transform hierarchy, with the
// active state and the lookups the game calls. Primitives get no mesh; tags are not checked against a list.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		bool activeSelfValue = true;
		internal bool keepOnLoad;
		// The root of a prefab asset (EngineLoop.Prefab): never active, not in the scene.
		internal bool isPrefabAsset;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, new Type[0]) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transformComponent = new Transform();
			Attach(transformComponent);
			EngineLoop.roots.Add(transformComponent);
			foreach (Type t in components)
				AddComponent(t);
		}

		// Used by Instantiate: the clone's hierarchy links are made by the caller.
		internal GameObject(string name, Transform transform)
		{
			this.name = name;
			transformComponent = transform;
			Attach(transform);
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return transformComponent; } }

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transformComponent; t != null; t = t.parentTransform)
				{
					GameObject go = t.gameObject;
					if (!go.activeSelfValue || go.isPrefabAsset || go.destroyed)
						return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue)
				return;
			bool wasActive = activeInHierarchy;
			activeSelfValue = value;
			EngineLoop.ActiveChanged(this, wasActive);
		}

		internal void SetActiveSilently(bool value) { activeSelfValue = value; }

		internal void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
		}

		bool InPrefab()
		{
			for (Transform t = transformComponent; t != null; t = t.parent)
				if (t.gameObject.isPrefabAsset)
					return true;
			return false;
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
				return transformComponent;
			if (componentType == typeof(RectTransform) && transformComponent is RectTransform)
				return transformComponent;
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.required) == null)
					AddComponent(r.required);
			var c = (Component)Activator.CreateInstance(componentType, true);
			// Serialized data fills the fields of what a scene or a prefab holds; a component added at run time
			// keeps the values its class gives them, as in a player build.
			if (EngineLoop.IsBuildingScene || InPrefab())
				Cloner.InitSerializedFields(c);
			if (c is RectTransform)
			{
				// A RectTransform takes the place of the plain Transform, keeping its links and values.
				((RectTransform)c).TakeOver(transformComponent);
				components[components.IndexOf(transformComponent)] = c;
				c.owner = this;
				transformComponent.destroyed = true;
				transformComponent = (Transform)c;
				return c;
			}
			Attach(c);
			EngineLoop.ComponentAdded(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		internal Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && IsAlive(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => c is T && IsAlive(c)).Cast<T>().ToArray();
		}

		/// <summary>This object first, then its children depth first; inactive objects are skipped.</summary>
		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			var found = new List<T>();
			CollectInChildren(this, found);
			return found.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, List<T> found)
		{
			if (!go.activeInHierarchy)
				return;
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transformComponent.children.ToArray())
				CollectInChildren(child.gameObject, found);
		}

		/// <summary>This object first, then each parent up to the root; inactive objects are skipped.</summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = transformComponent; t != null; t = t.parentTransform)
			{
				if (!t.gameObject.activeInHierarchy)
					continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		/// <summary>An active object by name, or by path "a/b" ("/a/b" from a root).</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				bool fromRoot = name.StartsWith("/");
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject go in EngineLoop.SceneObjects())
				{
					if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy)
						continue;
					Transform t = go.transformComponent;
					int i = parts.Length - 1;
					while (i > 0 && t.parentTransform != null && t.parentTransform.name == parts[i - 1])
					{
						t = t.parentTransform;
						i--;
					}
					if (i == 0 && (!fromRoot || t.parentTransform == null))
						return go;
				}
				return null;
			}
			return EngineLoop.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return EngineLoop.SceneObjects().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
		}

		/// <summary>An empty object of that name: the stand-in has no meshes or colliders.</summary>
		public static GameObject CreatePrimitive(PrimitiveType type) { return new GameObject(type.ToString()); }
	}

	public enum PrimitiveType
	{
		Sphere
	}
}

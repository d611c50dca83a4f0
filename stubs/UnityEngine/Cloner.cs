// Part of the Unity stand-in (not a Unity type): what Object.Instantiate does. A GameObject is cloned with
// its components and children; each component's serialized fields are copied the way Unity's serializer
// would (public or [SerializeField] fields of serializable types, lists and arrays and [Serializable]
// classes deep-copied, references to objects inside the cloned hierarchy pointed at their clones, other
// fields keep the values the clone's constructor gave them). Components of the stand-ins themselves
// have all their fields but readonly ones treated as serialized. Awake/OnEnable then run on the
// active clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

// Unity's serializer follows [Serializable] and [NonSerialized]; the flags are read for that alone.
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original)
		{
			GameObject source = original as GameObject;
			if (source == null && original is Component)
				source = ((Component)original).gameObject;
			if (source == null)
				return original.CloneAsset();

			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneTree(source, null, map, pairs);
			foreach (var pair in pairs)
				CopyFields(pair.Key, pair.Value, map, 0);
			// The clone is a root at the original's world position and rotation.
			clone.name = source.name + "(Clone)";
			Transform t = clone.transformComponent;
			t.localRotationValue = source.transformComponent.rotation;
			t.localPosition = source.transformComponent.position;
			EngineLoop.roots.Add(t);
			foreach (var pair in pairs)
				if (pair.Value is MonoBehaviour)
					EngineLoop.Register((MonoBehaviour)pair.Value);
			EngineLoop.ActivateTree(clone);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			Transform st = source.transformComponent;
			var t = (Transform)Activator.CreateInstance(st.GetType(), true);
			var go = new GameObject(source.name, t);
			go.SetActiveSilently(source.activeSelf);
			go.layer = source.layer;
			go.tag = source.tag;
			map[source] = go;
			map[st] = t;
			t.localPositionValue = st.localPositionValue;
			t.localRotationValue = st.localRotationValue;
			t.localScaleValue = st.localScaleValue;
			if (st is RectTransform)
				pairs.Add(new KeyValuePair<Component, Component>(st, t));
			if (parent != null)
			{
				t.parentTransform = parent;
				parent.children.Add(t);
			}
			foreach (Component c in source.components)
			{
				if (c == (object)st || c.destroyed)
					continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
				if (c is Behaviour)
					((Behaviour)copy).enabledValue = ((Behaviour)c).enabledValue;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in st.children)
				CloneTree(child.gameObject, t, map, pairs);
			return go;
		}

		/// <summary>
		/// As Unity's serializer does for a new component: serialized fields left null get an empty string,
		/// array or list, or a new instance of their [Serializable] class.
		/// </summary>
		internal static void InitSerializedFields(object target)
		{
			for (Type type = target.GetType(); type != null && !IsEngineBase(type); type = type.BaseType)
			{
				bool standIn = type.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in type.GetFields(InstanceFields))
				{
					Type t = f.FieldType;
					if (!IsSerialized(f, standIn) || f.GetValue(target) != null || !IsSerializableType(t) || typeof(Object).IsAssignableFrom(t))
						continue;
					if (t == typeof(string))
						f.SetValue(target, "");
					else if (t.IsArray)
						f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
					else if (!t.IsValueType && t.GetConstructor(InstanceFields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
						f.SetValue(target, Activator.CreateInstance(t, true));
				}
			}
		}

		// The serialized fields of source, copied onto target (declared below the engine's own base classes).
		static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			for (Type type = source.GetType(); type != null && !IsEngineBase(type); type = type.BaseType)
			{
				bool standIn = type.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in type.GetFields(InstanceFields))
				{
					if (!IsSerialized(f, standIn))
						continue;
					object value;
					if (TryCopy(f.GetValue(source), f.FieldType, map, depth, out value))
						f.SetValue(target, value);
				}
			}
		}

		static bool IsEngineBase(Type type)
		{
			return type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component) || type == typeof(Object) || type == typeof(object)
				|| type == typeof(Transform) || type == typeof(ValueType);
		}

		static bool IsSerialized(FieldInfo f, bool standIn)
		{
			if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0)
				return false;
			return standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType)
				return false;
			if (t.Namespace != null && t.Namespace.StartsWith("System"))
				return false;
			return (t.Attributes & TypeAttributes.Serializable) != 0;
		}

		// The value a serialized copy would hold; false when the field's type is not serialized.
		static bool TryCopy(object value, Type declared, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = null;
			Type t = value != null ? value.GetType() : declared;
			if (!IsSerializableType(declared) || !IsSerializableType(t))
				return false;
			if (value == null)
				return true;
			Object obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				result = map.TryGetValue(obj, out mapped) ? mapped : obj;
				return true;
			}
			if (t.IsPrimitive || t.IsEnum || value is string)
			{
				result = value;
				return true;
			}
			if (depth > 7)
				return false;
			if (t.IsArray)
			{
				var source = (Array)value;
				var copy = Array.CreateInstance(t.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					object item;
					if (TryCopy(source.GetValue(i), t.GetElementType(), map, depth + 1, out item))
						copy.SetValue(item, i);
				}
				result = copy;
				return true;
			}
			if (value is IList && t.IsGenericType)
			{
				Type itemType = t.GetGenericArguments()[0];
				var copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					object itemCopy;
					copy.Add(TryCopy(item, itemType, map, depth + 1, out itemCopy) ? itemCopy : null);
				}
				result = copy;
				return true;
			}
			object instance = t.IsValueType || t.GetConstructor(InstanceFields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null
				? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t)
				: Activator.CreateInstance(t, true);
			if (t.IsValueType)
				instance = value;
			CopyFields(value, instance, map, depth + 1);
			result = instance;
			return true;
		}
	}
}

// Stand-in for the Unity engine: the base Object (Unity's null rules, Instantiate by reflection, Destroy, Find).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public class Object
	{
		static int nextId = 1;
		internal int m_id = nextId++;
		internal bool m_destroyed;      // really gone: compares equal to null from now on
		string m_name = "";

		public string name
		{
			get { return this is Component c && c.gameObject is object ? c.gameObject.m_nameOwn : m_name; }
			set { if (this is Component c && c.gameObject is object) c.gameObject.m_nameOwn = value; else m_name = value; }
		}
		internal string m_nameOwn { get { return m_name; } set { m_name = value ?? ""; } }

		public HideFlags hideFlags { get; set; }   // editor matter: kept, no effect
		public int GetInstanceID() => m_id;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}
		public override int GetHashCode() => m_id;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		// ---- Instantiate ----

		public static Object Instantiate(Object original) => Clone(original, false, Vector3.zero, Quaternion.identity);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, false, Vector3.zero, Quaternion.identity);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, true, position, rotation);

		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src is null)
			{
				// Any other object is copied member by member, so its reference fields stay shared
				// with the original, unlike Unity, which copies a ScriptableObject's serialized
				// fields.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_id = nextId++;
				copy.m_nameOwn = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(src, null, map, pairs);
			root.m_nameOwn = src.name + "(Clone)";
			// A registered prefab always gives an active clone, even when the prefab itself is
			// inactive, unlike Unity, where the instance keeps the prefab's active state.
			root.m_activeSelf = src.m_isAsset || src.m_activeSelf;
			Transform t = root.transform;
			t.m_localPosition = placed ? position : src.transform.position;
			t.m_localRotation = placed ? rotation : src.transform.rotation;
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			root.m_constructing = false;
			if (root.activeInHierarchy) Engine.Activate(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name, false);
			if (parent is null) go.m_constructing = true;
			go.layer = src.layer;
			go.m_tag = src.m_tag;
			go.m_activeSelf = src.m_activeSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			Transform st = src.transform, dt = go.transform;
			dt.m_localPosition = st.m_localPosition;
			dt.m_localRotation = st.m_localRotation;
			dt.m_localScale = st.m_localScale;
			if (parent is object) dt.AttachTo(parent);
			foreach (Component c in src.m_components)
			{
				if (c is Transform) continue;
				Component n = go.AddComponentInternal(c.GetType(), false);
				if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in st.m_children.ToArray())
				CloneTree(child.gameObject, dt, map, pairs);
			return go;
		}

		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		// Engine components copy all their state; scripts copy what Unity serializes
		// (public or [SerializeField] fields of serializable types).
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == engineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!engine && !IsSerialized(f)) continue;
					f.SetValue(dst, CloneValue(f.GetValue(src), map, engine, 0));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return IsSerializableType(f.FieldType, 0);
		}

		static bool IsSerializableType(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (depth > 0) return !t.IsArray && !IsList(t) && IsPlainSerializable(t);
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), 1);
			if (IsList(t)) return IsSerializableType(t.GetGenericArguments()[0], 1);
			return IsPlainSerializable(t);
		}
		static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		static bool IsPlainSerializable(Type t) => t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);

		static object CloneValue(object v, Dictionary<Object, Object> map, bool engine, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			if (v is Array a && a.Rank == 1)
			{
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map, engine, depth + 1), i);
				return n;
			}
			if (IsList(v.GetType()))
			{
				IList l = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v) l.Add(CloneValue(e, map, engine, depth + 1));
				return l;
			}
			if (!engine && depth < 8 && IsPlainSerializable(v.GetType()))
			{
				object n;
				try { n = Activator.CreateInstance(v.GetType(), true); }
				catch (MissingMethodException) { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType()); }
				for (Type t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (IsSerialized(f)) f.SetValue(n, CloneValue(f.GetValue(v), map, false, depth + 1));
				return n;
			}
			return v;
		}

		// ---- Destroy ----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Engine.gameTime + t));
		}
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
		/// <summary>
		/// The flag is ignored and assets are destroyed as well, unlike Unity, which refuses to
		/// destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// For a child object the mark goes on its topmost ancestor, unlike Unity, which warns
			// that DontDestroyOnLoad only works on root objects.
			if (go is object) go.transform.root.gameObject.m_dontDestroy = true;
		}

		// ---- Find ----

		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in Engine.allObjects)
			{
				if (go.m_destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) list.Add(go);
				foreach (Component c in go.m_components)
					if (type.IsInstanceOfType(c)) list.Add(c);
			}
			return list.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
			return r;
		}
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
	}
}

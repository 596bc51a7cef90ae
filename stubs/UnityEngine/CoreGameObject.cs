// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour (components, activity, messages, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_isAsset;        // a registered prefab: not in the scene, gets no messages
		internal bool m_constructing;   // clone root while Instantiate fills it in
		internal bool m_dontDestroy;
		internal bool m_destroyQueued;
		internal string m_tag = "Untagged";
		/// <summary>
		/// A plain field with no range check, unlike Unity, which logs an error for a layer outside
		/// 0 to 31.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Engine.BuildingPrefabs) { }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			m_nameOwn = name;
			m_isAsset = asset;
			Transform t = new Transform();
			t.m_gameObject = this;
			m_components.Add(t);
			Engine.allObjects.Add(this);
		}

		public Transform transform => (Transform)m_components[0];
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is taken as a tag, unlike Unity, which throws for a tag that is not defined
		/// in the tag manager; CompareTag here likewise only compares strings.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }
		public bool CompareTag(string tag) => m_tag == tag;

		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy
		{
			get
			{
				if (!m_activeSelf || m_isAsset || m_constructing || m_destroyed) return false;
				Transform p = transform.m_parent;
				return p is null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			bool now = activeInHierarchy;
			if (was != now) { if (now) Engine.Activate(this); else Engine.Deactivate(this); }
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) => AddComponentInternal(type, true);

		internal Component AddComponentInternal(Type type, bool wake)
		{
			if (type == typeof(Transform)) return transform;
			// Adds only the one component asked for and does not read attributes such as
			// RequireComponent or DisallowMultipleComponent, unlike Unity, which adds required
			// components and refuses a disallowed duplicate.
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
			if (wake && activeInHierarchy) Engine.Activate(this);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		// By script name: the class, one of its base classes or an interface it implements.
		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				for (Type t = c.GetType(); t != null; t = t.BaseType) if (t.Name == type) return c;
				foreach (Type i in c.GetType().GetInterfaces()) if (i.Name == type) return c;
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			var r = new List<Component>();
			foreach (Component c in m_components) if (type.IsInstanceOfType(c)) r.Add(c);
			return r.ToArray();
		}
		public T[] GetComponents<T>() => Cast<T>(GetComponents(typeof(T)));

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var r = new List<Component>();
			CollectInChildren(this, type, includeInactive, r);
			return r.ToArray();
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type, false);
			return all.Length > 0 ? all[0] : null;
		}
		public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t is object; t = t.m_parent)
				if (t.gameObject.activeInHierarchy) { Component c = t.gameObject.GetComponent(type); if (c is object) return c; }
			return null;
		}
		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

		static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> r)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_components) if (type.IsInstanceOfType(c)) r.Add(c);
			foreach (Transform child in go.transform.m_children) CollectInChildren(child.gameObject, type, includeInactive, r);
		}
		internal static T[] Cast<T>(Component[] a)
		{
			T[] r = new T[a.Length];
			for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i];
			return r;
		}

		// ---- messages ----

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool any = false;
			var all = new List<GameObject>();
			CollectTree(this, all);
			foreach (GameObject go in all) any |= Engine.Deliver(go, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		internal static void CollectTree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform c in go.transform.m_children) CollectTree(c.gameObject, all);
		}

		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = transform; t is object; t = t.m_parent) any |= Engine.Deliver(t.gameObject, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
		}

		// ---- finding ----

		// A name, or a path of names from a root ("a/b/c", "/a/b").
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in Engine.allObjects)
				{
					if (go.m_destroyed || go.transform.m_parent is object || go.name != parts[0] || !go.activeInHierarchy) continue;
					if (parts.Length == 1) return go;
					Transform t = go.transform.Find(parts[1]);
					if (t is object && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.allObjects)
				if (!go.m_destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		/// <summary>
		/// A tag that is not defined just finds nothing and gives null here, as it does in
		/// FindGameObjectsWithTag, unlike Unity, which throws for an undefined tag.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Engine.allObjects)
				if (!go.m_destroyed && go.m_tag == tag && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var r = new List<GameObject>();
			foreach (GameObject go in Engine.allObjects)
				if (!go.m_destroyed && go.m_tag == tag && go.activeInHierarchy) r.Add(go);
			return r.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject.transform;
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);
		public AudioSource audio => GetComponent<AudioSource>();

		public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
		public T GetComponent<T>() => m_gameObject.GetComponent<T>();
		public Component GetComponent(string type) => m_gameObject.GetComponent(type);
		public Component[] GetComponents(Type type) => m_gameObject.GetComponents(type);
		public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
		public Component GetComponentInChildren(Type type) => m_gameObject.GetComponentInChildren(type);
		public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentsInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
		public Component GetComponentInParent(Type type) => m_gameObject.GetComponentInParent(type);
		public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

		public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName) => m_gameObject.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object parameter) => m_gameObject.BroadcastMessage(methodName, parameter);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, parameter, options);
		public void SendMessageUpwards(string methodName) => m_gameObject.SendMessageUpwards(methodName);
		public void SendMessageUpwards(string methodName, object value) => m_gameObject.SendMessageUpwards(methodName, value);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_gameObject.SendMessageUpwards(methodName, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessageUpwards(methodName, value, options);
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (this is MonoBehaviour mb && mb.m_awoken && !m_destroyed && gameObject.activeInHierarchy)
				{
					if (value) Engine.Enable(mb); else Engine.Disable(mb);
				}
			}
		}
		public bool isActiveAndEnabled => m_enabled && !m_destroyed && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_onEnableCalled, m_started;

		public bool useGUILayout { get; set; } = true;

		public static void print(object message) { Debug.Log(message); }

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Engine.FindMethod(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Engine.StartCoroutine(this, routine, methodName);
		}

		// Only stops coroutines that were started by name, as in Unity.
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Engine.coroutines) if (c.m_owner == this && c.m_methodName == methodName) c.m_done = true;
		}
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in Engine.coroutines) if (c.m_owner == this && c.m_routine == routine) c.m_done = true;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_owner == this) routine.m_done = true; }
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.coroutines) if (c.m_owner == this) c.m_done = true;
		}

		// ---- Invoke ----

		public void Invoke(string methodName, float time) { Engine.invokes.Add(new Engine.InvokeEntry { owner = this, method = methodName, due = Engine.gameTime + time }); }
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.InvokeEntry { owner = this, method = methodName, due = Engine.gameTime + time, rate = repeatRate });
		}
		public void CancelInvoke() { foreach (var e in Engine.invokes) if (e.owner == this) e.cancelled = true; }
		public void CancelInvoke(string methodName) { foreach (var e in Engine.invokes) if (e.owner == this && e.method == methodName) e.cancelled = true; }
		public bool IsInvoking() { foreach (var e in Engine.invokes) if (e.owner == this && !e.cancelled) return true; return false; }
		public bool IsInvoking(string methodName) { foreach (var e in Engine.invokes) if (e.owner == this && !e.cancelled && e.method == methodName) return true; return false; }
	}
}

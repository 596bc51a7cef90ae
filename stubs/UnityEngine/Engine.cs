// Stand-in for the Unity engine: the host API (scenes, prefabs, frame loop) and the script message machinery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Drives the imitated engine: the host registers scenes and prefabs, then calls Frame, Frames
	/// or Wait. Each frame advances the shared clocks and runs pending Start calls. It then runs as
	/// many fixed steps as the accumulated scaled time allows, followed by Update, Invoke timers,
	/// coroutines, LateUpdate, OnGUI and delayed destroys, and performs a requested scene load near
	/// the end. Script messages are found by reflection on the script's own classes, cached per
	/// type and name, and called through Call, which logs exceptions and starts returned
	/// enumerators as coroutines. Activation, deactivation and destruction walk the object tree and
	/// fire Awake, OnEnable, OnDisable and OnDestroy, with per-script flags guarding against
	/// repeated Awake and OnEnable calls. While a scene is being built, activation is deferred and
	/// replayed for each created object still active once the build returns, so their Awake runs
	/// only after the whole scene exists.
	/// </summary>
	public static class Engine
	{
		// ---- state ----
		internal static readonly List<GameObject> allObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		internal static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

		internal const float FrameStep = 1f / 30f;
		internal static double gameTime, unscaledTime, fixedTime, fixedAccum;
		internal static float timeScale = 1f, fixedDeltaTime = 0.02f, deltaTime;
		internal static bool inFixed;
		static int frameCount;
		static string sceneName = "";
		static string pendingLoad;
		static AsyncOperation pendingLoadOp;
		static bool deferActivation;
		static readonly List<GameObject> deferred = new List<GameObject>();
		static readonly HashSet<GameObject> deferredSet = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

		internal sealed class InvokeEntry { public MonoBehaviour owner; public string method; public double due; public float rate; public bool cancelled; }

		// ---- host API ----

		/// <summary>While true, new GameObjects are prefab assets: outside the scene, no messages.</summary>
		public static bool BuildingPrefabs { get; set; }
		/// <summary>Set by Application.Quit; the host then calls Quit().</summary>
		public static bool QuitRequested { get; internal set; }
		/// <summary>Number of errors and exceptions logged so far.</summary>
		public static int ErrorCount { get; internal set; }

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		public static void RegisterPrefab(string resourcePath, GameObject prefab)
		{
			if (prefab.activeInHierarchy) Deactivate(prefab);
			var all = new List<GameObject>();
			GameObject.CollectTree(prefab, all);
			foreach (GameObject go in all) go.m_isAsset = true;
			prefab.m_activeSelf = true;
			prefabs[resourcePath.Replace('\\', '/')] = prefab;
		}

		public static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject root in RootObjects.ToArray())
				if (!root.m_dontDestroy) DestroyNow(root);
			sceneName = name;
			deferActivation = true;
			try { build(); }
			finally
			{
				deferActivation = false;
				GameObject[] created = deferred.ToArray();
				deferred.Clear(); deferredSet.Clear();
				foreach (GameObject go in created) if (go.activeInHierarchy) Activate(go);
			}
		}

		public static void Frame()
		{
			frameCount++;
			// Time advances by a fixed 1/30 s on each call, whatever wall-clock time has passed,
			// unlike Unity, which measures the real frame time.
			unscaledTime += FrameStep;
			deltaTime = FrameStep * timeScale;
			gameTime += deltaTime;

			Input.InternalBeginFrame();
			WWW.InternalAwaitPending();
			RunStarts();
			fixedAccum += deltaTime;
			while (fixedAccum >= fixedDeltaTime - 1e-7)
			{
				fixedAccum -= fixedDeltaTime;
				fixedTime += fixedDeltaTime;
				inFixed = true;
				try
				{
					RunMessage(i => i.FixedUpdate);
					Physics.InternalStep(fixedDeltaTime);
					ResumeCoroutines(Coroutine.Wait.FixedUpdate);
				}
				finally { inFixed = false; }
			}
			RunStarts();
			RunMessage(i => i.Update);
			RunInvokes();
			ResumeCoroutines(Coroutine.Wait.NextFrame);
			RunMessage(i => i.LateUpdate);
			var gui = Live().Where(b => b.m_started && Info(b.GetType()).OnGUI != null).ToList();
			GUI.InternalRunOnGUI(gui, b => { if (b.isActiveAndEnabled) Call(b, Info(b.GetType()).OnGUI, null); });
			ResumeCoroutines(Coroutine.Wait.EndOfFrame);
			RunDestroys();
			if (pendingLoad != null)
			{
				string name = pendingLoad;
				AsyncOperation op = pendingLoadOp;
				pendingLoad = null; pendingLoadOp = null;
				LoadScene(name);
				if (op != null) op.isDone = true;
			}
			Input.InternalEndFrame();
			allObjects.RemoveAll(g => g.m_destroyed);
			behaviours.RemoveAll(b => b.m_destroyed);
		}

		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

		public static void Wait(float seconds)
		{
			double end = unscaledTime + seconds - 1e-6;
			while (unscaledTime < end) Frame();
		}

		/// <summary>Destroys every scene object (kept ones too) and resets time; registrations stay.</summary>
		public static void Reset()
		{
			foreach (GameObject root in RootObjects.ToArray()) DestroyNow(root);
			pendingDestroy.Clear(); pendingStart.Clear(); coroutines.Clear(); invokes.Clear(); deferred.Clear(); deferredSet.Clear();
			allObjects.RemoveAll(g => g.m_destroyed);
			behaviours.RemoveAll(b => b.m_destroyed);
			pendingLoad = null; pendingLoadOp = null;
			gameTime = unscaledTime = fixedTime = fixedAccum = 0;
			deltaTime = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
			frameCount = 0;
			sceneName = "";
			QuitRequested = false;
			Physics.InternalReset();
			Screen.InternalReset();
		}

		/// <summary>What quitting the application does: OnApplicationQuit to every live script.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				MethodInfo m = Info(b.GetType()).OnApplicationQuit;
				if (m != null && !b.m_destroyed && b.gameObject.activeInHierarchy) Call(b, m, null);
			}
		}

		public static string SceneName => sceneName;
		public static IEnumerable<GameObject> RootObjects => allObjects.Where(g => !g.m_destroyed && !g.m_isAsset && g.transform.m_parent is null).ToList();
		public static int FrameCount => frameCount;

		// ---- scene loading from the game ----

		internal static void RequestLoad(string name, AsyncOperation op)
		{
			pendingLoad = name;
			pendingLoadOp = op;
		}

		// ---- activity ----

		// The object became active in the hierarchy: Awake and OnEnable for its scripts, and its children's.
		internal static void Activate(GameObject go)
		{
			if (deferActivation) { if (deferredSet.Add(go)) deferred.Add(go); return; }
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour b) || b.m_destroyed) continue;
				if (!b.m_awoken)
				{
					b.m_awoken = true;
					MethodInfo aw = Info(b.GetType()).Awake;
					if (aw != null) Call(b, aw, null);
					if (!go.activeInHierarchy) return;
				}
				if (b.m_enabled && !b.m_onEnableCalled && !b.m_destroyed) Enable(b);
				if (!go.activeInHierarchy) return;
			}
			foreach (Transform child in go.transform.m_children.ToArray())
				if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
				if (c is MonoBehaviour b && b.m_onEnableCalled) Disable(b);
			foreach (Coroutine co in coroutines)
				if (!co.m_done && co.m_owner.m_gameObject == go) co.m_done = true;
			foreach (Transform child in go.transform.m_children.ToArray()) Deactivate(child.gameObject);
		}

		internal static void Enable(MonoBehaviour b)
		{
			b.m_onEnableCalled = true;
			if (!b.m_started) pendingStart.Add(b);
			MethodInfo m = Info(b.GetType()).OnEnable;
			if (m != null) Call(b, m, null);
		}

		internal static void Disable(MonoBehaviour b)
		{
			b.m_onEnableCalled = false;
			MethodInfo m = Info(b.GetType()).OnDisable;
			if (m != null) Call(b, m, null);
		}

		// ---- destruction ----

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				var all = new List<GameObject>();
				GameObject.CollectTree(go, all);
				foreach (GameObject g in all)
					foreach (Component c in g.m_components.ToArray())
						if (c is MonoBehaviour b && b.m_awoken && !b.m_destroyed)
						{
							MethodInfo m = Info(b.GetType()).OnDestroy;
							if (m != null) Call(b, m, null);
						}
				Transform p = go.transform.m_parent;
				if (p is object) RemoveRef(p.m_children, go.transform);
				go.transform.m_parent = null;
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_components) Forget(c);
					g.m_destroyed = true;
				}
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not allowed.");
			else if (obj is Component comp)
			{
				if (comp is MonoBehaviour b)
				{
					if (b.m_onEnableCalled) Disable(b);
					MethodInfo m = Info(b.GetType()).OnDestroy;
					if (b.m_awoken && m != null) Call(b, m, null);
				}
				RemoveRef(comp.m_gameObject.m_components, comp);
				Forget(comp);
			}
			else obj.m_destroyed = true;
		}

		static void Forget(Component c)
		{
			c.m_destroyed = true;
			if (!(c is MonoBehaviour b)) return;
			foreach (Coroutine co in coroutines) if (co.m_owner == (object)b) co.m_done = true;
			foreach (InvokeEntry e in invokes) if (e.owner == (object)b) e.cancelled = true;
		}

		static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0) list.RemoveAt(i);
		}

		static void RunDestroys()
		{
			if (pendingDestroy.Count == 0) return;
			var due = new List<Object>();
			for (int i = 0; i < pendingDestroy.Count; i++)
				if (pendingDestroy[i].Value <= gameTime + 1e-6) { due.Add(pendingDestroy[i].Key); pendingDestroy.RemoveAt(i--); }
			foreach (Object o in due) DestroyNow(o);
		}

		// ---- the loop ----

		static IEnumerable<MonoBehaviour> Live() => behaviours.Where(b => !b.m_destroyed && b.m_enabled && b.m_gameObject.activeInHierarchy);

		static void RunStarts()
		{
			while (pendingStart.Count > 0)
			{
				MonoBehaviour[] now = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (MonoBehaviour b in now)
				{
					if (b.m_started || !b.isActiveAndEnabled) continue;
					b.m_started = true;
					MethodInfo m = Info(b.GetType()).Start;
					if (m != null) Call(b, m, null);
				}
			}
		}

		static void RunMessage(Func<ScriptInfo, MethodInfo> pick)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!b.m_started || b.m_destroyed || !b.m_enabled || !b.m_gameObject.activeInHierarchy) continue;
				MethodInfo m = pick(Info(b.GetType()));
				if (m != null) Call(b, m, null);
			}
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (e.cancelled) continue;
				if (e.owner.m_destroyed) { e.cancelled = true; continue; }
				if (gameTime + 1e-6 < e.due) continue;
				if (e.rate > 0) e.due += e.rate; else e.cancelled = true;
				MethodInfo m = FindMethod(e.owner.GetType(), e.method, null);
				if (m == null || m.GetParameters().Length != 0) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
				else Call(e.owner, m, null);
			}
			invokes.RemoveAll(e => e.cancelled);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) { Debug.LogError("StartCoroutine called with a null routine."); return null; }
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
			c.m_stack.Push(routine);
			coroutines.Add(c);
			c.Step();
			return c;
		}

		// A finished routine lets the routines that yielded it go on at once.
		internal static void CoroutineFinished(Coroutine done)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.m_done && c.m_wait == Coroutine.Wait.Routine && c.m_waitRoutine == done) c.Step();
		}

		static void ResumeCoroutines(Coroutine.Wait phase)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.Ready(phase)) c.Step();
			coroutines.RemoveAll(c => c.m_done);
		}

		// ---- messages by reflection ----

		internal sealed class ScriptInfo
		{
			public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;
		}
		static readonly Dictionary<Type, ScriptInfo> infos = new Dictionary<Type, ScriptInfo>();
		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

		internal static ScriptInfo Info(Type t)
		{
			ScriptInfo i;
			if (infos.TryGetValue(t, out i)) return i;
			MethodInfo M(string n) => Methods(t, n).FirstOrDefault(m => m.GetParameters().Length == 0);
			i = new ScriptInfo
			{
				Awake = M("Awake"), OnEnable = M("OnEnable"), Start = M("Start"), Update = M("Update"),
				LateUpdate = M("LateUpdate"), FixedUpdate = M("FixedUpdate"), OnGUI = M("OnGUI"),
				OnDisable = M("OnDisable"), OnDestroy = M("OnDestroy"), OnApplicationQuit = M("OnApplicationQuit")
			};
			infos[t] = i;
			return i;
		}

		// Methods of that name with at most one parameter, public or not, on the script's own classes (most derived first).
		internal static MethodInfo[] Methods(Type type, string name)
		{
			MethodInfo[] r;
			if (methodCache.TryGetValue((type, name), out r)) return r;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
					if (list.Any(o => o.GetParameters().Select(p => p.ParameterType).SequenceEqual(m.GetParameters().Select(p => p.ParameterType)))) continue;
					list.Add(m);
				}
			r = list.ToArray();
			methodCache[(type, name)] = r;
			return r;
		}

		// The method a message with this value goes to: a one-parameter method that takes the value, else one with none.
		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in Methods(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (none == null) none = m; continue; }
				Type pt = ps[0].ParameterType;
				bool fits = value == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(value);
				if (fits && one == null) one = m;
			}
			if (value != null) return one ?? none;
			return none ?? one ?? Methods(type, name).FirstOrDefault();
		}

		// SendMessage to one object: every script with a fitting method gets it. False if none had one.
		internal static bool Deliver(GameObject go, string name, object value)
		{
			if (go.m_destroyed || !go.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour b) || b.m_destroyed) continue;
				MethodInfo m = FindMethod(b.GetType(), name, value);
				if (m == null) continue;
				any = true;
				ParameterInfo[] ps = m.GetParameters();
				object arg = value;
				if (ps.Length == 1 && arg == null && ps[0].ParameterType.IsValueType) arg = Activator.CreateInstance(ps[0].ParameterType);
				Call(b, m, ps.Length == 0 ? null : new[] { arg });
			}
			return any;
		}

		// Calls a script method, logging what it throws; a method returning IEnumerator is started as a coroutine.
		internal static object Call(MonoBehaviour b, MethodInfo m, object[] args)
		{
			object r;
			try { r = m.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
			if (r is IEnumerator routine && typeof(IEnumerator).IsAssignableFrom(m.ReturnType) && !b.m_destroyed) b.StartCoroutine(routine);
			return r;
		}
	}
}

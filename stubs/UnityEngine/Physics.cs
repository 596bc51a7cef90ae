// Stand-in for the Unity engine: plain physics (box/sphere shapes, ray and overlap queries, rigidbody motion, contact messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider thisCollider;
		public Collider otherCollider;
	}

	// What one side of a contact is told: everything refers to the other side.
	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	// A collider is an oriented box (centre and size in local space, scaled by the transform) unless a subclass says sphere.
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		internal virtual bool IsSphere { get { return false; } }
		internal virtual Vector3 LocalCenter { get { return new Vector3(0, 0, 0); } }
		internal virtual Vector3 LocalSize { get { return new Vector3(1, 1, 1); } }
		internal virtual float LocalRadius { get { return 0.5f; } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		internal Vector3 WorldCenter { get { return PhysicsMath.LocalToWorld(transform, LocalCenter); } }

		internal float WorldRadius
		{
			get
			{
				Vector3 s = PhysicsMath.LossyScale(transform);
				return LocalRadius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		// Half extents of the box along its own axes, in world units.
		internal Vector3 WorldHalfSize
		{
			get
			{
				Vector3 s = PhysicsMath.LossyScale(transform), z = LocalSize;
				return new Vector3(Math.Abs(z.x * s.x) * 0.5f, Math.Abs(z.y * s.y) * 0.5f, Math.Abs(z.z * s.z) * 0.5f);
			}
		}

		public Bounds bounds
		{
			get
			{
				Vector3 c = WorldCenter;
				if (IsSphere)
				{
					float r = WorldRadius;
					return new Bounds(c, new Vector3(r * 2, r * 2, r * 2));
				}
				Vector3 h = WorldHalfSize;
				Quaternion q = transform.rotation;
				Vector3 ax = PhysicsMath.Rotate(q, new Vector3(1, 0, 0)), ay = PhysicsMath.Rotate(q, new Vector3(0, 1, 0)), az = PhysicsMath.Rotate(q, new Vector3(0, 0, 1));
				Vector3 e = new Vector3(
					Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
					Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
					Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
				return new Bounds(c, e * 2f);
			}
		}

		internal bool Live { get { return this != null && enabled && PhysicsMath.ActiveInHierarchy(gameObject); } }

		// Ray against this shape; t is the distance along the (unit) direction.
		internal bool Intersect(Vector3 origin, Vector3 dir, float maxDist, out float t, out Vector3 normal)
		{
			t = 0; normal = new Vector3(0, 0, 0);
			Vector3 c = WorldCenter;
			if (IsSphere)
			{
				float r = WorldRadius;
				Vector3 oc = origin - c;
				float b = PhysicsMath.Dot(oc, dir), cc = PhysicsMath.Dot(oc, oc) - r * r;
				if (cc <= 0) return false;  // origin inside: as in Unity, a ray does not hit a collider it starts in
				float disc = b * b - cc;
				if (disc < 0) return false;
				t = -b - (float)Math.Sqrt(disc);
				if (t < 0 || t > maxDist) return false;
				normal = PhysicsMath.Normalize(origin + dir * t - c);
				return true;
			}
			Quaternion q = transform.rotation, qi = PhysicsMath.Inverse(q);
			Vector3 o = PhysicsMath.Rotate(qi, origin - c), d = PhysicsMath.Rotate(qi, dir), h = WorldHalfSize;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = -1; float sign = 0;
			for (int i = 0; i < 3; i++)
			{
				float oi = PhysicsMath.Get(o, i), di = PhysicsMath.Get(d, i), hi = PhysicsMath.Get(h, i);
				if (Math.Abs(di) < 1e-8f)
				{
					if (oi < -hi || oi > hi) return false;
					continue;
				}
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				float s = -1;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1; }
				if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
				if (t2 < tMax) tMax = t2;
				if (tMin > tMax) return false;
			}
			if (tMax < 0) return false;
			if (tMin < 0) return false;  // origin inside the box: not hit, as in Unity
			if (tMin > maxDist) return false;
			t = tMin;
			Vector3 n = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
			normal = PhysicsMath.Rotate(q, n);
			return true;
		}

		// Nearest point of this shape to p (p itself when inside).
		internal Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 c = WorldCenter;
			if (IsSphere)
			{
				Vector3 d = p - c;
				float r = WorldRadius, m = d.magnitude;
				return m <= r ? p : c + d * (r / m);
			}
			Quaternion q = transform.rotation;
			Vector3 l = PhysicsMath.Rotate(PhysicsMath.Inverse(q), p - c), h = WorldHalfSize;
			l = new Vector3(Math.Max(-h.x, Math.Min(h.x, l.x)), Math.Max(-h.y, Math.Min(h.y, l.y)), Math.Max(-h.z, Math.Min(h.z, l.z)));
			return c + PhysicsMath.Rotate(q, l);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = new Vector3(0, 0, 0);
		public Vector3 size = new Vector3(1, 1, 1);
		internal override Vector3 LocalCenter { get { return center; } }
		internal override Vector3 LocalSize { get { return size; } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = new Vector3(0, 0, 0);
		public float radius = 0.5f;
		internal override bool IsSphere { get { return true; } }
		internal override Vector3 LocalCenter { get { return center; } }
		internal override float LocalRadius { get { return radius; } }
	}

	// Treated as its bounding box.
	public class CapsuleCollider : Collider
	{
		public Vector3 center = new Vector3(0, 0, 0);
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;
		internal override Vector3 LocalCenter { get { return center; } }
		internal override Vector3 LocalSize
		{
			get
			{
				float d = radius * 2, l = Math.Max(height, d);
				return new Vector3(direction == 0 ? l : d, direction == 1 ? l : d, direction == 2 ? l : d);
			}
		}
	}

	// Treated as the bounding box of its mesh (a unit box when it has none).
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;
		internal override Vector3 LocalCenter { get { return sharedMesh != null && sharedMesh.vertexCount > 0 ? sharedMesh.bounds.center : base.LocalCenter; } }
		internal override Vector3 LocalSize { get { return sharedMesh != null && sharedMesh.vertexCount > 0 ? sharedMesh.bounds.size : base.LocalSize; } }
	}

	public class Rigidbody : Component
	{
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool freezeRotation;
		/// <summary>
		/// Only stored: the step never rotates a body, so angularVelocity, angularDrag and
		/// freezeRotation have no effect in this stub. Unity turns bodies by their angular
		/// velocity.
		/// </summary>
		public Vector3 angularVelocity;
		Vector3 _velocity;
		internal Vector3 force, impulse;     // accumulated until the next step (acceleration-like and velocity-change-like)
		/// <summary>
		/// Only Sleep() sets this, and WakeUp, the velocity setter and AddForce clear it. Unlike
		/// Unity, a body that comes to rest never goes to sleep by itself.
		/// </summary>
		bool sleeping;

		public Vector3 velocity { get { return _velocity; } set { _velocity = value; sleeping = false; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: force += f * (1f / mass); break;
				case ForceMode.Acceleration: force += f; break;
				case ForceMode.Impulse: impulse += f * (1f / mass); break;
				case ForceMode.VelocityChange: impulse += f; break;
			}
			sleeping = false;
		}

		public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }

		public void Sleep() { sleeping = true; _velocity = new Vector3(0, 0, 0); angularVelocity = new Vector3(0, 0, 0); force = impulse = new Vector3(0, 0, 0); }
		public void WakeUp() { sleeping = false; }
		public bool IsSleeping() { return sleeping; }

		internal bool Moves { get { return !isKinematic && !sleeping; } }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		static List<Collider> LiveColliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.Live) list.Add(c);
			return list;
		}

		static bool InMask(Collider c, int layerMask) { return (layerMask & (1 << c.gameObject.layer)) != 0; }

		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, bool all)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			float len = direction.magnitude;
			if (len < 1e-12f) return hits;
			Vector3 dir = direction * (1f / len);
			foreach (Collider c in LiveColliders())
			{
				if (!InMask(c, layerMask)) continue;
				float t; Vector3 n;
				if (!c.Intersect(origin, dir, maxDistance, out t, out n)) continue;
				RaycastHit h = new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c };
				if (all || hits.Count == 0) hits.Add(h);
				else if (t < hits[0].distance) hits[0] = h;
			}
			return hits;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> h = Cast(origin, direction, maxDistance, layerMask, false);
			hitInfo = h.Count > 0 ? h[0] : default(RaycastHit);
			return h.Count > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit h;
			return Raycast(origin, direction, out h, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit h;
			return Raycast(ray.origin, ray.direction, out h, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, maxDistance, layerMask, true).ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			Vector3 d = end - start;
			return Raycast(start, d, out hitInfo, d.magnitude, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit h;
			return Linecast(start, end, out h, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in LiveColliders())
				if (InMask(c, layerMask) && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
					result.Add(c);
			return result.ToArray();
		}

		// ---- simulation ----

		struct Pair : IEquatable<Pair>
		{
			public Collider a, b;
			public bool Equals(Pair o) { return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a)); }
			public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(b); }
		}

		static Dictionary<Pair, bool> contacts = new Dictionary<Pair, bool>();   // value: trigger contact

		const float Skin = 0.01f;

		static bool Touching(Collider a, Collider b)
		{
			if (a.IsSphere && b.IsSphere)
			{
				float r = a.WorldRadius + b.WorldRadius + Skin;
				return (a.WorldCenter - b.WorldCenter).sqrMagnitude <= r * r;
			}
			if (a.IsSphere || b.IsSphere)
			{
				Collider s = a.IsSphere ? a : b, o = a.IsSphere ? b : a;
				Vector3 c = s.WorldCenter;
				float r = s.WorldRadius + Skin;
				return (o.ClosestPoint(c) - c).sqrMagnitude <= r * r;
			}
			// Two non-sphere shapes touch when their world axis-aligned bounds overlap, so a
			// rotated box counts as its enclosing box. Unity tests the oriented shapes themselves.
			return Overlap(a.bounds, b.bounds, Skin);
		}

		// One step's view of the live colliders: their rigidbodies and (before bodies move) their world bounds.
		class World
		{
			public List<Collider> cols;
			public Rigidbody[] rbs;
			public Bounds[] bounds;
		}

		static bool Overlap(Bounds a, Bounds b, float skin)
		{
			Vector3 d = a.center - b.center, e = a.extents + b.extents;
			return Math.Abs(d.x) <= e.x + skin && Math.Abs(d.y) <= e.y + skin && Math.Abs(d.z) <= e.z + skin;
		}

		// Solid for a body: a collider without a rigidbody or on a kinematic one (these do not move during the step).
		static bool SolidFor(World w, int i, Rigidbody body)
		{
			Collider c = w.cols[i];
			Rigidbody r = w.rbs[i];
			// A rigidbody that is neither kinematic nor this body's own is never solid, so two
			// dynamic bodies pass through each other in this stub. Unity pushes them apart and
			// shares the impact by mass.
			return !c.isTrigger && (r == null || (r != body && r.isKinematic));
		}

		// Moves the rigidbodies, keeps dynamic bodies out of solid colliders, then reports contacts.
		internal static void InternalStep(float dt)
		{
			World w = new World { cols = LiveColliders() };
			int n = w.cols.Count;
			w.rbs = new Rigidbody[n]; w.bounds = new Bounds[n];
			for (int i = 0; i < n; i++) { w.rbs[i] = w.cols[i].attachedRigidbody; w.bounds[i] = w.cols[i].bounds; }

			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
			{
				if (rb == null || !PhysicsMath.ActiveInHierarchy(rb.gameObject) || !rb.Moves) continue;
				Vector3 v = rb.velocity + rb.impulse + rb.force * dt;
				if (rb.useGravity) v += gravity * dt;
				v *= Math.Max(0f, 1f - rb.drag * dt);
				rb.force = rb.impulse = new Vector3(0, 0, 0);
				Vector3 from = rb.transform.position, step = v * dt;
				float dist = step.magnitude;
				if (dist > 1e-7f)
				{
					// Sweep the body's centre so fast bodies stop at the first solid collider on their way.
					Vector3 dir = step * (1f / dist);
					Bounds path = new Bounds(from + step * 0.5f, new Vector3(Math.Abs(step.x), Math.Abs(step.y), Math.Abs(step.z)));
					float best = dist; Vector3 bestN = new Vector3(0, 0, 0); bool blocked = false;
					for (int i = 0; i < n; i++)
					{
						if (!SolidFor(w, i, rb) || !Overlap(path, w.bounds[i], Skin)) continue;
						float t; Vector3 nrm;
						if (w.cols[i].Intersect(from, dir, best, out t, out nrm) && t > 0 && t <= best) { best = t; bestN = nrm; blocked = true; }
					}
					if (blocked)
					{
						step = dir * best;
						float into = PhysicsMath.Dot(v, bestN);
						if (into < 0) v -= bestN * into;
					}
					rb.transform.position = from + step;
				}
				rb.velocity = v;
				PushOut(rb, w);
			}
			Report(w.cols);
		}

		// A dynamic body's solid colliders are moved out of overlapping solid colliders along the shallowest axis.
		static void PushOut(Rigidbody rb, World w)
		{
			for (int m = 0; m < w.cols.Count; m++)
			{
				Collider mine = w.cols[m];
				if (mine.isTrigger || w.rbs[m] != rb) continue;
				for (int i = 0; i < w.cols.Count; i++)
				{
					if (!SolidFor(w, i, rb)) continue;
					// Both sides are taken as world axis-aligned bounds, whether sphere or rotated
					// box, and separated along a world axis. Unity separates the actual shapes.
					Bounds a = mine.bounds, b = w.bounds[i];
					Vector3 d = a.center - b.center, e = a.extents + b.extents;
					float px = e.x - Math.Abs(d.x), py = e.y - Math.Abs(d.y), pz = e.z - Math.Abs(d.z);
					if (px <= 0 || py <= 0 || pz <= 0) continue;
					Vector3 nrm;
					float p;
					if (py <= px && py <= pz) { nrm = new Vector3(0, d.y >= 0 ? 1 : -1, 0); p = py; }
					else if (px <= pz) { nrm = new Vector3(d.x >= 0 ? 1 : -1, 0, 0); p = px; }
					else { nrm = new Vector3(0, 0, d.z >= 0 ? 1 : -1); p = pz; }
					rb.transform.position = rb.transform.position + nrm * p;
					Vector3 v = rb.velocity;
					float into = PhysicsMath.Dot(v, nrm);
					if (into < 0) rb.velocity = v - nrm * into;
				}
			}
		}

		static void Report(List<Collider> live)
		{
			int n = live.Count;
			Rigidbody[] rbs = new Rigidbody[n];
			Bounds[] bounds = new Bounds[n];
			for (int i = 0; i < n; i++) { rbs[i] = live[i].attachedRigidbody; bounds[i] = live[i].bounds; }
			Dictionary<Pair, bool> now = new Dictionary<Pair, bool>();
			for (int i = 0; i < n; i++)
			{
				if (rbs[i] == null) continue;
				for (int j = 0; j < n; j++)
				{
					if (j == i || (rbs[j] != null && j < i) || rbs[j] == rbs[i]) continue;
					Collider a = live[i], b = live[j];
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && rbs[i].isKinematic && (rbs[j] == null || rbs[j].isKinematic)) continue;
					if (!Overlap(bounds[i], bounds[j], Skin) || !Touching(a, b)) continue;
					now[new Pair { a = a, b = b }] = trigger;
				}
			}
			foreach (KeyValuePair<Pair, bool> kv in now)
				Send(kv.Key, kv.Value, contacts.ContainsKey(kv.Key) ? "Stay" : "Enter");
			foreach (KeyValuePair<Pair, bool> kv in contacts)
				if (!now.ContainsKey(kv.Key) && kv.Key.a != null && kv.Key.b != null)
					Send(kv.Key, kv.Value, "Exit");
			contacts = now;
		}

		static void Send(Pair p, bool trigger, string phase)
		{
			if (trigger)
			{
				Tell(p.a, "OnTrigger" + phase, p.b);
				Tell(p.b, "OnTrigger" + phase, p.a);
			}
			else
			{
				Tell(p.a, "OnCollision" + phase, MakeCollision(p.a, p.b));
				Tell(p.b, "OnCollision" + phase, MakeCollision(p.b, p.a));
			}
		}

		static Collision MakeCollision(Collider self, Collider other)
		{
			if (self == null || other == null) return null;
			// This gives a single contact point: the nearest point of the other shape to this
			// collider's centre. Unity can report several contacts for one collision.
			Vector3 point = other.ClosestPoint(self.WorldCenter);
			Vector3 n = PhysicsMath.Normalize(self.WorldCenter - point);
			Rigidbody rs = self.attachedRigidbody, ro = other.attachedRigidbody;
			Vector3 vs = rs != null ? rs.velocity : new Vector3(0, 0, 0), vo = ro != null ? ro.velocity : new Vector3(0, 0, 0);
			return new Collision
			{
				collider = other, rigidbody = ro, relativeVelocity = vs - vo,
				contacts = new[] { new ContactPoint { point = point, normal = n, thisCollider = self, otherCollider = other } }
			};
		}

		// The message goes to the collider's object and, when different, to its rigidbody's object.
		static void Tell(Collider self, string message, object arg)
		{
			if (self == null || arg == null) return;
			GameObject go = self.gameObject;
			Rigidbody rb = self.attachedRigidbody;
			GameObject rbGo = rb != null ? rb.gameObject : null;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (rbGo != null && rbGo != go)
				rbGo.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		internal static void InternalReset() { contacts.Clear(); }
	}

	// Small vector helpers kept here so the physics needs only the plain fields of the core value types.
	internal static class PhysicsMath
	{
		internal static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		internal static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
		internal static Vector3 Normalize(Vector3 v)
		{
			float m = (float)Math.Sqrt(Dot(v, v));
			return m > 1e-8f ? new Vector3(v.x / m, v.y / m, v.z / m) : new Vector3(0, 1, 0);
		}
		internal static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
		internal static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			// v' = v + 2w(u x v) + 2u x (u x v), u = (x, y, z)
			float ux = q.x, uy = q.y, uz = q.z, w = q.w;
			float cx = uy * v.z - uz * v.y, cy = uz * v.x - ux * v.z, cz = ux * v.y - uy * v.x;
			float ccx = uy * cz - uz * cy, ccy = uz * cx - ux * cz, ccz = ux * cy - uy * cx;
			return new Vector3(v.x + 2 * (w * cx + ccx), v.y + 2 * (w * cy + ccy), v.z + 2 * (w * cz + ccz));
		}
		internal static Vector3 LossyScale(Transform t)
		{
			Vector3 s = new Vector3(1, 1, 1);
			for (; t != null; t = t.parent) { Vector3 l = t.localScale; s = new Vector3(s.x * l.x, s.y * l.y, s.z * l.z); }
			return s;
		}
		internal static bool ActiveInHierarchy(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
				if (!t.gameObject.activeSelf) return false;
			return true;
		}
		internal static Vector3 LocalToWorld(Transform t, Vector3 local)
		{
			Vector3 s = LossyScale(t);
			return t.position + Rotate(t.rotation, new Vector3(local.x * s.x, local.y * s.y, local.z * s.z));
		}
	}
}

// Stand-in for the Unity engine: cameras with perspective and orthographic projection for screen/world conversions.
using System;

namespace UnityEngine
{
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	// The camera looks along its transform's forward (+z); screen pixels have the origin at the bottom left.
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

		public float aspect { get { Rect p = pixelRect; return p.height > 0 ? p.width / p.height : 1f; } }

		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }

		// The enabled, active camera tagged MainCamera; else the first enabled one.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
				{
					if (c == null || !c.enabled || !PhysicsMath.ActiveInHierarchy(c.gameObject)) continue;
					if (c.CompareTag("MainCamera")) return c;
					if (first == null) first = c;
				}
				return first;
			}
		}

		// Screen pixel -> point in camera space at distance z along the view direction.
		Vector3 CameraSpace(float sx, float sy, float z)
		{
			Rect p = pixelRect;
			float nx = p.width > 0 ? (sx - p.x) / p.width * 2f - 1f : 0f;
			float ny = p.height > 0 ? (sy - p.y) / p.height * 2f - 1f : 0f;
			if (orthographic)
				return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
			float t = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
			return new Vector3(nx * t * aspect * z, ny * t * z, z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Transform tr = transform;
			Quaternion q = tr.rotation;
			Vector3 near = tr.position + PhysicsMath.Rotate(q, CameraSpace(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? PhysicsMath.Rotate(q, new Vector3(0, 0, 1))
				: PhysicsMath.Normalize(PhysicsMath.Rotate(q, CameraSpace(position.x, position.y, 1f)));
			return new Ray(near, dir);
		}

		// z of the result is the distance in front of the camera along its view direction.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = PhysicsMath.Rotate(PhysicsMath.Inverse(transform.rotation), position - transform.position);
			Rect p = pixelRect;
			float nx, ny;
			if (orthographic)
			{
				nx = l.x / (orthographicSize * aspect);
				ny = l.y / orthographicSize;
			}
			else
			{
				float t = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
				float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
				nx = l.x / (z * t * aspect);
				ny = l.y / (z * t);
			}
			return new Vector3(p.x + (nx + 1f) * 0.5f * p.width, p.y + (ny + 1f) * 0.5f * p.height, l.z);
		}
	}
}

// Stand-in for the Unity engine: renderers, materials, textures, meshes, text meshes, lights; plain state, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum LightShadows { None, Hard, Soft }

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public Vector2 mainTextureScale = new Vector2(1, 1);

		public Material() { }
		public Material(Material source)
		{
			name = source.name;
			foreach (KeyValuePair<string, Color> kv in source.colors) colors[kv.Key] = kv.Value;
			foreach (KeyValuePair<string, Texture> kv in source.textures) textures[kv.Key] = kv.Value;
			mainTextureScale = source.mainTextureScale;
		}

		// A colour never set reads as white.
		public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture
		{
			get { Texture t; return textures.TryGetValue("_MainTex", out t) ? t : null; }
			set { textures["_MainTex"] = value; }
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		public Material sharedMaterial;

		// Each renderer gets its own copy of its material on first use of .material, as in the engine; kept outside the
		// component so a cloned renderer makes its own copy too.
		static readonly ConditionalWeakTable<Renderer, Material> instances = new ConditionalWeakTable<Renderer, Material>();

		public Material material
		{
			get
			{
				Material m;
				if (instances.TryGetValue(this, out m) && ReferenceEquals(m, sharedMaterial)) return m;
				m = sharedMaterial != null ? new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" } : new Material();
				sharedMaterial = m;
				instances.AddOrUpdate(this, m);
				return m;
			}
			set { sharedMaterial = value; instances.Remove(this); }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];
		public Color startColor = Color.white, endColor = Color.white;

		public void SetVertexCount(int count) { Array.Resize(ref positions, Math.Max(0, count)); }
		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			positions[index] = position;
		}
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class TrailRenderer : Renderer { }

	public class Texture : Object
	{
		protected int w = 2, h = 2;
		public virtual int width { get { return w; } }
		public virtual int height { get { return h; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		protected internal Texture() { }
	}

	// Pixels are kept as colours, row 0 at the bottom.
	public class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format = TextureFormat.RGBA32;

		internal Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The mipmap argument is ignored and the stub keeps a single pixel level, where Unity
		/// would build a mip chain.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = Math.Max(1, width); h = Math.Max(1, height);
			this.format = format;
			pixels = new Color[w * h];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
		}

		public Color GetPixel(int x, int y)
		{
			// Out-of-range coordinates are always clamped here, whatever wrapMode says. Unity
			// repeats them instead when wrapMode is Repeat.
			x = Math.Max(0, Math.Min(w - 1, x)); y = Math.Max(0, Math.Min(h - 1, y));
			return pixels[y * w + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= w || y >= h) return;
			pixels[y * w + x] = color;
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		/// <summary>
		/// Does nothing in this stub, since reads come straight from the pixel array. Unity sends
		/// pixel changes to the GPU only when Apply is called.
		/// </summary>
		public void Apply(bool updateMipmaps = true) { }

		// Nothing is rendered, so the screen reads as black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		// PNG or JPEG bytes; the texture takes the image's size. False (texture unchanged) when the data is no image.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			if (img == null) return false;
			w = img.Width; h = img.Height;
			pixels = new Color[w * h];
			byte[] d = img.Data;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int s = ((h - 1 - y) * w + x) * 4;   // image rows run top to bottom
					pixels[y * w + x] = new Color(d[s] / 255f, d[s + 1] / 255f, d[s + 2] / 255f, d[s + 3] / 255f);
				}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			byte[] d = new byte[w * h * 4];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color c = pixels[y * w + x];
					int o = ((h - 1 - y) * w + x) * 4;
					d[o] = ToByte(c.r); d[o + 1] = ToByte(c.g); d[o + 2] = ToByte(c.b); d[o + 3] = ToByte(c.a);
				}
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(d, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		static byte ToByte(float v) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f); }

		// What a failed image download leaves in the texture: a small magenta square.
		internal void SetErrorImage()
		{
			w = h = 8;
			pixels = new Color[64];
			for (int i = 0; i < 64; i++) pixels[i] = new Color(1f, 0f, 1f, 1f);
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		int[] _triangles = new int[0];

		public Mesh() { }

		internal Mesh Copy()
		{
			return new Mesh { name = name, _vertices = (Vector3[])_vertices.Clone(), _uv = (Vector2[])_uv.Clone(), _triangles = (int[])_triangles.Clone() };
		}

		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
		public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = value != null ? (int[])value.Clone() : new int[0]; } }
		public int vertexCount { get { return _vertices.Length; } }

		public Bounds bounds
		{
			get
			{
				if (_vertices.Length == 0) return new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
				Vector3 min = _vertices[0], max = _vertices[0];
				foreach (Vector3 v in _vertices)
				{
					min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
					max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		// Appends every given mesh, its vertices moved by its matrix, into this one.
		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> verts = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> tris = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null) continue;
				int start = verts.Count;
				Matrix4x4 m = ci.transform;
				foreach (Vector3 v in ci.mesh._vertices)
					verts.Add(new Vector3(
						m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03,
						m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13,
						m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23));
				for (int i = 0; i < ci.mesh._vertices.Length; i++)
					uvs.Add(i < ci.mesh._uv.Length ? ci.mesh._uv[i] : new Vector2(0, 0));
				foreach (int t in ci.mesh._triangles) tris.Add(start + t);
			}
			_vertices = verts.ToArray(); _uv = uvs.ToArray(); _triangles = tris.ToArray();
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		// As with materials, .mesh gives this filter its own copy on first use.
		static readonly ConditionalWeakTable<MeshFilter, Mesh> instances = new ConditionalWeakTable<MeshFilter, Mesh>();

		public Mesh mesh
		{
			get
			{
				Mesh m;
				if (instances.TryGetValue(this, out m) && ReferenceEquals(m, sharedMesh)) return m;
				m = sharedMesh != null ? sharedMesh.Copy() : new Mesh();
				sharedMesh = m;
				instances.AddOrUpdate(this, m);
				return m;
			}
			set
			{
				sharedMesh = value;
				if (value != null) instances.AddOrUpdate(this, value); else instances.Remove(this);
			}
		}
	}

	public class Font : Object
	{
		public Material material = new Material();
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public Color color = Color.white;
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public float range = 10f;
		public Color color = Color.white;
		public int cullingMask = -1;
		public LightShadows shadows = LightShadows.None;
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}
}

// Stand-in for the Unity engine (namespace UnityEngine): meshes, materials, textures, cameras and
// renderers. They hold their data; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's rendering types as plain data holders: meshes keep their arrays and index
	/// lists, materials keep named values in a dictionary, and textures keep a real pixel array
	/// that can be packed or written out as PNG. Most drawing and GPU calls return without effect.
	/// </summary>
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 size { get { return extents * 2; } set { extents = value * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public void Encapsulate(Vector3 p)
		{
			Vector3 lo = Vector3.Min(min, p), hi = Vector3.Max(max, p);
			center = (lo + hi) * 0.5f;
			extents = (hi - lo) * 0.5f;
		}

		public bool Contains(Vector3 p)
		{
			return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
		}
	}

	public enum MeshTopology
	{
		Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5
	}

	/// <summary>
	/// Vertex data and index lists (sub-meshes).
	/// </summary>
	public sealed class Mesh : Object
	{
		private List<int[]> _indices = new List<int[]> { new int[0] };

		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv1 { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Bounds bounds { get; set; }
		public int vertexCount { get { return vertices.Length; } }

		public int subMeshCount
		{
			get { return _indices.Count; }
			set { while (_indices.Count < value) _indices.Add(new int[0]); if (_indices.Count > value) _indices.RemoveRange(value, _indices.Count - value); }
		}

		public int[] triangles { get { return _indices.SelectMany(i => i).ToArray(); } set { _indices = new List<int[]> { value }; } }

		public int[] GetTriangles(int submesh) { return _indices[submesh]; }
		public void SetTriangles(int[] triangles, int submesh) { subMeshCount = Math.Max(subMeshCount, submesh + 1); _indices[submesh] = triangles; }
		public int[] GetIndices(int submesh) { return _indices[submesh]; }

		/// <summary>
		/// The topology argument is ignored and the indices are stored like triangles. Unity
		/// records the topology for each sub-mesh.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			SetTriangles(indices, submesh);
		}

		public void Clear()
		{
			vertices = new Vector3[0];
			normals = new Vector3[0];
			tangents = new Vector4[0];
			uv = uv1 = uv2 = new Vector2[0];
			colors = new Color[0];
			colors32 = new Color32[0];
			_indices = new List<int[]> { new int[0] };
		}

		public void RecalculateBounds()
		{
			if (vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices)
				b.Encapsulate(v);
			bounds = b;
		}

		/// <summary>
		/// Every normal is set to up, whatever the triangles are. Unity computes normals from the
		/// faces.
		/// </summary>
		public void RecalculateNormals() { normals = vertices.Select(v => Vector3.up).ToArray(); }

		public void Optimize() { }

		internal override Object CloneAsset()
		{
			var copy = (Mesh)base.CloneAsset();
			copy._indices = _indices.Select(i => (int[])i.Clone()).ToList();
			return copy;
		}
	}

	public class MeshFilter : Component
	{
		private Mesh _mesh;

		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get { return _mesh ?? (_mesh = sharedMesh == null ? (sharedMesh = new Mesh()) : (sharedMesh = Object.Instantiate(sharedMesh))); }
			set { _mesh = value; sharedMesh = value; }
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader with that name. Unity returns null when no shader has that
		/// name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	/// <summary>
	/// A shader and a bag of named properties.
	/// </summary>
	public class Material : Object
	{
		private Dictionary<string, object> _properties = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			_properties = new Dictionary<string, object>(source._properties);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		private T Get<T>(string name, T fallback) { object v; return _properties.TryGetValue(name, out v) && v is T ? (T)v : fallback; }

		public bool HasProperty(string name) { return _properties.ContainsKey(name); }
		public void SetFloat(string name, float value) { _properties[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetColor(string name, Color value) { _properties[name] = value; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetVector(string name, Vector4 value) { _properties[name] = value; }
		public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
		public void SetTexture(string name, Texture value) { _properties[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTextureScale(string name, Vector2 value) { _properties[name + "_ST_scale"] = value; }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST_scale", Vector2.one); }
		public void SetTextureOffset(string name, Vector2 value) { _properties[name + "_ST_offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST_offset", Vector2.zero); }
		public void SetMatrix(string name, Matrix4x4 value) { _properties[name] = value; }

		internal override Object CloneAsset()
		{
			var copy = (Material)base.CloneAsset();
			copy._properties = new Dictionary<string, object>(_properties);
			return copy;
		}
	}

	public enum FilterMode
	{
		Point, Bilinear, Trilinear
	}

	public enum TextureWrapMode
	{
		Repeat, Clamp
	}

	public enum TextureFormat
	{
		Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0, Depth = 1, Default = 7
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
		public float mipMapBias { get; set; }
	}

	/// <summary>
	/// A texture with real pixels (blank placeholders start white).
	/// </summary>
	public class Texture2D : Texture
	{
		private Color[] _pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			_pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
		}

		public TextureFormat format { get; private set; }

		public Color GetPixel(int x, int y) { return _pixels[Clamp(y, height) * width + Clamp(x, width)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
		public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
		public Color32[] GetPixels32() { return _pixels.Select(c => (Color32)c).ToArray(); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length)); }
		public void SetPixels32(Color32[] colors) { SetPixels(colors.Select(c => (Color)c).ToArray()); }

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					result[j * blockWidth + i] = GetPixel(x + i, y + j);
			return result;
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		public void Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			_pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
		}

		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		/// <summary>
		/// Copies the active render texture (blank here) into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		/// <summary>
		/// Packs the textures side by side in rows into this texture; gives each one's rectangle
		/// in texture coordinates.
		/// </summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048)
		{
			int rowWidth = 0, rowHeight = 0, x = 0, y = 0;
			var places = new List<KeyValuePair<int, int>>();
			foreach (Texture2D t in textures)
			{
				if (x > 0 && x + t.width > maximumAtlasSize)
				{
					y += rowHeight + padding;
					x = 0;
					rowHeight = 0;
				}
				places.Add(new KeyValuePair<int, int>(x, y));
				x += t.width + padding;
				rowWidth = Math.Max(rowWidth, x);
				rowHeight = Math.Max(rowHeight, t.height);
			}
			Resize(Math.Max(1, rowWidth), Math.Max(1, y + rowHeight));
			var rects = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				Texture2D t = textures[i];
				SetPixels(places[i].Key, places[i].Value, t.width, t.height, t.GetPixels());
				rects[i] = new Rect(places[i].Key / (float)width, places[i].Value / (float)height, t.width / (float)width, t.height / (float)height);
			}
			return rects;
		}

		/// <summary>
		/// A real PNG of the pixels (8-bit RGBA).
		/// </summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = GetPixel(x, y);
					raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new MemoryStream();
			WriteInt(header, width);
			WriteInt(header, height);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			WriteChunk(png, "IHDR", header.ToArray());
			var compressed = new MemoryStream();
			using (var z = new ZLibStream(compressed, CompressionLevel.Fastest, true))
				raw.WriteTo(z);
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			WriteInt(s, data.Length);
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(typeBytes, 0, 4);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in typeBytes.Concat(data))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			WriteInt(s, (int)~crc);
		}

		private static void WriteInt(Stream s, int v)
		{
			s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
		}

		private static int Clamp(int v, int size) { return Math.Max(0, Math.Min(size - 1, v)); }

		internal override Object CloneAsset()
		{
			var copy = (Texture2D)base.CloneAsset();
			copy._pixels = (Color[])_pixels.Clone();
			return copy;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }

		public static RenderTexture active { get; set; }
		public bool isPowerOfTwo { get; set; }
		public bool useMipMap { get; set; }
		public bool Create() { return true; }
		public void Release() { }
		public bool IsCreated() { return true; }
	}

	public class Renderer : Component
	{
		private Material[] _materials = new Material[0];
		private bool _copied;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		/// <summary>
		/// True whenever the renderer is enabled and its object is active. Unity's isVisible
		/// depends on whether any camera sees the renderer.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public Bounds bounds { get; set; }

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set { _materials = new[] { value }; _copied = false; }
		}

		public Material[] sharedMaterials { get { return _materials; } set { _materials = value; _copied = false; } }

		/// <summary>
		/// The renderer's own copies of its materials, made on first use.
		/// </summary>
		public Material[] materials
		{
			get
			{
				if (!_copied)
				{
					_materials = _materials.Select(m => m == null ? null : new Material(m)).ToArray();
					_copied = true;
				}
				return _materials;
			}
			set { _materials = value; _copied = true; }
		}

		public Material material
		{
			get { return materials.Length > 0 ? materials[0] : null; }
			set { materials = new[] { value }; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] _positions = new Vector3[0];

		public bool useWorldSpace { get; set; } = true;
		public void SetVertexCount(int count) { Array.Resize(ref _positions, count); }
		public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
		public Vector3 GetPosition(int index) { return _positions[index]; }
		public int positionCount { get { return _positions.Length; } }
		/// <summary>
		/// Both calls ignore their arguments, so line widths and colours are not kept. Unity stores
		/// them on the line.
		/// </summary>
		public void SetWidth(float start, float end) { }
		public void SetColors(Color start, Color end) { }
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; }
		public float startWidth { get; set; }
		public float endWidth { get; set; }
		public bool autodestruct { get; set; }
	}

	public class Projector : Behaviour
	{
		public Material material { get; set; }
		public float orthographicSize { get; set; }
		public bool orthographic { get; set; }
		public float nearClipPlane { get; set; }
		public float farClipPlane { get; set; }
		public float fieldOfView { get; set; }
		public float aspectRatio { get; set; }
		public int ignoreLayers { get; set; }
	}

	public enum CameraClearFlags
	{
		Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4
	}

	/// <summary>
	/// A camera's view maths: perspective or orthographic, over the screen.
	/// </summary>
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
				return go == null ? null : go.GetComponent<Camera>();
			}
		}

		public float fieldOfView { get; set; } = 60;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000;
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; }
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		/// <summary>
		/// Uses the full target or screen size and ignores rect. In Unity, pixelWidth and
		/// pixelHeight are scaled by the camera's viewport rect.
		/// </summary>
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect { get { return new Rect(0, 0, pixelWidth, pixelHeight); } }
		public float aspect { get { return pixelWidth / (float)pixelHeight; } }

		public void Render() { }

		public Vector3 WorldToViewportPoint(Vector3 world)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			if (orthographic)
				return new Vector3(local.x / (orthographicSize * aspect * 2) + 0.5f, local.y / (orthographicSize * 2) + 0.5f, local.z);
			float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
			if (Math.Abs(h) < 1e-6f)
				h = 1e-6f;
			return new Vector3(local.x / (h * aspect * 2) + 0.5f, local.y / (h * 2) + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 world)
		{
			Vector3 v = WorldToViewportPoint(world);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 viewport)
		{
			Ray ray = ViewportPointToRay(viewport);
			return orthographic ? ray.origin + ray.direction * viewport.z : ray.GetPoint(viewport.z / Math.Max(1e-6f, Vector3.Dot(ray.direction, transform.forward)));
		}

		public Vector3 ScreenToWorldPoint(Vector3 screen) { return ViewportToWorldPoint(ScreenToViewportPoint(screen)); }
		public Vector3 ScreenToViewportPoint(Vector3 screen) { return new Vector3(screen.x / pixelWidth, screen.y / pixelHeight, screen.z); }
		public Ray ScreenPointToRay(Vector3 screen) { return ViewportPointToRay(ScreenToViewportPoint(screen)); }

		/// <summary>
		/// The ray from the camera through the viewport point (0..1 on both axes).
		/// </summary>
		public Ray ViewportPointToRay(Vector3 viewport)
		{
			float dx = (viewport.x - 0.5f) * 2, dy = (viewport.y - 0.5f) * 2;
			if (orthographic)
			{
				Vector3 origin = transform.position + transform.right * (dx * orthographicSize * aspect) + transform.up * (dy * orthographicSize);
				return new Ray(origin, transform.forward);
			}
			float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 dir = transform.forward + transform.right * (dx * h * aspect) + transform.up * (dy * h);
			return new Ray(transform.position, dir);
		}
	}

	public enum LightType
	{
		Spot, Directional, Point
	}

	public enum LightShadows
	{
		None, Hard, Soft
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; }
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1;
		public float range { get; set; } = 10;
		public LightShadows shadows { get; set; }
	}

	public struct LayerMask
	{
		public int value;

		/// <summary>
		/// An unknown name gives a layer from 8 to 31 built from the name's hash. Unity returns -1
		/// for a name that is not defined.
		/// </summary>
		public static int NameToLayer(string name)
		{
			string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
			int index = Array.IndexOf(builtIn, name);
			return index >= 0 ? index : 8 + Math.Abs(name.GetHashCode() % 24);
		}

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
	}

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows) { }
		public static void Blit(Texture source, RenderTexture dest) { }
	}

	public class MaterialPropertyBlock
	{
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public enum AnisotropicFiltering
	{
		Disable, Enable, ForceEnable
	}

	public static class QualitySettings
	{
		public static AnisotropicFiltering anisotropicFiltering { get; set; }
		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; }
		public static int masterTextureLimit { get; set; }
		public static float shadowDistance { get; set; }
		public static int pixelLightCount { get; set; }
		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static int GetQualityLevel() { return _level; }
		public static void SetQualityLevel(int index) { _level = index; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = index; }
		private static int _level = 3;
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
	}

	public static class Profiler
	{
		/// <summary>
		/// Always 0 in this stub. Unity reports the object's memory use.
		/// </summary>
		public static int GetRuntimeMemorySize(Object o) { return 0; }
		public static uint GetMonoUsedSize() { return (uint)GC.GetTotalMemory(false); }
		public static uint GetMonoHeapSize() { return (uint)GC.GetTotalMemory(false); }
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}

// Stand-in for Unity 4's rendering, so that the game's scripts run here: nothing is drawn; cameras,
// renderers, materials, shaders, meshes and textures keep the state the scripts set, for tests to read.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2 }
	public enum TransparencySortMode { Default, Perspective, Orthographic }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = Color.black;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		public TransparencySortMode transparencySortMode;
		public bool useOcclusionCulling = true, hdr;
		public Rect rect = new Rect(0, 0, 1, 1);
		float aspectField = -1;

		public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
		public static Camera[] allCameras { get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }

		public float aspect { get { return aspectField > 0 ? aspectField : (float)pixelWidth / pixelHeight; } set { aspectField = value; } }
		public void ResetAspect() { aspectField = -1; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height); } }

		public void CopyFrom(Camera other)
		{
			orthographicSize = other.orthographicSize;
			depth = other.depth; cullingMask = other.cullingMask; backgroundColor = other.backgroundColor;
			clearFlags = other.clearFlags; targetTexture = other.targetTexture; renderingPath = other.renderingPath;
			rect = other.rect; aspectField = other.aspectField;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		// Viewport (0..1) to world and back, for the orthographic cameras of the game.
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3(l.x / (2 * orthographicSize * aspect) + 0.5f, l.y / (2 * orthographicSize) + 0.5f, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 l = new Vector3((v.x - 0.5f) * 2 * orthographicSize * aspect, (v.y - 0.5f) * 2 * orthographicSize, v.z);
			return transform.position + transform.rotation * l;
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z)); }
		public Ray ScreenPointToRay(Vector3 s) { Vector3 p = ScreenToWorldPoint(s); return new Ray(p, transform.forward); }

		// Renders into targetTexture: the camera's scripts get OnPreRender, then its image effects run.
		public void Render() { RenderFrame(); }

		internal void RenderFrame()
		{
			List<MonoBehaviour> scripts = gameObject.GetComponents<MonoBehaviour>().Where(m => m.enabled && m.started).ToList();
			foreach (MonoBehaviour mb in scripts) mb.SendMessageNow("OnPreRender");
			List<MonoBehaviour> effects = scripts.Where(m => m.HasMessage("OnRenderImage")).ToList();
			RenderTexture source = new RenderTexture(pixelWidth, pixelHeight, 24);
			for (int i = 0; i < effects.Count; i++)
			{
				RenderTexture destination = i == effects.Count - 1 ? targetTexture : new RenderTexture(pixelWidth, pixelHeight, 24);
				effects[i].SendMessageNow("OnRenderImage", source, destination);
				source = destination;
			}
			foreach (MonoBehaviour mb in scripts) mb.SendMessageNow("OnPostRender");
		}
	}

	public class Renderer : Component
	{
		internal bool enabledField = true;
		public bool enabled { get { return enabledField; } set { enabledField = value; } }
		public Material sharedMaterial;
		/// <summary>
		/// The getter returns the shared material itself, creating and keeping a new one only when
		/// none is set; Unity instead hands back a copy owned by this renderer.
		/// </summary>
		public Material material { get { return sharedMaterial ?? (sharedMaterial = new Material()); } set { sharedMaterial = value; } }
		public string sortingLayerName = "Default";
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public sealed class MeshRenderer : Renderer { }
	public sealed class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// The getter returns sharedMesh itself, unlike Unity, which gives this filter its own copy
		/// of the mesh on first read.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0], uv1 = new Vector2[0], uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		public int vertexCount { get { return vertices.Length; } }
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; triangles = new int[0]; uv = uv1 = uv2 = new Vector2[0]; colors = new Color[0]; }
		/// <summary>
		/// Leaves normals as they are in this stub, unlike Unity, which recomputes them from the
		/// vertices and triangles.
		/// </summary>
		public void RecalculateNormals() { }
		public void Optimize() { }
	}

	public sealed class Shader : Object
	{
		public bool isSupported = true;
		// Shaders that the host's graphics card does not support (the host sets them, as a card would).
		public static readonly HashSet<string> unsupported = new HashSet<string>();
		/// <summary>
		/// Always returns a new shader, even for a name no shader has, where Unity returns null;
		/// only names in unsupported come out with isSupported false.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name, isSupported = !unsupported.Contains(name) }; }
	}

	public class Material : Object
	{
		internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
		}
		public Material() : this((Shader)null) { }

		T Get<T>(string name) { object v; return properties.TryGetValue(name, out v) && v is T ? (T)v : default(T); }
		public void SetFloat(string name, float value) { properties[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetVector(string name, Vector4 value) { properties[name] = value; }
		public Vector4 GetVector(string name) { return Get<Vector4>(name); }
		public void SetColor(string name, Color value) { properties[name] = value; }
		public Color GetColor(string name) { return Get<Color>(name); }
		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name); }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetTextureOffset(string name, Vector2 value) { properties[name + "_Offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get<Vector2>(name + "_Offset"); }
		public void SetTextureScale(string name, Vector2 value) { properties[name + "_Scale"] = value; }
		public Vector2 GetTextureScale(string name) { return Get<Vector2>(name + "_Scale"); }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		/// <summary>
		/// Returns an empty string whatever tag is asked, unlike Unity, which reads the tag from
		/// the material's shader.
		/// </summary>
		public string GetTag(string tag, bool searchFallbacks) { return ""; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public sealed class RenderTexture : Texture
	{
		public int depth;
		public RenderTextureFormat format;
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary does nothing, whereas Unity reuses
		/// released temporary textures from a pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) { return new RenderTexture(width, height, depth, format); }
		public static void ReleaseTemporary(RenderTexture texture) { }
	}

	public sealed class MovieTexture : Texture
	{
		public bool isPlaying { get; private set; }
		public float duration;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public sealed class Sprite : Object { }

	public static class Graphics
	{
		// What the last Blit drew, with which material: nothing is drawn, tests read this.
		public static Material lastBlitMaterial { get; private set; }
		public static int lastBlitPass { get; private set; }
		public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null, -1); }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest, mat, -1); }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { lastBlitMaterial = mat; lastBlitPass = pass; }
	}

	public sealed class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}

	public sealed class ParticleEmitter : Component
	{
		public bool emit = true;
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		// The lines drawn in the scene view's last repaint, each with its colour.
		public static readonly List<(Vector3 from, Vector3 to, Color color)> lines = new List<(Vector3 from, Vector3 to, Color color)>();
		public static void DrawLine(Vector3 from, Vector3 to) { lines.Add((from, to, color)); }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect area) { }
		public static void EndArea() { }
		internal static string pressed;	// the button the host presses while an inspector is drawn
		public static bool Button(string text) { return text == pressed; }
	}
}

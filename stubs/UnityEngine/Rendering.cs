// Part of the stand-in for the Unity engine: textures, materials, shaders, cameras, renderers, fonts (plain value holders; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// ReadPixels and Apply do nothing here; in Unity they copy pixels from the active render
		/// target and upload them.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }

		// Takes the size from a PNG header; the pixels stay blank.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
			return true;
		}
		/// <summary>
		/// Gives an empty array, unlike Unity, which returns the texture encoded as PNG bytes.
		/// </summary>
		public byte[] EncodeToPNG() { return new byte[0]; }
		public bool Resize(int w, int h) { width = w; height = h; return true; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		public int antiAliasing { get; set; } = 1;
		public bool useMipMap { get; set; }
		public static RenderTexture active { get; set; }

		public bool Create() { return true; }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public enum TextureFormat { ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, ARGB4444 = 5, Default = 7, R8 = 16 }
	public enum FilterMode { Point, Bilinear }

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, even one that does not exist, where Unity returns
		/// null.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public bool isSupported { get { return true; } }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }

		public Shader shader { get; set; }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get; set; }

		public void SetColor(string propertyName, Color c) { props[propertyName] = c; }
		public void SetTexture(string propertyName, Texture t) { props[propertyName] = t; }
		Texture GetTexture(string propertyName) { object v; return props.TryGetValue(propertyName, out v) ? v as Texture : null; }
		public void SetFloat(string propertyName, float f) { props[propertyName] = f; }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public class Font : Object
	{
		public void RequestCharactersInTexture(string characters, int size = 0) { }
	}

	public class Camera : Behaviour
	{
		public static Camera main {
			get {
				foreach (GameObject g in EngineLoop.objects.ToArray()) {
					var c = g.tag == "MainCamera" && g.activeInHierarchy ? g.GetComponent<Camera>() : null;
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public void Render() { }

		// Orthographic mapping around the camera's position, as plain math.
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			float h = orthographicSize, w = h * aspect;
			return new Vector3((l.x / w * 0.5f + 0.5f) * Screen.width, (l.y / h * 0.5f + 0.5f) * Screen.height, l.z);
		}
		public Ray ScreenPointToRay(Vector3 s) { return new Ray(); }
	}

	public class Renderer : Component
	{
		Material mat;

		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		public Material material { get { return mat ?? (mat = new Material(Shader.Find("Diffuse"))); } set { mat = value; } }
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen { get; set; }
	}

	public struct Bounds
	{
		Vector3 extents;

		/// <summary>
		/// The center is dropped in this stub, while Unity keeps it along with the extents.
		/// </summary>
		public Bounds(Vector3 center, Vector3 size) { extents = size * 0.5f; }

		public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
	}

	// Colliders hit nothing, so a ray carries no values.
	public struct Ray { }
}

// Part of the stand-in for the Unity engine: textures, materials, shaders, cameras, renderers, fonts (plain value holders; nothing is drawn).
using System;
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

		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }

		// Takes the size from a PNG header; the pixels stay blank.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
			return true;
		}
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
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		public bool useMipMap { get; set; }
		public static RenderTexture active { get; set; }

		public bool Create() { return true; }
		public void Release() { }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public enum TextureFormat { ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, ARGB4444 = 5, Default = 7, R8 = 16 }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
		public bool isSupported { get { return true; } }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			props = new Dictionary<string, object>(source.props);
		}

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get; set; }

		public void SetColor(string propertyName, Color c) { props[propertyName] = c; }
		public Color GetColor(string propertyName) { object v; return props.TryGetValue(propertyName, out v) && v is Color ? (Color)v : Color.white; }
		public void SetTexture(string propertyName, Texture t) { props[propertyName] = t; }
		Texture GetTexture(string propertyName) { object v; return props.TryGetValue(propertyName, out v) ? v as Texture : null; }
		public void SetFloat(string propertyName, float f) { props[propertyName] = f; }
		public float GetFloat(string propertyName) { object v; return props.TryGetValue(propertyName, out v) && v is float ? (float)v : 0f; }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public class Font : Object
	{
		public Material material { get; set; }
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
		public bool orthographic { get; set; }
		public float depth { get; set; }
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
		public Ray ScreenPointToRay(Vector3 s)
		{
			float h = orthographicSize, w = h * aspect;
			Vector3 p = transform.TransformPoint(new Vector3((s.x / Screen.width - 0.5f) * 2f * w, (s.y / Screen.height - 0.5f) * 2f * h, 0f));
			return new Ray(p, transform.rotation * Vector3.forward);
		}
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[0];

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		public Material material {
			get {
				if (mats.Length == 0) mats = new[] { new Material(Shader.Find("Diffuse")) };
				return mats[0];
			}
			set { if (mats.Length == 0) mats = new[] { value }; else mats[0] = value; }
		}
		public Material[] materials { get { return mats; } set { mats = value ?? new Material[0]; } }
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen { get; set; }
	}

	public struct Bounds
	{
		public Vector3 center, extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}
}

// Stand-in for Unity's engine: the asset types. Art, sound and shaders are not part of the scripts:
// each is a blank placeholder with its name (and sizes where the code reads them).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] mBytes;

		public TextAsset() : this(string.Empty) { }
		public TextAsset(string text) { mBytes = Encoding.UTF8.GetBytes(text ?? string.Empty); }
		internal TextAsset(string name, byte[] bytes) { mName = name; mBytes = bytes; }

		public string text
		{
			get
			{
				int start = mBytes.Length >= 3 && mBytes[0] == 0xEF && mBytes[1] == 0xBB && mBytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(mBytes, start, mBytes.Length - start);
			}
		}
		public byte[] bytes { get { return mBytes; } }
		public override string ToString() { return text; }
	}

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		internal int mWidth = 2;
		internal int mHeight = 2;
		public virtual int width { get { return mWidth; } set { mWidth = value; } }
		public virtual int height { get { return mHeight; } set { mHeight = value; } }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] mPixels;

		public Texture2D(int width, int height) { mWidth = width; mHeight = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { mWidth = width; mHeight = height; }
		internal Texture2D(string name) { mName = name; }

		public TextureFormat format { get { return TextureFormat.RGBA32; } }

		Color[] Pixels
		{
			get
			{
				if (mPixels == null || mPixels.Length != mWidth * mHeight) mPixels = new Color[Math.Max(0, mWidth * mHeight)];
				return mPixels;
			}
		}

		public Color GetPixel(int x, int y) { return x >= 0 && y >= 0 && x < mWidth && y < mHeight ? Pixels[y * mWidth + x] : Color.clear; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < mWidth && y < mHeight) Pixels[y * mWidth + x] = c; }
		public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
		public void SetPixels(Color[] colors) { mPixels = (Color[])colors.Clone(); }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public bool Resize(int w, int h) { mWidth = w; mHeight = h; mPixels = null; return true; }

		// Image data is not decoded: the texture keeps its size and the bytes' length says nothing more.
		public bool LoadImage(byte[] data) { return data != null; }
		public byte[] EncodeToPNG() { return new byte[0]; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { mWidth = width; mHeight = height; }
	}

	public class Sprite : Object
	{
		Texture2D mTexture;
		Rect mRect;
		Vector2 mPivot;

		internal Sprite(string name) { mName = name; mTexture = new Texture2D(name); mRect = new Rect(0, 0, mTexture.width, mTexture.height); }
		Sprite() { }

		public Texture2D texture { get { return mTexture; } }
		public Rect rect { get { return mRect; } }
		public Rect textureRect { get { return mRect; } }
		public Vector2 pivot { get { return mPivot; } }
		public Vector4 border { get { return Vector4.zero; } }
		public float pixelsPerUnit { get { return 100f; } }
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(mRect.width / 100f, mRect.height / 100f, 0f)); } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite s = new Sprite();
			s.mTexture = texture;
			s.mRect = rect;
			s.mPivot = pivot;
			s.mName = texture != null ? texture.name : string.Empty;
			return s;
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public void Encapsulate(Vector3 point)
		{
			Vector3 mn = Vector3.Min(min, point), mx = Vector3.Max(max, point);
			center = (mn + mx) * 0.5f;
			extents = (mx - mn) * 0.5f;
		}

		public bool Contains(Vector3 p) { return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z; }
	}

	public class AudioClip : Object
	{
		internal AudioClip(string name) { mName = name; }
		public float length { get { return 1f; } }
		public int samples { get { return 44100; } }
		public int channels { get { return 2; } }
		public int frequency { get { return 44100; } }
	}

	public class Shader : Object
	{
		internal Shader(string name) { mName = name; }
		public static Shader Find(string name) { return new Shader(name); }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> mProps = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; mName = shader != null ? shader.name : string.Empty; }
		public Material(Material source) { shader = source.shader; mName = source.name; color = source.color; mainTexture = source.mainTexture; }
		internal Material(string name) { mName = name; }

		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public int renderQueue { get; set; } = 3000;

		public void SetTextureOffset(string propertyName, Vector2 offset) { mProps[propertyName + ".offset"] = offset; if (propertyName == "_MainTex") mainTextureOffset = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { mProps[propertyName + ".scale"] = scale; if (propertyName == "_MainTex") mainTextureScale = scale; }
		public Vector2 GetTextureOffset(string propertyName) { object v; return mProps.TryGetValue(propertyName + ".offset", out v) ? (Vector2)v : Vector2.zero; }
		public Vector2 GetTextureScale(string propertyName) { object v; return mProps.TryGetValue(propertyName + ".scale", out v) ? (Vector2)v : Vector2.one; }
		public void SetFloat(string name, float value) { mProps[name] = value; }
		public float GetFloat(string name) { object v; return mProps.TryGetValue(name, out v) ? (float)v : 0f; }
		public void SetColor(string name, Color value) { mProps[name] = value; if (name == "_Color") color = value; }
		public Color GetColor(string name) { object v; return mProps.TryGetValue(name, out v) ? (Color)v : Color.white; }
		public void SetTexture(string name, Texture value) { mProps[name] = value; if (name == "_MainTex") mainTexture = value; }
		public Texture GetTexture(string name) { object v; return mProps.TryGetValue(name, out v) ? (Texture)v : null; }
		public bool HasProperty(string name) { return mProps.ContainsKey(name); }
	}

	public class Font : Object
	{
		public Font() { }
		public Font(string name) { mName = name; }
		public Material material { get; set; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
	}

	// A downloaded bundle: a blank placeholder that gives assets as Resources would.
	public class AssetBundle : Object
	{
		internal AssetBundle(string name) { mName = name; }

		public Object mainAsset { get { return null; } }
		public Object LoadAsset(string name) { return Resources.Load(name); }
		public Object LoadAsset(string name, Type type) { return Resources.Load(name, type); }
		public T LoadAsset<T>(string name) where T : Object { return Resources.Load<T>(name); }
		public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
		public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			r.mAsset = Resources.Load(name, type);
			r.Finish();
			return r;
		}
		public Object[] LoadAllAssets() { return new Object[0]; }
		public string[] GetAllAssetNames() { return new string[0]; }
		public bool Contains(string name) { return false; }
		public void Unload(bool unloadAllLoadedObjects) { mDestroyed = true; }

		public static AssetBundle LoadFromMemory(byte[] binary) { return new AssetBundle("bundle"); }
		public static AssetBundle LoadFromFile(string path) { return new AssetBundle(System.IO.Path.GetFileNameWithoutExtension(path)); }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object mAsset;
		public Object asset { get { return mAsset; } }
		public Object[] allAssets { get { return mAsset == null ? new Object[0] : new Object[] { mAsset }; } }
	}
}

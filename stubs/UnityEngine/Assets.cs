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

	public class Texture : Object
	{
		internal int mWidth = 2;
		internal int mHeight = 2;
		public virtual int width { get { return mWidth; } set { mWidth = value; } }
		public virtual int height { get { return mHeight; } set { mHeight = value; } }
	}

	public class Texture2D : Texture
	{
		internal Texture2D(string name) { mName = name; }
	}

	public class Sprite : Object
	{
		Texture2D mTexture;
		Rect mRect;
		Vector2 mPivot;

		internal Sprite(string name) { mName = name; mTexture = new Texture2D(name); mRect = new Rect(0, 0, mTexture.width, mTexture.height); }
		Sprite() { }

		public Rect rect { get { return mRect; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

		/// <summary>
		/// pixelsPerUnit is dropped here, whereas Unity keeps it as the number of texture pixels
		/// per world unit; the two-argument overload passes 100 as Unity's default does.
		/// </summary>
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
	}

	public class AudioClip : Object
	{
		internal AudioClip(string name) { mName = name; }
		/// <summary>
		/// Every clip lasts one second here, whereas Unity returns the clip's real length in
		/// seconds.
		/// </summary>
		public float length { get { return 1f; } }
	}

	public class Shader : Object
	{
		internal Shader(string name) { mName = name; }
		/// <summary>
		/// A shader is made for any name here, whereas Unity returns null when no shader has that
		/// name.
		/// </summary>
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

		public void SetTextureOffset(string propertyName, Vector2 offset) { mProps[propertyName + ".offset"] = offset; if (propertyName == "_MainTex") mainTextureOffset = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { mProps[propertyName + ".scale"] = scale; if (propertyName == "_MainTex") mainTextureScale = scale; }
		public void SetFloat(string name, float value) { mProps[name] = value; }
	}

	public class Font : Object
	{
		public Font() { }
		public Font(string name) { mName = name; }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
	}

	// A downloaded bundle: a blank placeholder that gives assets as Resources would.
	public class AssetBundle : Object
	{
		internal AssetBundle(string name) { mName = name; }

		public T LoadAsset<T>(string name) where T : Object { return Resources.Load<T>(name); }
		/// <summary>
		/// The argument is ignored here, whereas Unity, given true, also destroys the assets
		/// already loaded from the bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { mDestroyed = true; }
	}
}

// Stand-in for Unity's engine: the engine's own components that the scripts reach (camera, audio,
// renderers, animator, particles, colliders). Nothing is drawn or heard; each keeps its state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Object o in EngineHost.AllLive(typeof(Camera)))
					if (((Camera)o).CompareTag("MainCamera")) return (Camera)o;
				return null;
			}
		}

		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { return Array.ConvertAll(EngineHost.AllLive(typeof(Camera)).ToArray(), o => (Camera)o); } }

		public bool orthographic = true;
		public float orthographicSize = 1f;
		public float fieldOfView = 60f;
		public float nearClipPlane = -10f;
		public float farClipPlane = 10f;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = Color.black;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public int pixelWidth { get { return (int)(rect.width * Screen.width); } }
		public int pixelHeight { get { return (int)(rect.height * Screen.height); } }
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }

		// Orthographic mapping: the camera's height covers 2 * orthographicSize world units.
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 local = transform.InverseTransformPoint(p);
			float unit = pixelHeight / (2f * orthographicSize);
			return new Vector3(local.x * unit + pixelWidth * 0.5f, local.y * unit + pixelHeight * 0.5f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unit = pixelHeight / (2f * orthographicSize);
			return transform.TransformPoint(new Vector3((p.x - pixelWidth * 0.5f) / unit, (p.y - pixelHeight * 0.5f) / unit, p.z));
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 s = WorldToScreenPoint(p);
			return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z); }
		public void Render() { }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		AudioClip mClip;
		bool mPlaying;
		bool mPaused;
		float mStartTime;
		float mPausedAt;

		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public float panStereo;
		public float spatialBlend;
		public int priority = 128;

		public AudioClip clip { get { return mClip; } set { mClip = value; } }

		// Playback follows the virtual clock; a clip is as long as its placeholder says.
		public bool isPlaying
		{
			get
			{
				if (!mPlaying || mPaused) return false;
				if (loop || mClip == null) return mPlaying && mClip != null;
				return Time.time - mStartTime < mClip.length;
			}
		}

		public float time
		{
			get
			{
				if (!mPlaying || mClip == null) return 0f;
				float t = (mPaused ? mPausedAt : Time.time) - mStartTime;
				return loop ? t % mClip.length : Math.Min(t, mClip.length);
			}
			set { mStartTime = (mPaused ? mPausedAt : Time.time) - value; }
		}

		public void Play() { mPlaying = true; mPaused = false; mStartTime = Time.time; }
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { mPlaying = true; mPaused = false; mStartTime = Time.time + delay; }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Stop() { mPlaying = false; mPaused = false; }
		public void Pause() { if (mPlaying && !mPaused) { mPaused = true; mPausedAt = Time.time; } }
		public void UnPause() { if (mPaused) { mPaused = false; mStartTime += Time.time - mPausedAt; } }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public class Renderer : Component
	{
		Material mMaterial;
		Material mShared;
		bool mEnabled = true;

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }
		public bool isVisible { get { return mEnabled && gameObject != null && gameObject.activeInHierarchy; } }
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		public Material sharedMaterial { get { return mShared; } set { mShared = value; } }

		// The renderer's own copy, made from the shared material the first time it is asked for.
		public Material material
		{
			get
			{
				if (mMaterial == null) mMaterial = mShared != null ? new Material(mShared) : new Material((Shader)null);
				return mMaterial;
			}
			set { mMaterial = value; mShared = value; }
		}

		public Material[] materials { get { return new Material[] { material }; } set { material = value != null && value.Length > 0 ? value[0] : null; } }
		public Material[] sharedMaterials { get { return new Material[] { mShared }; } set { mShared = value != null && value.Length > 0 ? value[0] : null; } }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	public class ParticleSystemRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position) { }
		public void SetVertexCount(int count) { }
		public void SetWidth(float start, float end) { }
		public void SetColors(Color start, Color end) { }
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
		public void Clear() { }
	}

	public class ParticleSystem : Component
	{
		bool mPlaying;
		float mStartTime;

		public float duration = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float startDelay;
		public float startLifetime = 1f;
		public float startSpeed = 1f;
		public float startSize = 1f;
		public Color startColor = Color.white;
		public float playbackSpeed = 1f;
		public int maxParticles = 1000;
		public bool enableEmission = true;

		public bool isPlaying { get { return mPlaying && (loop || Time.time - mStartTime < duration + startLifetime); } }
		public bool isStopped { get { return !isPlaying; } }
		public bool isPaused { get { return false; } }
		public bool isEmitting { get { return isPlaying; } }
		public float time { get { return mPlaying ? Time.time - mStartTime : 0f; } set { mStartTime = Time.time - value; } }
		public int particleCount { get { return 0; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { mPlaying = true; mStartTime = Time.time; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { mPlaying = false; }
		public void Pause() { }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Simulate(float t) { }
		public void Emit(int count) { }
		public bool IsAlive() { return isPlaying; }
		public bool IsAlive(bool withChildren) { return isPlaying; }
	}

	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> mParams = new Dictionary<string, object>();
		string mState;

		public float speed = 1f;
		public bool applyRootMotion;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { mState = stateName; }
		public void CrossFade(string stateName, float transitionDuration) { mState = stateName; }
		public string currentStateName { get { return mState; } }
		public void SetTrigger(string name) { mParams[name] = true; }
		public void ResetTrigger(string name) { mParams.Remove(name); }
		public void SetBool(string name, bool value) { mParams[name] = value; }
		public bool GetBool(string name) { object v; return mParams.TryGetValue(name, out v) && v is bool && (bool)v; }
		public void SetInteger(string name, int value) { mParams[name] = value; }
		public int GetInteger(string name) { object v; return mParams.TryGetValue(name, out v) && v is int ? (int)v : 0; }
		public void SetFloat(string name, float value) { mParams[name] = value; }
		public float GetFloat(string name) { object v; return mParams.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		public void Rebind() { mParams.Clear(); mState = null; }
	}

	public class Animation : Behaviour
	{
		bool mPlaying;
		public bool playAutomatically = true;
		public bool isPlaying { get { return mPlaying; } }
		public bool Play() { mPlaying = true; return true; }
		public bool Play(string animation) { mPlaying = true; return true; }
		public void Stop() { mPlaying = false; }
		public void Stop(string name) { mPlaying = false; }
		public bool IsPlaying(string name) { return mPlaying; }
		public void CrossFade(string animation) { mPlaying = true; }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public Vector2 offset;
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public bool useGravity = true;
		public Vector3 velocity;
	}

	public class Rigidbody2D : Component
	{
		public bool isKinematic;
		public float gravityScale = 1f;
		public Vector2 velocity;
	}

	public class MeshFilter : Component { }

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class GUIElement : Behaviour { }
	public class GUILayer : Behaviour { }
}

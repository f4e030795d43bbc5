// Stand-in for Unity's engine: the engine's own components that the scripts reach (camera, audio,
// renderers, animator, particles, colliders). Nothing is drawn or heard; each keeps its state.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 1f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
	}

	public class AudioSource : Behaviour
	{
		AudioClip mClip;
		bool mPlaying;
		bool mPaused;
		float mStartTime;
		float mPausedAt;

		public float volume = 1f;
		public bool loop;

		public AudioClip clip { get { return mClip; } set { mClip = value; } }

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
		public void PlayDelayed(float delay) { mPlaying = true; mPaused = false; mStartTime = Time.time + delay; }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Pause() { if (mPlaying && !mPaused) { mPaused = true; mPausedAt = Time.time; } }
	}

	public class Renderer : Component
	{
		Material mMaterial;
		Material mShared;

		public int sortingOrder { get; set; }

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
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class ParticleSystem : Component
	{
		bool mPlaying;
		float mStartTime;

		public float duration = 1f;
		public bool loop;
		public float startLifetime = 1f;

		public bool isPlaying { get { return mPlaying && (loop || Time.time - mStartTime < duration + startLifetime); } }
	}

	public class Animator : Behaviour
	{
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
	}
}

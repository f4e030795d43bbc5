/*
 * Plays Clip PlayCount times from Update, firing play n (counting from 0) once elapsed time
 * reaches StartDelay + BetweenDelay * n, and at most one play per frame. MuteOnDestroy routes
 * playback through an AudioSource on this object so the sound ends with it.
 */
using UnityEngine;

public class ParticleSoundController : MonoBehaviour {
  public AudioClip Clip;
  public float Volume = 1;
  public float StartDelay;
  public int PlayCount;
  public float BetweenDelay;
  public bool IsStack;
  public bool MuteOnDestroy;

  private float PastTime;
  private int CurrentNumber;

	void Update () 
  {
		if (CurrentNumber < PlayCount) {
      PastTime += Time.deltaTime;
      if (PastTime >= StartDelay + BetweenDelay * CurrentNumber) {
        if (MuteOnDestroy) {
          AudioSource source = gameObject.AddComponent<AudioSource>();
          // This path uses the shared SFX volume, not Volume.
          source.volume = SoundManager.SFX.volume;
          source.loop = false;
          source.clip = Clip;
          source.Play();
        } else {
          SoundManager.SFX.Play(Clip, Volume, IsStack);
        }
        CurrentNumber++;
      }
    }
	}
}

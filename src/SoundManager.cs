/*
 * Holds background-music and sound-effect clips assigned in the inspector and, on Awake, copies
 * them into two static classes, BGM and SFX, so other code can play sounds without a reference to
 * this component. Each static class keeps one AudioSource, taken from the first Init call, with
 * its volume loaded from PlayerPrefs. BGM tracks playing and paused state and can swap in a
 * temporary track, remembering the earlier clip, loop flag and position for RestoreClip. SFX plays
 * one-shot clips and can refuse to overlap a non-stacking clip with a recent one.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
    #region BGM, SFX 곡 설정

    [SerializeField] public AudioSource BGMSource;
    [SerializeField] public AudioClip
        BGMArena,
        BGMBattleBoss,
        BGMBattleStage,
        BGMGameOver,
        BGMIntro,
        BGMMenu,
        BGMStoryChill,
        BGMStoryFast,
        BGMStorySlow,
        BGMStoryFunny,
        BGMStorySecret,
        BGMStoryCharacter,
        BGMSad,
        BGMVictory,
        BGMSummon;

    [SerializeField] public AudioSource SFXSource;
    [SerializeField] public AudioClip
        SFXCancel = null,
        SFXMenu,
        SFXOK,
        SFXSelect,
        SFXSuccess,
        SFXSuccessSuper,
        SFXFail,
        SFXCollect,
        SFXWarp,
        SFXWarning;

    [SerializeField]
    public bool PrintLogBGM;

    [SerializeField]
    public bool PrintLogSFX;

	#endregion

    /// <summary>
    /// Reads the clip on BGMSource, so a clip must be assigned before this is read.
    /// </summary>
    public string CurrentPlayingBgmName
    {
        get { return this.BGMSource.clip.name; }
    }

    public string CurrentPlayingSfxName
    {
        get { return this.SFXSource.clip.name; }
    }

    /// <summary>
    /// Clips and log flags are copied on every Awake, but Init keeps only the first AudioSource, so
    /// a later SoundManager replaces the clips while the earlier source stays in use.
    /// </summary>
    void Awake()
    {
        BGM.Init(this.BGMSource);
        BGM.Arena = this.BGMArena;
        BGM.BattleBoss = this.BGMBattleBoss;
        BGM.BattleStage = this.BGMBattleStage;
        BGM.GameOver = this.BGMGameOver;
        BGM.Intro = this.BGMIntro;
        BGM.Menu = this.BGMMenu;
        BGM.StoryChill = this.BGMStoryChill;
        BGM.StoryFast = this.BGMStoryFast;
        BGM.StorySlow = this.BGMStorySlow;
        BGM.StoryFunny = this.BGMStoryFunny;
        BGM.StorySecret = this.BGMStorySecret;
        BGM.StoryCharacter = this.BGMStoryCharacter;
        BGM.Summon = this.BGMSummon;
        BGM.Sad = this.BGMSad;
        BGM.Victory = this.BGMVictory;
        BGM.PrintLog = PrintLogBGM;

        SFX.Init(this.SFXSource);
        SFX.Cancel = this.SFXCancel;
        SFX.Menu = this.SFXMenu;
        SFX.OK = this.SFXOK;
        SFX.Select = this.SFXSelect;
        SFX.Success = this.SFXSuccess;
        SFX.SuccessSuper = this.SFXSuccessSuper;
        SFX.Fail = this.SFXFail;
        SFX.Collect = this.SFXCollect;
        SFX.Warp = this.SFXWarp;
        SFX.Warning = this.SFXWarning;
        SFX.PrintLog = PrintLogSFX;
    }

    /// <summary>
    /// Static music player; Init must run before any other member, since every method uses Source.
    /// </summary>
    public static class BGM
    {
        #region Key List

        public static AudioClip Arena = null;
        public static AudioClip BattleBoss;
        public static AudioClip BattleStage;
        public static AudioClip GameOver;
        public static AudioClip Intro;
        public static AudioClip Menu;
        public static AudioClip StoryChill;
        public static AudioClip StoryFast;
        public static AudioClip StoryFunny;
        public static AudioClip StorySlow;
        public static AudioClip StorySecret;
        public static AudioClip StoryCharacter;
        public static AudioClip Victory;
        public static AudioClip Sad;
        public static AudioClip Summon;

        public static bool PrintLog;

		#endregion

        static AudioSource Source;
        /// <summary>
        /// Set by each path that starts playback and cleared by Pause; with Force false, Play will
        /// not replace a track while this is true.
        /// </summary>
        public static bool isPlaying;
        /// <summary>
        /// While true, the parameterless Play does nothing and the full Play switches clips without
        /// starting them unless Force is set.
        /// </summary>
        static bool isPause;

        /// <summary>
        /// Snapshot taken by the first temporary Play, used by RestoreClip; null means nothing is
        /// saved.
        /// </summary>
        static AudioClip OriginalClip;
        static bool OriginalLoop;
        static float OriginalTime;

        public static void Init(AudioSource source)
        {
            // A second Init is ignored, so the first source and its stored volume are kept.
            if (Source == null)
            {
                Source = source;
                Source.volume = PlayerPrefs.GetFloat("BGMVolume", 1f);
            }
        }

        /// <summary>
        /// Changes only the live source; the value is not written back to BGMVolume.
        /// </summary>
        public static void Volume(float volume)
        {
            Source.volume = volume;
        }

        public static void Play()
        {
            if (isPause)
                return;

            if (PrintLog)
                Debug.LogError("BGM Play: " + (Source.clip == null ? string.Empty : Source.clip.name));
            Source.PlayDelayed(0.25f);
            Source.Play();
            isPlaying = true;
        }

        /// <summary>
        /// Defaults to Force true, not temporary, looping, starting at 0.
        /// </summary>
        public static void Play(AudioClip Clip)
        {
            Play(Clip, true);
        }

        public static void Play(AudioClip Clip, bool Force)
        {
            Play(Clip, Force, false);
        }

        public static void Play(AudioClip Clip, bool Force, bool Temporary)
        {
            Play(Clip, Force, Temporary, true, 0f);
        }

        public static void Play(AudioClip Clip, bool Force, bool Temporary, bool Loop)
        {
            Play(Clip, Force, Temporary, Loop, 0f);
        }

        public static void Play(AudioClip Clip, bool Force, bool Temporary, bool Loop, float beginAt)
        {
            // Clip must not be null because its name is read first. Requesting the clip already
            // loaded does not restart it; with Force it only resumes if paused.
            if (Source.clip != null && Clip.name == Source.clip.name)
            {
                if (Force)
                    Unpause();

                return;
            }

            // A non-forced request yields to music that is already playing.
            if (!Force && isPlaying)
                return;

            if (Source.clip != null && Clip.name == Source.clip.name)
                return;

            // Only the first temporary track saves the original, so nested temporary tracks all
            // restore to the track that was playing before the first one.
            if (Temporary && OriginalClip == null)
            {
                OriginalClip = Source.clip;
                OriginalLoop = Source.loop;
                OriginalTime = Source.time;

                if (PrintLog)
                    Debug.LogError("BGM Set Temporary     Original: " + OriginalClip.name + ", Temporary: " + Clip.name);
            }

            Source.Pause();
            Source.clip = Clip;
            Source.loop = Loop;
            // Falls back to the start if assigning the requested position throws.
            if (beginAt > 0f)
            {
                try { Source.time = beginAt; } catch { Source.time = 0f; }
            }
            else
            {
                Source.time = 0f;
            }

            // Example: after Pause, Play(clip, false) passes the isPlaying check, loads the clip
            // and stays silent; Play(clip, true) loads it and unpauses.
            if (!isPause)
            {
                if (PrintLog)
                    Debug.LogError("BGM Play: " + (Source.clip == null ? string.Empty : Source.clip.name));
                Source.PlayDelayed(0.25f);
                Source.Play();
                isPlaying = true;
            }
            else if (Force)
            {
                Unpause();
            }
        }

        /// <summary>
        /// Does nothing unless music is playing, so a second Pause leaves state unchanged.
        /// </summary>
        public static void Pause()
        {
            if (!isPlaying)
                return;

            if (PrintLog)
                Debug.LogError("BGM Pause: " + (Source.clip == null ? string.Empty : Source.clip.name));
            Source.Pause();
            isPlaying = false;
            isPause = true;
        }

        /// <summary>
        /// Clears isPause before playing so later Play calls are no longer blocked.
        /// </summary>
        public static void Unpause()
        {
            if (!isPause)
                return;

            if (PrintLog)
                Debug.LogError("BGM Unpause: " + (Source.clip == null ? string.Empty : Source.clip.name));
            isPause = false;
            Source.PlayDelayed(0.25f);
            Source.Play();
            isPlaying = true;
        }

        /// <summary>
        /// Forces the saved clip back with its loop flag and position, then clears the snapshot so
        /// a second call does nothing.
        /// </summary>
        public static void RestoreClip()
        {
            if (OriginalClip != null)
            {
                if (PrintLog)
                    Debug.LogError("BGM RestoreClip: " + (Source.clip == null ? string.Empty : Source.clip.name) + " => " + OriginalClip.name);
                Play(OriginalClip, true, false, OriginalLoop, OriginalTime);
                OriginalClip = null;
            }
        }

        /// <summary>
        /// Drops the snapshot without playing, so the next temporary Play saves a fresh original.
        /// </summary>
        public static void UnsetOriginalClip()
        {
            OriginalClip = null;
        }
    }

    /// <summary>
    /// Static one-shot effects player; Init must run before any Play, Pause or volume call.
    /// </summary>
    public static class SFX
    {
        #region Key List

        public static AudioClip Cancel = null;
        public static AudioClip Menu;
        public static AudioClip OK;
        public static AudioClip Select;
        public static AudioClip Success;
        public static AudioClip SuccessSuper;
        public static AudioClip Fail;
        public static AudioClip Collect;
        public static AudioClip Warp;
        public static AudioClip Warning;

        public static bool PrintLog;

		#endregion

        static AudioSource Source;
        /// <summary>
        /// True from a play until the delayed reset; only non-stacking plays check it.
        /// </summary>
        static bool isPlaying;

        public static void Init(AudioSource source)
        {
            if (Source == null)
            {
                Source = source;
                Source.volume = PlayerPrefs.GetFloat("SFXVolume", 1f);
            }
        }

        /// <summary>
        /// Reads the live source volume, which starts from the stored SFXVolume or 1.
        /// </summary>
        public static float volume
        {
            get
            {
                return Source.volume;
            }
        }

        public static void Volume(float volume)
        {
            Source.volume = volume;
        }

        /// <summary>
        /// Each clip is played with stacking on, so all of them overlap.
        /// </summary>
        public static void Play(AudioClip[] Clips)
        {
            foreach (AudioClip Clip in Clips)
                Play(Clip, true);
        }

        public static void Play(AudioClip Clip)
        {
            Play(Clip, true);
        }

        public static void Play(AudioClip[] Clips, float vol)
        {
            foreach (AudioClip Clip in Clips)
                Play(Clip, vol, true);
        }

        public static void Play(AudioClip Clip, float vol)
        {
            Play(Clip, vol, true);
        }

        public static void Play(AudioClip Clip, bool Stack)
        {
            Play(Clip, 1.0f, Stack);
        }

        /// <summary>
        /// Core overload that the others reach; they default volume to 1.0 and Stack to true.
        /// </summary>
        public static void Play(AudioClip Clip, float vol, bool Stack)
        {
            // Skips null or destroyed clips through Unity's object truth test.
            if (!Clip)
                return;

            // A non-stacking effect is dropped while another effect is marked as recently started.
            if (!Stack && isPlaying)
                return;

            if (PrintLog)
                Debug.LogError("SFX Play: " + Clip.name);
            Source.PlayOneShot(Clip, vol);
            isPlaying = true;
            // Clears the flag through Utils.DoNextFrame with 5, so the block lasts only that
            // delay, not the clip's full length.
            Utils.DoNextFrame(5, () => { isPlaying = false; });
        }

        /// <summary>
        /// Pauses the shared source and clears the flag, letting the next non-stacking effect play.
        /// </summary>
        public static void Pause()
        {
            Source.Pause();
            isPlaying = false;
        }
    }
}

/*
 * Loads a figure's sprites from a downloaded bundle and plays named actions on the UI2DSprite of
 * this object. Home and profile figures load only the still sprites. Battle figures also load
 * every frame their SpriteSheet lists, keep their bundle in loadedWWW until Clear releases it, and
 * carry damage and death sounds. setAction is the way in for every action: it stops the running
 * animation, plays a hit's or death's sounds, then either starts Animate or shows one still
 * sprite. Animate loops the default action and hands every other action back to it, except dead
 * and win.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit or character figure drawn by the UI2DSprite on this object from the sprites of its
/// bundle. An action with frames in the sprite sheet ("attack" with 4 frames: attack_0 to
/// attack_3) plays them at ten frames a second, then the figure returns to DefaultUnitAction;
/// an action without frames shows the sprite of that name.
/// </summary>
public class SpriteHelper : MonoBehaviour
{
    [HideInInspector]
    public Dictionary<string, Sprite> Textures = new Dictionary<string, Sprite>();
    [HideInInspector]
    public string DefaultUnitAction = "idle";
    [HideInInspector]
    public string CurrentAction;
    [HideInInspector]
    public WWW loadedWWW;
    [HideInInspector]
    public GameObject AttackParticle;
    [HideInInspector]
    public Coroutine WhiteFadeCoroutine;
    /// <summary>
    /// Attack animations still playing.
    /// </summary>
    [HideInInspector]
    public int attackCount = 0;
    /// <summary>
    /// True while guarding.
    /// </summary>
    [HideInInspector]
    public bool isDef = false;

    private SpriteSheet Sheet;
    private AudioClip DamageClip;
    private AudioClip DeadClip;
    private Coroutine AnimationCoroutine;
    private bool isPaused = false;

    private const float FrameTime = 0.1f;
    /// <summary>
    /// Sprite names loaded for every figure, sheet or not; SetSprite adds frame names to a copy of
    /// this list, never to the list itself.
    /// </summary>
    private static readonly List<string> StillNames = new List<string>() { "idle", "thumbnail", "info", "icon", "skill_1", "skill_2" };

    #region Home and profile figures
    public IEnumerator LoadUnitIdle(UnitData unit, Action callback)
    {
        yield return StartCoroutine(LoadIdle("unit/" + unit.CodeName + ".unity3d", callback));
    }

    public IEnumerator LoadCharacterIdle(Action callback)
    {
        yield return StartCoroutine(LoadCharacterIdle(GameManager.instance.UserObj.Character, callback));
    }

    public IEnumerator LoadCharacterIdle(Character character, Action callback)
    {
        yield return StartCoroutine(LoadIdle("character/" + character.CodeName + ".unity3d", callback));
    }

    private IEnumerator LoadIdle(string url, Action callback)
    {
        yield return RequestHelper.SimpleWWW(url, www =>
        {
            Textures = ImageHelper.LoadSprites(www, StillNames);
        }, true);
        // Sheet is not set here, so unless an earlier SetSprite left one, "idle" shows as a still
        // sprite; the callback runs once it is on screen.
        setAction(DefaultUnitAction);
        callback();
    }
    #endregion

    #region Battle figures
    public IEnumerator DownloadAndCache(string url, SpriteSheet sheet, bool isAlly, bool isFriend, AudioClip damageClip, AudioClip deadClip, Action callback)
    {
        // The bundle is kept in loadedWWW so that Clear can release it later.
        yield return RequestHelper.SimpleWWW(url, www => loadedWWW = www, true);
        yield return StartCoroutine(SetSprite(loadedWWW, sheet, isAlly, isFriend, damageClip, deadClip, callback));
    }

    /// <summary>
    /// Takes the figure's sprites from a downloaded bundle. Enemies face the other way.
    /// </summary>
    public IEnumerator SetSprite(WWW www, SpriteSheet sheet, bool isAlly, bool isFriend, AudioClip damageClip, AudioClip deadClip, Action callback)
    {
        Sheet = sheet;
        DamageClip = damageClip;
        DeadClip = deadClip;
        isPaused = false;

        // Example: a sheet with attack = 4 adds attack_0 to attack_3 after the six still names, so
        // ten names are asked of the bundle.
        List<string> names = new List<string>(StillNames);
        if (sheet != null)
        {
            foreach (KeyValuePair<string, int> action in sheet.Frames)
            {
                for (int i = 0; i < action.Value; i++)
                {
                    names.Add(action.Key + "_" + i);
                }
            }
        }
        Textures = ImageHelper.LoadSprites(www, names);

        Vector3 scale = transform.localScale;
        // Only the sign of x is set: allies get a positive scale and enemies a negative one, so a
        // second call never flips the figure back.
        transform.localScale = new Vector3(isAlly ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x), scale.y, scale.z);

        setAction(DefaultUnitAction);
        yield return null;
        callback();
    }

    public void Clear(bool isClearTextures, bool isClearWWW)
    {
        StopAnimation();
        if (isClearTextures)
        {
            Textures.Clear();
        }
        // Only a bundle fetched through DownloadAndCache is held in loadedWWW; a WWW passed
        // straight to SetSprite is not released here.
        if (isClearWWW && loadedWWW != null)
        {
            Utils.WWWClean(loadedWWW);
            loadedWWW = null;
        }
    }

    /// <summary>
    /// Freezes the figure on its current frame until the next action.
    /// </summary>
    public void pauseAllAnimation()
    {
        // The next setAction clears isPaused.
        isPaused = true;
        StopAnimation();
    }
    #endregion

    public void setAction(string action)
    {
        setAction(action, new AudioClip[0]);
    }

    /// <summary>
    /// A hit plays its clips and the figure's damage sound with a white flash; death plays the
    /// dead sound.
    /// </summary>
    public void setAction(string action, AudioClip[] hitClips)
    {
        // Stopping first, while CurrentAction still names the old action, lets StopAnimation take
        // back the count of an interrupted attack.
        StopAnimation();
        isPaused = false;
        CurrentAction = action;
        isDef = action == "guard";

        if (action == "hit")
        {
            foreach (AudioClip clip in hitClips)
            {
                SoundManager.SFX.Play(clip);
            }
            if (DamageClip != null)
            {
                SoundManager.SFX.Play(DamageClip);
            }
            // A hit during a running flash does not restart it; the flash lasts 0.15 s from the
            // first hit.
            if (WhiteFadeCoroutine == null)
            {
                WhiteFadeCoroutine = StartCoroutine(WhiteFade());
            }
        }
        else if (action == "dead" && DeadClip != null)
        {
            SoundManager.SFX.Play(DeadClip);
        }

        // An action missing from the sheet, or any action when there is no sheet, counts as zero
        // frames and falls back to a still sprite of exactly that name.
        int frames = 0;
        if (Sheet != null && Sheet.Frames.ContainsKey(action))
        {
            frames = Sheet.Frames[action];
        }
        if (frames > 0)
        {
            AnimationCoroutine = StartCoroutine(Animate(action, frames));
        }
        else
        {
            Show(action);
        }
    }

    private IEnumerator Animate(string action, int frames)
    {
        bool isAttack = action == "attack";
        if (isAttack)
        {
            // attackCount rises while attack frames play and falls when they finish or
            // StopAnimation cuts them off.
            attackCount++;
        }
        for (int i = 0; i < frames; i++)
        {
            Show(action + "_" + i);
            // At 0.1 s a frame, an attack of 4 frames takes 0.4 s before the figure returns to the
            // default action.
            yield return new WaitForSeconds(FrameTime);
        }
        if (isAttack)
        {
            attackCount--;
        }
        AnimationCoroutine = null;
        // Standing actions loop; the others end on the default action.
        if (action == DefaultUnitAction)
        {
            AnimationCoroutine = StartCoroutine(Animate(action, frames));
        }
        else if (!isPaused && action != "dead" && action != "win")
        {
            // dead and win stay on their last frame.
            setAction(DefaultUnitAction);
        }
    }

    private void StopAnimation()
    {
        if (AnimationCoroutine != null)
        {
            StopCoroutine(AnimationCoroutine);
            AnimationCoroutine = null;
            if (CurrentAction == "attack")
            {
                // Mathf.Max keeps the count from going below zero.
                attackCount = Mathf.Max(0, attackCount - 1);
            }
        }
    }

    private IEnumerator WhiteFade()
    {
        UI2DSprite sprite = GetComponent<UI2DSprite>();
        // Doubling the tint brightens the sprite for the flash; plain white restores it
        // afterwards.
        sprite.color = Color.white * 2f;
        yield return new WaitForSeconds(0.15f);
        sprite.color = Color.white;
        WhiteFadeCoroutine = null;
    }

    private void Show(string name)
    {
        Sprite sprite;
        if (Textures.TryGetValue(name, out sprite))
        {
            // A name missing from Textures leaves the current sprite on screen.
            GetComponent<UI2DSprite>().sprite2D = sprite;
        }
    }
}

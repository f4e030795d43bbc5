/*
 * Static helpers that move a GameObject with TweenPosition over a whole number of frames at
 * frameRate. Position starts the tween and can attach a finish callback. iPosition runs the same
 * move as a coroutine on GameManager.instance, so a caller can yield on it until the time is up.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// My tweening tool.  Just provide the delegate to assign when finished (or null).
/// </summary>
public static class MyTween
{
    public static int frameRate = 24;

    public static float TimePerFrame
    {
        get { return 1f / frameRate; }
    }

    public static void Position( GameObject go, Vector2 end, bool worldSpace, int frame = 1, Vector2? start = null, Action onFinish = null )
    {
        if ( start != null )
        {
            go.transform.localPosition = ( Vector3 ) start.Value;
        }

        // Duration is frame / frameRate seconds, so 12 frames at 24 gives 0.5 seconds; any start
        // position is set just before this.
        TweenPosition t = TweenPosition.Begin( go, (float)frame / (float)frameRate, ( Vector3 ) end, worldSpace );
        if ( onFinish != null )
        {
            t.SetOnFinished( new EventDelegate.Callback( onFinish ) );
        }
    }

    public static Coroutine iPosition( GameObject go, Vector2 end, bool worldSpace, int frame = 1, Vector2? start = null )
    {
        return GameManager.instance.StartCoroutine( _iPosition( go, end, worldSpace, frame, start ) );
    }

    public static IEnumerator _iPosition( GameObject go, Vector2 end, bool worldSpace, int frame = 1, Vector2? start = null )
    {
        float time = (float)frame / (float)frameRate;

        if ( start != null )
        {
            go.transform.localPosition = ( Vector3 ) start.Value;
        }

        // Waits one frame after placing the start position before the tween begins.
        yield return null;

        TweenPosition t = TweenPosition.Begin( go, time, ( Vector3 ) end, worldSpace );

        // Holds the coroutine open for the tween's duration plus one more frame.
        yield return new WaitForSeconds( time );
        yield return null;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Local reminders scheduled while the game is in the background: full AP, full arena orbs, the
/// login bonus, the fairy and the daily promise. Each is given the seconds from now until it fires.
/// </summary>
public class WTFNotification : MonoBehaviour
{
    public static WTFNotification instance;

    private const double Day = 24 * 60 * 60;

    /// <summary>
    /// Scheduled reminders: their text key and when they fire.
    /// </summary>
    public Dictionary<string, double> Scheduled = new Dictionary<string, double>();

    void Awake()
    {
        instance = this;
    }

    public void CancelAll()
    {
        Scheduled.Clear();
    }

    public void SetAPFull(double seconds)
    {
        Schedule("notification_ap_full", Utils.Timestamp() + seconds);
    }

    public void SetArenaOrbFull(double seconds)
    {
        Schedule("notification_arena_orb_full", Utils.Timestamp() + seconds);
    }

    public void SetLoginBonus(double seconds)
    {
        Schedule("notification_login_bonus", Utils.Timestamp() + seconds);
    }

    /// <summary>
    /// The fairy calls a day after the player left.
    /// </summary>
    public void SetFairy()
    {
        Schedule("notification_fairy", Utils.Timestamp() + Day);
    }

    /// <summary>
    /// The promise reminder calls three days after the player left.
    /// </summary>
    public void SetPromise()
    {
        Schedule("notification_promise", Utils.Timestamp() + 3 * Day);
    }

    private void Schedule(string key, double time)
    {
        if (time <= Utils.Timestamp())
        {
            return;
        }
        Scheduled[key] = time;
        Debug.Log("Notification " + key + " at " + time + ": " + Localization.Get(key));
    }

    void OnDestroy()
    {
        instance = null;
    }
}

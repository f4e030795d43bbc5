using UnityEngine;

/// <summary>
/// Messenger helper is used to let messenger clean up its message registry every time a new level is loaded.
/// </summary>
public sealed class MessengerHelper : MonoBehaviour {
	/// <summary>
	/// Awake this instance.
	/// DontDestroyOnLoad makes the root gameobject immortal.
	/// </summary>
	void Awake ()
    {
        // Because the object survives loads, OnLevelWasLoaded keeps firing for every later scene.
        DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// Raises the level was loaded event.
	/// This is where the cleanup happens.
	/// </summary>
	/// <remarks>Callback for after a new level is loaded.</remarks>
	public void OnLevelWasLoaded (int unused)
    {
        // The level index is ignored; cleanup runs on every scene load.
        Messenger.Cleanup ();
	}
}

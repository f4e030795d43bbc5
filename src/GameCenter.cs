/*
 * Keeps a static handle to the latest instance and sets IsLogin to true when ProcessAuthentication
 * receives success.
 */
using UnityEngine;

public class GameCenter : MonoBehaviour {
	public static GameCenter instance;
	public bool IsLogin = false;

	void Awake() {
		instance = this;
	}
	
	void Start() {
	}

	void ProcessAuthentication (bool success) {
		if (success) {
			IsLogin = true;
		}
	}
}

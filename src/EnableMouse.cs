using UnityEngine;

public class EnableMouse : MonoBehaviour {
	public UICamera GameCamera;
	// Use this for initialization
	void Start () {
		// GameCamera must be assigned in the inspector, or Start throws.
		GameCamera.useMouse = true;
	}
}

/*
 * Closes the message box panel through its shared instance when clicked.
 */
using UnityEngine;

public class CloseButton : MonoBehaviour {

	public CloseButton () {
	}

	void OnClick () {
		MessageBoxPanel.instance.Close();
	}
}

/*
 * Each click hides CheckIcon if it is shown, otherwise shows it.
 */
using UnityEngine;

public class ToggleArea : MonoBehaviour {
	public GameObject CheckIcon;
	void OnClick () {
		if (CheckIcon.activeSelf) {
			Utils.Hide (CheckIcon);
		} else {
			Utils.Show (CheckIcon);
		}
	}
}

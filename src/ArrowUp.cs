/*
 * Toggles the shared menu bar, hiding it when shown, else showing it.
 */
using UnityEngine;

public class ArrowUp : MonoBehaviour {

	void OnClick(){
		if (HeaderFooterPanel.instance.MenuBar.isShowing) {
			HeaderFooterPanel.instance.MenuBar.Hide();
		} else {
			HeaderFooterPanel.instance.MenuBar.Show(true);
		}
	}
}

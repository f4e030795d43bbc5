/*
 * Handles clicks on the fuse result container. In the town view, a click hides the fuse result and
 * refreshes the inventory. In the unit panel during an upgrade-prepare state, the first click only
 * skips the experience-bar animation, and a later click closes the fuse view and returns to the
 * info panel or the normal unit stage. clickCount is reset on enable, so each showing starts with
 * a skip click again.
 */
using UnityEngine;

public class UnitPanelButton : MonoBehaviour {
	private int clickCount;

	private void OnEnable() {
        clickCount = 0;
    }

	public void OnClick () {

		switch (gameObject.name) {

			case "ResultContainer":

				if(TownPanel.instance) {
					TownPanel.instance.home.fuseController.Hide();
					TownPanel.instance.home.OnClickButtonFragmentCancel();
					TownPanel.instance.home.RenderInventoryList();
				} else if(UnitPanel.instance) {
					switch(UnitPanel.instance.currentState) {
						case UnitPanel.UnitStage.UNIT_UPGRADE_PREPARE:
							// Post-increment: with clickCount 0 the test passes and the count
							// becomes 1, so only the first click skips; the second click sees 1
							// and falls through to close the view.
							if (clickCount++ <= 0) {
								UnitPanel.instance.UnitFuse.SkipAnimationExpBar();
								return;
							}
							break;
						case UnitPanel.UnitStage.CHARACTER_UPGRADE_PREPARE:
							if (clickCount++ <= 0) {
								UnitPanel.instance.UnitFuse.SkipCharacterAnimationExpBar();
								return;
							}
							break;
					}

					UnitPanel.instance.UnitController.MustRender = true;
					UnitPanel.instance.UnitFuse.Hide();
					HeaderFooterPanel.instance.Show();

					if(UnitAndCharacterInfoPanel.instance) {
						Utils.Show(UnitAndCharacterInfoPanel.instance.Container.gameObject);
						UnitAndCharacterInfoPanel.instance.jobRaceSelectController.RefreshJob();
						MenuBarController.instance.Show();

						// Only the job-unlock stage is switched back to NORMAL here; any other
						// stage is left as it is while the info panel stays shown.
						if(UnitPanel.instance && UnitPanel.instance.currentState == UnitPanel.UnitStage.CHARACTER_JOB_UNLOCK) UnitPanel.instance.Show(UnitPanel.UnitStage.NORMAL, true);
					} else {
						UnitPanel.instance.Show(UnitPanel.UnitStage.NORMAL, true);
					}
				}

				break;
		}
	}
}

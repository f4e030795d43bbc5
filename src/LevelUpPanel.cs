/*
 * Drives the level-up popup. Awake pauses the scene and Render fills in the labels and may queue a
 * review prompt. Show then reveals the panel, fills the AP bar and shows three arena orbs over
 * about one second before allowing clicks. A click either hands off to UnitQuestClearPanel or
 * resumes the scene and clears the particle camera.
 */
using UnityEngine;

public class LevelUpPanel : MonoBehaviour {
	public static LevelUpPanel instance;
	public GameObject Container;
	public UILabel LevelBeforeLabel, LevelAfterLabel;
	public UILabel APLabel;
	public UIProgressBar APProgressBar;
	public GameObject ArenaOrb1, ArenaOrb2, ArenaOrb3;
	public UILabel UnlockLabel;
	public UILabel TextLabel;
	
	bool CanClick = false;


	void Awake() {
		instance = this;
		SceneController.instance.Pause();
	}

	public void Render(int LevelBefore, int LevelAfter, string Unlock) {
		// The collider stays off until Show turns it back on, so clicks during setup are ignored.
		GetComponent<BoxCollider>().enabled = false;
		LevelBeforeLabel.text = Localization.Get("lv") + LevelBefore;
		LevelAfterLabel.text = LevelAfter.ToString();
		APProgressBar.value = 0;
		UnlockLabel.text = Unlock;
		TextLabel.text = Localization.Get("congratulation") + " " + GameManager.instance.UserObj.Name + "\n" + Localization.Get("your_ap_and_arena_orb_have_been_fully_restored");
		Utils.Hide(ArenaOrb1, ArenaOrb2, ArenaOrb3);
		// The review panel is queued for after the home screen loads in two cases. The first is
		// when LevelBefore is 9 and no review panel has been counted yet. The second is when the
		// count is 1 or 2 and the Timestamp difference since lastReviewPanel is above 432000.
		if(PlayerPrefs.GetInt("reviewAppComplete", 0) == 0) {
			bool show = false;
			if(LevelBefore == 9 && PlayerPrefs.GetInt("reviewAppCount", 0) == 0) {
				show = true;
			} else if (PlayerPrefs.GetInt("reviewAppCount", 0) > 0 && PlayerPrefs.GetInt("reviewAppCount", 0) < 3 && Utils.Timestamp() - double.Parse(PlayerPrefs.GetString("lastReviewPanel","0")) > 432000) {
				show = true;
			}
			if(show) {
				GameManager.instance.AfterLoadHome.Add(GameManager.instance.LoadReviewPanel);
			}
		}
	}

	public void Show() {
		GetComponent<BoxCollider>().enabled = true;
		Utils.Show(Container);
		APLabel.text = "AP " + GameManager.instance.UserObj.Ap.Max + "/" + GameManager.instance.UserObj.Ap.Max;
		// Schedules 1000 callbacks at t/1000 seconds, each adding 0.001. The bar therefore reaches
		// about 1.0 at the one-second mark, when the third orb appears.
		for (float t = 0f; t < 1000f; t++) {
			Utils.DoNextSecs(t/1000, () => {
				UpdateProgressBar();
			});
		}
		Utils.DoNextSecs(0.33f, () => {
			Utils.Show(ArenaOrb1);
		});
		Utils.DoNextSecs(0.66f, () => {
			Utils.Show(ArenaOrb2);
		});
		Utils.DoNextSecs(1f, () => {
			Utils.Show(ArenaOrb3);
			CanClick = true;
		});
	}

	void UpdateProgressBar() {
		APProgressBar.value += 0.001f;
	}

	void OnClick() {
		if(CanClick) {
			// If a quest-clear panel exists, this panel destroys itself and shows that one.
			if(UnitQuestClearPanel.instance) {
				Destroy(gameObject);
				UnitQuestClearPanel.instance.Show();
			} else  {
				SceneController.instance.Resume();
				Resources.UnloadUnusedAssets();
				Utils.RemoveAllChildren(GameManager.instance.ParticleCameraForword.transform, true);
				Utils.Hide(GameManager.instance.ParticleCameraForword);
			}
		}
	}

	void OnDestroy() {
		// Clears the static reference so checks against LevelUpPanel.instance see no panel.
		instance = null;
	}
}

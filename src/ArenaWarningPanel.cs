/*
 * Shows a prompt offering two paid ways forward (gems or an arena mushroom item) and a dismiss
 * button. Enabling the panel pops it in and sets which buttons are usable from the user's gems and
 * mushroom count. Both paid choices show the loading overlay, send a request and close in the
 * callback; dismissing closes at once.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class ArenaWarningPanel : MonoBehaviour {
	public GameObject Container;
	public UIButton UseGemButton;
	public UIButton UseMushroomButton;
	public UILabel HaveLabel;

	void OnEnable () {
		Container.transform.localScale = Vector3.zero;
		StartCoroutine (_show ());

		// The mushroom's item ID is read from the premium item table under "arena_mushroom"; with
		// none owned the mushroom button is disabled and the label reads "x0".
		int haveCount = GameManager.instance.UserObj.OItem.CountByID(GameManager.instance.GameData.Item.ItemPremium ["arena_mushroom"].AsInt);
		UseGemButton.isEnabled = GameManager.instance.UserObj.Money.Gem >= 10;
		UseMushroomButton.isEnabled = haveCount > 0;
		HaveLabel.text = "x" + haveCount;
	}

	private IEnumerator _show() {
		// Starts from the zero scale set in OnEnable, overshoots to 1.1 over 0.2s, then settles to
		// 1 over 0.1s.
		TweenScale.Begin (Container, 0.2f, Vector3.one * 1.1f);
		yield return new WaitForSeconds (0.2f);
		TweenScale.Begin (Container, 0.1f, Vector3.one);
	}

	public void UseGem() {
		SoundManager.SFX.Play (SoundManager.SFX.OK);

		LoadingPanel.instance.ShowSmall ();
		RequestHelper.sendRequest(ConfigUrl.shop_buy(4), delegate (JSONNode data) {
			OnCompleted();

			// GetInt returns 0 when the key is unset, so the event is logged in that case too.
			if (PlayerPrefs.GetInt ("NewUserFirstTime", 0) == 0) {
				GoogleAnalyticsV4.instance.LogScreen ("GemBuyArenaOrb");
			}
		});
	}

	public void UseMushroom() {
		SoundManager.SFX.Play (SoundManager.SFX.OK);

		LoadingPanel.instance.ShowSmall ();
		RequestHelper.sendRequest(ConfigUrl.item_refill_arena, delegate (JSONNode data) {
			OnCompleted();

			if (PlayerPrefs.GetInt ("NewUserFirstTime", 0) == 0) {
				GoogleAnalyticsV4.instance.LogScreen ("ItemUseArenaMushroom");
			}
		});
	}

	/// <summary>
	/// Shared by both request callbacks: hides the small loading overlay shown before the request,
	/// then runs the close animation.
	/// </summary>
	void OnCompleted() {
		LoadingPanel.instance.Hide ();
		StartCoroutine (_Close ());
	}

	public void NotNow() {
		SoundManager.SFX.Play (SoundManager.SFX.OK);
		StartCoroutine (_Close());
	}

	/// <summary>
	/// Takes 0.3s in total and ends by destroying the panel's GameObject, so this instance cannot
	/// be shown again.
	/// </summary>
	private IEnumerator _Close() {
		TweenScale.Begin (Container, 0.1f, Vector3.one * 1.1f);
		yield return new WaitForSeconds (0.1f);
		TweenScale.Begin (Container, 0.2f, Vector3.zero);
		yield return new WaitForSeconds (0.2f);
		Destroy (gameObject);
	}
}

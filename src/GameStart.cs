/*
 * Runs the startup logo sequence: it logs a screen view that marks first-time users, waits for
 * Facebook initialization, fades two logos in turn, loads the splash scene asynchronously and then
 * removes itself.
 */
using UnityEngine;
using System.Collections;

public class GameStart : MonoBehaviour {
	public GameObject Logo, Logo2;

	void Awake () {
		// Kept alive across the scene load so the coroutine can keep running after the splash
		// scene replaces the current one.
		DontDestroyOnLoad(gameObject);
	}
	
	void Start () {
		// A RegisterTime of "0" is treated as a new user, who gets a separate screen name and the
		// NewUserFirstTime flag.
		if(ConfigGame.instance.RegisterTime == "0") {
			GoogleAnalyticsV4.instance.LogScreen("LogoCompanyNewUser");
			PlayerPrefs.SetInt("NewUserFirstTime", 1);
		} else {
			GoogleAnalyticsV4.instance.LogScreen("LogoCompany");
		}

		Utils.FacebookInit(() => {
			StartCoroutine(LogoAnimation());
		});
	}

	IEnumerator LogoAnimation() {
		yield return new WaitForSeconds(1f);
		TweenAlpha.Begin(Logo, 1.5f, 0f).method = UITweener.Method.EaseIn;
		yield return new WaitForSeconds(1.5f);
		TweenAlpha.Begin(Logo2, 0.5f, 1f).method = UITweener.Method.EaseIn;
		yield return new WaitForSeconds(1.5f);
		TweenAlpha.Begin(Logo2, 1.5f, 0f).method = UITweener.Method.EaseIn;
		yield return new WaitForSeconds(1.75f);

		AsyncOperation async = Application.LoadLevelAsync("Splash Screen");

		while (!async.isDone) {
			yield return null;
		}

		// Two extra frames pass after loading completes before the object is destroyed.
		yield return null;
		yield return null;
		Destroy(gameObject);
	}
}

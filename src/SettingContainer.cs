using UnityEngine;

/// <summary>
/// The settings page of the menu: music and sound effect volume, kept in the player's
/// preferences through ConfigGame and applied at once, and the language.
/// </summary>
public class SettingContainer : MonoBehaviour {

	public UISlider BGMSlider;
	public UISlider SFXSlider;

	void OnEnable() {
		BGMSlider.value = ConfigGame.instance.BGMVolume;
		SFXSlider.value = ConfigGame.instance.SFXVolume;
	}

	// Wired to BGMSlider's onChange.
	public void OnBGMChange() {
		ConfigGame.instance.BGMVolume = BGMSlider.value;
		SoundManager.BGM.Volume(ConfigGame.instance.BGMVolume);
	}

	// Wired to each row of the language page, named after its language: the language is kept on
	// the device and on the server, the texts follow it, and so does the page's check.
	public void SetLanguage(GameObject row) {
		PlayerPrefs.SetString("Language", row.name);
		Localization.language = row.name;
		RequestHelper.sendRequest(ConfigUrl.SetLanguage(row.name));
		SettingLanguageContainer page = NGUITools.FindInParents<SettingLanguageContainer>(row);
		page.enabled = false;
		page.enabled = true;
		Navigation.instance.setLabel();
	}

	// Wired to SFXSlider's onChange.
	public void OnSFXChange() {
		ConfigGame.instance.SFXVolume = SFXSlider.value;
		SoundManager.SFX.Volume(ConfigGame.instance.SFXVolume);
	}
}

using UnityEngine;

/// <summary>
/// The settings page of the menu: music and sound effect volume, kept in the player's
/// preferences through ConfigGame and applied at once.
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

	// Wired to SFXSlider's onChange.
	public void OnSFXChange() {
		ConfigGame.instance.SFXVolume = SFXSlider.value;
		SoundManager.SFX.Volume(ConfigGame.instance.SFXVolume);
	}
}

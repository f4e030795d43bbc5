/*
 * Builds the footer text for a fuse result: the level, XP bar and four stats of a unit or of the
 * character's current job, plus, when enhancement is added, the gain each stat gets. UpExp or
 * CharacterUpExp has to run first, because each one stores the target, its starting level and the
 * enhance amount in shared fields that the matching level methods read. The no-argument level
 * methods move the preview up one level per call and report when the maximum is reached. The int
 * overloads jump to a given level but never move back. The unit and character paths share
 * CurrentLevel and enhanceLevel, so their calls must not be mixed within one preview.
 */
using UnityEngine;


public class FuseFooterUpgrade : MonoBehaviour
{
	public UILabel Message, Level, HP, ATK, DEF, REC, Enhance, Bonus;
	public UIProgressBar XPbar;
	public GameObject Unlock;
	/// <summary>
	/// Set by UpExp; both UpLevel overloads read it and need UpExp to have run first.
	/// </summary>
	Unit UnitBefore;
	/// <summary>
	/// Set by CharacterUpExp; both CharacterUpLevel overloads need it to be set.
	/// </summary>
	Character CharacterBefore;
	/// <summary>
	/// Preview level. It starts at the target's real level and only grows. StatDiff gets the real
	/// level and enhance level, then this level and the raised enhance level.
	/// </summary>
	int CurrentLevel;
	/// <summary>
	/// Set by each Exp method and read only inside it, to choose the max-level message.
	/// </summary>
	bool LevelMax;

	/// <summary>
	/// Enhance amount from the last Exp call, kept so the level methods add it to every stat gain
	/// they show.
	/// </summary>
	int enhanceLevel;
    //Unit
	public void UpExp (Unit unit, int enhance)
	{
		LevelMax = unit.LevelMax;
		UnitBefore = unit;
		CurrentLevel = unit.Level;
		this.enhanceLevel = enhance;
		// Message
		if (LevelMax) {
			Message.text = UnitBefore.Name + " " + Localization.Get ("warning_level_maxed");
			Level.text = "Lv." + UnitBefore.Level.ToString () + "/" + UnitBefore.Data.LevelMax.ToString ();
		} else {
			Message.text = UnitBefore.Name + " " + Localization.Get ("unit_xp_increase");
			Level.text = "Lv." + UnitBefore.Level.ToString () + " -> " + UnitBefore.Level.ToString () + "/" + UnitBefore.Data.LevelMax.ToString ();
		}
		UnitBefore.setExp (XPbar);
		// Stat
		HP.text = "HP: " + UnitBefore.StatCal ("hp", UnitBefore.Level).ToString ();
		ATK.text = "ATK: " + UnitBefore.StatCal ("atk", UnitBefore.Level).ToString ();
		DEF.text = "DEF: " + UnitBefore.StatCal ("def", UnitBefore.Level).ToString ();
		REC.text = "REC: " + UnitBefore.StatCal ("rec", UnitBefore.Level).ToString ();
		// Enhance
		if (enhance <= 0) {
			Enhance.text = string.Empty;
			Bonus.text = string.Empty;
		} else {
			Enhance.text = Localization.Get ("unit_enhance") + " +" + enhance.ToString ();
			Bonus.text = Localization.Get ("stat_bonus") + " +" + (enhance * GameManager.instance.GameData.Unit.EnhanceStatUp).ToString () + "%";
			// The bracketed hex is an NGUI colour tag for the gain. CurrentLevel still equals
			// Level here, so the difference StatDiff reports comes only from the enhance levels,
			// for example EnhanceLevel 2 against 2 + enhance.
			HP.text += " [00FF0CFF]( +" + UnitBefore.StatDiff ("hp", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhance) + " )";
			ATK.text += " [00FF0CFF]( +" + UnitBefore.StatDiff ("atk", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhance) + " )";
			DEF.text += " [00FF0CFF]( +" + UnitBefore.StatDiff ("def", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhance) + " )";
			REC.text += " [00FF0CFF]( +" + UnitBefore.StatDiff ("rec", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhance) + " )";
		}
	}

	/// <summary>
	/// Raises the preview by one level and rewrites the message, the level line and every stat with
	/// the gain up to that level, including enhanceLevel. Returns true once the preview reaches
	/// Data.LevelMax: with Level 8 and LevelMax 10, the second call gives 10 and returns true.
	/// Nothing here stops the preview going past LevelMax, so callers use the return value to stop
	/// calling.
	/// </summary>
	public bool UpLevel ()
	{
		++CurrentLevel;
		Message.text = UnitBefore.Name + " " + Localization.Get ("levelup");
		Level.text = "Lv." + UnitBefore.Level.ToString () + " -> " + CurrentLevel.ToString () + "/" + UnitBefore.Data.LevelMax.ToString ();
		// The base value stays at the real level; only the bracketed gain follows the preview
		// level.
		HP.text = "HP: " + UnitBefore.StatCal ("hp", UnitBefore.Level).ToString () + " [00FF0CFF]( +" + UnitBefore.StatDiff ("hp", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhanceLevel) + " )";
		ATK.text = "ATK: " + UnitBefore.StatCal ("atk", UnitBefore.Level).ToString () + " [00FF0CFF]( +" + UnitBefore.StatDiff ("atk", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhanceLevel) + " )";
		DEF.text = "DEF: " + UnitBefore.StatCal ("def", UnitBefore.Level).ToString () + " [00FF0CFF]( +" + UnitBefore.StatDiff ("def", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhanceLevel) + " )";
		REC.text = "REC: " + UnitBefore.StatCal ("rec", UnitBefore.Level).ToString () + " [00FF0CFF]( +" + UnitBefore.StatDiff ("rec", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhanceLevel) + " )";
		return (CurrentLevel >= UnitBefore.Data.LevelMax);
	}

	/// <summary>
	/// Jumps the preview to level only when that level is higher. Equal or lower values leave every
	/// label as it is, so repeating the same level does nothing. Unlike the no-argument overload,
	/// it returns nothing.
	/// </summary>
	public void UpLevel (int level)
	{
		if (CurrentLevel < level){
			CurrentLevel = level;
			Message.text = UnitBefore.Name + " " + Localization.Get ("levelup");
			Level.text = "Lv." + UnitBefore.Level.ToString () + " -> " + CurrentLevel.ToString () + "/" + UnitBefore.Data.LevelMax.ToString ();
			HP.text = "HP: " + UnitBefore.StatCal ("hp", UnitBefore.Level).ToString () + " [00FF0CFF]( +" + UnitBefore.StatDiff ("hp", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhanceLevel) + " )";
			ATK.text = "ATK: " + UnitBefore.StatCal ("atk", UnitBefore.Level).ToString () + " [00FF0CFF]( +" + UnitBefore.StatDiff ("atk", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhanceLevel) + " )";
			DEF.text = "DEF: " + UnitBefore.StatCal ("def", UnitBefore.Level).ToString () + " [00FF0CFF]( +" + UnitBefore.StatDiff ("def", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhanceLevel) + " )";
			REC.text = "REC: " + UnitBefore.StatCal ("rec", UnitBefore.Level).ToString () + " [00FF0CFF]( +" + UnitBefore.StatDiff ("rec", UnitBefore.Level, UnitBefore.EnhanceLevel, CurrentLevel, UnitBefore.EnhanceLevel + enhanceLevel) + " )";
		}
	}
    //Character
	public void CharacterUpExp (Character data, int enhance)
	{
		// Mirrors UpExp for the character's current job: the max flag comes from ReachLevelMax,
		// while the level, name, XP bar and stats come from CurrentJob.
		LevelMax = data.ReachLevelMax;
		CharacterBefore = data;
		CurrentLevel = data.CurrentJob.Level;
		this.enhanceLevel = enhance;
		// Message
		if (LevelMax) {
			Message.text = CharacterBefore.CurrentJob.Name + " " + Localization.Get ("warning_level_maxed");
			Level.text = "Lv." + CharacterBefore.CurrentJob.Level.ToString () + "/" + CharacterBefore.CurrentJob.Data.LevelMax.ToString ();
		} else {
			Message.text = CharacterBefore.CurrentJob.Name + " " + Localization.Get ("unit_xp_increase");
			Level.text = "Lv." + CharacterBefore.CurrentJob.Level.ToString () + "->" + CharacterBefore.CurrentJob.Level.ToString () + "/" + CharacterBefore.CurrentJob.Data.LevelMax.ToString ();
		}
		CharacterBefore.CurrentJob.SetJobExpBar (XPbar);
		// Stat
		HP.text = "HP: " + CharacterBefore.CurrentJob.StatCal ("hp", CharacterBefore.CurrentJob.Level).ToString ();
		ATK.text = "ATK: " + CharacterBefore.CurrentJob.StatCal ("atk", CharacterBefore.CurrentJob.Level).ToString ();
		DEF.text = "DEF: " + CharacterBefore.CurrentJob.StatCal ("def", CharacterBefore.CurrentJob.Level).ToString ();
		REC.text = "REC: " + CharacterBefore.CurrentJob.StatCal ("rec", CharacterBefore.CurrentJob.Level).ToString ();
		// Enhance
		if (enhance <= 0) {
			Enhance.text = string.Empty;
			Bonus.text = string.Empty;
		} else {
			Enhance.text = Localization.Get ("unit_enhance") + " +" + enhance.ToString ();
			Bonus.text = Localization.Get ("stat_bonus") + " +" + (enhance * GameManager.instance.GameData.Unit.EnhanceStatUp).ToString () + "%";
			HP.text += " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("hp", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhance) + " )";
			ATK.text += " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("atk", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhance) + " )";
			DEF.text += " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("def", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhance) + " )";
			REC.text += " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("rec", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhance) + " )";
		}
	}


	/// <summary>
	/// Character counterpart of the no-argument UpLevel: it moves up one level per call, returns
	/// true once CurrentLevel reaches the current job's LevelMax, and needs CharacterUpExp to have
	/// run first.
	/// </summary>
	public bool CharacterUpLevel ()
	{
		++CurrentLevel;
		Message.text = CharacterBefore.CurrentJob.Name + " " + Localization.Get ("levelup");
		Level.text = "Lv." + CharacterBefore.CurrentJob.Level.ToString () + " -> " + CurrentLevel.ToString () + "/" + CharacterBefore.CurrentJob.Data.LevelMax.ToString ();
		HP.text = "HP: " + CharacterBefore.CurrentJob.StatCal ("hp", CharacterBefore.CurrentJob.Level).ToString () + " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("hp", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhanceLevel) + " )";
		ATK.text = "ATK: " + CharacterBefore.CurrentJob.StatCal ("atk", CharacterBefore.CurrentJob.Level).ToString () + " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("atk", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhanceLevel) + " )";
		DEF.text = "DEF: " + CharacterBefore.CurrentJob.StatCal ("def", CharacterBefore.CurrentJob.Level).ToString () + " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("def", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhanceLevel) + " )";
		REC.text = "REC: " + CharacterBefore.CurrentJob.StatCal ("rec", CharacterBefore.CurrentJob.Level).ToString () + " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("rec", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhanceLevel) + " )";
		return (CurrentLevel >= CharacterBefore.CurrentJob.Data.LevelMax);
	}

	/// <summary>
	/// Character counterpart of UpLevel(int): it updates only when level is above the current
	/// preview and never lowers it.
	/// </summary>
	public void CharacterUpLevel (int level)
	{
		if (CurrentLevel < level){
			CurrentLevel = level;
			Message.text = CharacterBefore.CurrentJob.Name + " " + Localization.Get ("levelup");
			Level.text = "Lv." + CharacterBefore.CurrentJob.Level.ToString () + " -> " + CurrentLevel.ToString () + "/" + CharacterBefore.CurrentJob.Data.LevelMax.ToString ();
			HP.text = "HP: " + CharacterBefore.CurrentJob.StatCal ("hp", CharacterBefore.CurrentJob.Level).ToString () + " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("hp", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhanceLevel) + " )";
			ATK.text = "ATK: " + CharacterBefore.CurrentJob.StatCal ("atk", CharacterBefore.CurrentJob.Level).ToString () + " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("atk", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhanceLevel) + " )";
			DEF.text = "DEF: " + CharacterBefore.CurrentJob.StatCal ("def", CharacterBefore.CurrentJob.Level).ToString () + " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("def", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhanceLevel) + " )";
			REC.text = "REC: " + CharacterBefore.CurrentJob.StatCal ("rec", CharacterBefore.CurrentJob.Level).ToString () + " [00FF0CFF]( +" + CharacterBefore.CurrentJob.StatDiff ("rec", CharacterBefore.CurrentJob.Level, CharacterBefore.CurrentJob.EnhanceLevel, CurrentLevel, CharacterBefore.CurrentJob.EnhanceLevel + enhanceLevel) + " )";
		}
	}
}

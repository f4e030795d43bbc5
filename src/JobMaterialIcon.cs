/*
 * Shows one material slot on the job-unlock screen in one of three states. SetUnknow shows only
 * the placeholder, and SetUnit shows a unit's border, icon and owned count. Hide turns every part
 * off. Each call records its state in CurrentState, which the unlock screen reads to decide
 * whether a tap shows drop hints.
 */
using UnityEngine;
using System;
using GlobalEnum;

public class JobMaterialIcon : MonoBehaviour 
{
	public GameObject Unknow;
	public UISprite Border;
	public UISprite AnyStar;
	public UILabel Bottom;
	public ImageHelper Image;

	public int Index;
	public int Rarity;
	public MaterialState CurrentState = MaterialState.NONE;

	public void SetUnknow()
	{
		CurrentState = MaterialState.UNKNOWN;

		Utils.Show(Unknow);
		Utils.Hide(Border.gameObject);
		Utils.Hide(AnyStar.gameObject);
		Utils.Hide(Bottom.gameObject);
		Utils.Hide(Image.gameObject);
	}

	public void SetUnit(UnitData data)
	{
		CurrentState = MaterialState.KNOWN;

		Utils.Show(Border.gameObject);
		Utils.Show(Bottom.gameObject);
		Utils.Show(Image.gameObject);

		Utils.Hide(Unknow);
		Utils.Hide(AnyStar.gameObject);

		// The count covers every owned unit with this ID. The colour is reset to white because the
		// unlock screen turns it red when units are short.
		Bottom.text = "Have " + GameManager.instance.UserObj.OUnit.CountID(data.ID);
		Bottom.color = Color.white;

		Border.spriteName = data.Element.Border();
		Image.GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(data.CodeName, "unit");
	}

	public void Hide()
	{
		CurrentState = MaterialState.NONE;

		Utils.Hide(Unknow);
		Utils.Hide(Border.gameObject);
		Utils.Hide(AnyStar.gameObject);
		Utils.Hide(Bottom.gameObject);
		Utils.Hide(Image.gameObject);
	}

	public enum MaterialState {UNKNOWN, KNOWN, NONE}
}

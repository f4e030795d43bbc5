/*
 * Fills a detail row for one item definition looked up by ID. It sets the icon, name, optional
 * count and description, and for weapons and armor a type block with the base stat. Any other item
 * type hides the type block and moves the description up into the freed space.
 */
using System;
using UnityEngine;

public class ItemList : MonoBehaviour
{
	public UI2DSprite Image;
	public GameObject Overlay;

	public UILabel NameLabel;

	public GameObject TypeContainer;
	public UI2DSprite TypeSprite;
	public Sprite WeaponSprite;
	public Sprite ArmorSprite;
	public UILabel TypeLabel;
	public UILabel BaseLabel;

	public UILabel CountLabel;

	public UILabel DescriptionLabel;

	public GameObject Equiped;

	// ************

	/// <summary>
	/// Gets the type sprite.
	/// </summary>
	/// <returns>The type sprite.</returns>
	/// <param name="type">Type.</param>
	private Sprite GetTypeSprite(GlobalEnum.ItemType type) {
		switch (type) {
			case GlobalEnum.ItemType.WEAPON:
				return WeaponSprite;
			case GlobalEnum.ItemType.ARMOR:
				return ArmorSprite;
			default:
				throw new Exception("Cannot find item type: " + type);
		}
	}

	/// <summary>
	/// Gets the name of the base stat type.
	/// </summary>
	/// <returns>The base stat type.</returns>
	/// <param name="type">Type.</param>
	private string BaseStatType(GlobalEnum.ItemType type) {
		switch (type) {
			case GlobalEnum.ItemType.WEAPON:
				return "ATK";
			case GlobalEnum.ItemType.ARMOR:
				return "DEF";
			default:
				throw new Exception("Cannot find item type: " + type);
		}
	}

	// ************

	public void Set(int itemID) {
		// A count of -1 leaves the count label empty, since any negative count blanks it.
		Set(itemID, -1);
	}

	public void Set(int itemID, int count) {
		Set(itemID, count, false);
	}

	public void Set(int itemID, int count, bool showOverlay) {
		ItemData item = GameManager.instance.ItemData.get(itemID);
		Image.sprite2D = IconManager.instance.Get(item.Codename, "item");

		// The overlay is optional, and Unity's object test skips it when it is unassigned.
		if (Overlay) {
			Overlay.SetActive(showOverlay);
		}

		NameLabel.text = item.Name;

		if (count < 0) {
			CountLabel.text = string.Empty;
		} else {
			// "n0" adds group separators, and the replace turns the Arabic thousands separator
			// into a comma. For example, 12345 is shown as "x12,345".
			CountLabel.text = "x" + count.ToString("n0").Replace("٬", ",");
		}

		DescriptionLabel.text = item.Description;

		SetType(item);
	}

	private void SetType(ItemData itemData) {
		// Only WEAPON and ARMOR reach SetEquipment, so the throwing default branches of
		// GetTypeSprite and BaseStatType are not hit from here.
		switch (itemData.Type) {
			case GlobalEnum.ItemType.WEAPON:
			case GlobalEnum.ItemType.ARMOR:
				SetEquipment(itemData);
				break;
			default:
				SetOther();
				break;
		}
	}

	private void SetEquipment(ItemData itemData) {
		Utils.Show(TypeContainer);
		TypeSprite.sprite2D = GetTypeSprite(itemData.Type);
		TypeLabel.text = Utils.UpperCaseFirst(itemData.Type.ToString(), ' ', false);
		BaseLabel.text = BaseStatType(itemData.Type) + " +" + itemData.BaseStat.ToString("n0").Replace("٬", ",");
	}

	private void SetOther() {
		Utils.Hide(TypeContainer);
		// Moves the description's top anchor to take the space of the hidden type block.
		DescriptionLabel.topAnchor.Set(0.7f, 0.0f);
	}

	// ************

	public void SetCount(int count) {
		CountLabel.text = "x" + count.ToString("n0").Replace("٬", ",");
	}

	public void SetEquiped(bool isEquip) {
		Equiped.SetActive(isEquip);
	}
}

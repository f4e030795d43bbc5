/*
 * Shows one item as a row or icon with its image, name, type, base stat, enhance level and
 * description, plus an optional holder portrait and warning. Widgets that are not wired are
 * skipped, so the same component serves full rows and plain icons. A click equips the stored item
 * through UnitAndCharacterInfoPanel only if SetEquipmentInfo enabled equipping.
 */
using UnityEngine;
using System;

public class EquipmentIcon : MonoBehaviour
{
    public UI2DSprite Image;
    public GameObject HolderContainer;
    public UI2DSprite HolderImage;
    public UILabel NameLabel;
    public GameObject TypeContainer;
    public UI2DSprite TypeSprite;
    public Sprite WeaponSprite;
    public Sprite ArmorSprite;
    public UILabel TypeLabel;
    public UILabel BaseLabel;
    public UILabel DescriptionLabel;
    public UILabel EnhanceLabel;
    public GameObject EquipedLogo;
    public GameObject WarningContainer;

    [HideInInspector]
    public int StorageID;
    [HideInInspector]
    public int HolderID;
    
    /// <summary>
    /// This is set by SetEquipmentInfo. The one-argument overload passes false, which makes the
    /// icon display-only.
    /// </summary>
    bool mCanEquip;

    /// <summary>
    /// Only weapons and armor have a type sprite; any other type throws.
    /// </summary>
    Sprite GetTypeSprite(GlobalEnum.ItemType type)
    {
        switch (type)
        {
            case GlobalEnum.ItemType.WEAPON:
                return WeaponSprite;
            case GlobalEnum.ItemType.ARMOR:
                return ArmorSprite;
            default:
                throw new Exception("Cannot find item type: " + type);
        }
    }

    /// <summary>
    /// The base stat is named ATK for weapons and DEF for armor; other types throw.
    /// </summary>
    string BaseStatType(GlobalEnum.ItemType type)
    {
        switch (type)
        {
            case GlobalEnum.ItemType.WEAPON:
                return "ATK";
            case GlobalEnum.ItemType.ARMOR:
                return "DEF";
            default:
                throw new Exception("Cannot find item type: " + type);
        }
    }

    public void ClickCall(GameObject obj)
    {
        if (this.mCanEquip)
        {
            UnitAndCharacterInfoPanel.instance.Equip(this.StorageID);
        }
    }

    public void SetEquipmentInfo(Item item)
    {
        SetEquipmentInfo(item, false);
    }

    /// <summary>
    /// This records the storage ID that ClickCall later passes to Equip.
    /// </summary>
    public void SetEquipmentInfo(Item item, bool canEquip)
    {
        this.mCanEquip = canEquip;
        this.StorageID = item.StorageID;

        if (this.EnhanceLabel != null)
        {
            if (item.EnhanceLevel > 0)
            {
                this.EnhanceLabel.text = "+" + item.EnhanceLevel.ToString();
            }
            else
            {
                this.EnhanceLabel.text = string.Empty;
            }
        }

        // Name, type sprite, type label and base stat are all written only when NameLabel is
        // wired. For example, a weapon with stat 120 shows "ATK +" followed by 120 as formatted by
        // Utils.NumberFormat.
        if (this.NameLabel != null)
        {
            NameLabel.text = item.Data.Name;

            TypeSprite.sprite2D = GetTypeSprite(item.Data.Type);
            TypeLabel.text = Utils.UpperCaseFirst(item.Data.Type.ToString(), ' ', false);
            BaseLabel.text = BaseStatType(item.Data.Type) + " +" + Utils.NumberFormat(item.Stat);
        }

        if (this.DescriptionLabel != null)
        {
            this.DescriptionLabel.text = item.Data.Description;
        }
    }

    public void Unset(Sprite DefaultImage)
    {
        this.EnhanceLabel.text = string.Empty;
        this.SetImage(DefaultImage);
    }

    /// <summary>
    /// The image is always sized to 75x75, whatever the sprite's own size.
    /// </summary>
    public void SetImage(Sprite sprite)
    {
        this.Image.sprite2D = sprite;
        this.Image.SetDimensions(75, 75);
    }

    public void SetHolderImage(Sprite sprite)
    {
        SetHolderImage(sprite, false);
    }

    /// <summary>
    /// This shows the holder container with a 30x30 portrait. isIgnoreHolderFade clears the
    /// container's own sprite so that only the portrait shows.
    /// </summary>
    public void SetHolderImage(Sprite sprite, bool isIgnoreHolderFade)
    {
        Utils.Show(this.HolderContainer);

        if (isIgnoreHolderFade)
        {
            this.HolderContainer.GetComponent<UISprite>().spriteName = null;
        }

        this.HolderImage.sprite2D = sprite;
        this.HolderImage.SetDimensions(30, 30);
    }

    /// <summary>
    /// The warning text is written to a label on the container itself.
    /// </summary>
    public void SetWarning(string warningText)
    {
        Utils.Show(this.WarningContainer);
        this.WarningContainer.GetComponent<UILabel>().text = warningText;
    }
}

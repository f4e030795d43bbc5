/*
 * Lists the player's items of one type in a grid so one can be chosen for the player character or
 * for the unit given by HolderID. Show works out which storage ID is equipped in that slot, then
 * Render rebuilds the grid. The grid holds an optional remove bar, then the equipped item marked
 * with its logo, then every other item tagged with its holder's portrait. ButtonRemove unequips
 * the slot on the right owner, flags UnitAndCharacterInfoPanel to refresh that owner, and goes
 * back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EquipmentController : MonoBehaviour
{
    public UIScrollView SV;
    public UIGrid Grid;

    public GlobalEnum.ItemType Type;
    public int? EquipedID;
    public int? HolderID;
    
    public void Show(GlobalEnum.ItemType type)
    {
        Show(type, null);
    }

    /// <summary>
    /// With a holder, the unit's storage IDs use negative for empty and only WEAPON and ARMOR are
    /// handled. Without a holder, the character's nullable IDs are used, and any type other than
    /// weapon, armor or pet throws.
    /// </summary>
    public void Show(GlobalEnum.ItemType type, int? holder)
    {
        this.Type = type;
        this.HolderID = holder;

        if (HolderID.HasValue)
        {
            switch (this.Type)
            {
                case GlobalEnum.ItemType.WEAPON:
                    if (GameManager.instance.UserObj.OUnit.Unit(holder.Value).WeaponStorageID >= 0)
                    {
                        this.EquipedID = GameManager.instance.UserObj.OUnit.Unit(holder.Value).WeaponStorageID;
                    } else
                    {
                        this.EquipedID = null;
                    }
                    break;
                case GlobalEnum.ItemType.ARMOR:
                    if (GameManager.instance.UserObj.OUnit.Unit(holder.Value).ArmorStorageID >= 0)
                    {
                        this.EquipedID = GameManager.instance.UserObj.OUnit.Unit(holder.Value).ArmorStorageID;
                    }else
                    {
                        this.EquipedID = null;
                    }
                    break;
            }
        }
        else
        {
            switch (this.Type)
            {
                case GlobalEnum.ItemType.WEAPON:                 
                    if (GameManager.instance.UserObj.Character.WeaponStorageID.HasValue)
                    {
                        this.EquipedID = GameManager.instance.UserObj.Character.WeaponStorageID.Value;
                    }
                    else
                    {
                        this.EquipedID = null;
                    }
                    break;
                case GlobalEnum.ItemType.ARMOR:
                    if (GameManager.instance.UserObj.Character.ArmorStorageID.HasValue)
                    {
                        this.EquipedID = GameManager.instance.UserObj.Character.ArmorStorageID.Value;
                    }
                    else
                    {
                        this.EquipedID = null;
                    }
                    break;
                case GlobalEnum.ItemType.PET:
                    if (GameManager.instance.UserObj.Character.PetStorageID.HasValue)
                    {
                        this.EquipedID = GameManager.instance.UserObj.Character.PetStorageID.Value;
                    }
                    else
                    {
                        this.EquipedID = null;
                    }
                    break;
                default:
                    throw new UnityException("Unknow Equipment type");
            }
        }

        Navigation.instance.setLabel();

        // Rendering runs as a coroutine because each row prefab is loaded asynchronously.
        StartCoroutine(Render(GameManager.instance.UserObj.OItem.ListByType(this.Type)));
    }

    IEnumerator Render(List<Item> Items)
    {
        Utils.ClearGrid(this.Grid);

        // The remove row is added only when something is equipped, and its button calls
        // ButtonRemove.
        if (EquipedID.HasValue && EquipedID.Value >= 0)
        {
            var requestRemoveBar = Resources.LoadAsync<GameObject>("RemoveBar");

            yield return requestRemoveBar;

            GameObject RemoveRow = Instantiate(requestRemoveBar.asset as GameObject);
            RemoveRow.GetComponent<UIButton>().onClick.Add(new EventDelegate(ButtonRemove));
            Grid.AddChild(RemoveRow.transform);
        }

        var requestEquipment = Resources.LoadAsync<GameObject>("Equipment");

        yield return requestEquipment;

        GameObject EquipmentRowPrototype = requestEquipment.asset as GameObject;

        // The equipped item goes first, read from the Items dictionary using its storage ID as a
        // string key.
        if (this.EquipedID.HasValue && this.EquipedID.Value >= 0)
        {
            GameObject Row = Instantiate(EquipmentRowPrototype);
            EquipmentIcon Icon = Row.GetComponent<EquipmentIcon>();
            Item item = GameManager.instance.UserObj.OItem.Items[this.EquipedID.Value.ToString()];

            Icon.SetEquipmentInfo(item, true);
            Icon.SetImage(IconManager.instance.Get(item.Codename, "item"));
            Utils.Show(Icon.EquipedLogo);

            if (HolderID.HasValue)
            {
                Icon.HolderID = HolderID.Value;
            }

            Grid.AddChild(Row.transform);
        }

        var EquipedItems = GameManager.instance.UserObj.OUnit.EquipedItem;

        foreach (Item item in Items)
        {
            //Avoid duplicate
            if (item.StorageID == this.EquipedID)
            {
                continue;
            }

            GameObject Row = Instantiate(EquipmentRowPrototype);
            EquipmentIcon Icon = Row.GetComponent<EquipmentIcon>();
            Icon.SetEquipmentInfo(item, true);
            Icon.SetImage(IconManager.instance.Get(item.Codename, "item"));

            // Items worn by the player character get the character's job icon. Otherwise, if
            // EquipedItems maps the storage ID to a unit, that unit's icon is used. Items held by
            // nobody get no holder image.
            if (GameManager.instance.UserObj.Character.ArmorStorageID.Equals(item.StorageID)
               || GameManager.instance.UserObj.Character.WeaponStorageID.Equals(item.StorageID)
               || GameManager.instance.UserObj.Character.PetStorageID.Equals(item.StorageID))
            {
                Icon.SetHolderImage(IconManager.instance.Get(GameManager.instance.UserObj.Character.CodeName, "job"));
            }
            else if (EquipedItems.ContainsKey(item.StorageID))
            {
                Icon.SetHolderImage(IconManager.instance.Get(GameManager.instance.UnitData.get(EquipedItems[item.StorageID]).CodeName, "unit"));
            }

            // When a unit is the target, each row carries its ID.
            if (HolderID.HasValue)
            {
                Icon.HolderID = HolderID.Value;
            }

            Grid.AddChild(Row.transform);
        }

        // If no rows were added, a localized "equipment" label fills the grid instead.
        Utils.AddLabelIfGridIsEmpty(Grid, Localization.Get("equipment"));

        // Waiting one frame lets the new rows settle before the grid is laid out.
        yield return null;

        this.Grid.Reposition();
    }

    /// <summary>
    /// The mustUpdate flag tells UnitAndCharacterInfoPanel whether the unit or the character
    /// changed; it is set before Back returns to that panel.
    /// </summary>
    public void ButtonRemove()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Cancel);

        if (HolderID.HasValue)
        {
            UnitAndCharacterInfoPanel.instance.mustUpdateUnit = true;
            GameManager.instance.UserObj.OUnit.Unit(HolderID.Value).UnEquip(Type);
        }
        else
        {
            UnitAndCharacterInfoPanel.instance.mustUpdateCharacter = true;
            GameManager.instance.UserObj.Character.UnEquip(Type);
        }

        UnitAndCharacterInfoPanel.instance.Back();
    }
}

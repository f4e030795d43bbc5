/*
 * Click handler for a home-screen team slot. A slot with a StorageID opens that unit's info, and a
 * slot without one acts as the character button.
 */
using UnityEngine;
using System;

public class HomeUnitSprite : MonoBehaviour {
    enum Type { Unit, Character }
    [HideInInspector]
    public int? StorageID;

    /// <summary>
    /// A null StorageID means the character slot. HomePanel._loadImage sets it only on filled unit
    /// slots.
    /// </summary>
    Type type {
        get {
            if (StorageID != null) return Type.Unit;
            else return Type.Character;
        }
    }

    void OnClick() {
        switch (type) {
            case Type.Unit:
                SoundManager.SFX.Play(SoundManager.SFX.OK);
                GameManager.instance.LoadUnitInfo(StorageID.Value, "storage");
                break;

            case Type.Character:
                HomePanel.instance.CharacterButtonClick();
                break;
        }
    }
}

/*
 * Routes the upgrade-prepare button to the prepare stage that matches the unit panel's current
 * stage. If the selected material includes a rare unit or character, the stage change is first
 * sent to a rarity confirmation box as a callback.
 */
using UnityEngine;

public class ButtonUpgradePrepare : MonoBehaviour
{
    public void OnClick()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);
        // In any stage other than the two cases below, the click only plays the menu sound.
        switch (UnitPanel.instance.currentState)
        {
            case UnitPanel.UnitStage.UNIT_UPGRADE_ADD:
                // The confirm method is passed as a delegate, so the stage change happens only if
                // the message box invokes it.
                if (UnitPanel.instance.UnitUpgrade.FoundRareUnit)
                {
                    MessageBoxPanel.instance.CheckRarity(UnitUpgradeConfirm);
                }
                else
                {
                    this.UnitUpgradeConfirm();
                }
                break;
            case UnitPanel.UnitStage.CHARACTER_UPGRADE:
                if (UnitPanel.instance.UnitUpgrade.FoundRareCharacter)
                {
                    MessageBoxPanel.instance.CheckRarity(CharacterUpgradeConfirm);
                }
                else
                {
                    this.CharacterUpgradeConfirm();
                }
                break;
        }
    }

    void UnitUpgradeConfirm()
    {
        UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_UPGRADE_PREPARE);
    }

    void CharacterUpgradeConfirm()
    {
        UnitPanel.instance.Show(UnitPanel.UnitStage.CHARACTER_UPGRADE_PREPARE);
    }
}

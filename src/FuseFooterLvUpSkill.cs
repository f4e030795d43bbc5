/*
 * Shows the skill-upgrade result panel with the new level and that level's active-skill
 * description, or hides it on failure. A unit's label is its current SkillLevel plus one, while a
 * character's job level is shown as it stands. OnEnable blanks both labels.
 */
using UnityEngine;

public class FuseFooterLvUpSkill : MonoBehaviour 
{
    public GameObject Success;
    public UILabel SuccessSkillName;
    public UILabel SuccessSkillDescription;

    private void OnEnable()
    {
        SuccessSkillName.text = string.Empty;
        SuccessSkillDescription.text = string.Empty;
    }

    public void ResultSuccess(Unit unit)
    {
        Utils.Show(Success);

        // Previews the next level: a unit at SkillLevel 2 shows "LV. 3" and the level-3
        // description.
        SuccessSkillName.text = "LV. " + (unit.SkillLevel + 1);
        SuccessSkillDescription.text = unit.Data.ActiveSkillDescription(unit.SkillLevel + 1);
    }

    public void ResultSuccessCharacter(Character CharObj)
    {
        Utils.Show(Success);

        SuccessSkillName.text = "LV. " + CharObj.CurrentJob.SkillLevel + "";
        SuccessSkillDescription.text = CharObj.CurrentJob.Data.ActiveSkillDescription(CharObj.CurrentJob.SkillLevel);
    }

    public void ResultFail()
    {
        Utils.Hide(Success);
    }

    public void ResultFailCharacter()
    {
        Utils.Hide(Success);
    }
}

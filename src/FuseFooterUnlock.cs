/*
 * Footer for a newly unlocked job that shows its name at level 1 and its base stats; OnEnable
 * blanks every label, so old values stay hidden until Render is called with job data.
 */
using UnityEngine;


public class FuseFooterUnlock : MonoBehaviour
{
    public UILabel JobName;
    public UILabel HP;
    public UILabel ATK;
    public UILabel DEF;
    public UILabel REC;

    private void OnEnable()
    {
        this.JobName.text = string.Empty;
        this.HP.text = string.Empty;
        this.ATK.text = string.Empty;
        this.DEF.text = string.Empty;
        this.REC.text = string.Empty;
    }

    public void Render(JobData data)
    {
        // The job name depends on the player character's gender.
        this.JobName.text = data.JobName(GameManager.instance.UserObj.Character.Gender) + " Lv.1";
        this.HP.text = "HP: " + Utils.NumberFormat(data.HP);
        this.ATK.text = "ATK: " + Utils.NumberFormat(data.ATK);
        this.DEF.text = "DEF: " + Utils.NumberFormat(data.DEF);
        this.REC.text = "REC: " + Utils.NumberFormat(data.REC);
    }
}

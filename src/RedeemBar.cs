/*
 * A redeem list row. Its GameObject name doubles as the code name passed to GetCode on select.
 */
using UnityEngine;

public class RedeemBar : MonoBehaviour
{
    public UILabel NameLabel;

    public void UpdateName(string newName)
    {
        this.name = newName;
        this.NameLabel.text = this.name;
    }

    public void OnSelectItem()
    {
        RedeemCodeContainer.instance.GetCode(this.name);
    }
}

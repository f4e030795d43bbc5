using UnityEngine;

/// <summary>
/// One row of the player's records: the badge reached, the record's name and the points made.
/// </summary>
public class RecordBar : MonoBehaviour
{
    public UISprite BadgeSprite;
    public UILabel NameLabel;
    public UILabel PointLabel;

    public void SetInfo(string badge, string codename, int point)
    {
        BadgeSprite.spriteName = badge;
        NameLabel.text = Localization.Get(codename);
        PointLabel.text = Utils.NumberFormat(point);
    }
}

using UnityEngine;

/// <summary>
/// Tells the player the unit box or the bag is full, before a summon, craft or reward that
/// would overflow it.
/// </summary>
public class OverCapPanel : MonoBehaviour
{
    public enum Type
    {
        UNIT,
        ITEM
    }

    public static OverCapPanel instance;

    public GameObject Container;
    public UILabel MessageLabel;

    void Awake()
    {
        instance = this;
        Utils.Hide(Container);
    }

    public void Show(Type type)
    {
        MessageLabel.text = Localization.Get(type == Type.UNIT ? "over_cap_unit" : "over_cap_item");
        Utils.Show(Container);
        LoadingPanel.instance.Hide();
    }

    public void Close()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Cancel, false);
        Utils.Hide(Container);
    }

    void OnDestroy()
    {
        instance = null;
    }
}

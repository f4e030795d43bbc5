using UnityEngine;

/// <summary>
/// A button that opens a main page; its GameObject name picks the page. The map's village opens
/// the town.
/// </summary>
public class MenuBarButton : MonoBehaviour
{
    float LastClickTime;

    public void OnClick()
    {
        // A second tap while the first page is still opening is dropped.
        if (Time.time - LastClickTime < 0.5f || !PageController.instance.PageLoaded)
        {
            return;
        }
        LastClickTime = Time.time;
        SoundManager.SFX.Play(SoundManager.SFX.Menu);

        // Each case records its page with the navigation and destroys the copy of it already shown
        // before it loads again, so one copy stays; the shop is one panel that is only shown.
        switch (gameObject.name)
        {
            case "Home":
                Navigation.instance.GoTo(Navigation.GamePage.Home);
                if (HomePanel.instance != null) HomePanel.instance.Hide();
                GameManager.instance.LoadHomePanel();
                break;
            case "Quest":
                Navigation.instance.GoTo(Navigation.GamePage.Quest);
                if (QuestPanel.instance != null) QuestPanel.instance.Hide();
                GameManager.instance.LoadQuestPanel();
                break;
            case "Town":
            case "Village":
                Navigation.instance.GoTo(Navigation.GamePage.Town);
                if (TownPanel.instance != null) TownPanel.instance.Hide();
                GameManager.instance.LoadTownPanel();
                break;
            case "Unit":
                Navigation.instance.GoTo(Navigation.GamePage.Unit);
                if (UnitPanel.instance != null) UnitPanel.instance.Hide();
                GameManager.instance.LoadUnitPanel();
                break;
            case "Summon":
                Navigation.instance.GoTo(Navigation.GamePage.Summon);
                if (SummonPanel.instance != null) SummonPanel.instance.Hide();
                GameManager.instance.LoadSummonPanel();
                break;
            case "Shop":
                Navigation.instance.GoTo(Navigation.GamePage.Shop);
                ShopPanel.instance.Show();
                break;
            case "Arena":
                Navigation.instance.GoTo(Navigation.GamePage.Arena);
                if (ArenaPanel.instance != null) ArenaPanel.instance.Hide();
                GameManager.instance.LoadArenaPanel();
                break;
            case "Vortex":
                Navigation.instance.GoTo(Navigation.GamePage.Vortex);
                if (VortexPanel.instance != null) VortexPanel.instance.Hide();
                GameManager.instance.LoadVortextPanel();
                break;
            default:
                Debug.LogWarning("MenuBarButton without a page: " + gameObject.name);
                break;
        }
    }
}

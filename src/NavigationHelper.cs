/// <summary>
/// Reads the state a page is in, for code that depends on where the player came from.
/// </summary>
public static class NavigationHelper
{
    public static UnitPanel.UnitStage GetCurrentPageState(Navigation.GamePage page)
    {
        switch (page)
        {
            case Navigation.GamePage.Unit:
                return UnitPanel.instance ? UnitPanel.instance.currentState : UnitPanel.UnitStage.NORMAL;
            default:
                throw new System.ArgumentException("No page state for " + page);
        }
    }
}

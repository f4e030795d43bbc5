using System;
using SimpleJSON;

/// <summary>
/// Fakes the send win/loss/revive requests from the server.
/// </summary>
public partial class BattleIOProxyFake : IBattleIOProxy {
    /// <param name="aDrop">A drop.</param>
    /// <param name="aBag">A bag.</param>
    /// <param name="aBattle">A battle.</param>
    /// <param name="survivedArmy">Survived army.</param>
    /// <param name="cb">Cb.</param>
    public void SendWinRequest(
        string DungeonEnterID,
        JSONClass aDrop,
        JSONArray aBag,
        JSONArray aBattle,
        JSONNode survivedArmy,
        Action<JSONNode> cb) {
        // Calls back at once with a null response, so the battle goes on without waiting on a
        // server.
        cb(null);
    }

    /// <summary>
    /// Win/Loss button "yes" press
    /// </summary>
    public void SendLoseRequest(Action<JSONNode, String> cb) {
        cb(null, String.Empty);
    }

    /// <summary>
    /// Tied with the Win/Loss yes button.
    /// </summary>
    public void SendReviveRequest(String DungeonLoseID, Action cb) {
        cb();
    }

    /// <summary>
    /// When the player pressed the reset button.
    /// </summary>
    public void ResetBattle(Action<JSONNode, bool> BattleInitUpdate) {
        // QuestFakeInput is parsed again on every reset, so each reset starts from fresh battle
        // data rather than a shared node.
        BattleInitUpdate(JSONNode.Parse(QuestFakeInput), false);
    }
}

using UnityEngine;

/// <summary>
/// Sits in the battle scene and starts the entered battle once it has loaded.
/// </summary>
public class BattleLauncher : MonoBehaviour
{
    void Start()
    {
        // BattleManager resets the field on the frame after its Start; the entered battle starts
        // after that reset, so it is started once, on the data the server sent.
        Utils.DoNextFrame(GameManager.instance.AfterLoadSceneBattle);
    }
}

using SimpleJSON;
using UnityEngine;

/// <summary>
/// Handles the initial scene loading of a battle integration test.
/// 
/// Simplified lifecycle from BattleLoading.cs
/// </summary>
public class BattleLauncherFake : MonoBehaviour {
    public GlobalEnum.BattleTestModeType BattleTestMode;
    public static BattleLauncherFake instance;
    private BattleIOProxyFake BattleInput;
    private bool IsInit;

    private void Awake() {
        // Static handle that test steps such as BattleTestReset use to reach this launcher.
        instance = this;
    }

    private void Start() {
        Init();
    }

    /// <summary>
    /// Instantiates the BattleIOProxyFake and populates
    /// function references.
    /// </summary>
    private void Init() {
        if (IsInit) return;

        // Runs from Start rather than Awake, so BattleManager.instance should already be set by
        // the time it is read.
        BattleInput = new BattleIOProxyFake(
            BattleTestMode,
            BattleManager.instance.BattleInitUpdate);

        // From here on, BattleManager's win, loss, revive and reset calls go to the fake.
        BattleManager.instance.IOProxy = BattleInput;
    }

    /// <summary>
    /// Resets the battle.
    /// </summary>
    public void ResetBattle() {
        // ResetBattle may be called before Start has run Init.
        Init();
        BattleInput.ResetBattle(BattleManager.instance.BattleInitUpdate);
    }
}

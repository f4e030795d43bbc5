using UnityEngine;

public class BattleLauncher : MonoBehaviour
{
    void Start()
    {
        GameManager.instance.AfterLoadSceneBattle();
    }
}

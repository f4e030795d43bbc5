using UnityEngine;

public class BattleLauncher : MonoBehaviour
{
    void Start()
    {
    }
}

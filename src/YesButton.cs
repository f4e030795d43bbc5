/*
 * Routes a click on this button to the message box's confirm path.
 */
using UnityEngine;

public class YesButton : MonoBehaviour
{
    void OnClick()
    {
        MessageBoxPanel.instance.CallbackRun();
    }
}

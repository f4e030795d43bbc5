/*
 * Clicking hides the result container and shows the unit panel again.
 */
using UnityEngine;

public class ResultContainer : MonoBehaviour {

    public GameObject Container;

    void OnClick()
    {
        Container.SetActive(false);
        UnitPanel.instance.Show();
    }
}

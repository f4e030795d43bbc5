/*
 * Switches to the tip view after the home panel loads: ShowTip queues a callback on GameManager's
 * AfterLoadHome list before requesting the home panel, so the callback is in place when loading
 * finishes.
 */
using UnityEngine;

public class LoseTipPanel : MonoBehaviour 
{
    public GameObject PopupContainer;
    public GameObject TipContainer;
    public UIScrollView ScrollView;
    public UIGrid Grid;

    public void ShowTip()
    {
        GameManager.instance.AfterLoadHome.Add(() =>
        {
            Utils.Hide(PopupContainer);
            Utils.Show(TipContainer);
            var parent = GameObject.FindGameObjectWithTag("ContainerExcludeMenu").transform;
            TipContainer.GetComponent<UIWidget>().topAnchor.Set(parent, 1, 0);
            TipContainer.GetComponent<UIWidget>().bottomAnchor.Set(parent, 0, 0);

            // Waits one frame so the newly shown and re-anchored container is laid out before the
            // grid and scroll view recalculate.
            Utils.DoNextFrame(() =>
            {
                Grid.Reposition();
                ScrollView.ResetPosition();
            });
        });
        GameManager.instance.LoadHomePanel();
    }

    public void Hide()
    {
        Destroy(this.gameObject);
    }
}

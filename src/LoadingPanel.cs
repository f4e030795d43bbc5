using UnityEngine;

/// <summary>
/// Loading overlays: the small spinner, the black cover and the scene-load bar, plus an input
/// block. Hide is skipped while stayCount is above zero, each skipped Hide counting it down.
/// </summary>
public class LoadingPanel : MonoBehaviour
{
    public static LoadingPanel instance;

    public GameObject BlockOverlay;
    public GameObject SmallContainer;
    public GameObject BlackBlock;
    public GameObject SceneLoadContainer;
    public UIProgressBar SceneLoadProgressBar;
    public UILabel Label;

    [HideInInspector]
    public int stayCount = 0;

    void Awake()
    {
        instance = this;
        Utils.Hide(BlockOverlay, SmallContainer, BlackBlock, SceneLoadContainer);
    }

    public void ShowSmall()
    {
        Utils.Hide(BlackBlock, SceneLoadContainer);
        Utils.Show(SmallContainer);
    }

    public void ShowBlackBlock()
    {
        Utils.Hide(SmallContainer, SceneLoadContainer);
        Utils.Show(BlackBlock);
    }

    public void ShowSceneLoad(float progress)
    {
        Utils.Hide(SmallContainer);
        Utils.Show(BlackBlock, SceneLoadContainer);
        SceneLoadProgressBar.value = Mathf.Clamp01(progress);
    }

    public void LabelSet(string text)
    {
        Label.text = text;
    }

    public void Hide()
    {
        if (stayCount > 0)
        {
            stayCount--;
            return;
        }
        Utils.Hide(SmallContainer, BlackBlock, SceneLoadContainer);
    }

    /// <summary>
    /// Blocks touches on everything below while true.
    /// </summary>
    public void Block(bool isBlock)
    {
        Utils.SetActive(BlockOverlay, isBlock);
    }

    void OnDestroy()
    {
        instance = null;
    }
}

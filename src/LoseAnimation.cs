using UnityEngine;

/// <summary>
/// What gets pressed when the lose screen is shown.
/// </summary>
public class LoseAnimation : MonoBehaviour {

    private void OnClick() {
        // The tutorial's boss battle is lost by design; the story goes on after it.
        if (TutorialController.instance) {
            Utils.Hide(TutorialController.instance.Battle2Controller.gameObject);
            TutorialPlotPanel.instance.Init(4);
        }
    }
}

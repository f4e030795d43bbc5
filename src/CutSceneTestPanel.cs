/*
 * Steps through cut scenes by ID for testing. Load sets the Prev/Next buttons, writes the ID into
 * the input field and asks Loader to open a plot panel for that ID. Next, Prev and LoadByInput
 * first destroy any open panel, then load the next, previous or typed ID one frame later.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutSceneTestPanel : MonoBehaviour {
    public static CutSceneTestPanel instance;

    public UIInput Input;
    public UIButton NextButton;
    public UIButton PrevButton;

    void Awake() {
        instance = this;
    }

    // Use this for initialization
    void Start() {
        LoadingPanel.instance.Hide();
        Load(1);
    }

    public void LoadByInput() {
        if (PlotPanel.instance != null) {
            // Swapping in an empty callback before destroying keeps the destroy from firing Next
            // and loading an extra scene.
            PlotPanel.instance.OnDestroyCb = () => { };
            DestroyImmediate(PlotPanel.instance.gameObject);
        }

        Utils.DoNextFrame(() => {
            // int.Parse throws if the input text is not a whole number.
            Load(int.Parse(Input.value));
        });
    }

    public void Load(int ID){
        PrevButton.isEnabled = true;
        NextButton.isEnabled = true;
        // For example, ID 1 disables Prev and ID 147 disables Next.
        if (ID <= 1) {
            PrevButton.isEnabled = false;
        }else if (ID >= 147) {
            NextButton.isEnabled = false;
        }
        Input.value = ID.ToString();
        Loader.plotPanel(null, () => {
            // When the panel closes by itself, Next runs and reads the ID written above, so
            // playback moves on to ID + 1.
            PlotPanel.instance.OnDestroyCb = Next;
            PlotPanel.instance.Init(ID);
        });
    }

    public void Next(){
        if (PlotPanel.instance != null) {
            PlotPanel.instance.OnDestroyCb = () => { };
            DestroyImmediate(PlotPanel.instance.gameObject);
        }

        Utils.DoNextFrame(() => {
            Load(int.Parse(Input.value) + 1);
        });
    }

    public void Prev() {
        if (PlotPanel.instance != null) {
            PlotPanel.instance.OnDestroyCb = () => { };
            DestroyImmediate(PlotPanel.instance.gameObject);
        }

        Utils.DoNextFrame(() => {
            Load(int.Parse(Input.value) - 1);
        });
    }

    void OnDestroy() {
        instance = null;
    }
}

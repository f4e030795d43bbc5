/*
 * Picks the tutorial step to resume when the scene starts, by checking PlayerPrefs completion
 * flags in a fixed order. It then plays a plot cutscene through TutorialPlotPanel, opens one of
 * two tutorial battles, or, once every flag is set, reports completion to the server and loads the
 * Main scene. A static instance is set in Awake and cleared in OnDestroy, so other scripts can
 * call InitBattle1 or InitBattle2.
 */
using UnityEngine;
using SimpleJSON;
public class TutorialController : MonoBehaviour {
    public static TutorialController instance;
	public GameObject BG;
    public TutorialBattle1Controller Battle1Controller;
    public TutorialBattle2Controller Battle2Controller;

    public GameObject Loading1Container;
    public UIProgressBar Loading1ProgressBar;

    public GameObject Loading2Container;
    public UIProgressBar Loading2ProgressBar;

    public GameObject HeaderPanel;
    public GameObject NavigationPanel;
    public GameObject HomePanel;
    public GameObject SummonPanel;
	void Awake(){
		instance = this;
	}

	// Use this for initialization
	void Start () {
        Destroy(AssetBundleManager.instance.gameObject);

        // The first flag still at 0 (the default when unset) decides the step. For example, if
        // cutscene 1 and battle 1 are done but cutscene 2 is not, cutscene 2 plays, so the order
        // of these checks matters.
        if (PlayerPrefs.GetInt("complete_cutscene_1", 0) == 0)
        {
            TutorialPlotPanel.instance.Init(1);
        }
        else if (PlayerPrefs.GetInt("complete_tutorial_battle_1",0) == 0)
        {
            InitBattle1();
        }
        else if (PlayerPrefs.GetInt("complete_cutscene_2", 0) == 0)
        {
            TutorialPlotPanel.instance.Init(2);
        }
        else if (PlayerPrefs.GetInt("complete_cutscene_3", 0) == 0)
        {
            TutorialPlotPanel.instance.Init(3);
        }
        else if (PlayerPrefs.GetInt("complete_tutorial_battle_2", 0) == 0)
        {
            InitBattle2();
        }
        else if (PlayerPrefs.GetInt("complete_cutscene_4", 0) == 0)
        {
            TutorialPlotPanel.instance.Init(4);
        }
        else if (PlayerPrefs.GetInt("complete_cutscene_6", 0) == 0)
        {
            TutorialPlotPanel.instance.Init(6);
        }
		else if (PlayerPrefs.GetInt ("complete_cutscene_148-4", 0) == 0) {
			// Cutscene 148 is tracked under the key "complete_cutscene_148-4", not
			// "complete_cutscene_148".
			TutorialPlotPanel.instance.Init(148);
		}
        else
        {
            LoadingPanel.instance.ShowBlackBlock();
            LoadingPanel.instance.ShowSmall();
            // Main is loaded only from the request callback, so the black block and loader stay up
            // until the server responds.
            RequestHelper.sendRequest(ConfigUrl.TutorialCompleted, delegate(JSONNode req) {
                SceneController.instance.LoadLevel("Main");
            });
        }
	}

    public void InitBattle1()
    {
        LoadingPanel.instance.ShowBlackBlock();
        LoadingPanel.instance.ShowSmall();
        Utils.Show(Battle1Controller.gameObject);
        Battle1Controller.Show(1);
        // Init and hiding the overlay are deferred through Utils.DoNextFrame with 5, after the
        // battle object is shown; battle 1 also receives Show(1) first.
        Utils.DoNextFrame(5, delegate() { 
            Battle1Controller.Init(); 
            LoadingPanel.instance.Hide(); 
        });
    }

    public void InitBattle2()
    {
        LoadingPanel.instance.ShowBlackBlock();
        LoadingPanel.instance.ShowSmall();
        Utils.Show(Battle2Controller.gameObject);
        Utils.DoNextFrame(5, delegate() {
			// This screen is logged only when NewUserFirstTime equals 2.
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2) {
				GoogleAnalyticsV4.instance.LogScreen("DarkLordTutorialNew");
			}
            Battle2Controller.Init(); 
            LoadingPanel.instance.Hide(); 
        }); 
    }
	/// <summary>
	/// Clearing the static reference keeps later callers from reaching a destroyed controller.
	/// </summary>
	void OnDestroy(){
		instance = null;
	}
}

/*
 * Represents one quest map icon for either a single dungeon or a dungeon group, with its ID parsed
 * from the object's name. MapController's RenderIcon calls SetCost and the Next or Normal style
 * methods on it. When NGUI sends OnClick, a dungeon icon opens the prepare stage with that
 * dungeon's AP, and a group icon renders the group's quest list. The optional AfterClick runs
 * afterwards.
 */
using UnityEngine;

public class MapIcon : MonoBehaviour {

  public enum Type {
    Dungeon,
    DungeonGroup
  }

  public Type DungeonType;
  public int ID;
  [HideInInspector] public System.Action AfterClick;

  public GameObject NextIcon;
  public UISprite Cost;

  private void Awake() {
    // Icons must be named by their integer ID, or parsing throws.
    ID = int.Parse(gameObject.name);
  }

  public void SetCost(UIAtlas atlas) {
    if (DungeonType == Type.Dungeon) {
      // Adds the cost sprite to the LabelCost child once, 48 units below the icon; later calls
      // reuse it.
      if (Cost == null) {
        Cost = transform.Find("LabelCost").gameObject.AddComponent<UISprite>();
        Cost.transform.localPosition = new Vector3(0, -48f, 0);
      }
      Cost.atlas = atlas;
      DungeonData dungeon = GameManager.instance.DungeonData.@get(ID, true);
      // The sprite is chosen by AP, e.g. a dungeon costing 5 AP shows "AP_5".
      Cost.spriteName = "AP_" + dungeon.AP.ToString();
      Cost.depth = 7;
      Cost.MakePixelPerfect();
    }
  }

  private void OnClick() {
    SoundManager.SFX.Play(SoundManager.SFX.Menu);
    Navigation.instance.GoTo();
    switch (DungeonType) {
      case Type.Dungeon:
        // Records a screen event only for dungeon 2 while the user is level 3 or lower, and only
        // when the stored first-time value is 1 or 2.
        if (ID == 2 && GameManager.instance.UserObj.Level <= 3) {
          if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1) {
            GoogleAnalyticsV4.instance.LogScreen("BattleDungeon2OpenNewUser1");
          } else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2) {
            GoogleAnalyticsV4.instance.LogScreen("BattleDungeon2OpenNewUser2");
          }
        }
        GameManager.instance.UserObj.CurrentDungeonID = ID;
        // In normal mode the stored group ID is reset to 0 before the prepare stage opens.
        if (QuestPanel.instance.questController.CurrentMode == GlobalEnum.QuestMode.NORMAL) {
          QuestPanel.instance.DungeonGroupID = 0;
          GameManager.instance.QuestMode = GlobalEnum.QuestMode.NORMAL;
        }
        Navigation.instance.Show();
        QuestPanel.instance.Show(QuestPanel.QuestStage.Prepare, () => {
          PreparePanel.instance.Enter(PreparePanel.DungeonType.QUEST, GameManager.instance.DungeonData.@get(ID, true).AP);
        });
        break;
      case Type.DungeonGroup:
        StartCoroutine(QuestPanel.instance.questController.Render(GameManager.instance.DungeonGroupData.@get(ID), () => {
          QuestPanel.instance.Show(QuestPanel.QuestStage.QuestSelect, () => {
          });
          QuestPanel.instance.DungeonGroupID = ID;
        }));
        break;
    }
    // Runs right after either branch starts, without waiting for the group's Render callback.
    if (AfterClick != null) {
      AfterClick();
    }
  }

  public void NextBig() {
    Utils.Show(NextIcon);
    gameObject.GetComponent<UISprite>().spriteName = "quest_big_next";
  }

  public void NextSmall() {
    Utils.Show(NextIcon);
    gameObject.GetComponent<UISprite>().spriteName = "quest_normal_next";
  }

  public void NormalBig() {
    Utils.Hide(NextIcon);
    gameObject.GetComponent<UISprite>().spriteName = "quest_big";
  }

  public void NormalSmall() {
    Utils.Hide(NextIcon);
    gameObject.GetComponent<UISprite>().spriteName = "quest_normal";
  }
}

// The tutorial's layouts: the "Tutorial" scene's story panel, its two scripted battles and the
// screens that its steps play over, as the editor laid them out (see Prefabs.cs).
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		// The controller points at the scene's own header, navigation and summon screens, and
		// starts its two battles hidden. The bar's Container, which the unit screen's job unlock
		// page showed as it was laid out, starts hidden as in the Main scene.
		internal static void Tutorial(GameObject go)
		{
			TutorialController controller = go.GetComponent<TutorialController>();
			Object.DestroyImmediate(controller.HeaderPanel);
			Object.DestroyImmediate(controller.NavigationPanel);
			Object.DestroyImmediate(controller.SummonPanel);
			controller.HeaderPanel = GameObject.Find("HeaderFooterPanel");
			controller.NavigationPanel = GameObject.Find("Navigation");
			Navigation(controller.NavigationPanel);
			controller.SummonPanel = GameObject.Find("SummonPanel");

			TutorialBattle1Controller battle1 = controller.Battle1Controller;
			TutorialBattle(battle1, battle1.Container, battle1.Novice, battle1.NoviceDragableUnit, battle1.Rollo1, battle1.Rollo2);
			battle1.WinAnimation = TutorialBattleEnd(battle1.WinAnimation);

			TutorialBattle2Controller battle2 = controller.Battle2Controller;
			TutorialBattle(battle2, battle2.Container, battle2.Novice, battle2.NoviceDragableUnit, battle2.Darklord);
			battle2.LoseAnimation = TutorialBattleEnd(battle2.LoseAnimation);
			// A cut-in of its own, not the first battle's.
			battle2.CutSceneController = Scenes.Child(battle2.transform, "CutSceneController").gameObject.AddComponent<CutScene>();
		}

		// A battle: the hero's card two levels below a "...1" place of the container, the hero and
		// the enemies each with the six animations on their child 0.
		static void TutorialBattle(TutorialBattleController battle, GameObject container, GameObject novice, DragableUnit card, params GameObject[] enemies)
		{
			card.transform.SetParent(Scenes.Child(Scenes.Child(container.transform.Find("DragableUnitContainer"), "Unit1"), "Card"), false);
			TutorialUnit(novice);
			AllyUnit ally = novice.AddComponent<AllyUnit>();
			Object.DestroyImmediate(ally.DragUnit.gameObject);
			ally.DragUnit = card;
			foreach (GameObject enemy in enemies) {
				TutorialUnit(enemy);
				enemy.AddComponent<EnemyUnit>();
			}
			battle.gameObject.SetActive(false);
		}

		// Idle, dash, attack, hit, lose and charge, in that order; the attack plays once.
		static void TutorialUnit(GameObject unit)
		{
			GameObject sprite = Scenes.Child(unit.transform, "Sprite").gameObject;
			sprite.AddComponent<UI2DSprite>();
			for (int i = 0; i < 6; i++) sprite.AddComponent<UI2DSpriteAnimation>().loop = i != 2;
		}

		// The battle's end is the battle prefab of its win or lose animation.
		static GameObject TutorialBattleEnd(GameObject blank)
		{
			string name = blank.name;
			Object.DestroyImmediate(blank);
			return Resources.Load<GameObject>("Battle/" + name);
		}

		// The story panel: the speaker's name and line sit in the dialog box, which a command hides.
		internal static void TutorialPlot(GameObject go)
		{
			TutorialPlotPanel panel = go.GetComponent<TutorialPlotPanel>();
			panel.SpeakerName.transform.SetParent(panel.Dialog.transform, false);
			panel.Message.transform.SetParent(panel.Dialog.transform, false);
		}

		// The unit screen that the unit steps play over, its pages hidden until shown: the unit list
		// holds the hero, then the two units that the upgrade takes as materials and whose places
		// the summoned units take.
		internal static void TutorialUnits(GameObject go)
		{
			UnitPanel panel = go.GetComponent<UnitPanel>();
			foreach (Component page in new Component[] { panel.UnitUpgrade, panel.UnitEvolve, panel.UnitFuse, panel.TeamController, panel.TeamSelectController, panel.JobUnlock, panel.UnitUpSkill, panel.UnitSell }) {
				page.gameObject.SetActive(false);
			}
			panel.Container.SetActive(false);
			Transform grid = panel.UnitController.UnitGrid.transform;
			for (int i = 0; i < 3; i++) Scenes.Child(grid, "Unit" + i).gameObject.AddComponent<UnitIcon>();
		}

		// The summon screen of the summon steps: the honor and rare pages in the scroll view's grid,
		// which centres on them.
		internal static void TutorialSummon(GameObject go)
		{
			SummonPanel panel = go.GetComponent<SummonPanel>();
			panel.Grid.SetParent(panel.ScrollView.transform, false);
			panel.Grid.gameObject.AddComponent<UIGrid>();
			panel.Grid.gameObject.AddComponent<UICenterOnChild>();
			Scenes.Child(panel.Grid, "HonorContainer");
			Scenes.Child(panel.Grid, "RareContainer");
		}

		// The quest map's tutorial: the village's and dungeon 2's pointers in the container that it
		// shows and hides, dungeon 2's a dungeon icon of its own, named by its id as the map's are.
		[Prefab("QuestTutorialPanel")]
		static void QuestTutorial(GameObject go)
		{
			QuestTutorialPanel panel = go.GetComponent<QuestTutorialPanel>();
			panel.Village.transform.SetParent(panel.Container.transform, false);
			panel.Dungeon2.transform.SetParent(panel.Container.transform, false);
			panel.Dungeon2.name = "2";
			panel.Dungeon2.gameObject.AddComponent<MapIcon>();
		}

		// The new unit's reveal, which the tutorial's summons open: a background particle for each
		// rarity, kept inactive as the prefabs that the panel copies.
		[Prefab("NewUnitPanel")]
		static void NewUnitPanel(GameObject go)
		{
			global::NewUnitPanel panel = go.GetComponent<global::NewUnitPanel>();
			panel.BackgroundParticle = new GameObject[6];
			for (int i = 0; i < 6; i++) {
				panel.BackgroundParticle[i] = Scenes.Child(go.transform, "BackgroundParticle" + (i + 1)).gameObject;
				panel.BackgroundParticle[i].SetActive(false);
			}
		}
	}
}

// The tutorial's layouts: the "Tutorial" scene's story panel and its two scripted battles, as the
// editor laid them out (see Prefabs.cs).
using System;
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		static readonly string[] TutorialAnimations = { "idle", "dash", "attack", "hit", "lose", "charge" };

		// The controller points at the scene's own header, navigation, home and summon screens,
		// and starts its two battles hidden.
		internal static void Tutorial(GameObject go)
		{
			Component controller = go.GetComponent(Scenes.GameType("TutorialController"));
			Type type = controller.GetType();
			foreach (string[] screen in new[] { new[] { "HeaderPanel", "HeaderFooterPanel" }, new[] { "NavigationPanel", "Navigation" }, new[] { "SummonPanel", "SummonPanel" } }) {
				UnityEngine.Object.DestroyImmediate((GameObject)type.GetField(screen[0]).GetValue(controller));
				type.GetField(screen[0]).SetValue(controller, GameObject.Find(screen[1]));
			}
			TutorialBattle((Component)type.GetField("Battle1Controller").GetValue(controller), "Rollo1", "Rollo2");
			TutorialBattle((Component)type.GetField("Battle2Controller").GetValue(controller), "Darklord");
		}

		// The unit list that the unit steps play over: the hero, then the two units that the
		// upgrade takes as materials and whose places the summoned units take.
		internal static void TutorialUnits(GameObject go)
		{
			Transform grid = go.GetComponent<UnitPanel>().UnitController.UnitGrid.transform;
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

		// A battle: the hero's card two levels below a "...1" place of the container, the hero and
		// the enemies each with the six animations on their child 0 (the attack's plays once), a
		// cut-in of its own (not the other battle's), and the battle's prefab of the win or lose animation that it spawns at its end.
		static void TutorialBattle(Component battle, params string[] enemies)
		{
			Type type = battle.GetType();
			Transform container = ((GameObject)type.GetField("Container").GetValue(battle)).transform;
			Transform card = ((Component)type.GetField("NoviceDragableUnit").GetValue(battle)).transform;
			card.SetParent(Scenes.Child(Scenes.Child(container.Find("DragableUnitContainer"), "Unit1"), "Card"), false);
			Component novice = TutorialUnit((GameObject)type.GetField("Novice").GetValue(battle), "AllyUnit");
			UnityEngine.Object.DestroyImmediate(((Component)novice.GetType().GetField("DragUnit").GetValue(novice)).gameObject);
			novice.GetType().GetField("DragUnit").SetValue(novice, card.GetComponent("DragableUnit"));
			foreach (string enemy in enemies) TutorialUnit((GameObject)type.GetField(enemy).GetValue(battle), "EnemyUnit");
			if (((Component)type.GetField("CutSceneController").GetValue(battle)).transform.parent != battle.transform) {
				Transform cutScene = Scenes.Child(battle.transform, "CutSceneController");
				type.GetField("CutSceneController").SetValue(battle, cutScene.gameObject.AddComponent(Scenes.GameType("CutScene")));
			}
			string end = type.GetField("WinAnimation") != null ? "WinAnimation" : "LoseAnimation";
			UnityEngine.Object.DestroyImmediate((GameObject)type.GetField(end).GetValue(battle));
			type.GetField(end).SetValue(battle, Resources.Load<GameObject>("Battle/" + end));
			battle.gameObject.SetActive(false);
		}

		static Component TutorialUnit(GameObject unit, string script)
		{
			GameObject sprite = Scenes.Child(unit.transform, "Sprite").gameObject;
			sprite.AddComponent<UI2DSprite>();
			foreach (string action in TutorialAnimations) {
				UI2DSpriteAnimation animation = sprite.AddComponent<UI2DSpriteAnimation>();
				animation.loop = action != "attack";
			}
			return unit.AddComponent(Scenes.GameType(script));
		}
	}
}

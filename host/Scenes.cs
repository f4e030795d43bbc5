// The scene table: engine scenes are not written, so each scene is its root objects (name, tag,
// the game's components on them) as blank objects, and an inspector value only where the code
// can't run without one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static class Scenes
	{
		public const string First = "Start";

		class Root
		{
			public string Name, Tag;
			public string[] Components;
			public Action<GameObject> Setup;
			public Root(string name, string tag, params string[] components) { Name = name; Tag = tag; Components = components; }
		}

		static readonly Dictionary<string, Root[]> table = new Dictionary<string, Root[]> {
			// The scene with GameStart: the kept services, then the logos' fade into "Splash Screen".
			[First] = new[] {
				new Root("ConfigGame", null, "ConfigGame") { Setup = go => Set(go, "ConfigGame", "AppVersion", "1.0.0") },
				new Root("GameManager", null, "GameManager", "InAppPurchaseManager", "WTFNotification", "SelneTixSDK", "InAppBrowserBridge"),
				new Root("SoundManager", null, "SoundManager"),
				new Root("MessengerHelper", null, "MessengerHelper"),
				new Root("SceneController", null, "SceneController"),
				UIRoot(),
				new Root("GameStart", null, "GameStart"),
			},
			// Logout starts again from the logos; the kept services of the first scene stay.
			["Restart"] = new[] {
				UIRoot(), Panel("LoadingPanel"), MessageBox(),
				new Root("GameStart", null, "GameStart"),
			},
			// The login: a returning player logs in at once, a new one picks guest.
			["Splash Screen"] = new[] {
				UIRoot(), Panel("LoadingPanel"), MessageBox(),
				new Root("LoginPanel", null, "LoginPanel"),
			},
			// The touch to start, file_check, the bundles and init_load. The popup comes first, so
			// that AssetBundleManager's gamePopup is this one and not a blank second popup.
			["LoadAssetBundle"] = new[] {
				UIRoot(), Panel("LoadingPanel"), MessageBox(),
				SizeReference(),
				new Root("GamePopupFull", null, "GamePopupFull") { Setup = Prefabs.PopupFull },
				new Root("LoadAssetBundlePanel", null, "UIPanel", "AssetBundleManager"),
			},
			// The home screen and the panels its header and menu reach.
			["Main"] = new[] {
				UIRoot(), Panel("LoadingPanel"), MessageBox(),
				SizeReference(), Tagged("SizeReferenceContainer"), Tagged("ContainerExcludeMenu"), Tagged("ContainerExcludeMenuAndNavigate"),
				new Root("NavigationPanelBackground", "NavigationPanelBackground"),
				new Root("MenuBarContainerBackground", "MenuBarContainerBackground"),
				new Root("StatusBarBackground", "StatusBarBackground"),
				Panel("Navigation", Prefabs.Navigation), Panel("PageController"), Panel("IconManager"), Panel("OverCapPanel"),
				new Root("MenuPanel", null) { Setup = Prefabs.Menu }, Panel("ShopPanel"), Panel("GiftPanel", Prefabs.GiftPanel),
				new Root("FriendPanel", null) { Setup = Prefabs.FriendPages },
				new Root("HeaderFooterPanel", null, "HeaderFooterPanel") { Setup = Footer },
			},
			// The tutorial for a player who hasn't finished it: the story panel, the two battles
			// and the screens that its steps play over.
			["Tutorial"] = new[] {
				UIRoot(), Panel("LoadingPanel"), MessageBox(), Panel("MyObjectPool"),
				Panel("Navigation"), new Root("HeaderFooterPanel", null, "HeaderFooterPanel") { Setup = Footer },
				new Root("UnitPanel", null, "UnitPanel") { Setup = Prefabs.TutorialUnits },
				new Root("SummonPanel", null, "SummonPanel") { Setup = Prefabs.TutorialSummon },
				Tagged("ContainerExcludeMenuAndNavigate"),
				new Root("TutorialPlotPanel", null, "ImageHelper", "TutorialPlotPanel") { Setup = Prefabs.TutorialPlot },
				new Root("TutorialController", null, "TutorialController") { Setup = Prefabs.Tutorial },
			},
			// The battle: the services and panels the battle finds by instance, the battle field,
			// and BattleLauncher, which hands the entered battle to BattleManager.
			["Battle"] = new[] {
				UIRoot(), Panel("LoadingPanel"), MessageBox(),
				Panel("MyObjectPool"), Panel("CutScene"), Panel("ItemContainer"), Panel("BattleMenuPanel", Prefabs.UnitsAcquired),
				Tagged("SizeReferenceContainer"),
				new Root("ResultPanel", null, "ResultPanel") { Setup = go => { Prefabs.Result(go); Prefabs.UnitsAcquired(go); } }, Panel("GameOverPanel"),
				new Root("ArenaResultContainer", null, "ArenaResultContainer") { Setup = Prefabs.ArenaResult },
				Panel("SpecialEventResultPanel", Prefabs.Result),
				new Root("BattleManager", null, "BattleManager") { Setup = BattleField },
				Panel("BattleLauncher"),
			},
			// The cut scene test: the plot panel pages through the stories by number.
			["CutSceneTest"] = new[] { UIRoot(), Panel("LoadingPanel"), MessageBox(), Panel("CutSceneTestPanel") },
		};

		// The footer: the menu bar's buttons, each a MenuBarButton that its name points at a page.
		static void Footer(GameObject go)
		{
			Transform bar = ((Component)GameType("HeaderFooterPanel").GetField("MenuBar").GetValue(go.GetComponent(GameType("HeaderFooterPanel")))).transform;
			Transform container = bar.Find("Container");
			foreach (string page in new[] { "Home", "Quest", "Town", "Unit", "Summon", "Shop", "Arena", "Vortex" }) {
				Transform button = Child(container, page);
				button.gameObject.AddComponent<UIButton>();
				button.gameObject.AddComponent(GameType("MenuBarButton"));
			}
		}

		// The battle field's six places a side, which the editor filled into BattleManager's lists:
		// the party's cards (each two levels below a "...N" place, as DragableUnit reads its
		// position), the allies (each with its card, and its target image in a holder that
		// AllyUnit shows and hides) and enemies on the field (each with its place, which a tap
		// targets), and the enemies' HP bars.
		static void BattleField(GameObject go)
		{
			Type manager = GameType("BattleManager");
			Transform screen = ((Component)manager.GetField("ScreenContainer").GetValue(go.GetComponent(manager))).transform;
			Transform field = ((Component)manager.GetField("UnitContainer").GetValue(go.GetComponent(manager))).transform;
			Transform hp = ((GameObject)manager.GetField("EnemyHPContainer").GetValue(go.GetComponent(manager))).transform;
			Transform cards = Child(screen, "DragableUnitContainer");
			for (int i = 1; i <= 6; i++) {
				Component dragable = Child(Child(Child(cards, "Unit" + i), "Card"), "DragableUnit").gameObject.AddComponent(GameType("DragableUnit"));
				AddTo(go, "DragableUnits", dragable);
				Component ally = Child(field, "Ally" + i).gameObject.AddComponent(GameType("AllyUnit"));
				Transform target = ((Component)ally.GetType().GetField("TargetImage").GetValue(ally)).transform;
				target.SetParent(Child(ally.transform, "Target"), false);
				FieldInfo card = ally.GetType().GetField("DragUnit");
				UnityEngine.Object.DestroyImmediate(((Component)card.GetValue(ally)).gameObject);
				card.SetValue(ally, dragable);
				AddTo(go, "AllyUnits", ally);
				Component enemy = Child(field, "Enemy" + i).gameObject.AddComponent(GameType("EnemyUnit"));
				enemy.GetType().GetField("MyPosition").SetValue(enemy, i - 1);
				AddTo(go, "EnemyUnits", enemy);
				AddTo(go, "EnemyHP", Child(hp, "EnemyHP" + i).gameObject);
			}
		}

		internal static Transform Child(Transform parent, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(parent, false);
			return child.transform;
		}

		static void AddTo(GameObject go, string list, object item)
		{
			Type manager = GameType("BattleManager");
			((System.Collections.IList)manager.GetField(list).GetValue(go.GetComponent(manager))).Add(item);
		}

		static Root UIRoot() { return new Root("UI Root", "UIRoot", "UIRoot"); }

		static Root SizeReference() { return new Root("SizeReference", "SizeReference"); }

		static Root Tagged(string tag) { return new Root(tag, tag); }

		static Root MessageBox() { return new Root("MessageBoxPanel", null, "MessageBoxPanel") { Setup = Prefabs.MessageBox }; }

		static Root Panel(string component, Action<GameObject> setup = null) { return new Root(component, null, component) { Setup = setup }; }

		public static void Register()
		{
			// The battle test: the Battle scene with BattleLauncherFake in place of BattleLauncher,
			// the BattleTest root (its Center takes the particles) and the integration tests' runner.
			table["BattleTest"] = Array.ConvertAll(table["Battle"], r => r.Name == "BattleLauncher" ? Panel("BattleLauncherFake") : r)
				.Concat(new[] { Panel("BattleTest"), new Root("TestRunner", null, "UnityTest.TestRunner") { Setup = Prefabs.BattleTests } }).ToArray();
			foreach (var scene in table) {
				Root[] roots = scene.Value;
				EngineHost.RegisterScene(scene.Key, () => Build(roots));
			}
		}

		static void Build(Root[] roots)
		{
			foreach (Root root in roots) {
				GameObject go = new GameObject(root.Name);
				if (root.Tag != null) go.tag = root.Tag;
				foreach (string name in root.Components) {
					Type type = GameType(name);
					if (type == null) Debug.LogWarning("Scene component not in the build: " + name);
					else go.AddComponent(type);
				}
				root.Setup?.Invoke(go);
			}
		}

		internal static Type GameType(string name)
		{
			return Assembly.Load("Game").GetType(name) ?? typeof(UIRoot).Assembly.GetType(name);
		}

		internal static void Set(GameObject go, string component, string field, object value)
		{
			Type type = GameType(component);
			if (type == null) return;
			type.GetField(field).SetValue(go.GetComponent(type), value);
		}
	}
}

// The scene table: engine scenes are not written, so each scene is its root objects (name, tag,
// the game's components on them) as blank objects, and an inspector value only where the code
// can't run without one.
using System;
using System.Collections.Generic;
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
				new Root("GameManager", null, "GameManager", "InAppPurchaseManager", "WTFNotification"),
				new Root("SoundManager", null, "SoundManager"),
				new Root("MessengerHelper", null, "MessengerHelper"),
				new Root("SceneController", null, "SceneController"),
				UIRoot(),
				new Root("GameStart", null, "GameStart"),
			},
			// The login: a returning player logs in at once, a new one picks guest.
			["Splash Screen"] = new[] {
				UIRoot(), Panel("LoadingPanel"), Panel("MessageBoxPanel"),
				new Root("LoginPanel", null, "LoginPanel"),
			},
			// The touch to start, file_check, the bundles and init_load. The popup comes first, so
			// that AssetBundleManager's gamePopup is this one and not a blank second popup.
			["LoadAssetBundle"] = new[] {
				UIRoot(), Panel("LoadingPanel"), Panel("MessageBoxPanel"),
				SizeReference(),
				new Root("GamePopupFull", null, "GamePopupFull"),
				new Root("LoadAssetBundlePanel", null, "UIPanel", "AssetBundleManager"),
			},
			// The home screen and the panels its header and menu reach.
			["Main"] = new[] {
				UIRoot(), Panel("LoadingPanel"), Panel("MessageBoxPanel"),
				SizeReference(),
				new Root("NavigationPanelBackground", "NavigationPanelBackground"),
				new Root("MenuBarContainerBackground", "MenuBarContainerBackground"),
				new Root("StatusBarBackground", "StatusBarBackground"),
				Panel("Navigation"), Panel("PageController"), Panel("IconManager"), Panel("OverCapPanel"),
				Panel("MenuPanel"), Panel("ShopPanel"), Panel("GiftPanel"), Panel("FriendPanel"),
				Panel("HeaderFooterPanel"),
			},
		};

		static Root UIRoot() { return new Root("UI Root", "UIRoot", "UIRoot"); }

		static Root SizeReference() { return new Root("SizeReference", "SizeReference"); }

		static Root Panel(string component) { return new Root(component, null, component); }

		public static void Register()
		{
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

		static Type GameType(string name)
		{
			return Assembly.Load("Game").GetType(name) ?? typeof(UIRoot).Assembly.GetType(name);
		}

		static void Set(GameObject go, string component, string field, object value)
		{
			Type type = GameType(component);
			if (type == null) return;
			type.GetField(field).SetValue(go.GetComponent(type), value);
		}
	}
}

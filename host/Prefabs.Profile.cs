// The profile and settings, the gallery and the missions: the emblem panel that the home screen
// opens, the mission rows and the beginner mission's popup, and the rows of the menu's pages.
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		// HomePanel.mEmblemPanel: the five slots of the worn emblems, each its frame, its image and
		// the tap hint that RenderEquipedEmblem shows on the first empty one.
		[Prefab("Main/EmblemPanel")]
		static void Emblems(GameObject go)
		{
			EmblemPanel panel = go.GetComponent<EmblemPanel>();
			panel.EmblemSprite = new UISprite[5];
			panel.EmblemImage = new UI2DSprite[5];
			panel.TapHere = new GameObject[5];
			for (int i = 0; i < 5; i++) {
				Transform slot = Scenes.Child(panel.MainContainer.transform, "Emblem" + (i + 1));
				panel.EmblemSprite[i] = Scenes.Child(slot, "EmblemSprite").gameObject.AddComponent<UISprite>();
				panel.EmblemImage[i] = Scenes.Child(slot, "EmblemImage").gameObject.AddComponent<UI2DSprite>();
				panel.TapHere[i] = Scenes.Child(slot, "TapHere").gameObject;
			}
		}

		// A mission list is hidden until its button shows it; its row starts with its marks and
		// buttons hidden, and Init shows the ones its mission has.
		static void MissionList(GameObject container, GameObject row)
		{
			container.SetActive(false);
			MissionItem item = row.GetComponent<MissionItem>();
			foreach (GameObject mark in new[] { item.EnhanceLabel, item.GetButton, item.Check, item.GoButton, item.IconNew }) mark.SetActive(false);
		}

		// The beginner mission's popup: its buttons and their cursors hidden until Init shows them.
		[Prefab("Main/BeginnerMissionPanel")]
		static void BeginnerMission(GameObject go)
		{
			BeginnerMissionPanel panel = go.GetComponent<BeginnerMissionPanel>();
			foreach (GameObject button in new[] { panel.CloseButton, panel.GoNowButton, panel.GetRewardButton }) {
				Scenes.Child(button.transform, "Cursor").gameObject.SetActive(false);
				button.SetActive(false);
			}
		}

		// The menu's pages: the flags to choose a country from, the language rows and the tips' images.
		// Each flag and language row is named after its code and chooses it when touched.
		static void MenuRows(MenuPanel menu, Transform languages)
		{
			PlayerInfoContainer info = menu.PlayerInfoController;
			foreach (string country in new[] { "th", "mm", "us" }) {
				Scenes.Child(info.ChangeFlagContainer.transform, country).gameObject.AddComponent<UIOnClick>().onClick = new EventDelegate(info, "ChangeFlag");
			}
			foreach (Transform row in languages) row.gameObject.AddComponent<UIOnClick>().onClick = new EventDelegate(menu.SettingController, "SetLanguage");

			FaqsContainer faqs = menu.FaqsController;
			faqs.TipsSprite = new UI2DSprite[6];
			for (int i = 0; i < faqs.TipsSprite.Length; i++) {
				faqs.TipsSprite[i] = Scenes.Child(faqs.TipsInfoScrollView.transform, "Tip" + (i + 1)).gameObject.AddComponent<UI2DSprite>();
			}
		}
	}
}

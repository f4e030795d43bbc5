// The home screen and its menus: the layouts of their prefabs and scene roots.
using GlobalEnum;
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		// The team on the home screen: one slot a fighting place of the team, each with its shadow
		// (child 0), the figure that SpriteHelper draws and HomeUnitSprite taking the tap. Each
		// mission count is its badge's child.
		[Prefab("Main/HomePanel")]
		static void Home(GameObject go)
		{
			HomePanel home = go.GetComponent<HomePanel>();
			Transform container = Scenes.Child(home.Container.transform, "UnitContainer");
			home.UnitContainer = new GameObject[5];
			for (int i = 0; i < home.UnitContainer.Length; i++) {
				GameObject slot = Scenes.Child(container, "Unit" + (i + 1)).gameObject;
				Scenes.Child(slot.transform, "Shadow").gameObject.AddComponent<UISprite>();
				slot.AddComponent<SpriteHelper>();
				slot.AddComponent<HomeUnitSprite>();
				home.UnitContainer[i] = slot;
			}
			Object.DestroyImmediate(home.mEmblemPanel);
			home.mEmblemPanel = Resources.Load<GameObject>("Main/EmblemPanel");
			home.MissionNotificationLabel.transform.SetParent(home.MissionNotification.transform, false);
			home.BeginnerMissionNotificationLabel.transform.SetParent(home.BeginnerMissionNotification.transform, false);
			MissionList(home.NormalMission.Container, home.NormalMission.MissionItemPrototype);
			MissionList(home.BeginnerMission.Container, home.BeginnerMission.MissionItemPrototype);
		}

		// The menu's pages under its Container, named as MenuPanel.getState maps them and inactive
		// until the menu shows them: each page of a field, the settings' own two pages (the language
		// rows, each with its check mark) and the redeem page, which is its own Container (with the
		// type table) beside its inner page (a type's header, code, guide and guide images). The
		// group buttons start under their pages. The scene's root is laid out before it wakes, so
		// no page starts before the menu shows it.
		internal static void Menu(GameObject go)
		{
			go.SetActive(false);
			MenuPanel menu = go.AddComponent<MenuPanel>();
			Transform container = menu.Container.transform;
			menu.Container.SetActive(false);
			Component[] pages = { menu.MenuController, menu.PlayerInfoController, menu.RecordController, menu.NewsController,
				menu.UnitCollectionController, menu.GalleryController, menu.KomaController, menu.StoryController, menu.Story2Controller,
				menu.SettingController, menu.FaqsController, menu.BugReportController, menu.CreditController };
			string[] names = { "MenuScrollView", "PlayerInfoContainer", "RecordContainer", "NewsContainer",
				"UnitCollectionContainer", "GalleryContainer", "KomaContainer", "StoryContainer", "Story2Container",
				"SettingContainer", "FAQsAndTipsContainer", "BugReportContainer", "CreditContainer" };
			for (int i = 0; i < pages.Length; i++) Page(pages[i].gameObject, container, names[i]);
			menu.BugReportController.type = GamePopupFullState.SUPPORT;
			menu.PlayerInfoGroupButton.SetParent(menu.PlayerInfoController.transform, false);
			menu.RecordGroupButton.SetParent(menu.RecordController.transform, false);
			menu.PlayerInfoController.ChangeNameContainer.SetActive(false);
			menu.PlayerInfoController.ChangeFlagContainer.SetActive(false);

			RedeemCodeContainer redeem = menu.RedeemController;
			Object.DestroyImmediate(redeem.Container);
			redeem.Container = Page(redeem.gameObject, container, "RedeemCodeContainer");
			Page(redeem.InnerContainer, container, "RedeemCodeInnerContainer");
			foreach (Component part in new Component[] { redeem.GetCodeHeaderLabel, redeem.GetCodeLabel, redeem.GetCodeGuideLabel, redeem.GuideImageContainer.transform }) part.transform.SetParent(redeem.InnerContainer.transform, false);

			GameObject language = Page(new GameObject(), container, "SettingLanguageContainer");
			Transform grid = language.AddComponent<SettingLanguageContainer>().Grid.transform;
			foreach (string name in new[] { "en", "th", "mm" }) Scenes.Child(Scenes.Child(grid, name), "Check");
			MenuRows(menu, grid);
			Page(new GameObject(), container, "SettingParticleContainer");
			go.SetActive(true);
		}

		// The full-screen popup's web view waits for the page that Show gives it.
		[Prefab("Main/GamePopupFull")]
		internal static void PopupFull(GameObject go)
		{
			go.GetComponent<GamePopupFull>().WebView.gameObject.SetActive(false);
		}

		// The message box: OK and Yes run its callback, No closes it.
		internal static void MessageBox(GameObject go)
		{
			MessageBoxPanel box = go.GetComponent<MessageBoxPanel>();
			box.OkButton.AddComponent<YesButton>();
			box.NoButton.AddComponent<CloseButton>();
			box.YesButton.AddComponent<YesButton>();
		}

		// The bar: its Container waits until a page that has the bar shows it.
		internal static void Navigation(GameObject go)
		{
			go.GetComponent<global::Navigation>().Container.SetActive(false);
		}

		// The gift box: its list and button in the Container, which waits until Show shows it.
		internal static void GiftPanel(GameObject go)
		{
			global::GiftPanel gift = go.GetComponent<global::GiftPanel>();
			foreach (Component part in new Component[] { gift.ScrollView, gift.Grid, gift.RemoveAllButton.transform }) part.transform.SetParent(gift.Container.transform, false);
			gift.Container.SetActive(false);
		}

		// A row of the gift box: the expired mark waits for an expired gift.
		[Prefab("Main/Gift/GiftRow")]
		static void GiftRow(GameObject go)
		{
			go.GetComponent<global::GiftRow>().ExpiredLabel.SetActive(false);
		}

		// The battle's result: the guest's friend request waits until the result shows it, and the
		// background that takes the result's touch is in the container that Show shows.
		internal static void Result(GameObject go)
		{
			ParentResultPanel result = go.GetComponent<ParentResultPanel>();
			result.GuestAdd.gameObject.SetActive(false);
			result.Container.SetActive(false);
			Scenes.Child(result.Container.transform, "ResultPanelBackground").gameObject.AddComponent<ResultPanelBackground>();
		}

		static GameObject Page(GameObject page, Transform parent, string name)
		{
			page.name = name;
			page.transform.SetParent(parent, false);
			page.SetActive(false);
			return page;
		}
	}
}

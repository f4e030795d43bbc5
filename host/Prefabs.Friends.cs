// The friend screen's layouts: FriendPanel's pages in the Main scene, the arrays of wish list icons
// that the editor filled, and the team slots of another player's profile.
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		// FriendPanel's pages under its Container, inactive until the panel shows them, named as
		// FindChild and SetState find them; the panel's fields point at them; the searched player's
		// "request sent" waits for the request. The panel is added while its root is inactive, so
		// no page paints when the scene starts.
		internal static void FriendPages(GameObject go)
		{
			go.SetActive(false);
			FriendPanel panel = go.AddComponent<FriendPanel>();
			Transform container = panel.Container.transform;
			Scenes.Child(container, "MenuContainer").gameObject.SetActive(false);
			Scenes.Child(container, "MessageContainer").gameObject.SetActive(false);
			foreach (Component page in new Component[] { panel.friendList, panel.friendRequest, panel.sendGiftSelectFriend, panel.inviteFriendContainer })
				Page(container, page);
			AddFriendContainer add = Scenes.Child(container, "").gameObject.AddComponent<AddFriendContainer>();
			add.friendInviteRow.RequestSucccessText.SetActive(false);
			Page(container, add);
			Page(container, Scenes.Child(container, "").gameObject.AddComponent<SendGiftSelectItem>());
			RecieveGiftContainer recieve = panel.recieveGiftContainer;
			WishlistSetContainer wishlist = Scenes.Child(container, "").gameObject.AddComponent<WishlistSetContainer>();
			Page(container, recieve);
			Page(container, wishlist);
			Object.DestroyImmediate(recieve.WishlistSetContainer);
			Object.DestroyImmediate(wishlist.recieveGiftContainer.gameObject);
			recieve.WishlistSetContainer = wishlist.gameObject;
			wishlist.recieveGiftContainer = recieve;
			recieve.Wishlist2DSprites = Slots<UI2DSprite>(recieve.transform, "Wishlist2DSprite");
			recieve.WishlistSprites = Slots<UISprite>(recieve.transform, "WishlistSprite");
			panel.Children = new GameObject[container.childCount];
			for (int i = 0; i < container.childCount; i++) panel.Children[i] = container.GetChild(i).gameObject;
			go.SetActive(true);
		}

		// A page: named after its script, with "Container" where the name lacks it, under the
		// panel's Container, inactive.
		static void Page(Transform container, Component page)
		{
			string name = page.GetType().Name;
			page.name = name.EndsWith("Container") ? name : name + "Container";
			page.transform.SetParent(container, false);
			page.gameObject.SetActive(false);
		}

		// Three wish list slots, as the editor filled the arrays.
		static T[] Slots<T>(Transform parent, string name) where T : Component
		{
			T[] slots = new T[3];
			for (int i = 0; i < slots.Length; i++) slots[i] = Scenes.Child(parent, name + (i + 1)).gameObject.AddComponent<T>();
			return slots;
		}

		// A friend in the gift's friend list, with the icons of the friend's wish list.
		[Prefab("Main/Friend/FriendFreeGiftSelectRow")]
		static void FriendFreeGiftSelectRow(GameObject go)
		{
			FriendFreeGiftSelectRow row = go.GetComponent<FriendFreeGiftSelectRow>();
			row.Wishlist2DSprite = Slots<UI2DSprite>(go.transform, "Wishlist2DSprite");
			row.WishlistSprite = Slots<UISprite>(go.transform, "WishlistSprite");
		}

		// Another player's profile: the team's five slots, each with its shadow (child 0), its
		// UserInfoUnit (child 1) and the SpriteHelper that loads its figure.
		[Prefab("UserInfoPanel")]
		static void UserInfoPanel(GameObject go)
		{
			UserInfoPanel panel = go.GetComponent<UserInfoPanel>();
			panel.UnitSprites = new UI2DSprite[5];
			for (int i = 0; i < panel.UnitSprites.Length; i++) {
				Transform slot = Scenes.Child(panel.Container.transform, "Unit" + (i + 1));
				Scenes.Child(slot, "Shadow").gameObject.AddComponent<UISprite>();
				Scenes.Child(slot, "Unit").gameObject.AddComponent<UserInfoUnit>();
				slot.gameObject.AddComponent<SpriteHelper>();
				panel.UnitSprites[i] = slot.gameObject.AddComponent<UI2DSprite>();
			}
		}
	}
}

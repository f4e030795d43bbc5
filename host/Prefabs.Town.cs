// The prefab layouts of the town: the town map with its buildings' pages and the buttons that open
// them, the town hall's upgrade rows, and the home page's fuse page (as the unit page's, with its
// footers' labels).
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		// The buildings' pages, inactive until their Show; the town map's button of each, named as
		// its page, calls that Show. The inventory's sell and fragment bars and cancels wait for their mode,
		// and its fuse page for a fragment.
		[Prefab("Main/TownPanel")]
		static void TownMap(GameObject go)
		{
			global::TownPanel town = go.GetComponent<global::TownPanel>();
			MonoBehaviour[] pages = {
				town.home, TownBuilding<global::TownHall>(go), TownBuilding<global::Alchemist>(go), TownBuilding<global::Blacksmith>(go),
				TownBuilding<global::SecretShopController>(go), TownBuilding<global::PearlShopContainer>(go),
			};
			foreach (MonoBehaviour page in pages) {
				page.gameObject.SetActive(false);
				Wire(town.TownContainer.transform, page.name, page, "Show");
			}
			Utils.Hide(town.home.ButtonSellCancel, town.home.SellBar, town.home.ButtonFragmentCancel, town.home.FragmentBar, town.home.fuseController.gameObject);
			UpgradeRows((global::TownHall)pages[1]);
			Fuse(town.home.fuseController);
			FuseFooterLabels(town.home.fuseController);
		}

		static T TownBuilding<T>(GameObject town) where T : MonoBehaviour
		{
			return Scenes.Child(town.transform, typeof(T).Name).gameObject.AddComponent<T>();
		}

		// A button that calls the method of the script, with the given arguments.
		static void Wire(Transform parent, string name, MonoBehaviour target, string method, params Object[] args)
		{
			EventDelegate call = new EventDelegate(target, method);
			for (int i = 0; i < args.Length; i++) call.parameters[i] = new EventDelegate.Parameter(args[i]);
			Scenes.Child(parent, name).gameObject.AddComponent<UIButton>().onClick.Add(call);
		}

		// The town hall's rows, one a place, each named as TownHall reads it; its upgrade button
		// upgrades that place.
		static void UpgradeRows(global::TownHall hall)
		{
			foreach (string place in new[] { "town_hall", "alchemist", "black_smith", "farm", "forest", "river", "mine" }) {
				Transform row = Scenes.Child(hall.UpgradeGrid.transform, place);
				Wire(Scenes.Child(row, "StatusContainer"), "Button", hall, "Upgrade", row.gameObject);
			}
		}

		// The fuse footers' labels, which OnEnable clears, lie deeper than blank children reach.
		static void FuseFooterLabels(FuseController fuse)
		{
			foreach (MonoBehaviour footer in new MonoBehaviour[] { fuse.FooterEvolve, fuse.FooterLevelUpSkill, fuse.FooterUnlock, fuse.FooterFragment }) {
				foreach (System.Reflection.FieldInfo field in footer.GetType().GetFields()) {
					if (field.FieldType == typeof(UILabel) && field.GetValue(footer) == null)
						field.SetValue(footer, Scenes.Child(footer.transform, field.Name).gameObject.AddComponent<UILabel>());
				}
			}
		}
	}
}

// The quest map's and battle preparation's prefab layouts (the team strip's Main/Team is the
// units' own, in Prefabs.Units.cs).
using System.Linq;
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		// The quest panel: its map is the MapController on container/MapContainer that GameManager
		// loads the map on, whose scroll view holds the ImageHelper that puts the map under it; the
		// chapter list's grid, inactive until the chapter button shows it.
		[Prefab("Main/QuestPanel")]
		static void Quest(GameObject go)
		{
			QuestPanel panel = go.GetComponent<QuestPanel>();
			Transform map = panel.container.transform.Find("MapContainer");
			Object.DestroyImmediate(panel.mapController.gameObject);
			panel.mapController = map.gameObject.AddComponent<MapController>();
			Object.DestroyImmediate(panel.mapController.SV.gameObject);
			Object.DestroyImmediate(panel.mapController.imageHelper.gameObject);
			Transform view = map.Find("Scroll View");
			panel.mapController.SV = view.GetComponent<UIScrollView>();
			panel.mapController.imageHelper = view.gameObject.AddComponent<ImageHelper>();
			ChapterController chapter = panel.mapController.Chapter;
			chapter.gameObject.SetActive(false);
			chapter.Grid = Scenes.Child(chapter.transform, "Grid").gameObject.AddComponent<UIGrid>();
		}

		// A map of the story: its clouds' three layers, an icon for each dungeon group and each
		// dungeon of its act in the loaded master data, the next chapter's button and the village.
		[Prefab("map_1-1")]
		static void Map(GameObject go)
		{
			ActData act = GameManager.instance.ActData.ByID[go.name.Split('_')[1]];
			Transform clouds = Scenes.Child(go.transform, "SpriteContainer");
			for (int i = 0; i < 3; i++) Scenes.Child(clouds, "Clouds" + i);
			Transform groups = Scenes.Child(go.transform, "BigButtonContainer");
			Transform dungeons = Scenes.Child(go.transform, "SmallButtonContainer");
			foreach (DungeonGroupData group in GameManager.instance.DungeonGroupData.ByID.Values) {
				int[] ids = group.DungeonData.Keys.Select(int.Parse).Where(id => id >= act.MinDungeonID && id <= act.MaxDungeonID).ToArray();
				if (ids.Length == 0) continue;
				Icon(groups, group.GroupID, MapIcon.Type.DungeonGroup);
				foreach (int id in ids) Scenes.Child(Icon(dungeons, id, MapIcon.Type.Dungeon).transform, "LabelCost");
			}
			Scenes.Child(go.transform, "NextChapterButton");
			Scenes.Child(go.transform, "Village");
		}

		[Prefab("map_1-2")]
		static void Map2(GameObject go) { Map(go); }

		// An icon named by its id; a dungeon's cost sprite is made on its LabelCost when first shown.
		static MapIcon Icon(Transform parent, int id, MapIcon.Type type)
		{
			MapIcon icon = Scenes.Child(parent, id.ToString()).gameObject.AddComponent<MapIcon>();
			icon.DungeonType = type;
			Object.DestroyImmediate(icon.Cost.gameObject);
			icon.Cost = null;
			return icon;
		}

		// A quest row: a unit quest's tiers, named by their numbers, each with its done mark,
		// inactive until a unit quest's row shows them.
		[Prefab("Quest/QuestBarGlobal")]
		static void QuestBar(GameObject go)
		{
			Transform tiers = go.GetComponent<QuestBarGlobal>().Tier;
			tiers.gameObject.SetActive(false);
			for (int i = 1; i <= 3; i++) Scenes.Child(Scenes.Child(tiers, i.ToString()), "Done");
		}

		// The prepare screen: the team and bag strips, each a grid in its scroll view that centres
		// on a child, and the team's two reserves.
		[Prefab("Main/PreparePanel")]
		static void Prepare(GameObject go)
		{
			QuestPrepareController prepare = go.GetComponent<PreparePanel>().Prepare;
			prepare.TeamGrid.transform.SetParent(prepare.TeamScrollView.transform, false);
			prepare.BagGrid.transform.SetParent(prepare.BagScrollView.transform, false);
			prepare.Reserves = new UnitReserve[2];
			for (int i = 0; i < prepare.Reserves.Length; i++) prepare.Reserves[i] = Scenes.Child(prepare.transform, "Reserve" + (i + 1)).gameObject.AddComponent<UnitReserve>();
		}

		// The prepare screen's team page: the unit page's team strip (Prefabs.Units.cs).
		[Prefab("Main/TeamPanel")]
		static void TeamPanel(GameObject go)
		{
			TeamStrip(go.GetComponent<global::TeamPanel>().TeamManage);
		}
	}
}

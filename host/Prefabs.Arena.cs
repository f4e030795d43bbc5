// The prefab layouts of the arena and the vortex.
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		// The arena: the home page where RankingContainer finds it (Container/HomeContainer), and
		// the ranking, reward and exchange pages beside it, hidden until their buttons show them.
		[Prefab("Main/ArenaPanel")]
		static void ArenaPanel(GameObject go)
		{
			Transform container = Field<GameObject>(go, "ArenaPanel", "Container").transform;
			Field<Component>(go, "ArenaPanel", "homeContainer").transform.SetParent(container, false);
			Field<Component>(go, "ArenaPanel", "homeContainer").name = "HomeContainer";
			Page(go, "ArenaPanel", container, "rankingContainer", null);
			Page(go, "ArenaPanel", container, "rewardContainer", "rewardGrid");
			Page(go, "ArenaPanel", container, "exchangeContainer", "exchangeGrid");
		}

		// A reward row: its states (the check, the points still to go) under RightContainer, which
		// the row hides on waking and shows one by one; the arena icon hidden unless asked for.
		[Prefab("Main/Arena/ArenaRewardRow")]
		static void ArenaRewardRow(GameObject go)
		{
			Transform right = go.transform.Find("RightContainer");
			Field<GameObject>(go, "ArenaRewardRow", "Check").transform.SetParent(right, false);
			Transform uncheck = Field<GameObject>(go, "ArenaRewardRow", "UncheckContainer").transform;
			uncheck.SetParent(right, false);
			Field<Component>(go, "ArenaRewardRow", "PointLabel").transform.SetParent(uncheck, false);
			Field<GameObject>(go, "ArenaRewardRow", "ArenaIcon").SetActive(false);
		}

		// The vortex: the damage contest's reward and ranking grids inside their pages.
		[Prefab("Main/VortexPanel")]
		static void VortexPanel(GameObject go)
		{
			GameObject quest = Field<Component>(go, "VortexPanel", "vortexQuestContainer").gameObject;
			GameObject contest = Field<Component>(quest, "VortexQuestContainer", "DamageContest").gameObject;
			Nest(contest, "DamageContestController", "rewardContainer", "rewardGrid");
			Nest(contest, "DamageContestController", "rankingContainer", "rankingGrid");
		}

		// The orb warning: the script's name is not the prefab's.
		[Prefab("Main/ArenaOrbWarningPanel")]
		static void ArenaOrbWarningPanel(GameObject go)
		{
			go.AddComponent<UIPanel>();
			go.AddComponent(Scenes.GameType("ArenaWarningPanel"));
		}

		// The Battle scene's arena result, its container hidden until the result is shown.
		internal static void ArenaResult(GameObject go)
		{
			Field<GameObject>(go, "ArenaResultContainer", "Container").SetActive(false);
		}

		// A page (an inspector field) moved under the container and hidden, with its grid (another
		// field) inside it.
		static void Page(GameObject go, string component, Transform container, string page, string grid)
		{
			GameObject pageObject = Nest(go, component, page, grid);
			pageObject.transform.SetParent(container, false);
			pageObject.SetActive(false);
		}

		// A page's grid (both inspector fields) inside the page; the page.
		static GameObject Nest(GameObject go, string component, string page, string grid)
		{
			object value = Field<Object>(go, component, page);
			GameObject pageObject = value is Component ? ((Component)value).gameObject : (GameObject)value;
			if (grid != null) Field<Component>(go, component, grid).transform.SetParent(pageObject.transform, false);
			return pageObject;
		}

		static T Field<T>(GameObject go, string component, string field) where T : class
		{
			System.Type type = Scenes.GameType(component);
			return type.GetField(field).GetValue(go.GetComponent(type)) as T;
		}
	}
}

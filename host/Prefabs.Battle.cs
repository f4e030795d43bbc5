// The battle's layouts: the units got in the battle on the result and pause panels, and the
// BattleTest scene's integration tests, each an inactive child of the runner holding the
// BattleTest* steps that it runs, with the steps' inspector values.
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		// The units got in the battle, which UnitAcquiredContainer lists when it is shown: in the
		// result panel's container (hidden by Result, shown by Show) and in the pause panel's, which
		// starts hidden, opened by the menu's UnitAcquired button (OnMenuClick shows the child named
		// after the button); the menu's GiveUp button asks before giving the battle up.
		internal static void UnitsAcquired(GameObject panel)
		{
			Component component = panel.GetComponent(Scenes.GameType(panel.name));
			GameObject container = (GameObject)component.GetType().GetField("Container").GetValue(component);
			FieldInfo menu = component.GetType().GetField("MenuContainer");
			if (menu != null) container.SetActive(false);
			GameObject list = Scenes.Child(container.transform, "UnitAcquiredContainer").gameObject;
			list.AddComponent(Scenes.GameType("UnitAcquiredContainer"));
			if (menu == null) return;
			list.SetActive(false);
			foreach (string button in new[] { "UnitAcquired", "GiveUp" }) {
				Scenes.Child(((GameObject)menu.GetValue(component)).transform, button).gameObject.AddComponent<UIButton>();
			}
		}

		// The tests in the order the runner starts them: an attack played to its end, the item
		// bag opened, a guarding character and an all-guard turn, each played out, and a reset
		// battle attacked again.
		internal static void BattleTests(GameObject runner)
		{
			Test(runner, "Attack", "BattleTestAttack");
			Test(runner, "OpenItem", "BattleTestOpenItem");
			Test(runner, "CharacterGuard", "BattleTestCharacterGuard", "BattleTestAttack");
			Test(runner, "GuardAll", "BattleTestGuardAll", "BattleTestAttack");
			Test(runner, "Reset", "BattleTestReset", "BattleTestAttack");
		}

		static void Test(GameObject runner, string name, params string[] steps)
		{
			GameObject test = Scenes.Child(runner.transform, name).gameObject;
			test.SetActive(false);
			test.AddComponent<UnityTest.TestComponent>().timeout = 20;
			foreach (string step in steps) {
				Component component = test.AddComponent(Scenes.GameType(step));
				if (step == "BattleTestAttack") component.GetType().GetField("WaitUntilFinishedViaAssert").SetValue(component, true);
			}
		}
	}
}

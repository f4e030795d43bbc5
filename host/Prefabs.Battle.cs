// The battle's layouts: the BattleTest scene's integration tests, each an inactive child of the
// runner holding the BattleTest* steps that it runs, with the steps' inspector values.
using System;
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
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

// The prefab layouts of the unit page, the fuse pages, the character info and the summon.
using UnityEngine;

namespace Host
{
	public static partial class Prefabs
	{
		// The unit page: the menu bar's buttons, each a UnitMenuBarButton that acts by its name,
		// with its label first, localized by its text key; the team strip (below); the sell bar's
		// buttons, the upgrade's button and the fuse pages below.
		[Prefab("Main/UnitPanel")]
		static void UnitPanel(GameObject go)
		{
			global::UnitPanel panel = go.GetComponent<global::UnitPanel>();
			string[] keys = { "units", "team", "sort", "upgrade", "evolve", "level_up_skill", "sell" };
			string[] names = { "AllUnit", "TeamManage", "SortButton", "UpgradeButton", "EvolveButton", "LevelUpSkillButton", "SellButton" };
			for (int i = 0; i < names.Length; i++) {
				Transform button = Scenes.Child(go.transform, names[i]);
				button.gameObject.AddComponent<UIButton>();
				button.gameObject.AddComponent<UnitMenuBarButton>();
				GameObject label = Scenes.Child(button, "Label").gameObject;
				label.AddComponent<UILabel>();
				label.AddComponent<UILocalize>().key = keys[i];
			}
			TeamStrip(panel.TeamController);
			UnitSellController sell = panel.UnitSell;
			sell.ButtonSell.onClick.Add(new EventDelegate(sell, "Commit"));
			sell.ButtonClear.onClick.Add(new EventDelegate(sell, "Clear"));
			panel.UnitUpgrade.ButtonUpgrade.gameObject.AddComponent<ButtonUpgradePrepare>();
			Fuse(panel.UnitFuse);
			Evolve(panel.UnitEvolve);
			LevelUpSkill(panel.UnitUpSkill);
			JobUnlock(panel.JobUnlock);
		}

		// A team strip, the unit page's and the prepare screen's team page's: its two reserves and its
		// arrows, each a UnitMenuBarButton, under TeamEditorContainer, where position mode finds them.
		static void TeamStrip(TeamController team)
		{
			team.Reserves = new UnitReserve[2];
			for (int i = 0; i < 2; i++) team.Reserves[i] = Scenes.Child(team.transform, "Reserve" + (i + 1)).gameObject.AddComponent<UnitReserve>();
			Transform editor = Scenes.Child(team.transform, "TeamEditorContainer");
			foreach (UIButton arrow in new[] { team.ButtonLeft, team.ButtonRight }) {
				arrow.transform.SetParent(editor, false);
				arrow.gameObject.AddComponent<UnitMenuBarButton>();
			}
		}

		// The fuse page: Begin commits, and a touch on the result closes it.
		static void Fuse(FuseController fuse)
		{
			Wire(fuse.ButtonContainer.transform, "Begin", fuse, "CommitButton");
			Scenes.Child(fuse.Result.transform, "ResultContainer").gameObject.AddComponent<UnitPanelButton>();
		}

		// The evolve page: the base icon's marks start hidden; five material slots, each its image
		// first; the evolve button prepares.
		static void Evolve(EvolveController evolve)
		{
			Marks(evolve.BaseUnitImage.GetComponent<UnitIcon>());
			evolve.MaterialList = new GameObject[5];
			for (int i = 0; i < 5; i++) {
				evolve.MaterialList[i] = Scenes.Child(evolve.transform, i.ToString()).gameObject;
				evolve.MaterialList[i].AddComponent<MaterialIcon>();
			}
			evolve.ButtonEvo.onClick.Add(new EventDelegate(evolve, "Prepare"));
		}

		// The skill page: five material slots with their image, count, overlay and border; the
		// button prepares.
		static void LevelUpSkill(LevelUpSkillController skill)
		{
			skill.Materials = new Transform[5];
			for (int i = 0; i < 5; i++) {
				skill.Materials[i] = Scenes.Child(skill.transform, i.ToString());
				Scenes.Child(skill.Materials[i], "Image").gameObject.AddComponent<UI2DSprite>();
				Scenes.Child(skill.Materials[i], "BottomText").gameObject.AddComponent<UILabel>();
				Scenes.Child(skill.Materials[i], "Overlay");
				Scenes.Child(skill.Materials[i], "Border");
			}
			skill.UpSkillButton.onClick.Add(new EventDelegate(skill, "Prepare"));
		}

		// The job unlock page: five material slots named by their index; the button unlocks.
		static void JobUnlock(JobUnlockController unlock)
		{
			unlock.MaterialUnits = new JobMaterialIcon[5];
			for (int i = 0; i < 5; i++) unlock.MaterialUnits[i] = Scenes.Child(unlock.transform, i.ToString()).gameObject.AddComponent<JobMaterialIcon>();
			unlock.ButtonUnlock.onClick.Add(new EventDelegate(unlock, "ButtonUnlockClick"));
		}

		// A team of the strip: its five places, each holding a UnitIcon, in TeamInfo.Units. The
		// icon's selection border is the place's own, which starts hidden.
		[Prefab("Main/Team")]
		static void Team(GameObject go)
		{
			TeamInfo info = go.GetComponent<TeamInfo>();
			info.Units = new UnitIcon[5];
			for (int i = 0; i < 5; i++) {
				Transform place = Scenes.Child(go.transform, i.ToString());
				info.Units[i] = Marks(Scenes.Child(place, "Unit").gameObject.AddComponent<UnitIcon>());
				info.Units[i].SelectingBorder.transform.SetParent(place, false);
				info.Units[i].SelectingBorder.SetActive(false);
			}
		}

		// A unit's icon, as the unit list and the summon's summary copy it.
		[Prefab("Unit")]
		static void UnitIconPrefab(GameObject go)
		{
			Marks(go.GetComponent<UnitIcon>());
		}

		// The favourite and party marks of a unit's icon start hidden; SetFavorite and SetInParty
		// show them.
		static UnitIcon Marks(UnitIcon icon)
		{
			foreach (GameObject mark in new[] { icon.FavoriteIcon, icon.PartyMainIcon, icon.PartyOtherIcon }) mark.SetActive(false);
			return icon;
		}

		// The unit page's team strip builds its teams from the same layout.
		[Prefab("Prefab/TeamPrototype")]
		static void TeamPrototype(GameObject go)
		{
			Team(go);
		}

		// The unit and character info: the container starts transparent, as the editor left it;
		// the bond's image sits in a frame of its own, which the info hides and shows.
		[Prefab("UnitAndCharacterInfoPanel")]
		static void UnitAndCharacterInfoPanel(GameObject go)
		{
			global::UnitAndCharacterInfoPanel panel = go.GetComponent<global::UnitAndCharacterInfoPanel>();
			panel.Container.alpha = 0f;
			UnitInfoController info = panel.unitInfoController;
			Transform frame = Scenes.Child(info.transform, "BondFrame");
			frame.gameObject.AddComponent<UISprite>();
			info.bondImageSprite.transform.SetParent(frame, false);
			info.weaponIcon.name = "Weapon";
			info.armorIcon.name = "Armor";
			CharacterInfoController character = panel.characterInfoController;
			foreach (Component slot in new Component[] { info.weaponIcon, info.armorIcon, character.Weapon, character.Armor })
				Call(slot.gameObject.AddComponent<UIButton>(), panel, "ShowEquipment", slot.gameObject);
			character.ButtonMale.onClick.Add(new EventDelegate(character, "ButtonSetMale"));
			character.ButtonFemale.onClick.Add(new EventDelegate(character, "ButtonSetFemale"));
			character.jobRaceSelectButton.AddComponent<UIButton>().onClick.Add(new EventDelegate(panel, "ShowJobRaceSelect"));
		}

		// A row of the equipment list: a touch equips its item.
		[Prefab("Equipment")]
		static void Equipment(GameObject go)
		{
			Call(go.AddComponent<UIButton>(), go.AddComponent<EquipmentIcon>(), "ClickCall", go);
		}

		// The button calls the method with the object, as the editor wires a button's call.
		static void Call(UIButton button, MonoBehaviour target, string method, GameObject argument)
		{
			EventDelegate call = new EventDelegate(target, method);
			call.parameters[0] = new EventDelegate.Parameter(argument);
			button.onClick.Add(call);
		}

		// The summon screen: the tutorial's honor and rare pages and the SR and SSR pages in the
		// scroll view's grid, which centres on them; the arrows page and each summon button summons.
		[Prefab("Main/SummonPanel")]
		static void SummonPanel(GameObject go)
		{
			TutorialSummon(go);
			global::SummonPanel panel = go.GetComponent<global::SummonPanel>();
			Scenes.Child(panel.Grid, "SRContainer");
			Scenes.Child(panel.Grid, "SSRContainer");
			panel.ButtonLeft.onClick.Add(new EventDelegate(panel, "Prev"));
			panel.ButtonRight.onClick.Add(new EventDelegate(panel, "Next"));
			panel.ButtonHonorX1.AddComponent<UIButton>().onClick.Add(new EventDelegate(panel, "SummonHonor1"));
			panel.ButtonHonorX10.AddComponent<UIButton>().onClick.Add(new EventDelegate(panel, "SummonHonor10"));
			panel.ButtonRareX1.AddComponent<UIButton>().onClick.Add(new EventDelegate(panel, "SummonRare1"));
			panel.ButtonRareX10.AddComponent<UIButton>().onClick.Add(new EventDelegate(panel, "SummonRare10"));
			panel.ButtonSRX1.AddComponent<UIButton>().onClick.Add(new EventDelegate(panel, "SummonSR"));
			panel.ButtonSSRX1.AddComponent<UIButton>().onClick.Add(new EventDelegate(panel, "SummonSSR"));
		}

		// An item's icon: its selection mark starts hidden.
		[Prefab("Item")]
		static void Item(GameObject go)
		{
			go.AddComponent<ItemIcon>().Selected.SetActive(false);
		}
	}
}

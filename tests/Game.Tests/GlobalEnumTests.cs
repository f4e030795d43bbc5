/*
 * Checks each string parser of the GlobalEnum extensions against the exact casings and aliases it
 * accepts, and pins down what happens outside them. Some parsers throw an Exception with a fixed
 * message, and others fall back to a default such as NONE, LOCKED or NORMAL. The tests also fix
 * the enum-to-string helpers (sprite, label and postfix names) and the order of the UnitSort
 * cycle. They check that these helpers throw for a value cast from a number with no member. Each
 * test calls static or extension methods directly and shares no state with the others.
 */
using System;
using GlobalEnum;
using Xunit;

namespace Game.Tests
{
	// The string parsers and enum extensions of src/GlobalEnum/EnumExtensions.cs that need
	// no GameManager or Localization.
	public class GlobalEnumTests
	{
		[Fact]
		public void TutorialTypeParse_ReadsTheListedNames()
		{
			Assert.Equal(TutorialType.New, TutorialTypeExtensions.Parse("new"));
			// Two spellings reach New2, "newer" and "new2", so renaming either breaks saved or
			// incoming values that use the other.
			Assert.Equal(TutorialType.New2, TutorialTypeExtensions.Parse("newer"));
			Assert.Equal(TutorialType.New2, TutorialTypeExtensions.Parse("new2"));
			Assert.Equal(TutorialType.Old, TutorialTypeExtensions.Parse("old"));
		}

		[Fact]
		public void CurrencyParse_IgnoresCaseAndTakesBothNamesOfEachCurrency()
		{
			// Matching is case-insensitive here, so the mixed-case "KaRmA" still gives STARDUST.
			// MaterialType below rejects "iTem", so the two parsers must not be assumed to behave
			// alike.
			Assert.Equal(Currency.STARDUST, CurrencyExtesions.Parse("KaRmA"));
			Assert.Equal(Currency.STARDUST, CurrencyExtesions.Parse("stardust"));
			// Each currency takes two names: MONEY and Zeny both give ZENY, and karma and stardust
			// both give STARDUST.
			Assert.Equal(Currency.ZENY, CurrencyExtesions.Parse("MONEY"));
			Assert.Equal(Currency.ZENY, CurrencyExtesions.Parse("Zeny"));
		}

		[Fact]
		public void MaterialTypeParse_TakesTheListedCasingsAndAliases()
		{
			// Only the listed casings pass. "Item", "UNIT" and "character" each work in the form
			// shown, and money and Karma are aliases for ZENY and STARDUST.
			Assert.Equal(MaterialType.ITEM, MaterailTypeExtensions.Parse("Item"));
			Assert.Equal(MaterialType.UNIT, MaterailTypeExtensions.Parse("UNIT"));
			Assert.Equal(MaterialType.ZENY, MaterailTypeExtensions.Parse("money"));
			Assert.Equal(MaterialType.STARDUST, MaterailTypeExtensions.Parse("Karma"));
			Assert.Equal(MaterialType.CHARACTER, MaterailTypeExtensions.Parse("character"));
		}

		[Fact]
		public void MaterialTypeParse_ThrowsOnAnUnlistedCasing()
		{
			// Assert.Throws matches the exact type Exception and not a subclass, so throwing
			// something like ArgumentException would fail this test. The message puts the raw
			// input right after the colon, with no space.
			Exception e = Assert.Throws<Exception>(() => MaterailTypeExtensions.Parse("iTem"));
			Assert.Equal("Unknown input data:iTem", e.Message);
		}

		[Fact]
		public void AttackPositionParse_GivesNoneForEmptyZeroAndQuotePair()
		{
			// Four empty-like inputs give None instead of throwing: null, the empty string, "0",
			// and a literal pair of double quotes.
			Assert.Equal(AttackPosition.None, AttackPositionExtensions.Parse(null));
			Assert.Equal(AttackPosition.None, AttackPositionExtensions.Parse(""));
			Assert.Equal(AttackPosition.None, AttackPositionExtensions.Parse("0"));
			Assert.Equal(AttackPosition.None, AttackPositionExtensions.Parse("\"\""));
		}

		[Fact]
		public void AttackPositionParse_ReadsPositionsAndThrowsOnOthers()
		{
			Assert.Equal(AttackPosition.Melee, AttackPositionExtensions.Parse("melee"));
			Assert.Equal(AttackPosition.Mid, AttackPositionExtensions.Parse("Mid"));
			Assert.Equal(AttackPosition.Range, AttackPositionExtensions.Parse("range"));
			// The listed forms are "melee", "Mid" and "range". Any other casing, such as "RANGE",
			// throws rather than falling back to None.
			Assert.Throws<Exception>(() => AttackPositionExtensions.Parse("RANGE"));
		}

		[Fact]
		public void DayParse_TakesLowerAndCapitalisedButNotUpperCase()
		{
			Assert.Equal(Day.MON, DayExtensions.Parse("mon"));
			Assert.Equal(Day.SUN, DayExtensions.Parse("Sun"));
			// Lower-case and capitalised names pass, but all-caps WED throws with "Unknown day
			// input:" followed directly by the input.
			Exception e = Assert.Throws<Exception>(() => DayExtensions.Parse("WED"));
			Assert.Equal("Unknown day input:WED", e.Message);
		}

		[Fact]
		public void ElementParse_ReadsEachCasingAndGivesNoneForUnknownOrNull()
		{
			Assert.Equal(Element.FIRE, ElementExtensions.Parse("fire"));
			Assert.Equal(Element.WATER, ElementExtensions.Parse("Water"));
			Assert.Equal(Element.DARK, ElementExtensions.Parse("DARK"));
			// An unknown name and null both return NONE rather than throwing. Callers therefore
			// see the same value for unrecognised text as for a missing one.
			Assert.Equal(Element.NONE, ElementExtensions.Parse("wind"));
			Assert.Equal(Element.NONE, ElementExtensions.Parse(null));
		}

		[Fact]
		public void ElementAsString_NamesTheSpritesOfBorderAndIcon()
		{
			// AsString gives the lower-case name, and the sprite names follow the patterns
			// unit_border_ plus the name and element_ plus the name; for example, NATURE gives
			// unit_border_nature.
			Assert.Equal("thunder", Element.THUNDER.AsString());
			Assert.Equal("unit_border_nature", Element.NATURE.Border());
			Assert.Equal("element_none", Element.NONE.Icon());
		}

		[Fact]
		public void ElementAsString_ThrowsForAValueWithNoName()
		{
			// 99 has no Element member, but the cast still compiles. AsString and Border must
			// throw for it rather than return a default name.
			Assert.Throws<Exception>(() => ((Element)99).AsString());
			Assert.Throws<Exception>(() => ((Element)99).Border());
		}

		[Fact]
		public void SkillTargetParse_TakesSingleForOneAndThrowsOnUnknown()
		{
			// "Single", not "one", maps to ONE. random4 is not a listed target, so it throws while
			// random13 parses.
			Assert.Equal(SkillTarget.ONE, SkillTargetExtensions.Parse("Single"));
			Assert.Equal(SkillTarget.ALL, SkillTargetExtensions.Parse("ALL"));
			Assert.Equal(SkillTarget.RANDOM13, SkillTargetExtensions.Parse("random13"));
			Assert.Throws<Exception>(() => SkillTargetExtensions.Parse("random4"));
		}

		[Fact]
		public void UnitHeightParse_TakesXlInAllFourCasings()
		{
			// XL is accepted in every one of its four casings. Lower-case s gives S, and xs
			// throws.
			Assert.Equal(UnitHeight.XL, UnitHeightExtensions.Parse("xl"));
			Assert.Equal(UnitHeight.XL, UnitHeightExtensions.Parse("XL"));
			Assert.Equal(UnitHeight.XL, UnitHeightExtensions.Parse("xL"));
			Assert.Equal(UnitHeight.XL, UnitHeightExtensions.Parse("Xl"));
			Assert.Equal(UnitHeight.S, UnitHeightExtensions.Parse("s"));
			Assert.Throws<Exception>(() => UnitHeightExtensions.Parse("xs"));
		}

		[Fact]
		public void UnitShadowParse_RejectsCapitalisedBigOnly()
		{
			// BIG, Mid and Small pass while Big throws, so each value has its own allowed casings.
			// A single case-insensitive comparison would change this result.
			Assert.Equal(UnitShadow.big, UnitShadowExtensions.Parse("BIG"));
			Assert.Equal(UnitShadow.mid, UnitShadowExtensions.Parse("Mid"));
			Assert.Equal(UnitShadow.small, UnitShadowExtensions.Parse("Small"));
			Assert.Throws<Exception>(() => UnitShadowExtensions.Parse("Big"));
		}

		[Fact]
		public void UnitSortNext_CyclesThroughAllTenAndWraps()
		{
			// Starting at ELEMENT, ten calls to Next must visit each member once in the listed
			// order and then land back on ELEMENT. Adding a member to the cycle means updating
			// both the array and the loop count.
			UnitSort sort = UnitSort.ELEMENT;
			UnitSort[] seen = new UnitSort[10];
			for (int i = 0; i < 10; i++)
			{
				seen[i] = sort;
				sort = sort.Next();
			}
			Assert.Equal(UnitSort.ELEMENT, sort);
			Assert.Equal(new[] {
				UnitSort.ELEMENT, UnitSort.LEVEL, UnitSort.ID, UnitSort.HP, UnitSort.ATK,
				UnitSort.DEF, UnitSort.REC, UnitSort.RARE, UnitSort.ACQUIRED, UnitSort.COST }, seen);
			// An unlisted value throws instead of wrapping to the start of the cycle.
			Assert.Throws<Exception>(() => ((UnitSort)99).Next());
		}

		[Fact]
		public void UnitSortText_ShowsTheStatSortsByTheirEnumName()
		{
			// ID and REC come back exactly as their enum names, and an unlisted value throws.
			Assert.Equal("ID", UnitSort.ID.Text());
			Assert.Equal("REC", UnitSort.REC.Text());
			Assert.Throws<Exception>(() => ((UnitSort)99).Text());
		}

		[Fact]
		public void GenderParse_ReadsNamesAndLettersAndGivesNoneOtherwise()
		{
			// Single letters and capitalised names are read, but all-caps MALE falls back to NONE,
			// as null does.
			Assert.Equal(Gender.MALE, GenderExtensions.Parse("m"));
			Assert.Equal(Gender.FEMALE, GenderExtensions.Parse("Female"));
			Assert.Equal(Gender.NONE, GenderExtensions.Parse("MALE"));
			Assert.Equal(Gender.NONE, GenderExtensions.Parse(null));
		}

		[Fact]
		public void JobStatusParse_UnlocksOnlyForTheListedWords()
		{
			// Only Unlock and UNLOCKED give UNLOCKED. The mixed casing unLocked and null both give
			// LOCKED, so an unrecognised status reads as locked rather than throwing.
			Assert.Equal(JobStatus.UNLOCKED, JobStatusExtensions.Parse("Unlock"));
			Assert.Equal(JobStatus.UNLOCKED, JobStatusExtensions.Parse("UNLOCKED"));
			Assert.Equal(JobStatus.LOCKED, JobStatusExtensions.Parse("unLocked"));
			Assert.Equal(JobStatus.LOCKED, JobStatusExtensions.Parse(null));
		}

		[Fact]
		public void RewardTypeParse_TakesAliasesInThreeCasings()
		{
			// The aliases differ from the enum names: Zeny gives MONEY, KARMA gives STARDUST and
			// Item gives INVENTORY. The forms shown use three casings.
			Assert.Equal(RewardType.MONEY, RewardTypeExtensions.Parse("Zeny"));
			Assert.Equal(RewardType.STARDUST, RewardTypeExtensions.Parse("KARMA"));
			Assert.Equal(RewardType.POINT, RewardTypeExtensions.Parse("point"));
			Assert.Equal(RewardType.INVENTORY, RewardTypeExtensions.Parse("Item"));
			Assert.Equal(RewardType.UNIT, RewardTypeExtensions.Parse("UNIT"));
		}

		[Fact]
		public void RewardTypeSpriteName_IsEmptyForInventoryAndUnit()
		{
			// INVENTORY and UNIT return the empty string, not null. The enhancer's sprite name
			// carries its 75x75 suffix.
			Assert.Equal("gem", RewardType.POINT.SpriteName());
			Assert.Equal("unit_enhancer_75x75", RewardType.ENHANCER.SpriteName());
			Assert.Equal(string.Empty, RewardType.INVENTORY.SpriteName());
			Assert.Equal(string.Empty, RewardType.UNIT.SpriteName());
		}

		[Fact]
		public void RewardTypePostFix_LeadsWithASpaceExceptForEnhancer()
		{
			// The leading space lets the postfix follow an amount directly, so "100" + " Zeny"
			// reads "100 Zeny". ENHANCER has no leading space, and UNIT gives the empty string.
			Assert.Equal(" Arena Coin", RewardType.ARENA_GEM.PostFix());
			Assert.Equal(" Zeny", RewardType.MONEY.PostFix());
			Assert.Equal("Unit Enhancer", RewardType.ENHANCER.PostFix());
			Assert.Equal(string.Empty, RewardType.UNIT.PostFix());
		}

		[Fact]
		public void UnitStatParse_MapsAtkPairsToTheirEnumNames()
		{
			// The atk_ inputs name the pair in a different order from the enum: atk_hp gives
			// HP_ATK and def_hp gives HP_DEF, while atk_def keeps ATK_DEF.
			Assert.Equal(UnitStat.BALANCE, UnitStatExtensions.Parse("Balance"));
			Assert.Equal(UnitStat.ATK_DEF, UnitStatExtensions.Parse("atk_def"));
			Assert.Equal(UnitStat.HP_ATK, UnitStatExtensions.Parse("atk_hp"));
			Assert.Equal(UnitStat.HP_DEF, UnitStatExtensions.Parse("def_hp"));
		}

		[Fact]
		public void UnitStatParse_ThrowsOnUnknown()
		{
			// The upper-case enum name ATK_DEF itself is not accepted. The message ends with ": "
			// and then the input.
			Exception e = Assert.Throws<Exception>(() => UnitStatExtensions.Parse("ATK_DEF"));
			Assert.Equal("cannot convert string to UnitStat: ATK_DEF", e.Message);
		}

		[Fact]
		public void UnitStatLabel_ThrowsForPairedStats()
		{
			// Label throws for a paired stat such as HP_REC, with the message exactly as spelled.
			// The string overload throws for def_rec as well.
			Exception e = Assert.Throws<Exception>(() => UnitStat.HP_REC.Label());
			Assert.Equal("Unknow UnitStat", e.Message);
			Assert.Throws<Exception>(() => UnitStatExtensions.Label("def_rec"));
		}

		[Fact]
		public void UnitTypeParse_ReadsTheThreeTypesAndThrowsOnOthers()
		{
			// Capitalised and lower-case forms are accepted. boss throws with a message that does
			// not include the input.
			Assert.Equal(UnitType.MATERIAL, UnitTypeExtensions.Parse("Material"));
			Assert.Equal(UnitType.UNIT, UnitTypeExtensions.Parse("unit"));
			Assert.Equal(UnitType.NPC, UnitTypeExtensions.Parse("Npc"));
			Exception e = Assert.Throws<Exception>(() => UnitTypeExtensions.Parse("boss"));
			Assert.Equal("cannot convert unknown unit type", e.Message);
		}

		[Fact]
		public void ItemTypeParse_ReadsTheListedCasingsAndThrowsOnOthers()
		{
			// Each item type is checked in one accepted casing. eMBLEM throws, and its message
			// quotes the input after the colon and space.
			Assert.Equal(ItemType.USABLE, ItemTypeExtensions.Parse("usable"));
			Assert.Equal(ItemType.FRAGMENT, ItemTypeExtensions.Parse("Fragment"));
			Assert.Equal(ItemType.EMBLEM, ItemTypeExtensions.Parse("EMBLEM"));
			Exception e = Assert.Throws<Exception>(() => ItemTypeExtensions.Parse("eMBLEM"));
			Assert.Equal("cannot convert data to itemtype: eMBLEM", e.Message);
		}

		[Fact]
		public void QuestModeParse_GivesHardOnlyForHardOrCapitalisedHard()
		{
			// Only hard and Hard give HARD. Upper-case HARD and null give NORMAL silently instead
			// of throwing.
			Assert.Equal(QuestMode.HARD, QuestModeExtensions.Parse("hard"));
			Assert.Equal(QuestMode.HARD, QuestModeExtensions.Parse("Hard"));
			Assert.Equal(QuestMode.NORMAL, QuestModeExtensions.Parse("HARD"));
			Assert.Equal(QuestMode.NORMAL, QuestModeExtensions.Parse(null));
		}
	}
}

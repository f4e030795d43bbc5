/*
 * Converts text tokens into GlobalEnum values and turns those values back into plain strings,
 * localized labels and sprite names. Each Parse is a case-sensitive switch over a fixed list of
 * spellings, usually lower, Capitalized and UPPER forms. Five fall back to a default value on
 * unknown input, and the other eleven throw. Some helpers read live state: Currency.Count takes
 * balances from GameManager's user, and the Label and Text methods go through Localization.Get.
 * UnitSort.Next steps through the sort modes in a closed ring.
 */
using UnityEngine;


namespace GlobalEnum
{
    public static class TutorialTypeExtensions
    {
        /// <summary>
        /// Unknown strings, including null, fall through to Old. Both "newer" and "new2" give New2.
        /// </summary>
        public static TutorialType Parse(string type)
        {

            switch (type)
            {
                case "new":
                    return TutorialType.New;
                case "newer":
                case "new2":
                    return TutorialType.New2;
                case "old":
                default:
                    return TutorialType.Old;
            }
        }
    }
}

namespace GlobalEnum
{
	public static class CurrencyExtesions
	{
		public static Currency Parse(string type) {
			// ToLower makes this the only case-insensitive Parse here, so "Karma" becomes "karma"
			// and maps to STARDUST. A null type throws NullReferenceException before the switch is
			// reached.
			switch (type.ToLower()) {
			case "stardust":
			case "karma":
				return Currency.STARDUST;
			case "money":
			case "zeny":
				return Currency.ZENY;
			default:
				throw new UnityException("Undefined currency type:" + type);
			}
		}

		/// <summary>
		/// Reads the user's current balance, and STARDUST is read from the Money.Karma field.
		/// </summary>
		public static int Count(this Currency e) {
			switch (e) {
			case Currency.STARDUST:
				return GameManager.instance.UserObj.Money.Karma;
			case Currency.ZENY:
				return GameManager.instance.UserObj.Money.Zeny;
			default:
				throw new UnityException("Undefied currency type");
			}
		}
		
	}
}

namespace GlobalEnum
{
	public static class MaterailTypeExtensions
	{
		/// <summary>
		/// Only the three listed casings match, so a spelling like "iTem" throws. Karma and
		/// stardust are aliases, and so are money and zeny.
		/// </summary>
		public static MaterialType Parse(string data)
		{
			switch (data)
			{
				case "item":
				case "Item":
				case "ITEM":
					return MaterialType.ITEM;
				
				case "unit":
				case "Unit":
				case "UNIT":
					return MaterialType.UNIT;
				
				case "zeny":
				case "Zeny":
				case "ZENY":
				case "money":
				case "Money":
				case "MONEY":
					return MaterialType.ZENY;
				
				case "karma":
				case "Karma":
				case "KARMA":
				case "Stardust":
				case "stardust":
				case "STARDUST":
					return MaterialType.STARDUST;

				case "Character":
				case "character":
				case "CHARACTER":
					return MaterialType.CHARACTER;
			
				default:
					throw new System.Exception("Unknown input data:" + data);
			}
		}
	}
}

namespace GlobalEnum
{
	
	public static class AttackPositionExtensions
	{
		public static AttackPosition Parse(string data)
		{
			// Null or empty input returns None before the switch. Inside the switch, "0" and a
			// literal pair of double-quote characters also mean None.
			if (string.IsNullOrEmpty(data))
				return AttackPosition.None;

			
			switch (data)
			{
				case "0":
				case "\"\"":
					return AttackPosition.None;
				
				case "melee":
				case "Melee":
					return AttackPosition.Melee;

				case "range":
				case "Range":
					return AttackPosition.Range;

				case "mid":
				case "Mid":
					return AttackPosition.Mid;

				default:
					throw new System.Exception("Unknown attack position input:" + data);
			}
		}
	}
}

namespace GlobalEnum
{
	
	public static class DayExtensions
	{
		public static Day Parse(string data)
		{
			// Accepts only lower-case and Capitalized three-letter forms, so "MON" or "monday"
			// throw.
			switch (data)
			{
				case "mon":
				case "Mon":
					return Day.MON;
			
				case "tue":
				case "Tue":
					return Day.TUE;
			
				case "wed":
				case "Wed":
					return Day.WED;

				case "thu":
				case "Thu":
					return Day.THU;

				case "fri":
				case "Fri":
						return Day.FRI;

				case "sat":
				case "Sat":
						return Day.SAT;

				case "sun":
				case "Sun":
						return Day.SUN;
				
				default:
					throw new System.Exception("Unknown day input:" + data);
			}
		}
	}
}

namespace GlobalEnum
{


	public static class ElementExtensions
	{
		public static Element Parse(string data)
		{
			// An unknown or null string quietly becomes NONE instead of throwing, so a typo in the
			// data shows up as NONE.
			switch (data)
			{
				case "fire":
				case "Fire":
				case "FIRE":
						return Element.FIRE;
				case "water":
				case "Water":
				case "WATER":
						return Element.WATER;

				case "thunder":
				case "Thunder":
				case "THUNDER":
						return Element.THUNDER;

				case "nature":
				case "Nature":
				case "NATURE":
						return Element.NATURE;

				case "light":
				case "Light":
				case "LIGHT":
						return Element.LIGHT;

				case "dark":
				case "Dark":
				case "DARK":
						return Element.DARK;
				default:
					return Element.NONE;
			}

		}

		/// <summary>
		/// Each result is lower case and parses back to the same value, and Border and Icon build
		/// their names from it. For example, FIRE gives "unit_border_fire" and "element_fire".
		/// </summary>
		public static string AsString(this Element e) {
			switch (e) {
			case Element.NONE:
				return "none";
			case Element.DARK:
				return "dark";
			case Element.LIGHT:
				return "light";
			case Element.FIRE:
				return "fire";
			case Element.WATER:
				return "water";
			case Element.NATURE:
				return "nature";
			case Element.THUNDER:
				return "thunder";
			default:
				throw new System.Exception("Unknown Element");
			}
		}

		/// <summary>
		/// Uses the same lower-case keys as AsString, but looks them up in Localization.
		/// </summary>
		public static string Label(this Element e) {
			switch (e) {
			case Element.NONE:
				return Localization.Get("none");
			case Element.DARK:
				return Localization.Get("dark");
			case Element.LIGHT:
				return Localization.Get("light");
			case Element.FIRE:
				return Localization.Get("fire");
			case Element.WATER:
				return Localization.Get("water");
			case Element.NATURE:
				return Localization.Get("nature");
			case Element.THUNDER:
				return Localization.Get("thunder");
			default:
				throw new System.Exception("Unknown Element");
			}
		}

		public static string Border(this Element e) {
			return "unit_border_" + e.AsString();
		}

		public static string Icon(this Element e) {
			return "element_" + e.AsString();
		}
	}
}

namespace GlobalEnum
{
	public static class SkillTargetExtensions 
	{
		/// <summary>
		/// "single" is an alias for ONE. The random targets accept only the counts 3, 5, 7, 9, 11
		/// and 13.
		/// </summary>
		public static SkillTarget Parse(string data)
		{
			switch (data)
			{
				case "one":
				case "One":
				case "ONE":
				case "single":
				case "Single":
				case "SINGLE":	
						return SkillTarget.ONE;
				
				case "all":
				case "All":
				case "ALL":
						return SkillTarget.ALL;
				
				case "random3":
				case "Random3":
				case "RANDOM3":
						return SkillTarget.RANDOM3;
				
				case "random5":
				case "Random5":
				case "RANDOM5":
						return SkillTarget.RANDOM5;

				case "random7":
				case "Random7":
				case "RANDOM7":
						return SkillTarget.RANDOM7;

				case "random9":
				case "Random9":
				case "RANDOM9":
						return SkillTarget.RANDOM9;

				case "random11":
				case "Random11":
				case "RANDOM11":
						return SkillTarget.RANDOM11;
				
				case "random13":
				case "Random13":
				case "RANDOM13":
						return SkillTarget.RANDOM13;

				default:
					throw new System.Exception("Unknown SkillTarget key:" + data);
			}
		}
	}
}
namespace GlobalEnum
{


	public static class UnitHeightExtensions
	{
		public static UnitHeight Parse(string data)
		{
			// "xl" matches in all four casings, while the one-letter sizes accept only lower and
			// upper case.
			switch (data)
			{
				case "s":
				case "S":
					return UnitHeight.S;

				case "m":
				case "M":
					return UnitHeight.M;

				case "l":
				case "L":
					return UnitHeight.L;

				case "xl":
				case "XL":
				case "xL":
				case "Xl":
					return UnitHeight.XL;
				default:
					throw new System.Exception("Unknown UnitHeight key:" + data);
			}
		}
	}

}

namespace GlobalEnum
{
	public static class UnitShadowExtensions
	{
		public static UnitShadow Parse(string data)
		{
			// The accepted spellings are "big" and "BIG"; "mid", "Mid" and "MID"; and "small",
			// "Small" and "SMALL". Anything else throws.
			switch (data)
			{
				case "big":
				case "BIG":
				return UnitShadow.big;
				
				case "mid":
				case "MID":
				case "Mid":
				return UnitShadow.mid;
				
				case "small":
				case "Small":
				case "SMALL":
				return UnitShadow.small;
				
			default:
				throw new System.Exception("Unknown UnitShadow key:" + data);
			}
		}
	}

}


namespace GlobalEnum
{
	
	public static class UnitSortExtensions
	{
		/// <summary>
		/// The ring runs ELEMENT, LEVEL, ID, HP, ATK, DEF, REC, RARE, ACQUIRED, COST and back to
		/// ELEMENT, so ten calls return to the starting mode.
		/// </summary>
		public static UnitSort Next(this UnitSort current) {
			switch (current) {
			case UnitSort.ELEMENT:
				return UnitSort.LEVEL;
			case UnitSort.LEVEL:
				return UnitSort.ID;
			case UnitSort.ID:
				return UnitSort.HP;
			case UnitSort.HP:
				return UnitSort.ATK;
			case UnitSort.ATK:
				return UnitSort.DEF;
			case UnitSort.DEF:
				return UnitSort.REC;
			case UnitSort.REC:
				return UnitSort.RARE;
			case UnitSort.RARE:
				return UnitSort.ACQUIRED;
			case UnitSort.ACQUIRED:
				return UnitSort.COST;
			case UnitSort.COST:
				return UnitSort.ELEMENT;
				
			default:
				throw new System.Exception("unknown unit sort");
			}
		}

		public static string Label(this UnitSort current) {
			// Prefixes the localized "sort" word and a colon to Text. For LEVEL this gives the
			// localized "sort" text, then ": ", then the localized "level" text.
			return Localization.Get("sort") + ": " + current.Text();
		}

		/// <summary>
		/// ID, HP, ATK, DEF and REC are shown as their enum names without localization, for example
		/// "ATK".
		/// </summary>
		public static string Text(this UnitSort current) {
			switch (current) {
			case UnitSort.ELEMENT:
				return Localization.Get("element");
			case UnitSort.LEVEL:
				return Localization.Get("level");
			case UnitSort.ID:
			case UnitSort.HP:
			case UnitSort.ATK:
			case UnitSort.DEF:
			case UnitSort.REC:
				return current.ToString();
			case UnitSort.RARE:
				return Localization.Get("rarity");
			case UnitSort.ACQUIRED:
				return Localization.Get("acquired");
			case UnitSort.COST:
				return Localization.Get("cost_bp");
				
			default:
				throw new System.Exception("unknown unit sort");
			}
		}
	}
}

namespace GlobalEnum
{
	public static class GenderExtensions
	{
		/// <summary>
		/// Unknown or null input gives NONE rather than throwing.
		/// </summary>
		public static Gender Parse(string data)
		{
			switch (data)
			{
				case "Male":
				case "male":
				case "m":
				case "M":
						return Gender.MALE;
				
				case "Female":
				case "female":
				case "f":
				case "F":
						return Gender.FEMALE;
				
				default:
					return Gender.NONE;
			}
		}
		/// <summary>
		/// Any value other than MALE or FEMALE gives "none". Through ParseString, "F" becomes
		/// "female" and "x" becomes "none".
		/// </summary>
		public static string AsString(this Gender e) {
			switch (e) {
			case Gender.MALE:
				return "male";

			case Gender.FEMALE:
				return "female";
			default:
				return "none";
			}
		}

		public static string ParseString(string data) {
			return Parse(data).AsString();
		}

		/// <summary>
		/// Every value other than MALE, including NONE, gets the "sister" text.
		/// </summary>
		public static string BrotherSister(this Gender data) {
			if (data == Gender.MALE) {
				return Localization.Get("brother");
			} else {
				return Localization.Get("sister");
			}
		}
	}
}

namespace GlobalEnum
{
	
	public static class JobStatusExtensions
	{
		/// <summary>
		/// Only the unlock and unlocked spellings give UNLOCKED. Everything else, null included,
		/// gives LOCKED.
		/// </summary>
		public static JobStatus Parse(string data)
		{
			switch (data)
			{
				case "unlocked":
				case "Unlocked":
				case "UNLOCKED":
				case "unlock":
				case "Unlock":
				case "UNLOCK":
						return JobStatus.UNLOCKED;

				default:
					return JobStatus.LOCKED;
			}
		}
	}
}

namespace GlobalEnum
{
	
	public static class RewardTypeExtensions
	{
		/// <summary>
		/// Money and zeny, karma and stardust, and item and inventory are aliases. honor, pearl,
		/// arena and enhancer are accepted only in the lower-case forms listed.
		/// </summary>
		public static RewardType Parse(string data)
		{
			switch (data)
			{
				case "money":
				case "Money":
				case "MONEY":
				case "zeny":
				case "Zeny":
				case "ZENY":
						return RewardType.MONEY;
				
				case "karma":
				case "Karma":
				case "KARMA":
				case "stardust":
				case "Stardust":
				case "STARDUST":
						return RewardType.STARDUST;

				case "point":
				case "Point":
				case "POINT":
						return RewardType.POINT;

				case "item":
				case "Item":
				case "ITEM":
				case "inventory":
				case "Inventory":
				case "INVENTORY":
						return RewardType.INVENTORY;

				case "unit":
				case "Unit":
				case "UNIT":
						return RewardType.UNIT;

				case "honor":
				case "honor_point":
						return RewardType.HONOR_POINT;

				case "pearl":
						return RewardType.PEARL;

				case "arena":
				case "arena_gem":
						return RewardType.ARENA_GEM;

				case "enhancer":
						return RewardType.ENHANCER;

				default:
					throw new System.Exception("cannot convert string: " + data + " to RewardType");
			}
		}

		/// <summary>
		/// INVENTORY and UNIT have no sprite entry and fall to the default.
		/// </summary>
		public static string SpriteName(this RewardType e) {
			switch (e) {
			case RewardType.ARENA_GEM:
				return "arena_coin";
			case RewardType.ENHANCER:
				return "unit_enhancer_75x75";
			case RewardType.HONOR_POINT:
				return "honor_pts";
			case RewardType.MONEY:
				return "zeny";
			case RewardType.PEARL:
				return "pearl";
			case RewardType.POINT:
				return "gem";
			case RewardType.STARDUST:
				return "stardust";
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Most suffixes start with a space so they can follow an amount, for example "100" + "
		/// Zeny" gives "100 Zeny".
		/// </summary>
		public static string PostFix(this RewardType e) {
			switch (e) {
			case RewardType.ARENA_GEM:
				return " Arena Coin";
			case RewardType.HONOR_POINT:
				return " Honor Points";
			case RewardType.MONEY:
				return " Zeny";
			case RewardType.PEARL:
				return " Pearl";
			case RewardType.POINT:
				return " Gem";
			case RewardType.STARDUST:
				return " Stardust";
			case RewardType.ENHANCER:
				return "Unit Enhancer";
			default:
				return string.Empty;
			}
		}
	}
}

namespace GlobalEnum
{


	public static class UnitStatExtensions
	{
		/// <summary>
		/// The paired keys are accepted only in lower case. "atk_hp" maps to HP_ATK and "def_hp"
		/// maps to HP_DEF. An unknown key throws; null reaches default and fails on
		/// data.ToString().
		/// </summary>
		public static UnitStat Parse(string data)
		{
			switch (data)
			{
				case "balance":
				case "Balance":
				case "BALANCE":
						return UnitStat.BALANCE;
				
				case "atk":
				case "Atk":
				case "ATK":
						return UnitStat.ATK;
				
				case "def":
				case "Def":
				case "DEF":
						return UnitStat.DEF;

				case "hp":
				case "Hp":
				case "HP":
						return UnitStat.HP;
				
				case "rec":
				case "Rec":
				case "REC":
						return UnitStat.REC;
				
				case "atk_def":
						return UnitStat.ATK_DEF;

				case "atk_hp":
						return UnitStat.HP_ATK;

				case "atk_rec":
						return UnitStat.ATK_REC;

				case "def_rec":
						return UnitStat.DEF_REC;

				case "hp_rec":
						return UnitStat.HP_REC;

				case "def_hp":
						return UnitStat.HP_DEF;
				
				default:
					throw new System.Exception("cannot convert string to UnitStat: " + data.ToString());
			}
		}

		/// <summary>
		/// Parses the string first. A paired key such as "atk_def" parses successfully but then
		/// reaches the default and throws, because only the five single stats have labels.
		/// </summary>
		public static string Label(string data) {
			switch (Parse(data)) {
			case UnitStat.ATK:
				return Localization.Get("aggressive");
			case UnitStat.BALANCE:
				return Localization.Get("cool");
			case UnitStat.DEF:
				return Localization.Get("brave");
			case UnitStat.HP:
				return Localization.Get("loyal");
			case UnitStat.REC:
				return Localization.Get("gentle");
			default:
				throw new System.Exception("Unknow UnitStat");
			}
		}

		/// <summary>
		/// Uses the same five mappings as the string overload, but for a value that is already
		/// parsed.
		/// </summary>
		public static string Label(this UnitStat data) {
			switch (data) {
			case UnitStat.ATK:
				return Localization.Get("aggressive");
			case UnitStat.BALANCE:
				return Localization.Get("cool");
			case UnitStat.DEF:
				return Localization.Get("brave");
			case UnitStat.HP:
				return Localization.Get("loyal");
			case UnitStat.REC:
				return Localization.Get("gentle");
			default:
				throw new System.Exception("Unknow UnitStat");
			}
		}
	}
}


namespace GlobalEnum
{

	public static class UnitTypeExtensions
	{
		/// <summary>
		/// Accepts lower, Capitalized and UPPER forms of material, unit and npc, and throws on
		/// anything else.
		/// </summary>
		public static UnitType Parse(string data)
		{
			switch (data)
			{
				case "material":
				case "Material":
				case "MATERIAL":
					return UnitType.MATERIAL;

				case "unit":
				case "Unit":
				case "UNIT":
					return UnitType.UNIT;

				case "npc":
				case "Npc":
				case "NPC":
					return UnitType.NPC;
				default:
					throw new System.Exception("cannot convert unknown unit type");
			}
		}
	}
}

namespace GlobalEnum
{
	public static class ItemTypeExtensions
	{
		/// <summary>
		/// Each of the eight item types matches in lower, Capitalized and UPPER case. Anything else
		/// throws, with the input included in the message.
		/// </summary>
		public static ItemType Parse(string data)
		{
			switch (data)
			{
				case "usable":
				case "Usable":
				case "USABLE":
					return ItemType.USABLE;
				
				case "material":
				case "Material":
				case "MATERIAL":
					return ItemType.MATERIAL;
				
				case "premium":
				case "Premium":
				case "PREMIUM":
					return ItemType.PREMIUM;
				
				case "weapon":
				case "Weapon":
				case "WEAPON":
					return ItemType.WEAPON;
				
				case "armor":
				case "Armor":
				case "ARMOR":
					return ItemType.ARMOR;
				
				case "pet":
				case "Pet":
				case "PET":
					return ItemType.PET;
				
				case "fragment":
				case "Fragment":
				case "FRAGMENT":
					return ItemType.FRAGMENT;
				
				case "emblem":
				case "Emblem":
				case "EMBLEM":
					return ItemType.EMBLEM;
			
				default:
					throw new System.Exception("cannot convert data to itemtype: " + data);
			}
		}
	}
}

namespace GlobalEnum
{
	
	public static class QuestModeExtensions
	{
		/// <summary>
		/// Only "Hard" and "hard" give HARD, so "HARD" gives NORMAL. Through ParseString, "HARD"
		/// therefore becomes "normal".
		/// </summary>
		public static QuestMode Parse(string data)
		{
			switch (data)
			{
				case "Hard":
				case "hard":
					return QuestMode.HARD;
				default:
					return QuestMode.NORMAL;
			}
		}
		public static string AsString(this QuestMode e) {
			switch (e) {
			case QuestMode.HARD:
				return "hard";
			case QuestMode.NORMAL:
				return "normal";
			default:
				return string.Empty;
			}
		}
		
		public static string ParseString(string data) {
			return Parse(data).AsString();
		}
	}
}

namespace GlobalEnum
{
	public enum AttackPosition
	{
		None,
		Melee,
		Mid,
		Range
	}

	public enum BattleControllState
	{
		NORMAL,
		PARALYZE,
		CURSE
	}

	public enum BattleState
	{
		ATTACK,
		GUARD,
		CHARGE,
		SKILL,
		KO
	}

	public enum BattleTestModeType
	{
	}

	public enum Currency
	{
		STARDUST,
		ZENY
	}

	public enum Day
	{
		MON,
		TUE,
		WED,
		THU,
		FRI,
		SAT,
		SUN
	}

	public enum Element
	{
		NONE,
		FIRE,
		WATER,
		THUNDER,
		NATURE,
		LIGHT,
		DARK
	}

	public enum GalleryType
	{
		CG,
		Koma
	}

	public enum GamePopupFullState
	{
		NEWS,
		SUPPORT,
		TERMS_AND_CONDITIONS,
		EVENT_SP_DETAIL,
		DAMAGE_CONTEST_DETAIL
	}

	public enum Gender
	{
		NONE,
		MALE,
		FEMALE
	}

	// InventoryController.ButtonSort cycles from NAME, the default.
	public enum ItemSort
	{
		NAME,
		ACQUIRE,
		TYPE,
		COUNT,
		ID
	}

	public enum ItemType
	{
		USABLE,
		MATERIAL,
		PREMIUM,
		WEAPON,
		ARMOR,
		PET,
		FRAGMENT,
		EMBLEM
	}

	// JobRaceSelectController lists only jobs at the default status, the unlocked ones.
	public enum JobStatus
	{
		UNLOCKED,
		LOCKED
	}

	public enum MaterialType
	{
		ITEM,
		UNIT,
		ZENY,
		STARDUST,
		CHARACTER
	}

	public enum QuestMode
	{
		NORMAL,
		HARD
	}

	public enum RewardType
	{
		MONEY,
		STARDUST,
		POINT,
		INVENTORY,
		UNIT,
		HONOR_POINT,
		PEARL,
		ARENA_GEM,
		ENHANCER
	}

	public enum SkillTarget
	{
		ONE,
		ALL,
		RANDOM3,
		RANDOM5,
		RANDOM7,
		RANDOM9,
		RANDOM11,
		RANDOM13
	}

	public enum TutorialType
	{
		None,
		Old,
		New,
		New2
	}

	public enum UnitHeight
	{
		S,
		M,
		L,
		XL
	}

	public enum UnitShadow
	{
		small,
		mid,
		big
	}

	// In the order UnitSortExtensions.Next cycles through.
	public enum UnitSort
	{
		ELEMENT,
		LEVEL,
		ID,
		HP,
		ATK,
		DEF,
		REC,
		RARE,
		ACQUIRED,
		COST
	}

	public enum UnitStat
	{
		BALANCE,
		ATK,
		DEF,
		HP,
		REC,
		ATK_DEF,
		HP_ATK,
		ATK_REC,
		DEF_REC,
		HP_REC,
		HP_DEF
	}

	// Material is the same value as MATERIAL: both names are used for a material unit.
	public enum UnitType
	{
		UNIT,
		MATERIAL,
		NPC,
		Material = MATERIAL
	}
}

/*
 * Holds the battle scene's state for one partial piece of BattleManager: Inspector references,
 * reward and drop counters, log and cutscene bookkeeping, and name-keyed tables that describe how
 * particle effects are placed and timed. Awake registers the singleton, reads particle and drop
 * settings from ConfigGame, extends the particle tables with "_p1"/"_p2" variants, resets the
 * guard quotas and preloads four default particles. Start shows the loading panel and hands Reset
 * to Utils.DoNextFrame. After that, Update does two jobs each frame: it triggers OnCommence while
 * auto mode is waiting for player input, and it steps the pulsing frame of the charge border
 * sprites.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

public partial class BattleManager : MonoBehaviour {

	public bool isMemberKO = false;
	public bool isBossOverkill = false;
	public bool isBossMegakill = false;
	public int MaxDamageToBoss = 0;
	public int TotalDamageToBoss = 0;
	public int killBossInVarTurn = 0;
	public bool isReviveProhibited = false;
	public bool isKOProhibited = false;

	public IBattleIOProxy IOProxy;

	public bool LogBattleLuaInput;
	private string LuaObject;
	private string LuaResultJsonString;
	private JSONClass LuaResult;
	private bool IsDebugBuild;
	private bool showDropItem;
	private string LuaLog;
	/// <summary>
	/// Starts as an empty lambda rather than null, so invoking it before any real callback is
	/// assigned does nothing instead of throwing a NullReferenceException.
	/// </summary>
	private Action LuaCompletedAction = () => {};

	public JSONArray aCondition = new JSONArray();

	/// <summary>
	/// Five slots. Awake replaces this array with a new one whose entries are all 1, so the field
	/// initializer's zeros are never what the battle starts with.
	/// </summary>
	[HideInInspector]
	public int[] GuardQuota = new int[5];

	/// <summary>
	/// Set in Awake. Unity runs Awake before any Start, so other components can reach the manager
	/// through this field from their own Start.
	/// </summary>
	public static BattleManager instance;

	public BattleTutorialPanel BattleTutorial;
	public GameObject BattleArinPanel;

	public UIWidget ScreenContainer;

	public List<DragableUnit> DragableUnits;
	public UISprite[] ChargeBorders;

	public List<EnemyUnit> EnemyUnits;
	public List<AllyUnit> AllyUnits;

	public List<GameObject> EnemyHP;

	public GameObject EnemyHPContainer;
	public GameObject BossHPContainer;
	public GameObject UnitCountContainer;
	public GameObject ZenyContainer;
	public GameObject StardustContainer;
	public GameObject ItemContainer;
	public GameObject UnitDropContainer;
	public GameObject SingleAtkDamageContainer;
	public GameObject TotalDamageContainer;
	public GameObject EnemyInfoContainer;
	public GameObject ItemButton;
	public UISprite SpeedButton;
	public UISprite AutoButton;
	public UILabel SpecialLabel;
	public UILabel WaveLabel;

	public UILabel MoneyLabel;
	public UI2DSprite MoneyRewardIcon;

	public UILabel StarDustLabel;
	public UI2DSprite StardustRewardIcon;

	public UILabel ItemDropLabel;
	public UI2DSprite ItemRewardIcon;

	public UILabel UnitDropLabel;
	public UI2DSprite UnitRewardIcon;

	public GameObject MoneyIcon;
	public GameObject StarDustIcon;
	public GameObject ItemIcon;
	public GameObject UnitIcon;
	public GameObject UnitRarityGetIcon;

	public GameObject DieDust;
	public GameObject MaxChain;

	public UI2DSprite BackgroundNormal;
	public UI2DSprite BackgroundBlur;

	public UIPanel UnitContainer;
	public AttackButton AttackButton;

	public UIButton MenuButton;

	public GameObject SpeedLine;

	public AudioClip DamageClip;
	public AudioClip DamageCriticalClip;
	public AudioClip DamageGuardClip;
	public AudioClip DeathClip;
	public AudioClip PickUpClip;
	public AudioClip PickUpRareClip;
	public AudioClip DropClip;
	public AudioClip DashClip;

	public Sprite TreasureBox1;
	public Sprite TreasureBox2;

	public Sprite UnitGetR;
	public Sprite UnitGetSR;
	public Sprite UnitGetSSR;

	public AudioClip OpenTreasureClip1;
	public AudioClip OpenTreasureClip2;

	public Sprite[] UnitDropSprites;

	[HideInInspector]
	public int currentSkillOrder = 1;

	public TurnState CurrentTurnState;

	public ItemContainer itemContainer;

	public Transform Center,Left,Right;
	private Dictionary<string,Sprite> itemDropSprites;

	[HideInInspector]
	public int CurrentTargetPosition = -1;

	[HideInInspector]
	public Sprite GuestImage;
	[HideInInspector]
	public bool isInAutoMode = false;

	[HideInInspector]
	public bool isOuttingAutoMode = false;
	[HideInInspector]
	public int BossStartId = 10000;

	[HideInInspector]
	public Dictionary<string,Sprite> inventorySprites;

	[HideInInspector]
	public int CurrentMoney;
	[HideInInspector]
	public int CurrentStarDust;

	[HideInInspector]
	public int LevelBefore;
	[HideInInspector]
	public int ExpBefore;

	public AudioClip HitSound;
	public AudioClip DieSound;
	[HideInInspector]
	public string particleQuality;

	/// <summary>
	/// Drives the charge border pulse in Update. This field holds the Time.time of the last frame
	/// change, and the direction is +1 or -1. The frame number stays within 1..3. At 0.125 seconds
	/// per step the frame changes eight times a second.
	/// </summary>
	private float LastChargeBorderChange = 0;
	private int ChargeBorderDirection = 1;
	private int CurrentChargeBorderNumber = 1;
	private float TimeToChangeChargeBorder = 0.125f;
	[HideInInspector]
	public int ExpDrop;

	private float LoadingProgress = 0;
	private float LoadingProgressMax = 2;

	private int BossIndex = -1;
	private JSONArray aWaveData;
	private JSONClass MoneyDrop,StardustDrop;

	private int BattleSpeed;

	[HideInInspector]
	public MyList CurrentItems = new MyList();
	[HideInInspector]
	public MyList CurrentUnits = new MyList();

	[HideInInspector]
	public int CurrentWave = 1;

	[HideInInspector]
	public JSONClass DropOutput = new JSONClass();

	private Dictionary<string,List<SpriteHelper>> aSpriteHelper = new Dictionary<string, List<SpriteHelper>>();

	private Dictionary<string,List<_param>> aParam = new Dictionary<string, List<_param>>();

	private List<WWW> wwws = new List<WWW>();
	private JSONArray aSpMessageData;

	[HideInInspector]
	public string DungeonEnterID, DungeonEnterKey;

	[HideInInspector]
	public JSONArray Inventory;

	[HideInInspector]
	public JSONClass BonusReward;

	string BackgroundName;

	private int[] totalDamaged = new int[6];

	//Load bundle stuff
	private int _currentLoad = 0,_maxLoad = 0;
	[HideInInspector]
	public bool isBundleLoaded = false;

	/// <summary>
	/// Keyed by number, and Awake fills it with exactly the keys 2, 3, 8 and 9. When particles are
	/// off the same keys are added with null values, so a lookup by any of these keys finds an
	/// entry either way.
	/// </summary>
	private Dictionary<int,GameObject> defaultParticles = new Dictionary<int,GameObject>();
	private Dictionary<string,GameObject> skillParticles = new Dictionary<string,GameObject>();

	string[] UnitStat = {"ATK","DEF","REC","HP","CRT","HATE","HATE_SKILL","MP_MAX","Rarity","Element","codename","ParticleName"};

	public JSONClass playerData;
	public JSONClass playerDataFirstTime;
	public JSONClass enemyDataFirstTime;
	public JSONClass enemyData;
	public JSONClass inputPlayerData;
	public JSONClass inputEnemyData;
	public JSONClass wave;

	public int CurrentTurn = 0;

	[HideInInspector]
	public string battleMode;

	UnitStruct UnitData;
	JobStruct JobData;

	[HideInInspector]
	public JSONArray log;

	private int currentLogIndex = 0;
	private bool isLogEnded = false;

	private Dictionary<int,int> PlayerCutScenePlayList = new Dictionary<int, int>();
	private Dictionary<int,int> EnemyCutScenePlayList = new Dictionary<int, int>();

	[HideInInspector]
	public bool RequestSent;

	private GameObject WinAnimationGameObject;

	private bool isDashing;
	private bool lastPlayCutscene;

	private GameObject preloadedParticle;

	private Dictionary<string, int> SkillUsedCount = new Dictionary<string, int>();
	private Dictionary<string, int> SkillRanCount = new Dictionary<string, int>();

	private List<int>  CenterSkillFamilyIDs = new List<int>{81};

	private int lastEnemyPosition = -1;

	private string lastUnitSkill = string.Empty;

	private List<string> HiddenNames = new List<string>();

	private bool isDestroyAllParticle;
	private bool waitReserve;

	[HideInInspector]
	public float lastHitTime;

	private int DropingCount;

	private Coroutine MoneyRewardIconCoroutine;
	private Coroutine StardustRewardIconCoroutine;
	private Coroutine ItemRewardIconCoroutine;
	private Coroutine UnitRewardIconCoroutine;
	private Coroutine ShakeCoroutine;

	private Vector3 originalUnitContainerPosition = Vector3.zero;

	/// <summary>
	/// Offsets keyed by particle name. For each P1P2Particle name that has an entry here, Awake
	/// adds "_p1" and "_p2" keys with the same offset. For example, "Slash03" at (-200,80) also
	/// yields "Slash03_p1" and "Slash03_p2". "Slash09_gray_all" has no base entry, so only its own
	/// listed _p1 (-175,0) and _p2 (175,0) offsets exist.
	/// </summary>
	Dictionary<string,Vector2> ParticleOffset = new Dictionary<string,Vector2>{
		{"rayFall",                  new Vector2(0,325)},
		{"absolute zero",            new Vector2(0,-200)},
		{"thander_lv3",              new Vector2(0,-100)},
		{"ME04_Circle01",            new Vector2(0,-100)},

		{"Slash09_default_small",    new Vector2(-125,65)},
		{"Slash09_blue_small",       new Vector2(-125,65)},
		{"Slash09_dark_small",       new Vector2(-125,65)},
		{"Slash09_gray_small",       new Vector2(-125,65)},
		{"Slash09_green_small",      new Vector2(-125,65)},
		{"Slash09_pink_small",       new Vector2(-125,65)},
		{"Slash09_red_small",        new Vector2(-125,65)},
		{"Slash09_yellow_small",     new Vector2(-125,65)},

        {"Slash03",                 new Vector2(-200,80)},

		{"Slash09_default_big",      new Vector2(-175,140)},	
		{"Slash09_blue_big",         new Vector2(-175,80)},
		{"Slash09_dark_big",         new Vector2(-175,80)},
		{"Slash09_gray_big",         new Vector2(-175,80)},	
		{"Slash09_green_big",        new Vector2(-175,80)},
		{"Slash09_pink_big",         new Vector2(-175,80)},
		{"Slash09_red_big",          new Vector2(-175,80)},	
		{"Slash09_yellow_big",       new Vector2(-175,80)},

		{"Slash09_default_all",       new Vector2(175,0)},
		{"Slash09_blue_all",          new Vector2(175,0)},
		{"Slash09_dark_all",          new Vector2(175,0)},
		{"Slash09_teal_all",         new Vector2(175,0)},
		{"Slash09_teal_all_p1",       new Vector2(-175,0)},
		{"Slash09_teal_all_p2",       new Vector2(175,0)},
		{"Slash09_gray_all_p1",       new Vector2(-175,0)},
		{"Slash09_gray_all_p2",       new Vector2(175,0)},
		{"Slash09_green_all",         new Vector2(175,0)},
		{"Slash09_pink_all",          new Vector2(175,0)},
		{"Slash09_red_all",           new Vector2(175,0)},
		{"Slash09_yellow_all",        new Vector2(175,0)},

		{"bang",                     new Vector2(0,-100)},
		{"whirlpools",               new Vector2(0,-100)},
		{"crack_lv2",                new Vector2(0,-100)},
		{"crack_lv3",                new Vector2(0,-100)},
		{"2D_GroundExplode_04",      new Vector2(0,-100)},
		{"2D_GroundExplode_04_rand", new Vector2(0,-100)},

		{"aura2",                    new Vector2(0,-100)},
		{"aura2red",                 new Vector2(0,-100)},
		{"chant1music",              new Vector2(0,-100)},
		{"shock2",                   new Vector2(0,-100)},
		{"heailngRitual",            new Vector2(0,-100)},
		{"windCircle1blue",          new Vector2(0,-100)},

		{"darkCircle",               new Vector2(0,-100)},
		{"2D_WaterMagic_03",         new Vector2(0,-100)},

		{"fireBreathBase",           new Vector2(-30,-20)},
		{"fireBreathBaseDark",       new Vector2(-25,-5)},
		{"fireBreathBasePoison",     new Vector2(-50,-50)},
		{"water_lv2",                new Vector2(-50,-75)},
		{"shotThander",              new Vector2(-175,-25)},
		{"groundLightsBaseYellow",   new Vector2(-50,-100)},
		{"2D_WaterMagic_01_wave",    new Vector2(-50,-100)},
		{"powerUpC",                 new Vector2(0,-90)},
		{"powerUpE",                 new Vector2(0,-90)},
		
		{"healCircle",               new Vector2(0,-100)},
		{"windCircle3",              new Vector2(0,-100)},

		{"iceSlasher",               new Vector2(-500,-50)},

		{"slashComboBase",           new Vector2(0,-50)},

		{"water_lv5_short",          new Vector2(0,-100)},

	};

	/// <summary>
	/// Float values keyed by particle name, extended in Awake just like ParticleOffset.
	/// "shotThander" and "shotThander_rand" are both in P1P2Particle, so each gains _p1 and _p2
	/// keys with 0.1f.
	/// </summary>
	Dictionary<string,float> ParticleDelay = new Dictionary<string, float>{
		{"absolute zero",            2.6f},
		{"darkFlare",                1f},
		{"fireBreathBase",           0.15f},
		{"poisonFumeBase",           0.15f},
		{"water_lv2",                0.25f},
		{"shotThander",              0.1f},
		{"shotThander_rand",         0.1f},
		{"groundLightsBaseYellow",   0.35f},
		{"2D_WaterMagic_01_wave",    0.35f},
		{"iceSlasher",               0.35f},
	};

	/// <summary>
	/// Names whose entries in the offset, delay, self, single-time and ground tables are copied to
	/// "_p1"/"_p2" variants in Awake. A name gains a variant only in the tables that already
	/// contain it.
	/// </summary>
	List<string> P1P2Particle = new List<string>{
		"Slash03",
		"Slash09_gray_small",
		"Slash09_gray_all",
		"Slash09_teal_all",
		"Slash09_blue_big",

		"fireBreathBase",
		"fireBreathBaseDark",
		"fireBreathBasePoison",
		"shotThander",
		"shotThander_rand",
		"groundLightsBaseYellow",
		"iceSlasher",
	};

	/// <summary>
	/// Particle name set. Awake adds "_p1"/"_p2" names for members that also appear in
	/// P1P2Particle, such as "iceSlasher".
	/// </summary>
	List<string> SelfParticle = new List<string>{
		"fireBreathBase",
		"fireBreathBaseDark",
		"fireBreathBasePoison",
		"water_lv2",
		"shotThander",
		"shotThander_rand",
		"iceSlasher",
		"groundLightsBaseYellow",
		"2D_WaterMagic_01_wave",
	};

	/// <summary>
	/// Particle name set, extended in Awake in the same way. For example, "fireBreathBase" gains
	/// "fireBreathBase_p1" and "fireBreathBase_p2".
	/// </summary>
	List<string> SingleTimeParticle = new List<string>{
		"fireBreathBase",
		"fireBreathBaseDark",
		"fireBreathBasePoison",
		"rayFall",
		"shock2",
		"ME04_Circle01",
		"groundLightsBaseYellow",
		"2D_WaterMagic_01_wave",
		"shotThander",
		"shotThander_rand",
		"iceSlasher",
		"2D_GroundExplode_04",
		"2D_GroundExplode_04_rand",
		"crack_lv2_dark",
		"water_lv5_short",
	};

	/// <summary>
	/// Particle name set that Awake also extends. With the lists as written, no P1P2Particle name
	/// appears here, so the loop adds nothing to this set.
	/// </summary>
	List<string> GroundParticle = new List<string>{
		"2D_Recovery_02",
		"2D_Recovery_03",
		"2D_Buff_01",
		"2D_Buff_02",
		"2D_Buff_04",
		"thander_lv1",
		"heal_lv1",
		"ME04_Circle01",
		"bang",
		"whirlpools",
		"crack_lv2",
		"crack_lv3",
		"2D_GroundExplode_04",
		"2D_GroundExplode_04_rand",
		"aura2",
		"aura2red",
		"chant1music",
		"shock2",
		"heailngRitual",
		"windCircle1blue",
		"darkCircle",
		"2D_WaterMagic_03",
		"groundImpact",
		"2D_LightMagic_01",
		"healCircle",
		"windCircle3",
		"water_lv5_short",
	};

	List<string> ProjectTileParticles = new List<string>{
		"FrostProjectileSmall",
		"FireProjectileSmall",
		"AirProjectileSmall",
		"EarthProjectileSmall",
		"ShadowProjectileSmall",
		"arcaneMissileBase",
		"arcaneMissileBaseGreen",
		"ChaosMissile",
		"greenFireBallBase",
		"ShadowRedProjectileSmall",
	};

	List<string> multiSizeParticles = new List<string>{
		"aura2",
		"aura2red",
		"explosion5",
		"flare4",
		"flare5",
		"flashImpact",
		"powerUpA",
		"Slash03",
		"Slash03_p1",
		"Slash03_p2",
	};

	/// <summary>
	/// Label colour sets keyed by effect. Damage keys follow "damage_" + normal/strong/weak + "_" +
	/// normal/critical. Colours written as channel/255f turn 0–255 channel values into Unity's 0–1
	/// float range.
	/// </summary>
	[HideInInspector]
	public Dictionary<string,LabelTheme> LabelThemes = new Dictionary<string, LabelTheme>{
		{"damage_normal_normal",new LabelTheme(Color.white,Utils.color(189,230,214),Utils.color(77,171,141))},
		{"damage_normal_critical",new LabelTheme(Color.white,new Color(189/255f,230/255f,214/255f),new Color(77/255f,171/255f,141/255f),50)},
		{"damage_strong_normal",new LabelTheme(new Color(255/255f,255/255f,63/255f),new Color(255/255f,138/255f,35/255f),new Color(221/255f,58/255f,23/255f))},
		{"damage_strong_critical",new LabelTheme(new Color(255/255f,255/255f,63/255f),new Color(255/255f,138/255f,35/255f),new Color(221/255f,58/255f,23/255f),50)},
		{"damage_weak_normal",new LabelTheme(new Color(105/255f,126/255f,143/255f),new Color(154/255f,187/255f,220/255f),new Color(23/255f,54/255f,101/255f),27)},
		{"damage_weak_critical",new LabelTheme(new Color(105/255f,126/255f,143/255f),new Color(154/255f,187/255f,220/255f),new Color(23/255f,54/255f,101/255f),27)},
		{"poison",new LabelTheme(new Color(160/255f,160/255f,1f),new Color(135/255f,96/255f,217/255f),new Color(77/255f,61/255f,113/255f))},
		{"heal_hp+",new LabelTheme(Color.white,Utils.color(196,255,196),Utils.color(45,195,45))},
		{"heal_hp-",new LabelTheme(new Color(1f,128/255f,157/255f),new Color(1f,48/255f,96/255f),new Color(101/255f,3/255f,12/255f),27)},
		{"heal_mp+",new LabelTheme(Color.white,new Color(107/255f,209/255f,1f),new Color(9/255f,79/255f,153/255f),27)},
		{"heal_mp-",new LabelTheme(new Color(99/255f,185/255f,1f),new Color(62/255f,138/255f,208/255f),new Color(9/255f,39/255f,86/255f),27)},
	};

	[HideInInspector]
	public JSONArray aBattle = new JSONArray();

	/// <summary>
	/// Starts with an empty array under "item", so that key is present from the first frame.
	/// </summary>
	[HideInInspector]
	public JSONClass aAction = new JSONClass{{"item",new JSONArray()}};
	
	/// <summary>
	/// Runs once when the component wakes, before Start. Every table and quota that later code
	/// reads is prepared here.
	/// </summary>
	void Awake(){
		instance = this;

		// Sets "win" as the stored last-battle result at the start of each battle scene.
		GameManager.instance.LastBattleResult = "win";
		
		// Any ShowDropItem value above zero turns drop display on. Zero or a negative value turns
		// it off.
		showDropItem = ConfigGame.instance.ShowDropItem > 0;
		particleQuality = ConfigGame.instance.ParticleQuality;

		// Copies table entries for each listed base name to its "_p1" and "_p2" variants. Each
		// table is checked on its own, so a name can gain variants in some tables and not in
		// others.
		foreach(string name in P1P2Particle){
			if(ParticleOffset.ContainsKey(name)){
				// Both variants reuse the base name's offset. For "iceSlasher", the keys
				// "iceSlasher_p1" and "iceSlasher_p2" both get (-500,-50).
				ParticleOffset.AddIfNotExist(name+"_p1",ParticleOffset[name]);
				ParticleOffset.AddIfNotExist(name+"_p2",ParticleOffset[name]);
			}
			if(ParticleDelay.ContainsKey(name)){
				ParticleDelay.AddIfNotExist(name+"_p1",ParticleDelay[name]);
				ParticleDelay.AddIfNotExist(name+"_p2",ParticleDelay[name]);
			}
			if(SelfParticle.Contains(name)){
				SelfParticle.AddIfNotExist(name+"_p1");
				SelfParticle.AddIfNotExist(name+"_p2");
			}
			if(SingleTimeParticle.Contains(name)){
				SingleTimeParticle.AddIfNotExist(name+"_p1");
				SingleTimeParticle.AddIfNotExist(name+"_p2");
			}
			if(GroundParticle.Contains(name)){
				GroundParticle.AddIfNotExist(name+"_p1");
				GroundParticle.AddIfNotExist(name+"_p2");
			}
		}

		// Allocates a fresh five-slot array and sets every slot to 1, so each battle begins with
		// the same quotas.
		GuardQuota = new int[5];
		GuardQuota[0] = 1;
		GuardQuota[1] = 1;
		GuardQuota[2] = 1;
		GuardQuota[3] = 1;
		GuardQuota[4] = 1;

		// Only the exact string "off" skips loading. Any other quality value loads the four
		// prefabs through getParticlePath and Resources.Load.
		if(particleQuality != "off"){
			defaultParticles.Add(2,Resources.Load<GameObject>(getParticlePath("2D_Recovery_02")));
			defaultParticles.Add(3,Resources.Load<GameObject>(getParticlePath("2D_Buff_02")));
			defaultParticles.Add(8,Resources.Load<GameObject>(getParticlePath("2D_Buff_04")));
			defaultParticles.Add(9,Resources.Load<GameObject>(getParticlePath("2D_Buff_01")));
		}else{
			// Null placeholders keep the same four keys present when particles are turned off.
			defaultParticles.Add(2,null);
			defaultParticles.Add(3,null);
			defaultParticles.Add(8,null);
			defaultParticles.Add(9,null);
		}
	}

	/// <summary>
	/// Shows the unit-loading label and the scene loader at 0, then passes Reset to
	/// Utils.DoNextFrame.
	/// </summary>
	void Start(){

		LoadingPanel.instance.LabelSet(Localization.Get("loading_unit"));

		LoadingPanel.instance.ShowSceneLoad(0);
		Utils.DoNextFrame(delegate{
			Reset();
		});

	}

	void Update(){
		// While all four conditions hold, OnCommence is called from Update without player input.
		// If the turn state stays PLAYERINPUT, the call repeats on every frame.
		if(isBundleLoaded && !waitReserve && CurrentTurnState == TurnState.PLAYERINPUT && isInAutoMode){
			OnCommence();
		}

		// Advances the border frame at most once per interval, however fast frames run. Starting
		// at 1 going up, the frames run 2, 3, then 4 is over the limit and becomes 2 going down,
		// then 1, then 0 is under the limit and becomes 2 going up, then 3. The visible cycle is
		// 2,3,2,1 repeating.
		if(Time.time - LastChargeBorderChange >= TimeToChangeChargeBorder){
			LastChargeBorderChange = Time.time;
			CurrentChargeBorderNumber += ChargeBorderDirection;
			if(CurrentChargeBorderNumber > 3){
				ChargeBorderDirection = -1;
				CurrentChargeBorderNumber = 2;
			}else if(CurrentChargeBorderNumber < 1){
				ChargeBorderDirection = 1;
				CurrentChargeBorderNumber = 2;
			}

			// All charge borders share one frame number, so they pulse together using the sprites
			// "battle_unit_border_skill_1" to "_3".
			foreach(UISprite sprite in ChargeBorders){
				sprite.spriteName = "battle_unit_border_skill_"+CurrentChargeBorderNumber;
			}

		}
	}

	/// <summary>
	/// Single-argument entry point that forwards the data to the two-argument overload with true.
	/// </summary>
	public void BattleInitUpdate(JSONNode data){
		BattleInitUpdate(data,true);

	}

}

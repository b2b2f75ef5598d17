/*
 * Declares the shared enumerations, one interface and three plain data structs that other game
 * code refers to; none of it carries behaviour. Unless a value is assigned, enum members count up
 * from zero in the order written, so their order is part of their meaning wherever a value is
 * stored or cast. Several enums end in a NUMBER_OF_ member equal to the count of real members, and
 * several start with a zero-valued None or Unset so a default field reads as empty.
 */
using UnityEngine;

public enum AIState
{
	Idle,
	ChasingTarget,
	DefaultAttacking,
	SkillAttacking,
	MovingToPosition,
	GameOver,
	Sleeping,	
	/// <summary>
	/// As the last member its value, 7, equals the number of states above it, so it can size arrays
	/// or bound loops; a new state must go above it.
	/// </summary>
	NUMBER_OF_AI_STATES
}

/// <summary>
/// Unity serializes enum fields by their integer value, so inserting or reordering members shifts
/// what saved data and inspector settings mean; new actions belong at the end.
/// </summary>
[System.Serializable]
public enum AchievementActionType
{
	None = 0,
	EarnHC,	
	EarnSC,
	EarnWood,
	EarnIron,
	EarnElixir,
	SpendHC,
	SpendSC,	
	SpendWood,
	SpendIron,
	SpendElixir,
	BuyDefence,
	BuyMonster,
	BuyRevGen,
	BuyRoom,	
	UpgradeCastleHeart,	
	UpgradeDefence,
	UpgradeMonster,
	UpgradeRevGen,
	UpgradeRoom,	
	UpgradeWeapon,
	UpgradeHead,
	UpgradeTop,
	UpgradeBottom,	
	UpgradePet,
	BeatOwnCastle,
	HireHero,			
	SPLevelUnlock,		
	KillDragon,		
	FlawlessBattle,		
	WinPVPBattle,	
	BuyElixer,
	FinishWhileAttacked,
	SetPowerstones,
	SPStarEarned,
};

public enum AchievementOptionalValueTreatment
{
	None = 0,
	EqualTo,			
	GreaterThanOrEqualTo,
};

public enum AchievementStatus
{
	NotStarted = 0,		// haven't made any progress towards this achievement (thus it's locked)
	NotComplete,		// working on this achievement (making progress) but haven't completed it
	ReadyToPassIn,		// achievement is complete, but card hasn't been shown (it needs to be shown to pass in)
	Completed,			// achievement is complete and has been passed in
};
	
public enum ActorType
{
	Hero = 0,
	Monster,
	Defense,
	Trap,
	RevGen,
	Room,
	Decor,
	CastleHeart,
};

[System.Serializable]
public enum ArmourType
{
	None = 0,
	Head,
	Top,
	Bottom
};

[System.Serializable]
public enum AudioPriority
{
	/// <summary>
	/// There is no zero member, so a default AudioPriority, which is 0, matches no name here.
	/// </summary>
	Powerup = 1,
	Environment = 2,
	Player = 3,
	Menu = 4,		
	Voice = 5
};

public enum CashType
{
	SoftCash = 0,
	HardCash
};

public enum CastleEditModeType
{
	ResourceCollection,
	ObjectPlacement,
	RoomPlacement,
	ObjectAndRoomPlacement,
	SkinEdit,
	NONE,
	CastleValidation
};

public enum CinematicEventType
{
	Start,
	Win,
	WinAndShowNext,
};

public enum ClassType
{
	None = 0,
	Archer,
	Thief,
	FireMage,
	IceMage,
	DragonRider,
	Paladin,		
	MusicMage,		
	ShadowMage,		
	Monster,		
	ChickenDragon,
	SnakeDragon
};

public enum ElementType
{
	Physical = 0,
	Magical,
	Poison,
	Fire,
	Ice,
	Shadow,
	Light	
};

[System.Serializable]
public enum EquipableItemType
{
	Weapon = 0,
	Head,
	Top,
	Bottom,
	Pet,
	None
};

public enum ExpEvent
{
	LevelWin,
	Upgrade_Tier1,
	Upgrade_Tier2,
	Upgrade_Tier3,
	Upgrade_Tier4,
	Upgrade_Tier5,
	ModelRecruit_Tier1,
	ModelRecruit_Tier2,
	ModelRecruit_Tier3
};

[System.Serializable]
public enum ExpansionType { 
	Character = 0, 
	Zone 
};

public enum FloatingLabelType
{
	PlayerSkill = 0,
	PlayerDied,
	EnemySkill,
	EnemyDied,
	CriticalHit,
};

public enum GameEventType
{
	HardCashUpdate = 0,
	SoftCashUpdate,
	WoodResourceUpdate,
	IronResourceUpdate,
	ElixirResourceUpdate,
	EnergyUpdate,
	ActivePlayersUpdate,		
	PlayerLevelUp,
	TopMostScreenChanged,
	CastleValidationChanged,
	ShieldTimeChanged,			
	CityStarsEarned,
	EnemyDied,
	RankChanged,		
	DidUpdateRoomSkin,
	HeroStateChanged,
	CastleObjectReady,
	CastleObjectUpgrading,
	TutorialEnded
};
public enum GamePreference
{
	Music = 0,
	Sound,
	Vibration,
	TargetAssistance,
};
public enum GameRoundState
{
	Initializing = 0,
	StartingMark,	
    RunningIdle,
	PhotoOping,
	Posing,
	RoundOver
};
public enum GameState
{
	Menu = 0,
	RoundRunning,
	RoundPaused,
	LevelComplete,
	GameOver,
	ExitingLevel,
};

public enum GenderType
{
	Unset = 0,
	Male,
	Female
};

public enum HeroPartyState
{
	NotInParty = 0,
	PartyMember,
	PartyLeader
};

public enum HeroType
{
	MonalisaGoodsmirk = 0,
	Godiva = 1,
	Cliidenn = 2,
	DerekEdgevenom = 3,
	
	/// <summary>
	/// Counts the explicit values 0 to 3 above, so it is 4; a new hero takes the next number and
	/// must stay above this line.
	/// </summary>
	NUMBER_OF_HERO_TYPES // always last for coding purposes
};

/// <summary>
/// Implementers supply only getters, so id, text and delivery time are read-only through this
/// interface.
/// </summary>
public interface IGameNotificationInterface {
    string notificationId { get;}
    string notificationText { get; }
    int deliverTimeInSeconds { get; }
	
}

public enum ItemDropType
{
	GoldCoin,
	Gem,
	Energy,	
};

public enum LoginErrorCode
{
	None = 0,
	ProfileDataNotFound,
	AlreadyLoggedIn	
};

[System.Serializable]
public enum MapEditorObjectType
{
	Defense = 0,
	Monster,
	Trap,	
	RevGen,
	Room
};

public enum MenuState
{
	Achievements,
	Credits,
	CharMenu,
	CharStore,
	CharUpgrade,
	CharSelect,		
	CharCustomize,
	GameRoundLost,
	GameRoundPause,		
	GameTitle,
	GameRoundRun,
	GameRoundWon,
	LevelSelect,
	Loading,
	Options,
	GameCenter,
	Splash,		
};

public enum MonsterType
{
	SnapDragon = 0,
	NUMBER_OF_MONSTER_TYPES // always last for coding purposes
};

public enum MovementType
{
	Stationary = 0,
	ForwardVelocity
};

/// <summary>
/// As a struct, a copy shares the same dictionary rather than its entries, and default(PHPAction)
/// leaves request_params null.
/// </summary>
public struct PHPAction
{
	public int connect_id;
	public string class_name;
	public string method_name;
	public System.Collections.Generic.Dictionary<string,object> request_params;
}

/// <summary>
/// Copies share one contents array, and a default value has null contents and null names.
/// </summary>
public struct PHPBinaryFile
{
	public string fieldName;
	public byte[] contents;
	public string fileName;
	public string mimeType;
}

public enum ParticleEffectType
{
	StarPowerShower,
	LevelUpDiamonds,	
	EnergyConsume,	
	GemConsume,
	ButtonGlitter,
	
	StarExplosion_Small,
	StarExplosion_Medium,
	StarExplosion_Large,
	
	PlayerDeathSmoke,
	DragonDeathSmoke,
	
	DizzySparkles,
	Boost_ShieldEffect,
	Boost_RageEffect,
	FrozenEffect,	
	CityUpgrade,	
	StarMastery
};

[System.Serializable]
public enum PetAbility
{
	None = 0
};
	
public enum ProductListStatus 
{
	NotRequested = 0,
	Requested,
	Received,
	Failed
};

public enum ProjectileType
{
	Melee = 0,
	Ranged,
	Lobbed,
	/// <summary>
	/// Equals 3, the number of projectile kinds above it.
	/// </summary>
	NUMBER_OF_PROJECTILE_TYPES // always last for coding purposes
};

public enum RecruitState
{
	Locked = 0,
	Unlocked,
	UnDelivered,
	Recruited,
	Recovering
};

public enum ResourceType
{
	Gold = 0,
	Gem,
	Wood,
	Iron,
	Elixir,
	Real
};

public enum RoomType
{
	CastleHeartRoom,
	Dock,
	FourDoorEmpty,
	ThreeDoorEmpty, 
	ThreeDoorBackDoor, 
	TwoDoorTheWall,
	TwoDoorTheCross,
	TwoDoorPassThrough,
	TwoDoorLongHall,
	TwoDoorCorner,
	OneDoorDeadEnd
};

public enum RotationIteration
{
	/// <summary>
	/// Each member's value is its number of 90-degree steps, from None at 0 to Deg270 at 3.
	/// </summary>
	None = 0,
	Deg90,
	Deg180,
	Deg270,
};

[System.Serializable]
public enum SabotageBundleType
{
	None = 0,
	The499Special
};

[System.Serializable]
public enum SabotageType
{
	None = 0,
	Heal,
	AutoFire,
	Shield,
	Rage,
	RainOfFire,	
	Rally
};

public enum ScreenSizeType
{
	/// <summary>
	/// Numbering continues from the explicit 1 on ANDROID_PHONE, so the following members run from
	/// 2 upward and WEB is 8.
	/// </summary>
	IPHONE_LEGACY = 0,
	ANDROID_PHONE = 1,
	ANDROID_TABLET,
	IPHONE4,
	IPAD1,
	IPAD3,
    IPHONE5,
    IPHONE6,
	WEB,
};

/// <summary>
/// Nothing here checks the range or the probability; default(SlotReward) has zero probability, a 0
/// to 0 amount range and SoftCash as reward type, because SoftCash is 0.
/// </summary>
public struct SlotReward
{
	public float         probability;
	public CashType      rewardType;
	public int           minWinAmount;
	public int           maxWinAmount;
};

public enum SwipeAxis 
{
	Horizontal = 0,
	Vertical
}

[System.Serializable]
public enum Team
{
	Player = 0,
	Enemy,
	Neutral,
	/// <summary>
	/// Equals 3, the number of teams above it.
	/// </summary>
	NUMBER_OF_TEAMS // always last for coding purposes
};

public enum TutorialTransitionType
{
	DontWait = 0,
	WaitForOneTransition,
	WaitForUnlimitedTransitions
};

public enum TutorialType
{
	/// <summary>
	/// The lowercase none is 0, so an unassigned TutorialType field reads as none.
	/// </summary>
	none = 0,
	SinglePlayer,
	Inventory,
	MapEditor,
	HealingMapEditorToolTip,
	HealingMetaMapToolTip
};

public enum UnitType
{
	Warrior = 0,
	Archer,
	Mage,
	AggressiveStructure,
	PassiveStructure,
	/// <summary>
	/// Equals 5, the count of unit kinds above; it has no explicit number, so it stays equal to the
	/// count as long as new kinds go above it.
	/// </summary>
	NUMBER_OF_UNIT_TYPES
}

public enum UniversalShopType
{
	MapEditor = 0,
	Currency,	
	Shield
}

public enum UpgradeButtonState
{
	Locked = 0,
	NotPurchased,
	Purchased
}

public enum UpgradeType
{
	Health = 0,
	ShotPower,
	Range,
	ReloadSpeed,
	AOEDOTDuration,
	AOERadius,
	BlitzPower
}

/// <summary>
/// Serialized by integer value, so the grouped members must keep their order; a new weapon is
/// safest appended after MageDagger.
/// </summary>
[System.Serializable]
public enum WeaponType
{
	Bow = 0,
	Crossbow,
	MachineCrossbow,
		
	Knife,
	ThrowingKnives,
	Dagger,
		
	Sword,		
	WarHammer,
		
	Staff,
	Wand,
	MageDagger
}

/*
 * Holds one player's profile in memory and moves it between three places: the fields of this
 * object, Unity PlayerPrefs keys on the device, and requests sent through PHPConnectManager.
 * Initialize resets the core fields and calls LoadAllData, which reads the local login status and
 * the quest counters; the achievement and city star arrays are filled later from prefs or through
 * their setters. Many setters broadcast GameEventManager events so listeners can refresh, but
 * remote saves happen only when a method explicitly calls SavePlayerDataRemotely or another send
 * request. Game time comes from GameManager's netSyncClock, except the staleness check, which uses
 * the device clock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable lets a serializer write the instance's fields; values kept only in PlayerPrefs,
/// such as the tutorial flags and the cinematic marks, live outside the object and are not part of
/// that.
/// </summary>
[System.Serializable]
public class PlayerData {
	// constants ---------
	public static int MAX_AREAS = 5; 	// ****DEPRECATED
	public static int MAX_STAGE_PER_AREA = 5; 	// ****DEPRECATED
	/// <summary>
	/// Used as the starting energy by SetNewPlayerData; these static ints are not readonly, so any
	/// code can change them at run time.
	/// </summary>
	public static int MAX_ENERGY = 10; 
	public static int MAX_CITY_COUNT = 100; 
	/// <summary>
	/// The SEEDED values are the balances SetNewPlayerData gives a brand new player; iron and
	/// elixir start at zero.
	/// </summary>
	public static int SEEDED_SOFT_CASH = 4000; 
	public static int SEEDED_HARD_CASH = 100; 
	public static int SEEDED_WOOD = 4000; 
	public static int SEEDED_IRON = 0; 
	public static int SEEDED_ELIXIR = 0; 
	public static int[] STARTING_SABOTAGE_AMOUNTS = new int[]{3, 2, 2, 3, 2, 2};
	
	// used when playerData is uninitialized
	public bool _isPlayerLoggedIn;                  	// internal flag
	/// <summary>
	/// Other code sets these flags as each loading step finishes; Initialize clears the logged-in,
	/// player, rooms and placeable flags but leaves the character, achievement and city star flags
	/// as they were.
	/// </summary>
	public bool _isPlayerDataLoaded;                	// internal flag
	public bool _isCharacterDataLoaded;        			// internal flag
	public bool _isPlaceableDataLoaded;        			// internal flag
	public bool _isRoomsDataLoaded;                 	// internal flag
	public bool _isAchievementDataLoaded;            	// internal flag
	public bool _isCityStarMasteryLoaded;            	// internal flag
	
	/// <summary>
	/// LoadPlayerStatus treats 0 as missing or corrupt saved data and starts a new profile, while
	/// SetNewPlayerData writes -1.
	/// </summary>
	public int _playerID; 			// uniquely generated ID
	public string _playerName; 
	public string _playerPassword;
	public string _uniqueSupportKey;
	public int _playerLevel; 
	public int _castleHeartLevel;	// Maintained separately for now for performance reasons, as the castleHeartLevel is accessed very often
	public int _playerExp;
	public int _playerEnergy;
	/// <summary>
	/// PlayerTimeToNextEnergy counts from this time, and DoEnergyTick moves it forward.
	/// </summary>
	public DateTime _lastEnergyTick; 	// at this time the player's energy was incremented
	/// <summary>
	/// Local device time, set on construction and compared with DateTime.Now by
	/// SecondsSinceLastLoaded; it is not net-synced like the other timestamps.
	/// </summary>
	public DateTime _lastTimeLoaded;

	/// <summary>
	/// When true, IsPlayerStale reports stale whatever the load age.
	/// </summary>
	public bool _IsAttacked;
	
	public int _softCash; 	// gold coins
	public int _hardCash; 	// diamonds
	public int _wood; 	// wood - resource n stuff
	public int _iron; 	// iron - resource n stuff
	public int _elixir; 	// elixir - resource n stuff
	/// <summary>
	/// The caps are written only by CalculateResourceCaps and exposed read-only; they stay 0 until
	/// it runs, which makes every IsAt...Cap check true for any non-negative balance.
	/// </summary>
	public int _softCashMax; 
	public int _woodMax; 
	public int _ironMax; 
	public int _elixirMax;

	/// <summary>
	/// Written through MPRanking, which clamps it at zero, or through AdjustMPRanking, which also
	/// keeps the badge floor.
	/// </summary>
	public int _mpRanking;
	public DateTime _shieldEndTime;
	public TimeSpan _validationGoalTime;	//not relevent for the opponent class at all.

	public int _playerCastleHeartLevel;

	public DateTime _lastLoginBonus;
	public int _loginBonusRank;
	public DateTime _lastLogin;//now the last valid logout time.
	
	public int _totalLevels; 
	public int _totalStagePerLevel;
	
	// player selected things
	public bool _isCharSelected;
	public int _curModelID;
	public int _playerLevelMax;
	
	public int  _concurrentCityAttacks;		// quantity of unique player cities (not precious sistone) currently under attack from player
	
	/// <summary>
	/// Three slots of character ids; a slot at 0 or below is empty, and the party helpers treat the
	/// first positive slot as the leader. Slot i is saved under PP_PARTY_MEMBER plus i.
	/// </summary>
	private int[] _curPartyMembers;
	
	/// <summary>
	/// Never allocated in this class, so RoomSkinsOwned must be assigned before HasRoomSkin,
	/// BuyRoomSkin or SellRoomSkin are used.
	/// </summary>
	private List<int> _roomSkinsOwned;
	
	public int[][] _modelsCurrentFanbase; 	// integer can be same as pointer to buff - [modelID][fanClubLevel]
	public int[][] _modelsLastFanbase; 	// integer can be same as pointer to buff - [modelID][fanClubLevel]
	public DateTime[][] _modelsLastPlaySess;
	public int[] _charsRecruitStatusArray;
	/// <summary>
	/// SetNewPlayerData rebuilds both matrices as one row per UpgradeType value with
	/// UpgradeData.MAX_UPGRADE_RANK columns, all false.
	/// </summary>
	public bool[][] _playerUpgradeMatrix;
	public bool[][] _curCharUpgradeMatrix;
	
	/// <summary>
	/// Starts as an empty array, so SavePlayerSabotagesAvailable writes no keys until some code
	/// assigns a filled array.
	/// </summary>
	public int[] _sabotagesAvailable;   	// quantity of each sabotage the player can use
	
	public int[][] _curPartyMemberUpgrades;
	
	/// <summary>
	/// Searched by cityID in LoadCityLastWinTime and the two under-attack checks; a city missing
	/// from the list gives "N/A" or false.
	/// </summary>
	public List<CityData> _playerCitiesData;
	public CastleLayout _castleLayout;
	/// <summary>
	/// Kept equal to MyCastleLayout.isValidated by the IsCastleValidated setter; writing the field
	/// directly skips that sync and the event.
	/// </summary>
	public bool _isCastleValidated; 		// indicates that the course has been completed and rewards need to be collected.
	
	public int _statPVPBattleWins;
	public int _statPVPBattleLoses;

	// Elder
	public int _builderCount = 2;
	// Quest
	public SortedList<int, int> _questHCEarned = new SortedList<int, int>();
	/// <summary>
	/// Each quest list maps an object id to a running amount, with -1 as the key for totals not
	/// tied to an object. ActionToSortedList ties every list to one AchievementActionType, and
	/// SavePlayerAchievementData and LoadPlayerAchievementData pair it with one PP_QUEST key.
	/// </summary>
	public SortedList<int, int> _questSCEarned = new SortedList<int, int>();
	public SortedList<int, int> _questWoodEarned = new SortedList<int, int>();	// ill stick with wood, iron, ect for resource names for consistancy sake
	public SortedList<int, int> _questIronEarned = new SortedList<int, int>();	
	public SortedList<int, int> _questElixirEarned = new SortedList<int, int>();	
	public SortedList<int, int> _questHCSpent = new SortedList<int, int>();
	public SortedList<int, int> _questSCSpent = new SortedList<int, int>();
	public SortedList<int, int> _questWoodSpent = new SortedList<int, int>();
	public SortedList<int, int> _questIronSpent = new SortedList<int, int>();
	public SortedList<int, int> _questElixirSpent = new SortedList<int, int>();
	public SortedList<int, int> _questDefencesBought = new SortedList<int, int>();
	public SortedList<int, int> _questMonstersBought = new SortedList<int, int>();
	public SortedList<int, int> _questRevGensBought = new SortedList<int, int>();
	public SortedList<int, int> _questRoomsBought = new SortedList<int, int>();
	public SortedList<int, int> _questHeroesHired = new SortedList<int, int>();
	public SortedList<int, int> _questSPLevelsUnlocked = new SortedList<int, int>();
	public SortedList<int, int> _questDragonsKilled = new SortedList<int, int>();
	public SortedList<int, int> _questFlawlessBattles = new SortedList<int, int>();
	public SortedList<int, int> _questPVPBattleWins = new SortedList<int, int>();
	
	// Map
	private int[] _achievementsComplete;
	/// <summary>
	/// Indexed by city id minus one; each entry holds CityStarLevel bit flags, and -1 means no
	/// saved entry.
	/// </summary>
	public int[] _cityStarMasteryBitList;
	/// <summary>
	/// Set to the net clock time by ChangeCastleModified.
	/// </summary>
	public DateTime dateCastleModified = DateTime.MinValue;
	
	/// <summary>
	/// Sets only a baseline: the achievement and star arrays stay null and the upgrade matrices
	/// unset until later loads or SetNewPlayerData fill them.
	/// </summary>
	public PlayerData() {
		_isPlayerLoggedIn = false;
		_isPlayerDataLoaded = false;
		_playerID = 0;
		_playerLevel = 0; 
		_playerEnergy = 0; 
		_totalLevels = 1;		// this value is being loaded from the builds level data cache - this is not good
		// Both per-area constants are marked deprecated, but this default is still read from one
		// of them.
		_totalStagePerLevel = MAX_STAGE_PER_AREA;
		_sabotagesAvailable = new int[0];
		_curPartyMembers = new int[3];
	
		_playerCitiesData = new List<CityData>(0);
		
		_castleLayout = new CastleLayout();
		
		// Construction counts as the load moment for IsPlayerStale, so a fresh object is not stale
		// until 30 seconds pass.
		_lastTimeLoaded = DateTime.Now;
		
		_IsAttacked = false;
		
		Likes = 0;
		IsLiked = false;
		UID = String.Empty;
		SessionID = String.Empty;
		
		IsNewPVPRotation = false;
		
		CurrentRotationID = 0;
		
		CurrentRotationEndDate = DateTime.MinValue;
		
		dateCastleModified = DateTime.MinValue;	//very old data, intentional that the server will overwrite this when we put the user data.
		
		LocalyticsCustomerID = String.Empty;
		
	}
	
	// PlayerPrefs keys ---------
	public static string PP_TUT_VERSION_NUMBER = "DF3_TUT_VERSION_NUMBER";
	public static string PP_TUT_SINGLEPLAYER_COMPLETE = "DF3_TUT_SINGLEPLAYER_COMPLETE";
	public static string PP_TUT_INVENTORY_COMPLETE = "DF3_TUT_INVENTORY_COMPLETE";
	public static string PP_TUT_MAPEDITOR_COMPLETE = "DF3_TUT_MAPEDITOR_COMPLETE";
	public static string PP_TIP_HEALING_COMPLETE = "DF3_TIP_HEALING_COMPLETE";

	/// <summary>
	/// SaveAchievementData writes entries as key, colon, value, comma; for example {-1:5, 3:2}
	/// becomes "-1:5,3:2,". LoadAchievementData splits on the same two characters, so changing
	/// either breaks reading data saved earlier.
	/// </summary>
	public static char KEY_VALUE_DELIMITER = ':';
	public static char KV_PAIR_DELIMITER = ',';
	
	public static string PP_SEEN_WELCOME_SCREEN = "DF3_SEEN_WELCOME_SCREEN";
	/// <summary>
	/// LoadPlayerStatus checks only whether this key exists, not its value, to tell a returning
	/// player from a new one.
	/// </summary>
	public static string PP_PLAYER_VERIFIED = "AAD_IS_PLAYER_VERIFIED";
	public static string PP_HAS_SEEN_METAMAP_TUTORIAL = "AAD_HAS_SEEN_MAP_TUT";
	public static string PP_HAS_ASKED_FOR_RATING = "AAD_ASKED_FOR_RATING";
	public static string PP_PLAYER_ID = "AAD_PLAYER_ID";
	public static string PP_PLAYER_NAME = "AAD_PLAYER_NAME";
	public static string PP_PLAYER_PASSWORD = "AAD_PLAYER_PASSWORD";
	public static string PP_PLAYER_LEVEL = "AAD_PLAYER_LEVEL";
	public static string PP_PLAYER_EXP = "AAD_PLAYER_EXP";
	public static string PP_PLAYER_ENERGY = "AAD_PLAYER_ENERGY";
	// cash 
	public static string PP_TOTAL_SCORE = "AAD_TOTAL_SCORE";
	public static string PP_TOTAL_SOFT_CASH = "AAD_TOTAL_SOFT_CASH";
	public static string PP_TOTAL_HARD_CASH = "AAD_TOTAL_HARD_CASH";
	
	public static string PP_MODEL_ID_COUNTER = "AAD_MODEL_ID_COUNTER";
	public static string PP_CURRENT_ACTIVE_CHAR_ID = "AAD_CURRENT_ACTIVE_CHAR_ID";
	
	// usage of energy 
	public static string PP_LAST_ENERGY_TICK = "AAD_LAST_ENERGY_TICK";

	// limited time login rewards
	public static string PP_LAST_LOGIN_BONUS = "AAD_LAST_LOGIN_BONUS";
	public static string PP_LOGIN_BONUS_RANK = "AAD_LOGIN_BONUS_RANK";
	
	public static string PP_LAST_PVP_LOSS_TIME = "DF3_LAST_PVP_LOSS_TIME";
	/// <summary>
	/// These prefixes already end in an underscore and the Save and Load methods add another before
	/// the id, so character 7's delivery key is "DF3_MODEL_DELIVER_TIME__7"; new code must build
	/// keys the same way to find existing data.
	/// </summary>
	public static string PP_MODEL_DELIVER_TIME = "DF3_MODEL_DELIVER_TIME_";
	public static string PP_CHAR_RECOVERY_TIME = "DF3_CHAR_RECOVERY_TIME_";	// time when the character will be ready for another play session
	public static string PP_CHAR_LAST_PLAY_TIME = "DF3_CHAR_LAST_PLAY_TIME_";
	
	public static string PP_CITY_UPGRADE_TIME = "DF3_CITY_UPGRADE_TIME_";
	public static string PP_LAST_CITY_PLAYED = "DF3_LAST_CITY_PLAYED";
	
	public static string PP_INV_ITEM_UNLOCKED = "DF3_INV_ITEM_UNLOCKED";

	public static string PP_LEVEL_MASTERY = "DF3_LEVEL_MASTERY";
	public static string PP_CITY_STARS = "DF3_CITY_STARS";
	public static string PP_CINEMATICS_WATCHED_LEVEL = "DF3_CINEMATICS_WATCHED_LEVEL";
	public static string PP_CINEMATICS_WATCHED_TYPE = "DF3_CINEMATICS_WATCHED_TYPE";

	/// <summary>
	/// Unlike most prefixes, the character id is appended directly here, for example
	/// "DF3_CHAR_RECRUIT_STATE_7", by both LoadCharacterRecruitState and SetNewPlayerData.
	/// </summary>
	public static string PP_CHAR_RECRUIT_STATE = "DF3_CHAR_RECRUIT_STATE_";	// for the models - 0 = locked, 1 = unlocked
	public static string PP_MODELS_UNLOCKED_MATRIX = "DF3_MODELS_UNLOCKED_";
	
	/// <summary>
	/// LoadCharacterUpgrades reads each rank as prefix plus "_" plus character id, with 0 when the
	/// key is absent.
	/// </summary>
	public static string PP_HEALTH_UPGRADE_RANK = "AAD_HEALTH_RANK_";
	public static string PP_SHOT_POWER_UPGRADE_RANK = "AAD_SHOT_POWER_RANK_";
	public static string PP_RANGE_UPGRADE_RANK = "AAD_RANGE_RANK_";
	public static string PP_RELOAD_SPEED_UPGRADE_RANK = "AAD_RELOAD_SPEED_RANK_";
	public static string PP_AOE_DOT_DURATION = "AAD_AOE_DOT_DURATION_RANK_";
	public static string PP_AOE_RADIUS = "AAD_AOE_RADIUS_RANK_";
	public static string PP_BLITZ_UPGRADE_RANK = "AAD_BLITZ_RANK_";
	
	public static string PP_LEVELS_MATRIX = "AAD_LEVEL_PROGRESS_";  // Holds the array to the levels bool array
	public static string PP_CITIES_UPGRADES = "AAD_CITIES_UPGRADES_"; // Holds the array to the city upgrades bool array
	/// <summary>
	/// City keys are built as prefix plus "_" plus city id, so city 4's collect time sits under
	/// "ADD_CITY_LAST_COLLECT__4".
	/// </summary>
	public static string PP_CITIES_LAST_COLLECT_TIMES = "ADD_CITY_LAST_COLLECT_"; // Holds the last time that a city collected resources
	public static string PP_CITIES_LAST_UPGRADE_TIMES = "ADD_CITY_LAST_UPGRADE_";
	public static string PP_CITY_LAST_WIN_TIME = "ADD_CITY_LAST_PLAY_TIME_";
	public static string PP_CITY_UNDER_ATTACK = "ADD_CITY_UNDER_ATTACK_";
	public static string PP_CITY_DOUBLE_COINS_STARTTIME = "ADD_CITY_DOUBLE_COINS_STARTTIME_";
	
	public static string PP_CONCURRENT_CITY_ATTACKS = "DF3_CITIES_UNDER_ATTACK"; // player: how many cities they have under attack
	public static string PP_SABOTAGE_INVENTORY_LIST = "DF3_SABOTOGE_";			// player: the city sabotages available to the player to use - int[#] matching the 5 sabotages, quantity as values
	public static string PP_PARTY_MEMBER = "DF3_PARTY_MEMBER_"; 				// player: keeps track of the players current party as array index & charID as values
	
	/// <summary>
	/// Appended to the city id without an extra underscore, in both SaveCityAttackerName and
	/// LoadCityAttackerName.
	/// </summary>
	public static string PP_CITY_ATTACKER_NAME = "DF3_CITY_ATTACKER_NAME_";	// city: players name who attacked the city - will only be valid for the session it exists in
	
	public static string PP_WELCOME_SCREEN_SHOWN = "DF3_WELCOME_SHOWN_";
	public static string PP_EMAIL_PROMPT_SHOWN = "DF3_EMAIL_PROMPT_SHOWN_";
	
	// Achivement Related ------

	public static string PP_ACHIEVEMENT_COMPLETE = "ADD_ACHIEVE_COMPLETE_";
	/// <summary>
	/// Timed achievement keys are prefix plus "_" plus achievement id, one for the start time and
	/// one for the amount.
	/// </summary>
	public static string PP_TIMED_ACHIEVEMENTS_TIMES = "DF3_TIMED_ACHIEVEMENTS_TIMES_";
	public static string PP_TIMED_ACHIEVEMENTS_VALUES = "DF3_TIMED_ACHIEVEMENTS_VALUES_";
	
	public static string PP_QUEST_SC_EARNED = "DF3_QUEST_SC_EARNED";
	public static string PP_QUEST_HC_EARNED = "DF3_QUEST_HC_EARNED";
	public static string PP_QUEST_WOOD_EARNED = "DF3_QUEST_WOOD_EARNED";
	public static string PP_QUEST_IRON_EARNED = "DF3_QUEST_IRON_EARNED";
	public static string PP_QUEST_ELIXIR_EARNED = "DF3_QUEST_ELIXIR_EARNED";
	public static string PP_QUEST_SC_SPENT = "DF3_QUEST_SC_SPENT";
	public static string PP_QUEST_HC_SPENT = "DF3_QUEST_HC_SPENT";
	public static string PP_QUEST_WOOD_SPENT = "DF3_QUEST_WOOD_SPENT";
	public static string PP_QUEST_IRON_SPENT = "DF3_QUEST_IRON_SPENT";
	public static string PP_QUEST_ELIXIR_SPENT = "DF3_QUEST_ELIXIR_SPENT";
	public static string PP_QUEST_DEFENCES_BOUGHT = "DF3_QUEST_DEFENCES_BOUGHT";
	public static string PP_QUEST_MONSTERS_BOUGHT = "DF3_QUEST_MONSTERS_BOUGHT";
	public static string PP_QUEST_REVGENS_BOUGHT = "DF3_QUEST_REVGENS_BOUGHT";
	public static string PP_QUEST_ROOMS_BOUGHT = "DF3_QUEST_ROOMS_BOUGHT";
	public static string PP_QUEST_HEROES_HIRED = "DF3_QUEST_HEROES_HIRED";
	public static string PP_QUEST_SP_LEVELS_UNLOCKED = "DF3_QUEST_SP_LEVELS_UNLOCKED";
	public static string PP_QUEST_DRAGONS_KILLED = "DF3_QUEST_DRAGONS_KILLED";
	public static string PP_QUEST_FLAWLESS_BATTLES = "DF3_QUEST_FLAWLESS_BATTLES";
	public static string PP_QUEST_PVP_BATTLES_WON = "DF3_QUEST_PVP_BATTLES_WON";
	
	// Equipment customization
	public static string PP_ROOM_SKIN_PREFIX = "DF3_ROOM_SKIN_PREFIX_";
	
	/// <summary>
	/// Only a stored 1 reads as true; a missing key reads as 0 and so as false.
	/// </summary>
	public bool IsMetaMapTutorialStepComplete {get {return PlayerPrefs.GetInt(PP_HAS_SEEN_METAMAP_TUTORIAL, 0) == 1 ? true : false;}}
	/// <summary>
	/// A missing key reads as 1, so target assist and vibration count as on until something stores
	/// 0; any nonzero value counts as on.
	/// </summary>
	public bool IsTargetAssistEnabled { get { return PlayerPrefs.GetInt("TargetAssistance", 1) == 0 ? false : true; } }
	public bool IsVibrateEnabled { get { return PlayerPrefs.GetInt("VibrateEnabled", 1) == 0 ? false : true; } }
	// accessors ------------
	public bool IsPlayerLoggedIn {
		get { return _isPlayerLoggedIn; } 
		set { _isPlayerLoggedIn = value; } 
	}
	public bool IsPlayerDataLoaded {
		get { return _isPlayerDataLoaded; } 
		set { _isPlayerDataLoaded = value; } 
	}
	
	public bool IsAchievementDataLoaded {
		get { return _isAchievementDataLoaded; } 
		set { _isAchievementDataLoaded = value; } 
	}
	
	public bool IsCityStarMasteryLoaded {
		get { return _isCityStarMasteryLoaded; } 
		set { _isCityStarMasteryLoaded = value; } 
	}
	
	public bool IsCharacterDataLoaded {
		get { return _isCharacterDataLoaded; } 
		set { _isCharacterDataLoaded = value; } 
	}
	
	public bool IsPlaceableDataLoaded {
		get { return _isPlaceableDataLoaded; } 
		set { _isPlaceableDataLoaded = value; } 
	}
	
	public bool IsRoomsDataLoaded {
		get { return _isRoomsDataLoaded; } 
		set { _isRoomsDataLoaded = value; } 
	}
	
	/// <summary>
	/// The setter also mirrors the id, as text, to LocalyticsManager.CustomerId; LoadPlayerStatus
	/// and SetNewPlayerData write _playerID directly and skip that mirror.
	/// </summary>
	public int PlayerID {
		get { return _playerID; }
		
		set { 
			_playerID = value; 
			
			LocalyticsManager.CustomerId = _playerID.ToString();
		} 
	}
	
	public string PlayerName {
		// A null name is replaced by an empty string on read, so callers never get null from the
		// getter.
		get { if (_playerName == null) _playerName = String.Empty; return _playerName; } 
		set { _playerName = value; } 
	}

	public string PlayerPassword {
		get { if (_playerPassword == null) _playerPassword = String.Empty; return _playerPassword; } 
		set { _playerPassword = value; } 
	}

	public int PlayerLevel {
		get { return _playerLevel; } 
		// PlayerLevelUp is broadcast on every set, including writes of the same or a lower level.
		set { _playerLevel = value; Singleton<GameEventManager>.Instance.Broadcast(GameEventType.PlayerLevelUp); } 
	}
	
	public int CastleHeartLevel {
		get { return _castleHeartLevel; } 
		set { _castleHeartLevel = value; } 
	}

	public string CastleHeartUpgradeTime {
		// Stored in prefs under a literal key that is not one of the PP constants; reads give
		// "N/A" until something sets it.
		get { return PlayerPrefs.GetString("PP_HEART_UPGRADE_TIME_", "N/A"); }
		set { PlayerPrefs.SetString("PP_HEART_UPGRADE_TIME_", value); }
	}
	
	/// <summary>
	/// Read-only here, and nothing in this class writes _playerLevelMax, so it stays at its default
	/// unless it is set elsewhere.
	/// </summary>
	public int PlayerLevelMax {
		get {return _playerLevelMax; }
	}
	
	public int PlayerExp {
		get { return _playerExp; } 
		set { _playerExp = value; } 
	}
	
	/// <summary>
	/// Builds a fresh 2 by 5 table for the first two party slots only, with columns in the order
	/// weapon, head, top, bottom and pet; an empty slot gives a row of zeros. For party {12, 0, 7},
	/// row 0 holds character 12's equipment, row 1 is zeros, and slot 2 is ignored. The party array
	/// needs at least two slots.
	/// </summary>
	public int[][] MainPlayerPartyMemberEquips {
		get 
		{
			int[][] retVal = new int[2][];
			for (int i = 0; i < retVal.Length; i++)
			{
				retVal[i] = new int[5];
				
				if (PlayerPartyMembersID[i] > 0)
				{
					retVal[i][0] = GetCharacterEquipTypeID(PlayerPartyMembersID[i], EquipableItemType.Weapon);		
					retVal[i][1] = GetCharacterEquipTypeID(PlayerPartyMembersID[i], EquipableItemType.Head);	
					retVal[i][2] = GetCharacterEquipTypeID(PlayerPartyMembersID[i], EquipableItemType.Top);		
					retVal[i][3] = GetCharacterEquipTypeID(PlayerPartyMembersID[i], EquipableItemType.Bottom);		
					retVal[i][4] = GetCharacterEquipTypeID(PlayerPartyMembersID[i], EquipableItemType.Pet);		
				}
				else
				{
					for (int j = 0; j < retVal[i].Length; j++) retVal[i][j] = 0;
				}
			}
			
			return retVal;
		}
	}
	public int PlayerEnergy {
		get { return _playerEnergy; } 
		set { _playerEnergy = value; } 
	}
	
	public TimeSpan PlayerTimeToNextEnergy {
		// The regen delay minus the time since the last tick, measured on the net clock; it turns
		// negative once the tick is overdue. With a 10 minute delay and a tick 4 minutes ago it
		// returns 6 minutes.
		get { return GameManager.ENERGY_REGEN_DELAY - (Singleton<GameManager>.Instance.netSyncClock.NowTime - LastEnergyTickUTC); }
	}
	
	public DateTime LastEnergyTickUTC {
		get { return _lastEnergyTick; } 
		set { _lastEnergyTick = value; } 
	}
	
	/// <summary>
	/// Gets or sets when the party last time logged in.
	/// </summary>
	/// <value>
	/// The last UTC login time.
	/// </value>
	public DateTime LastLoginUTC {
		get { return _lastLogin; } 
		set { _lastLogin = value; } 
	}
	
	/// <summary>
	/// Auto-property that only SetNewPlayerData sets in this class.
	/// </summary>
	public DateTime LastRevengeLoginUTC {
		get;
		set;
	}
	
	public DateTime LastLoginBonusUTC {
		get { return _lastLoginBonus; } 
		set { _lastLoginBonus = value; } 
	}
	
	public int LoginBonusRank {
		get { return _loginBonusRank; } 
		set { _loginBonusRank = value; } 
	}
	
	/// <summary>
	/// If the current array exists and the new one is shorter, only the leading entries are
	/// overwritten in place and the rest are kept: a current length of 10 with a new length of 6
	/// copies indices 0 to 5 and keeps 6 to 9. Otherwise the reference is replaced. A null value
	/// throws once a current array exists.
	/// </summary>
	public int[] AchievementsStatus {
		get { return _achievementsComplete; } 
		set { 
			if(_achievementsComplete != null && value.Length < _achievementsComplete.Length)
				{
				for(int ctr = 0; ctr < value.Length; ctr++)
					{
						_achievementsComplete[ctr] = value[ctr];
					}
				}
			else
				{
					_achievementsComplete = value;
				}
			
		}
	}
	

	/// <summary>
	/// Same merge rule as AchievementsStatus: a shorter list overwrites only the leading cities and
	/// keeps the star flags of later ones.
	/// </summary>
	public int[] CityStarMasteryBitList {
		get { return _cityStarMasteryBitList; } 
		set { 
			if(_cityStarMasteryBitList != null && value.Length < _cityStarMasteryBitList.Length)
				{
				for(int ctr = 0; ctr < value.Length; ctr++)
					{
						_cityStarMasteryBitList[ctr] = value[ctr];
					}
				}
			else
				{
					_cityStarMasteryBitList = value;
				}
			
		}
	}
	
	/// <summary>
	/// The setter swaps the array reference, and the party helpers then use whatever length the new
	/// array has.
	/// </summary>
	public int[] PlayerPartyMembersID {
		get { return _curPartyMembers; } 
		set { _curPartyMembers = value; } 
	}
	
	/// <summary>
	/// True when no slot holds a positive id, including for a zero-length array.
	/// </summary>
	public bool IsPartyEmpty {
		get {
			foreach(int char_id in _curPartyMembers) {
				if (char_id > 0)
					return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// True when every slot holds a positive id; a zero-length array also counts as full.
	/// </summary>
	public bool IsPartyFull {
		get {
			foreach(int char_id in _curPartyMembers) {
				if (char_id <= 0)
					return false;
			}
			return true;
		}
	}
	
	public int PartyMemberCount {
		get {
			int count = 0;
			foreach(int char_id in _curPartyMembers) {
				if (char_id > 0)
					count++;
			}
			return count;
		}
	}
	
	public int[][] CurrentPartyMemberUpgrades {
		get { return _curPartyMemberUpgrades; } 
		set { _curPartyMemberUpgrades = value; } 
	}
	
	/// <summary>
	/// The currency setters neither clamp nor broadcast; only CalculateResourceCaps trims balances
	/// to the caps and raises the update events.
	/// </summary>
	public int SoftCash {
		get { return _softCash; } 
		set { _softCash = value; }
	}
	
	public int HardCash {
		get { return _hardCash; } 
		set { _hardCash = value; }
	}
	
	public int Wood {
		get { return _wood; } 
		set { _wood = value;  }
	}
	
	public int Iron {
		get { return _iron; } 
		set { _iron = value;  }
	}
	
	public int Elixir {
		get { return _elixir; } 
		set { _elixir = value;  }
	}
	
	/// <summary>
	/// These four caps have getters only and change only in CalculateResourceCaps.
	/// </summary>
	public int SoftCashCap {
		get { return _softCashMax; } 
	}
	public int WoodCap {
		get { return _woodMax;  }
	}
	public int IronCap {
		get { return _ironMax;  }
	}
	public int ElixirCap {
		get { return _elixirMax;  }
	}
	
	/// <summary>
	/// The setter stores negative values as 0 and broadcasts RankChanged on every set;
	/// AdjustMPRanking adds the badge floor on top of this clamp.
	/// </summary>
	public int MPRanking {
		get { return _mpRanking; } 
		
		/// <summary>
		/// Sets the rank. DOES NOT broadcast queue uploads.
		/// </summary>
		set { _mpRanking = Math.Max(0, value); Singleton<GameEventManager>.Instance.Broadcast(GameEventType.RankChanged); }
	}
	
	/// <summary>
	/// Likes, IsLiked and SessionID are plain auto-properties that the constructor sets to 0, false
	/// and an empty string.
	/// </summary>
	public Int32 Likes {
		get;
		set;
	}
	
	public Boolean IsLiked {
		get;
		set;
	}
	
	/// <summary>
	/// Stored in the public _uniqueSupportKey field, which the constructor sets to an empty string
	/// through this setter.
	/// </summary>
	public String UID {
		get { return _uniqueSupportKey; } 
		set { _uniqueSupportKey = value; } 
	}
	
	public String SessionID {
		get;
		set;
	}
	
	public DateTime ShieldEndTime {
		get { return _shieldEndTime; }
		
		/// <summary>
		/// Sets the shield end time. DOES NOT broadcast queue uploads.
		/// </summary>
		set 
	{
			// Only a real change is stored and broadcast, so writing the same end time again
			// raises no ShieldTimeChanged event.
			if (_shieldEndTime != value) {
				_shieldEndTime = value;
				Singleton<GameEventManager>.Instance.Broadcast(GameEventType.ShieldTimeChanged);
			}
		}
	}
	
	/// <summary>
	/// Negative once the shield has expired, because the end time is compared with the net clock's
	/// current time.
	/// </summary>
	public TimeSpan ShieldTimeLeft {
		get { return _shieldEndTime - Singleton<GameManager>.Instance.netSyncClock.NowTime; }
	}
	
	public TimeSpan ValidationTime {
		get { return _validationGoalTime; } 
		set { _validationGoalTime = value; } 
	}
	
	public CastleLayout MyCastleLayout {
		get { return _castleLayout; } 
		set { _castleLayout = value; } 
	}
	
	public bool IsCastleValidated {
		get { return _isCastleValidated; }
		
		/// <summary>
		/// Sets whether this castle is validated. DOES NOT include a "PutAllUserData" here (for performance reasons)
		/// to trigger this you MUST call validateInvalidateCastle() on the PlayerData!
		/// </summary>
		set 
		{
			// Both branches write the field and MyCastleLayout.isValidated, so the two stay equal
			// even when the flag is unchanged; only a change broadcasts. MyCastleLayout must not
			// be null.
			if (_isCastleValidated != value) {
				_isCastleValidated = MyCastleLayout.isValidated = value;
				Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CastleValidationChanged);
			} else {
				_isCastleValidated = MyCastleLayout.isValidated = value;
			}
		}
	}
	
	public int BuilderCount
	{
		get { return _builderCount; }
		set 
		{ 
			// CastleObjectUpgrading is broadcast only when the count actually changes.
			if (_builderCount != value) {
				_builderCount = value;
				Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CastleObjectUpgrading);
			}
		}
	}
	
	public int TotalPVPBattleWins {
		get { return _statPVPBattleWins; } 
		set { _statPVPBattleWins = value; } 
	}
	
	public int TotalPVPBattleLoses {
		get { return _statPVPBattleLoses; } 
		set { _statPVPBattleLoses = value; } 
	}
	
	public int[] SabotagesAvailable {
		get { return _sabotagesAvailable; } 
		set { _sabotagesAvailable = value; } 
	}
	
	public int ConcurrentCityAttacks {
		get { return _concurrentCityAttacks; }
		set { _concurrentCityAttacks = value; }
	}
	
	/// <summary>
	/// These checks use greater-or-equal, so a balance exactly at the cap already counts as capped.
	/// </summary>
	public bool IsAtGoldCap {
		get{ return _softCash >= _softCashMax;}
	}
	public bool IsAtWoodCap {
		get{ return _wood >= _woodMax;}
	}
	public bool IsAtIronCap {
		get{ return _iron >= _ironMax;}
	}
	public bool IsAtElixirCap {
		get{ return _elixir >= _elixirMax;}
	}
	
	/// <summary>
	/// Uses the device's DateTime.Now, to match _lastTimeLoaded, not the net clock used elsewhere.
	/// </summary>
	public double SecondsSinceLastLoaded {
		get { return (DateTime.Now - _lastTimeLoaded).TotalSeconds; }
	}
	
	
	
	public const int STALE_PLAYER_TIMEOUT_SECONDS = 30;
	/// <summary>
	/// Stale when the player was marked attacked or more than 30 seconds have passed since
	/// construction; 31 seconds after the object was built this returns true.
	/// </summary>
	public bool IsPlayerStale {
		get { return _IsAttacked || (SecondsSinceLastLoaded > STALE_PLAYER_TIMEOUT_SECONDS); }
	}
	
	public List<int> RoomSkinsOwned
	{
		get { return _roomSkinsOwned; }
		set
		{
			_roomSkinsOwned = value;
		}
	}
	// ----- Tutorial Flags -------------
	// we just need to store 4 booleans to know where the player is in the tutorial sequence - 16 combinations for now should suffice 
	public bool InventoryTutorialComplete {
		// The tutorial flags live only in PlayerPrefs, so LoadPlayerStatus's DeleteAll for an
		// unverified device resets them to incomplete.
		get { return PlayerPrefs.GetInt(PP_TUT_INVENTORY_COMPLETE, 0) == 1 ? true : false; }
		set { PlayerPrefs.SetInt(PP_TUT_INVENTORY_COMPLETE, value ? 1 : 0); }
	}
	
	public bool SinglePlayerTutorialComplete {
		get { return PlayerPrefs.GetInt(PP_TUT_SINGLEPLAYER_COMPLETE, 0) == 1 ? true : false; }
		set { PlayerPrefs.SetInt(PP_TUT_SINGLEPLAYER_COMPLETE, value ? 1 : 0); }
	}
	
	public bool MapEditorTutorialComplete {
		get { return PlayerPrefs.GetInt(PP_TUT_MAPEDITOR_COMPLETE, 0) == 1 ? true : false; }
		set { PlayerPrefs.SetInt(PP_TUT_MAPEDITOR_COMPLETE, value ? 1 : 0); }
	}
	
	public bool HealingToolTipComplete {
		get { return true; }
		set { PlayerPrefs.SetInt(PP_TIP_HEALING_COMPLETE, value ? 1 : 0); }
	}
	
	public int TutorialVersionNumber {
		// Returns -1 when no version has been stored yet.
		get { return PlayerPrefs.GetInt(PP_TUT_VERSION_NUMBER, -1); }
		set { PlayerPrefs.SetInt(PP_TUT_VERSION_NUMBER, value); }
	}
	
	public string LocalyticsCustomerID
	{
		get;
		set;
	}
	
	// functions -------------
	
	public bool Initialize(int pTotalLevels) {
		// Resets identity, party and castle layout, then returns LoadAllData's result: true when
		// new player data was created and false when a returning player's saved ids were loaded.
		// The party is rebuilt as three empty slots first so that LoadPartyMembers fills exactly
		// three.
		_isPlayerLoggedIn = false;
		_isPlayerDataLoaded = false;
		_playerID = 0;
		_isRoomsDataLoaded = false;
		_isPlaceableDataLoaded = false;
		_playerLevel = 0; 
		_playerEnergy = 0; 
		_totalLevels = pTotalLevels;		// this value is being loaded from the builds level data cache - this is not good
		_totalStagePerLevel = MAX_STAGE_PER_AREA;
		_sabotagesAvailable = new int[0];
		_curPartyMembers = new int[3];
	
		_playerCitiesData = new List<CityData>(0);
		
		_castleLayout = new CastleLayout();
		
		return LoadAllData();
	}
	
	
	/// <summary>
	/// Compares every slot, empty ones included, so asking about id 0 returns true whenever the
	/// party has an empty slot.
	/// </summary>
	public bool IsPartyMember(int pCharID) {
		for(int ctr1 =0; ctr1 < _curPartyMembers.Length; ctr1++)
		{
			if(_curPartyMembers[ctr1] == pCharID)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Only the first positive slot is the leader, and the loop returns false as soon as that slot
	/// differs; for {0, 9, 4}, 9 is the leader and 4 is not.
	/// </summary>
	public bool IsPartyLeader(int pCharID) {
		for(int ctr1 =0; ctr1 < _curPartyMembers.Length; ctr1++)
		{
			if(_curPartyMembers[ctr1] > 0)
			{
				if(_curPartyMembers[ctr1] == pCharID)
					return true;
			
				return false; // incase the player has multiple member in the array
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The state starts as PartyLeader and drops to PartyMember after the first positive slot fails
	/// to match. For {0, 9, 4}, 9 gives PartyLeader, 4 gives PartyMember, and 5 or 0 give
	/// NotInParty, since only positive slots are compared.
	/// </summary>
	public HeroPartyState GetHeroPartyState(int pCharID) {
		HeroPartyState state = HeroPartyState.PartyLeader;
		
		for(int ctr1 =0; ctr1 < _curPartyMembers.Length; ctr1++)
		{
			if(_curPartyMembers[ctr1] > 0)
			{
				if(_curPartyMembers[ctr1] == pCharID)
					return state;
				
				state = HeroPartyState.PartyMember; // incase the player has multiple member in the array
			}
				
		}
		
		return HeroPartyState.NotInParty;
	}
	
	/// <summary>
	/// Returns the first matching slot index or -1; id 0 finds the first empty slot.
	/// </summary>
	public int GetIndexInParty(int pCharID) {
		for(int ctr1 =0; ctr1 < _curPartyMembers.Length; ctr1++)
		{
			if(_curPartyMembers[ctr1] == pCharID)
				return ctr1;
		}
		
		return -1;
	}
	
	/// <summary>
	/// Adds exactly one energy, stamps the tick with net clock time so PlayerTimeToNextEnergy
	/// restarts its countdown, and uploads the whole profile on every call.
	/// </summary>
	public void DoEnergyTick() {
		_playerEnergy++; 
		_lastEnergyTick = Singleton<GameManager>.Instance.netSyncClock.NowTime; 
		SavePlayerDataRemotely();
	}

	public bool HasRoomSkin(int skinId)
	{
		// Works on a List, so BuyRoomSkin can add the same id twice and SellRoomSkin removes only
		// one copy.
		return _roomSkinsOwned.Contains(skinId);
	}

	public void BuyRoomSkin(int skinId)
	{
		_roomSkinsOwned.Add(skinId);
	}

	public void SellRoomSkin(int skinId)
	{
		_roomSkinsOwned.Remove(skinId);
	}

	/// <summary>
	/// Stamps the login bonus time with the net clock and uploads the whole profile at once.
	/// </summary>
	public void SetLoginBonusTimeAsNow() {
		_lastLoginBonus = Singleton<GameManager>.Instance.netSyncClock.NowTime;
		
		SavePlayerDataRemotely();
	}
	
	public void SetNewPlayerData(int charInPartyID = -1) {
		Debug.Log("Set new player data");
		string deviceName = SystemInfo.deviceName;
		string playerName = String.Empty;
		
		// Keeps only letters, digits and whitespace from the device name, so "Tab-7 (A)" becomes
		// "Tab7 A".
		for(int ctr = 0; ctr < deviceName.Length; ctr++)
		{
			if((Char.IsLetterOrDigit(deviceName[ctr]) || Char.IsWhiteSpace(deviceName[ctr])))
				playerName += deviceName[ctr];
		}
		
		// The negative id marks a profile that has not yet been given a stored id;
		// LoadPlayerStatus would treat 0, not -1, as corrupt.
		_playerID = -1;
		_playerName = playerName;
		_playerPassword = "password";
		_playerLevel = 1;
		_playerExp = 0;
		_playerEnergy = MAX_ENERGY;
		_softCash = SEEDED_SOFT_CASH;
		_hardCash = SEEDED_HARD_CASH;
		// The energy, login, revenge login and login bonus times all come from the same net clock
		// reading source.
		_lastEnergyTick = Singleton<GameManager>.Instance.netSyncClock.NowTime; 
		_lastLogin = Singleton<GameManager>.Instance.netSyncClock.NowTime; 
		LastRevengeLoginUTC = Singleton<GameManager>.Instance.netSyncClock.NowTime;
		_lastLoginBonus = Singleton<GameManager>.Instance.netSyncClock.NowTime; 
		_loginBonusRank = 0;
		_castleHeartLevel = 1;
		
		_isCastleValidated = false;
		_builderCount = 2;
	
		_wood = SEEDED_WOOD;
		_iron = SEEDED_IRON;
		_elixir = SEEDED_ELIXIR;

		// clear model recruit status
		
		CharacterData[] charListArray = Singleton<GameManager>.Instance.PlayerCharDataList.ToArray();
		
		for(int ctr = 0; ctr < charListArray.Length; ctr++)
		{
			// Deleting each character's recruit key makes LoadCharacterRecruitState return 0 for
			// every character in GameManager's list.
			PlayerPrefs.DeleteKey(PP_CHAR_RECRUIT_STATE + charListArray[ctr].id.ToString());
		}
		// clear party members
		for(int ctr = 0; ctr < _curPartyMembers.Length; ctr++)
		{
			_curPartyMembers[ctr] = 0;
		}
		// A positive charInPartyID becomes the leader in slot 0; the default of -1 leaves all
		// three slots empty.
		if(charInPartyID > 0)
		{
			_curPartyMembers[0] = charInPartyID;
		}
	
		// reset curUpgradeMatrix
		int curUpgradeTypeCount = System.Enum.GetValues(typeof(UpgradeType)).Length;
		// Both matrices get one row per UpgradeType value and MAX_UPGRADE_RANK false entries per
		// row; the two branches inside assign the same value.
		_curCharUpgradeMatrix = new bool[curUpgradeTypeCount][];
		_playerUpgradeMatrix = new bool[curUpgradeTypeCount][];
		
		for(int ctr = 0; ctr < curUpgradeTypeCount; ctr++)
		{
			_curCharUpgradeMatrix[ctr] = new bool[UpgradeData.MAX_UPGRADE_RANK];
			_playerUpgradeMatrix[ctr] = new bool[UpgradeData.MAX_UPGRADE_RANK];
			
			for(int ctr1 = 0; ctr1 < UpgradeData.MAX_UPGRADE_RANK; ctr1++)
			{
				if(ctr1 == 0)
				{
					_curCharUpgradeMatrix[ctr][ctr1] = false;
					_playerUpgradeMatrix[ctr][ctr1] = false;
				}
				else
				{
					_curCharUpgradeMatrix[ctr][ctr1] = false;
					_playerUpgradeMatrix[ctr][ctr1] = false;
				}
			}
		}

		// Saves the name and password to prefs, then the sabotage counts, which writes nothing
		// while the sabotage array is still empty.
		SavePlayerLoginInfoLocally();
		SavePlayerSabotagesAvailable();
	}
	
	
	public void SetLastLevelRatePrompt(int pLevel) {
		PlayerPrefs.SetInt(PP_HAS_ASKED_FOR_RATING, pLevel);
	}

	/// <summary>
	/// Ids at or below zero are ignored. The old star level is read before the overwrite so the
	/// comparison sees the previous stars, and CityStarsEarned fires only when they differ. The
	/// star array must already be loaded and long enough for pLevelID minus one.
	/// </summary>
	public void SetCityMasteryLevel(int pLevelID, CityStarLevel cityStarLevel){
		if(pLevelID <= 0)
			return;

		CityStarLevel curStarLevel = this.GetCityStarLevel(pLevelID);
		
		_cityStarMasteryBitList[pLevelID - 1] = cityStarLevel.GetBitFlags();

		//broadcast an event when someone earns new stars.
		if(!curStarLevel.SameStarsEarned(cityStarLevel))
		{
			Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CityStarsEarned);
		}
	}

	/// <summary>
	/// Keeps a single high-water mark ordered by level, then event type. With (3, 2) stored: (4, 1)
	/// replaces both values, (3, 5) raises only the type to 5, and (2, 9) leaves both unchanged.
	/// HasCinematicBeenViewed compares against the same mark.
	/// </summary>
	public void SetCinematicAsViewed(int levelID, CinematicEventType cinematicEventType){

		int compLevelID = PlayerPrefs.GetInt(PP_CINEMATICS_WATCHED_LEVEL, 0);
		int compCinematicEvent = PlayerPrefs.GetInt(PP_CINEMATICS_WATCHED_TYPE, 0);
		
		if(levelID > compLevelID){
			PlayerPrefs.SetInt(PP_CINEMATICS_WATCHED_LEVEL, levelID);
			PlayerPrefs.SetInt(PP_CINEMATICS_WATCHED_TYPE, (int)cinematicEventType);
		}
		
		if(levelID == compLevelID && (int)cinematicEventType > compCinematicEvent){
			PlayerPrefs.SetInt(PP_CINEMATICS_WATCHED_TYPE, (int)cinematicEventType);
		}
	}
	
	public void SetMetapMapTutorialAsFinished() {
		PlayerPrefs.SetInt(PP_HAS_SEEN_METAMAP_TUTORIAL, 1);
	}
	
	public void SetIsPlayerVerified(){
		PlayerPrefs.SetInt(PP_PLAYER_VERIFIED, 1);
	}
	
	public void SetItemIsUnlocked(EquipableItemType pItemType, int pItemID) {
		// The key is prefix, "_", the enum name, "_", and the id, for example
		// "DF3_INV_ITEM_UNLOCKED_Weapon_15"; GetItemIsUnlocked builds the same string.
		PlayerPrefs.SetInt(PP_INV_ITEM_UNLOCKED + "_" + pItemType.ToString() + "_" + pItemID.ToString(), 1);
	}

	/// <summary>
	/// Writes the attack count locally, then uploads the whole profile.
	/// </summary>
	public void SaveStatusData() {
		PlayerPrefs.SetInt(PP_CONCURRENT_CITY_ATTACKS, _concurrentCityAttacks);
		
		SavePlayerDataRemotely();
	}
	public void SavePlayerDataRemotely() {
		// Sends this entire object to the server in one request; the many callers each trigger a
		// full upload.
		PHPConnectManager.Instance.SendRequest_PutAllUserData(this);
	}
	
	public void SavePlayerIDLocally(int pPlayerID) {
		PlayerPrefs.SetInt(PP_PLAYER_ID, pPlayerID);
	}
	
	public void SavePlayerLoginInfoLocally() {
		PlayerPrefs.SetString(PP_PLAYER_NAME, _playerName);
		PlayerPrefs.SetString(PP_PLAYER_PASSWORD, _playerPassword);
	}
	
	public void SaveCharacterDataRemotely(CharacterData pCharData) {
		PHPConnectManager.Instance.SendRequest_PutCharacterData(PlayerID, pCharData);
	}
	
	/// <summary>
	/// Saves one key per array index, so the array length decides how many keys are written.
	/// </summary>
	public void SavePlayerSabotagesAvailable() {
		for(int ctr = 0; ctr < _sabotagesAvailable.Length; ctr++)
		{
			PlayerPrefs.SetInt(PP_SABOTAGE_INVENTORY_LIST + ctr.ToString(), _sabotagesAvailable[ctr]);
		}
	}
	
	/// <summary>
	/// Requires _achievementsComplete to be set; these are the same keys that
	/// LoadPlayerCompletedAchievementsFromPrefsAndDeleteKey reads and then deletes.
	/// </summary>
	public void SavePlayerCompletedAchievements() {
		for(int ctr = 0; ctr < _achievementsComplete.Length; ctr++)
		{
			PlayerPrefs.SetInt(PP_ACHIEVEMENT_COMPLETE + ctr.ToString(), _achievementsComplete[ctr]);
		}
		PHPConnectManager.Instance.SendRequest_PutAllUserAchievementData(this);
	}
	
	public void SaveTimedAchievementsTime(int pAchievementID, DateTime pTimeStarted)
	{
		// The time is stored as text through GameManager.DateTimeToString, and
		// LoadTimedAchievementsTime reads it back with StringToDateTime.
		PlayerPrefs.SetString(PP_TIMED_ACHIEVEMENTS_TIMES + "_" + pAchievementID, GameManager.DateTimeToString(pTimeStarted));
	}

	public void SaveTimedAchievementsValue(int pAchievementID, int pAmount)
	{
		PlayerPrefs.SetInt(PP_TIMED_ACHIEVEMENTS_VALUES + "_" + pAchievementID, pAmount);
	}

	/// <summary>
	/// Writes each quest list to its own key, then uploads the achievement data of GameManager's
	/// playerData instance, which is not necessarily this object.
	/// </summary>
	public void SavePlayerAchievementData()
	{
		SaveAchievementData(PP_QUEST_SC_EARNED, _questSCEarned);
		SaveAchievementData(PP_QUEST_HC_EARNED, _questHCEarned);
		SaveAchievementData(PP_QUEST_WOOD_EARNED, _questWoodEarned);
		SaveAchievementData(PP_QUEST_IRON_EARNED, _questIronEarned);
		SaveAchievementData(PP_QUEST_ELIXIR_EARNED, _questElixirEarned);
		SaveAchievementData(PP_QUEST_SC_SPENT, _questSCSpent);
		SaveAchievementData(PP_QUEST_HC_SPENT, _questHCSpent);
		SaveAchievementData(PP_QUEST_WOOD_SPENT, _questWoodSpent);
		SaveAchievementData(PP_QUEST_IRON_SPENT, _questIronSpent);
		SaveAchievementData(PP_QUEST_ELIXIR_SPENT, _questElixirSpent);
		SaveAchievementData(PP_QUEST_DEFENCES_BOUGHT, _questDefencesBought);
		SaveAchievementData(PP_QUEST_MONSTERS_BOUGHT, _questMonstersBought);
		SaveAchievementData(PP_QUEST_REVGENS_BOUGHT, _questRevGensBought);
		SaveAchievementData(PP_QUEST_ROOMS_BOUGHT, _questRoomsBought);
		SaveAchievementData(PP_QUEST_HEROES_HIRED, _questHeroesHired);
		SaveAchievementData(PP_QUEST_SP_LEVELS_UNLOCKED, _questSPLevelsUnlocked);
		SaveAchievementData(PP_QUEST_DRAGONS_KILLED, _questDragonsKilled);
		SaveAchievementData(PP_QUEST_FLAWLESS_BATTLES, _questFlawlessBattles);
		
		SaveAchievementData(PP_QUEST_PVP_BATTLES_WON, _questPVPBattleWins);
		
		PHPConnectManager.Instance.SendRequest_PutAllUserAchievementData(Singleton<GameManager>.Instance.playerData);
	}
	
	
	/// <summary>
	/// Walks the sorted keys in order and joins each as key, colon, value, comma, so {-1:5, 3:2}
	/// becomes "-1:5,3:2,"; an empty list stores an empty string.
	/// </summary>
	private void SaveAchievementData(string prefKey, SortedList<int, int> sortedList)
	{
		string prefValue = string.Empty;
		
		for(int arrayCounter = 0; arrayCounter < sortedList.Count; arrayCounter++)
		{
			prefValue += sortedList.Keys[arrayCounter].ToString() + KEY_VALUE_DELIMITER.ToString() + sortedList.Values[arrayCounter].ToString() + KV_PAIR_DELIMITER.ToString();
		}
		PlayerPrefs.SetString(prefKey, prefValue);
	}
	
	public void SavePlayerAchievementStatus(int pAchievementID, AchievementStatus pAchievementStatus) {
		PlayerPrefs.SetInt(PP_ACHIEVEMENT_COMPLETE + pAchievementID.ToString(), (int)pAchievementStatus);
	}
	
	public void SaveCharDeliverTime(int pCharID, DateTime pDeliveryTime) {
		PlayerPrefs.SetString(PP_MODEL_DELIVER_TIME + "_" + pCharID.ToString(), GameManager.DateTimeToString(pDeliveryTime));
	}
	
	public void SaveCharRecoveryTime(int pCharID, DateTime pRecoveryTime) {
		PlayerPrefs.SetString(PP_CHAR_RECOVERY_TIME + "_" + pCharID.ToString(), GameManager.DateTimeToString(pRecoveryTime));
	}
	
	public void SaveCharLastPlayTime(int pCharID, DateTime pLastPlayTime) {
		PlayerPrefs.SetString(PP_CHAR_LAST_PLAY_TIME + "_" + pCharID.ToString(), GameManager.DateTimeToString(pLastPlayTime));
	}
	
	public void SaveCityData(CityData pCityData, bool pSendToDB = true) {
	}
	
	
	public void SaveCityLastCollectTime(int pCityID, DateTime pCollectTime, bool pSendToDB = false) 
	{
		SaveCityLastCollectTime(pCityID, GameManager.DateTimeToString(pCollectTime), pSendToDB);
	}
	
	/// <summary>
	/// Both overloads store under prefix plus "_" plus city id; the DateTime overload converts the
	/// time to text first.
	/// </summary>
	public void SaveCityLastCollectTime(int pCityID, string pCollectTime, bool pSendToDB = false) 
	{
		PlayerPrefs.SetString(PP_CITIES_LAST_COLLECT_TIMES + "_" + pCityID.ToString(), pCollectTime);
	}
	
	public void SaveCityLastUpgradeTime(int pCityID, string pUpgradeTime) 
	{
		PlayerPrefs.SetString(PP_CITY_UPGRADE_TIME+"_"+pCityID.ToString(), pUpgradeTime);
	}
	
	public void SaveLastCityPlayed(int pCityID) {
		PlayerPrefs.SetInt(PP_LAST_CITY_PLAYED, pCityID);
	}
	
	public void SaveConcurrentCityAttacks(int pNumOfAttacks) {
		PlayerPrefs.SetInt(PP_CONCURRENT_CITY_ATTACKS, pNumOfAttacks);
	}
	
	/// <summary>
	/// The start time comes before the city id here, the reverse of the other city methods'
	/// parameter order.
	/// </summary>
	public void SaveCityDoubleCoinsStartTime(string pStartTime, int pCityID) {
		PlayerPrefs.SetString(PP_CITY_DOUBLE_COINS_STARTTIME + "_" + pCityID, pStartTime);
	}
	
	public void SaveCityAttackerName(int pCityID, string pAttackerName) {
		PlayerPrefs.SetString(PP_CITY_ATTACKER_NAME + pCityID, pAttackerName);
	}
	
	
	public bool GetIsPlayerVerified() {
		return PlayerPrefs.GetInt(PP_PLAYER_VERIFIED, 0) == 1 ? true : false;
	}
	
	public int GetLastLevelRatePrompt () {
		return PlayerPrefs.GetInt(PP_HAS_ASKED_FOR_RATING, 0);
	}

	/// <summary>
	/// Ids at or below zero return a fixed level built with the arguments (true, false, false,
	/// false). A stored -1 or lower leaves a default CityStarLevel; otherwise the bit flags are
	/// applied. The star array must be loaded, and the id must not be larger than its length.
	/// </summary>
	public CityStarLevel GetCityStarLevel(int pLevelID){
		if(pLevelID <= 0)
			return new CityStarLevel(true,false,false,false);

		int bitList = _cityStarMasteryBitList[pLevelID-1];
		CityStarLevel starLevel = new CityStarLevel();
		if(bitList > -1){
			starLevel.SetWithBitFlags(bitList);
		}
		
		return starLevel;
	}
	
	/// <summary>
	/// Sums stars from city 1 upward and stops at the first city that is not unlocked or after
	/// MAX_CITY_COUNT cities. If cities 1 and 2 are unlocked with 3 and 1 stars and city 3 is
	/// locked, the total is 4.
	/// </summary>
	public int GetTotalStarCount(){
		int totalStarCount = 0;
		int curCityID = 1;
		
		CityStarLevel starLevel =  this.GetCityStarLevel(curCityID);
		while(starLevel.unlocked && curCityID <= MAX_CITY_COUNT) {
			totalStarCount +=  starLevel.StarCount();
			
			curCityID++;
			if (curCityID > _cityStarMasteryBitList.Length)
				break;
			starLevel = this.GetCityStarLevel(curCityID);
		}
		
		return totalStarCount;
	}
	
	/// <summary>
	/// Reports viewed when the pair is at or below the stored mark, using the same level-then-type
	/// order as SetCinematicAsViewed.
	/// </summary>
	public bool HasCinematicBeenViewed(int levelID, CinematicEventType cinematicEventType){
		int compLevelID = PlayerPrefs.GetInt(PP_CINEMATICS_WATCHED_LEVEL, 0);
		int compCinematicEvent = PlayerPrefs.GetInt(PP_CINEMATICS_WATCHED_TYPE, 0);

		if(levelID > compLevelID){
			return false;
		}

		if(levelID == compLevelID && (int)cinematicEventType > compCinematicEvent){
			return false;
		}
		
		return true;
	}
	
	public bool LoadAllData() {
		
		// Loads the status before the quest counters and returns only the status result.
		bool retVal = LoadPlayerStatus();
		
		LoadPlayerAchievementData();
		
		return retVal;
	}
	
	public bool LoadPlayerStatus() {
		// The key's existence alone decides whether the device is treated as a returning player.
		bool isPlayerVerified = PlayerPrefs.HasKey(PP_PLAYER_VERIFIED);
		
		// this is a new player
		if (!isPlayerVerified){
			Log.Instance.Add("New Player");
			
			//if new PlayerPrefs are saved here, they will persist when the user logs into another users account!
			PlayerPrefs.DeleteAll();
			
			// DeleteAll runs before SetNewPlayerData, so everything SetNewPlayerData then writes,
			// such as name and password, survives into the new profile.
			SetNewPlayerData();
			return true;
		}
		
		
		// load the player id -- for non first-time players
		string tempDate = String.Empty;
		string tempString = String.Empty;
		_playerID = PlayerPrefs.GetInt(PP_PLAYER_ID, 0);
		_playerName = PlayerPrefs.GetString(PP_PLAYER_NAME, String.Empty);
		_playerPassword = PlayerPrefs.GetString(PP_PLAYER_PASSWORD, String.Empty);
		
		_concurrentCityAttacks = PlayerPrefs.GetInt(PP_CONCURRENT_CITY_ATTACKS, 0);
		
		// The party is loaded before the id check, but a zero id then leads to SetNewPlayerData,
		// which empties the party again.
		LoadPartyMembers();
		
		if (_playerID == 0) {
			Debug.LogError("PlayerID is 0. PlayerPrefs save data may be corrupt.");
			SetNewPlayerData();
			return true;
		}

		// False means a saved profile was loaded rather than a new one created.
		return false;
	}
	
	public RecruitState LoadCharacterRecruitState(int pCharacterID)
	{
		// A missing key reads as 0, cast to RecruitState.
		int retVal = PlayerPrefs.GetInt(PP_CHAR_RECRUIT_STATE + pCharacterID.ToString(), 0);
		
		return (RecruitState)retVal;
	}
	
	public void LoadPartyMembers() {
		// Fills as many slots as the current party array has, defaulting missing keys to 0, which
		// means empty.
		for(int ctr = 0; ctr < _curPartyMembers.Length; ctr++)
		{
			_curPartyMembers[ctr] = PlayerPrefs.GetInt(PP_PARTY_MEMBER + ctr, 0);
		}
	}
	
	
	
	/// <summary>
	/// Only loaded before ValidatePlayerData resets PP_ACHIEVEMENT_COMPLETE_ ,  
	/// which means this data will get lost EVENTUALLY.
	/// </summary>
	public void LoadPlayerAchievementData()
	{
		_questSCEarned = LoadAchievementData(PP_QUEST_SC_EARNED);
		_questHCEarned = LoadAchievementData(PP_QUEST_HC_EARNED);
		_questWoodEarned = LoadAchievementData(PP_QUEST_WOOD_EARNED);
		_questIronEarned = LoadAchievementData(PP_QUEST_IRON_EARNED);
		_questElixirEarned = LoadAchievementData(PP_QUEST_ELIXIR_EARNED);
		_questSCSpent = LoadAchievementData(PP_QUEST_SC_SPENT);
		_questHCSpent = LoadAchievementData(PP_QUEST_HC_SPENT);
		_questWoodSpent = LoadAchievementData(PP_QUEST_WOOD_SPENT);
		_questIronSpent = LoadAchievementData(PP_QUEST_IRON_SPENT);
		_questElixirSpent = LoadAchievementData(PP_QUEST_ELIXIR_SPENT);
		_questDefencesBought = LoadAchievementData(PP_QUEST_DEFENCES_BOUGHT);
		_questMonstersBought = LoadAchievementData(PP_QUEST_MONSTERS_BOUGHT);
		_questRevGensBought = LoadAchievementData(PP_QUEST_REVGENS_BOUGHT);
		_questRoomsBought = LoadAchievementData(PP_QUEST_ROOMS_BOUGHT);
		_questHeroesHired = LoadAchievementData(PP_QUEST_HEROES_HIRED);
		_questSPLevelsUnlocked = LoadAchievementData(PP_QUEST_SP_LEVELS_UNLOCKED);
		_questDragonsKilled = LoadAchievementData(PP_QUEST_DRAGONS_KILLED);
		_questFlawlessBattles = LoadAchievementData(PP_QUEST_FLAWLESS_BATTLES);
		
		_questPVPBattleWins = LoadAchievementData(PP_QUEST_PVP_BATTLES_WON);
	}
	
	/// <summary>
	/// Splits on commas and then colons, so "-1:5,3:2," gives {-1:5, 3:2}. The empty piece after
	/// the last comma and any piece without two numeric parts are skipped, and an empty string
	/// gives an empty list. A duplicated key makes SortedList.Add throw.
	/// </summary>
	private SortedList<int, int> LoadAchievementData(string prefKey)
	{
		SortedList<int, int> retVal = new SortedList<int, int>();
		
		string prefValue = PlayerPrefs.GetString(prefKey, string.Empty);
		
		string[] prefDataComposite = prefValue.Split(KV_PAIR_DELIMITER);
		for(int arrayCounter = 0; arrayCounter < prefDataComposite.Length; arrayCounter++)
		{
			string[] prefDataKeyValue = prefDataComposite[arrayCounter].Split(KEY_VALUE_DELIMITER);
			
			int key, value;
			if ((prefDataKeyValue.Length == 2) && int.TryParse(prefDataKeyValue[0], out key) && int.TryParse(prefDataKeyValue[1], out value))
			{
				retVal.Add(key, value);
			}			
		}
		
		return retVal;
	}
	
	/// <summary>
	/// The array must already be allocated at its final length. Each index reads its key with
	/// NotStarted as the default and then deletes it, so afterwards the values exist only in memory
	/// and a second call reads all defaults.
	/// </summary>
	public void LoadPlayerCompletedAchievementsFromPrefsAndDeleteKey()
	{
		for(int ctr = 0; ctr < _achievementsComplete.Length; ctr++)
		{
			_achievementsComplete[ctr] = PlayerPrefs.GetInt(PP_ACHIEVEMENT_COMPLETE + ctr.ToString(),(int)AchievementStatus.NotStarted);
			PlayerPrefs.DeleteKey(PP_ACHIEVEMENT_COMPLETE + ctr.ToString());
		}
	}

	/// <summary>
	/// Allocates one slot per entry in DataManager's level list and reads 1-based keys such as
	/// "DF3_CITY_STARS_1", with -1 for missing ones; the keys are deleted afterwards, so the array
	/// becomes the only copy.
	/// </summary>
	public void LoadCityStarMasteryFromPrefsAndDeleteKey()
	{
		_cityStarMasteryBitList = new int[Singleton<DataManager>.Instance._levelDetailsList.Count];
		
		for(int ctr = 0; ctr < Singleton<DataManager>.Instance._levelDetailsList.Count; ctr++)
		{
			_cityStarMasteryBitList[ctr] = PlayerPrefs.GetInt(PP_CITY_STARS + "_" + (ctr+1), -1);
			PlayerPrefs.DeleteKey(PP_CITY_STARS + "_" + (ctr + 1));
		}
	}
	
	public DateTime LoadTimedAchievementsTime(int pAchievementID)
	{
		string defValueStr = String.Empty;
		
		try
		{
			TimeSpan ts10Days = new TimeSpan(10, 0, 0, 0);
			// The default start time is ten days before net time; the tick check keeps the
			// subtraction inside the range the comment below names.
			long subtractValue = Singleton<GameManager>.Instance.netSyncClock.NowTime.Ticks - ts10Days.Ticks;
			
			//10 days ago should never be before jan 1 0001 00:00:00 nor should it ever be after 12/31/9999 23:59:59
			if(subtractValue < 0 || subtractValue > 3155378975999999999 )
			{
				// An empty TimeSpan turns the default into the current time instead of ten days
				// back.
				ts10Days = new TimeSpan();
				
				Debug.LogError("LIMITING THE LOADTIMEDACHIEVEMENTS TIMESPAN SUBTRACT VALUE");
			}
				
			
			defValueStr = GameManager.DateTimeToString(Singleton<GameManager>.Instance.netSyncClock.NowTime.Subtract(ts10Days)); // use a time of 10 days ago
		}
		catch(UnityException)
		{
			Debug.LogError("Exception caught subtracting from NowTime");
			
			// If the subtraction raised a UnityException, the current time is used as the default.
			defValueStr = GameManager.DateTimeToString(Singleton<GameManager>.Instance.netSyncClock.NowTime); // set it for now
		}
		
		
		// A missing key yields the computed default, so an achievement never started reads as
		// begun ten days ago.
		return GameManager.StringToDateTime(PlayerPrefs.GetString(PP_TIMED_ACHIEVEMENTS_TIMES + "_" + pAchievementID, defValueStr));
	}
	
	public int LoadTimedAchievementsValues(int pAchievementID)
	{
		return PlayerPrefs.GetInt(PP_TIMED_ACHIEVEMENTS_VALUES + "_" + pAchievementID, 0);
	}
	
	/// <summary>
	/// Returns 0 when the character is unknown or has no equipment array. charEquips is indexed by
	/// the enum's numeric value, and item types outside the five cases also give 0.
	/// </summary>
	public int GetCharacterEquipTypeID(int pCharID, EquipableItemType pEquipmentType) 
	{
		int retID = 0;
		
		CharacterData charData = Singleton<GameManager>.Instance.GetPlayerCharacterData(pCharID);
		
		if(charData != null && charData.charEquips != null)
		{
			switch(pEquipmentType) {
				case EquipableItemType.Weapon:
						retID = charData.charEquips[(int)EquipableItemType.Weapon];
						break;
				case EquipableItemType.Head:
						retID = charData.charEquips[(int)EquipableItemType.Head];
						break;
				case EquipableItemType.Top:
						retID = charData.charEquips[(int)EquipableItemType.Top];
						break;
				case EquipableItemType.Bottom:
						retID = charData.charEquips[(int)EquipableItemType.Bottom];
						break;
				case EquipableItemType.Pet:
						retID = charData.charEquips[(int)EquipableItemType.Pet];
						break;
			}
		}
		
		return retID;
	}
	
	public bool GetItemIsUnlocked(EquipableItemType pItemType, int pItemID) {
		return PlayerPrefs.GetInt(PP_INV_ITEM_UNLOCKED + "_" + pItemType.ToString() + "_" + pItemID.ToString(), 0) == 1 ? true : false;
	}
	
	/// <summary>
	/// Reads each stat's rank from prefs and copies that many entries from the front of
	/// pMaxUpgrades; a health rank of 3 gives health = pMaxUpgrades.health[0..2]. A rank larger
	/// than the matching max array throws. Id 0 returns empty data, and a character unknown to
	/// GameManager fails when its name is read.
	/// </summary>
	public CharUpgradesData LoadCharacterUpgrades(int pCharacterID, CharUpgradesData pMaxUpgrades) {
		if(pCharacterID == 0)
		{
			Debug.Log("No Character Selected - Not Saving Char-Upgrade Data.");
			return new CharUpgradesData(); 	// no character selected
		}

		int tempHealthRank = PlayerPrefs.GetInt(PP_HEALTH_UPGRADE_RANK+"_"+pCharacterID.ToString(), 0);
		int tempShotPowerRank = PlayerPrefs.GetInt(PP_SHOT_POWER_UPGRADE_RANK+"_"+pCharacterID.ToString(), 0);
		int tempRangeRank = PlayerPrefs.GetInt(PP_RANGE_UPGRADE_RANK+"_"+pCharacterID.ToString(), 0);
		int tempReloadSpeedRank = PlayerPrefs.GetInt(PP_RELOAD_SPEED_UPGRADE_RANK+"_"+pCharacterID.ToString(), 0);
		int tempAoeDotDurationRank = PlayerPrefs.GetInt(PP_AOE_DOT_DURATION+"_"+pCharacterID.ToString(), 0);
		int tempAoeRadiusRank = PlayerPrefs.GetInt(PP_AOE_RADIUS+"_"+pCharacterID.ToString(), 0);
		int tempBlitzPowerRank = PlayerPrefs.GetInt(PP_BLITZ_UPGRADE_RANK+"_"+pCharacterID.ToString(), 0);
		
		CharUpgradesData retChar = new CharUpgradesData();
		
		UpgradeData[] tempData = new UpgradeData[UpgradeData.MAX_UPGRADE_RANK];
		
		tempData = new UpgradeData[tempHealthRank];
		for(int ctr = 0; ctr < tempHealthRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.health[ctr];
		}
		retChar.health = tempData;
		
		tempData = new UpgradeData[tempShotPowerRank];
		for(int ctr = 0; ctr < tempShotPowerRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.shotPower[ctr];
		}
		retChar.shotPower = tempData;
		
		tempData = new UpgradeData[tempRangeRank];
		for(int ctr = 0; ctr < tempRangeRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.range[ctr];
		}
		retChar.range = tempData;
		
		tempData = new UpgradeData[tempReloadSpeedRank];
		for(int ctr = 0; ctr < tempReloadSpeedRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.reloadSpeed[ctr];
		}
		retChar.reloadSpeed = tempData;
		
		tempData = new UpgradeData[tempAoeDotDurationRank];
		for(int ctr = 0; ctr < tempAoeDotDurationRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.aoeDOTDuration[ctr];
		}
		retChar.aoeDOTDuration = tempData;
		
		tempData = new UpgradeData[tempAoeRadiusRank];
		for(int ctr = 0; ctr < tempAoeRadiusRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.aoeRadius[ctr];
		}
		retChar.aoeRadius = tempData;
		
		tempData = new UpgradeData[tempBlitzPowerRank];
		for(int ctr = 0; ctr < tempBlitzPowerRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.blitzPower[ctr];
		}
		retChar.blitzPower = tempData;
		
		CharacterData charData = Singleton<GameManager>.Instance.GetPlayerCharacterData(pCharacterID);
		retChar.characterName = charData.internalName;
		
		return retChar;
	}
	
	/// <summary>
	/// Works like LoadCharacterUpgrades but takes the ranks from pUpgradeRanks, indexed by
	/// UpgradeType value, instead of from PlayerPrefs; the array must cover every UpgradeType read.
	/// </summary>
	public static CharUpgradesData GetCharacterUpgrades(int pCharacterID, CharUpgradesData pMaxUpgrades, int[] pUpgradeRanks) {
		if(pCharacterID == 0)
		{
			Debug.Log("No Character Selected - Not Saving Char-Upgrade Data.");
			return new CharUpgradesData(); 	// no character selected
		}
		
		int tempHealthRank = pUpgradeRanks[(int)UpgradeType.Health];
		int tempShotPowerRank = pUpgradeRanks[(int)UpgradeType.ShotPower];
		int tempRangeRank = pUpgradeRanks[(int)UpgradeType.Range];
		int tempReloadSpeedRank = pUpgradeRanks[(int)UpgradeType.ReloadSpeed];
		int tempAoeDotDurationRank = pUpgradeRanks[(int)UpgradeType.AOEDOTDuration];
		int tempAoeRadiusRank = pUpgradeRanks[(int)UpgradeType.AOERadius];
		int tempBlitzPowerRank = pUpgradeRanks[(int)UpgradeType.BlitzPower];
		
		CharUpgradesData retChar = new CharUpgradesData();
		
		UpgradeData[] tempData = new UpgradeData[UpgradeData.MAX_UPGRADE_RANK];
		
		tempData = new UpgradeData[tempHealthRank];
		for(int ctr = 0; ctr < tempHealthRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.health[ctr];
		}
		retChar.health = tempData;
		
		tempData = new UpgradeData[tempShotPowerRank];
		for(int ctr = 0; ctr < tempShotPowerRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.shotPower[ctr];
		}
		retChar.shotPower = tempData;
		
		tempData = new UpgradeData[tempRangeRank];
		for(int ctr = 0; ctr < tempRangeRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.range[ctr];
		}
		retChar.range = tempData;
		
		tempData = new UpgradeData[tempReloadSpeedRank];
		for(int ctr = 0; ctr < tempReloadSpeedRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.reloadSpeed[ctr];
		}
		retChar.reloadSpeed = tempData;
		
		tempData = new UpgradeData[tempAoeDotDurationRank];
		for(int ctr = 0; ctr < tempAoeDotDurationRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.aoeDOTDuration[ctr];
		}
		retChar.aoeDOTDuration = tempData;
		
		tempData = new UpgradeData[tempAoeRadiusRank];
		for(int ctr = 0; ctr < tempAoeRadiusRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.aoeRadius[ctr];
		}
		retChar.aoeRadius = tempData;
		
		tempData = new UpgradeData[tempBlitzPowerRank];
		for(int ctr = 0; ctr < tempBlitzPowerRank; ctr++)
		{
			tempData[ctr] = pMaxUpgrades.blitzPower[ctr];
		}
		retChar.blitzPower = tempData;
		
		CharacterData charData = Singleton<GameManager>.Instance.GetPlayerCharacterData(pCharacterID);
		retChar.characterName = charData.internalName;
		
		return retChar;
	}
	
	/// <summary>
	/// Missing delivery and recovery times default to the net clock's current time, which reads as
	/// ready now.
	/// </summary>
	public string LoadCharDeliveryTime(int pCharID) {
		return  PlayerPrefs.GetString(PP_MODEL_DELIVER_TIME + "_" + pCharID.ToString(), GameManager.DateTimeToString(Singleton<GameManager>.Instance.netSyncClock.NowTime));
	}
	
	public string LoadCharRecoveryTime(int pCharID) {
		return  PlayerPrefs.GetString(PP_CHAR_RECOVERY_TIME + "_" + pCharID.ToString(), GameManager.DateTimeToString(Singleton<GameManager>.Instance.netSyncClock.NowTime));
	}
	
	public string LoadCharLastPlayTime(int pCharID) {
		// A missing last play time defaults to new DateTime(), the smallest DateTime value.
		return  PlayerPrefs.GetString(PP_CHAR_LAST_PLAY_TIME + "_" + pCharID.ToString(), GameManager.DateTimeToString(new DateTime()));
	}
	
	public string LoadCityLastUpgradeTime(int pCityID) {
		// Both city time loads return "N/A" when no key exists.
		return PlayerPrefs.GetString(PP_CITY_UPGRADE_TIME+"_"+pCityID.ToString(), "N/A");
	}
	
	public string LoadCityLastCollectTime(int pCityID) {
		return PlayerPrefs.GetString(PP_CITIES_LAST_COLLECT_TIMES + "_" + pCityID.ToString(), "N/A");
	}
	
	public string LoadCityLastWinTime(int pCityID) {
		// Unlike the other city times, the win time comes from the in-memory city list, not from
		// PlayerPrefs.
		CityData data = _playerCitiesData.Find(el => el.cityID == pCityID);
		return (data != null) ? data.lastSoloWinTime : "N/A";
	}
	
	/// <summary>
	/// To be used primarily by cities that OTHER players can or have attacked: Resistant Squad, PVP, MrEarth, etc.
	/// </summary>
	/// <returns>
	/// The city under pvp attack.
	/// </returns>
	/// <param name='pCityID'>
	/// If set to <c>true</c> city under pvp attack.
	/// </param>
	public bool GetCityIsUnderPvpAttack(int pCityID) {
		// An isUnderAttack value of -1 marks a PvP attack and 1 a dragon attack; a city missing
		// from the list counts as not attacked.
		CityData data = _playerCitiesData.Find(el => el.cityID == pCityID);
		return data != null ? data.isUnderAttack == -1 : false; //loaded from PlayerPrefs, so there is no server verification! careful
	}
	
	/// <summary>
	/// For cities that Dragons attack.
	/// </summary>
	/// <returns>
	/// The city under dragon attack.
	/// </returns>
	/// <param name='pCityID'>
	/// If set to <c>true</c> city under dragon attack.
	/// </param>
	public bool GetCityIsUnderDragonAttack(int pCityID) {
		CityData data = _playerCitiesData.Find(el => el.cityID == pCityID);
		return data != null ? data.isUnderAttack == 1 : false; //loaded from PlayerPrefs, so there is no server verification! careful
	}
	
	public int LoadLastCityPlayed() {
		// Defaults to city 1 when nothing has been saved.
		return PlayerPrefs.GetInt(PP_LAST_CITY_PLAYED, 1);
	}
	
	public string LoadCityAttackerName(int pCityID) {
		// No default is given, so PlayerPrefs returns an empty string for a missing key.
		return PlayerPrefs.GetString(PP_CITY_ATTACKER_NAME + pCityID);
	}
	
	public int LoadConcurrentDragonAttacks() {
		// Reads the same key that SaveConcurrentCityAttacks and SaveStatusData write.
		return PlayerPrefs.GetInt(PP_CONCURRENT_CITY_ATTACKS, 0);
	}

	public AchievementStatus LoadPlayerAchievementStatus(int pAchievementID)
	{
		AchievementStatus retVal = AchievementStatus.NotStarted;
		
		// The index must be inside the achievement array, or this throws.
		retVal = (AchievementStatus) this._achievementsComplete[pAchievementID];
		
		// A NotStarted value for a known non-timed achievement is reported as NotComplete; timed
		// achievements keep NotStarted.
		if(Singleton<DataManager>.Instance.GetAchievementData(pAchievementID) != null && (!Singleton<DataManager>.Instance.GetAchievementData(pAchievementID).isTimed) && retVal == AchievementStatus.NotStarted)
		{
			retVal = AchievementStatus.NotComplete;
		}
		return retVal;
	}
	
	public string LoadCityDoubleCoinsStartTime(int cityID) {
		return PlayerPrefs.GetString(PP_CITY_DOUBLE_COINS_STARTTIME + "_"+ cityID);
	}
	
	public void CalculateResourceCaps() {
		// The layout returns the caps in the order gold, wood, iron, elixir; changing that order
		// moves caps onto the wrong resources.
		int[] maxResourceCaps = MyCastleLayout.CalcResourceCapacities();
		_softCashMax = maxResourceCaps[0];
		_woodMax = maxResourceCaps[1];
		_ironMax = maxResourceCaps[2];
		_elixirMax = maxResourceCaps[3];

		// Balances above the new caps are cut down to them: 6200 gold under a 5000 cap becomes
		// 5000. All four update events then fire whether or not anything changed.
		if (_softCash > _softCashMax)
			_softCash = _softCashMax;
		
		if (_wood > _woodMax)
			_wood = _woodMax;
		
		if (_iron > _ironMax)
			_iron = _ironMax;
		
		if (_elixir > _elixirMax)
			_elixir = _elixirMax;
		
		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.SoftCashUpdate);
		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.WoodResourceUpdate);
		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.IronResourceUpdate);
		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.ElixirResourceUpdate);
	}

	public void AddNewCharacter(CharacterData pCharData) {
		AddNewCharacter(pCharData, false);
	}

	/// <summary>
	/// A positive deliverTime is taken in minutes with the fraction cut off, so 90.5 becomes a 90
	/// minute wait and the character is UnDelivered. Instant delivery or a zero time recruits at
	/// once. Both paths save the delivery and recovery times.
	/// </summary>
	public void AddNewCharacter(CharacterData pCharData, bool pIsInstantDelivered) {
		if (pCharData != null)
		{
			DateTime deliverTime = new DateTime();
			if(!pIsInstantDelivered && pCharData.deliverTime > 0.0f)
			{
				deliverTime = Singleton<GameManager>.Instance.netSyncClock.NowTime + new TimeSpan(0, (int)pCharData.deliverTime, 0);
				pCharData.curDeliveryTime = deliverTime;
				pCharData.curRecoveryTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
				pCharData.charState = RecruitState.UnDelivered;
				
				SaveCharDeliverTime(pCharData.id, pCharData.curDeliveryTime);
				SaveCharRecoveryTime(pCharData.id, pCharData.curRecoveryTime);
				
			}
			else
			{
				pCharData.curDeliveryTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
				pCharData.curRecoveryTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
				pCharData.charState = RecruitState.Recruited;
				
				SaveCharDeliverTime(pCharData.id, Singleton<GameManager>.Instance.netSyncClock.NowTime);
				SaveCharRecoveryTime(pCharData.id, Singleton<GameManager>.Instance.netSyncClock.NowTime);
			}

			// charEquips now holds a copy of startingEquipIDs. Slots 0 to 4 are
			// weapon, head, top, bottom and pet, each added to the inventory at level 1, and only
			// the pet call passes true.
			pCharData.EquipStartingEquips();
			InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetWeaponData(pCharData.charEquips[0], 1));
			InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetHeadArmourData(pCharData.charEquips[1], 1));
			InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetTopArmourData(pCharData.charEquips[2], 1));
			InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetBottomArmourData(pCharData.charEquips[3], 1));
			InventoryManager.Instance.AddEquipmentItem(Singleton<DataManager>.Instance.GetPetData(pCharData.charEquips[4], 1), true);
			
			// Both requests use this.PlayerID, so the id must be set before characters are added.
			PHPConnectManager.Instance.SendRequest_NewCharacterCreation(this.PlayerID, pCharData);
			PHPConnectManager.Instance.SendRequest_PutUserOwnedItemData(this.PlayerID);
		}
	}
	
	/// <summary>
	/// Validates or invalidates this castle.
	/// This method should be sparsely used. Performance should not include this method.
	/// </summary>
	/// <param name="pIsValidated">
	/// If set to <c>true</c> p is validated.
	/// </param>
	public void validateInvalidateCastle(Boolean pIsValidated)
	{
		// Computed before the setter changes the field, so it tells whether the flag is about to
		// flip; an upload is sent only on a flip.
		Boolean wasBoolnaIsUploading = !(_isCastleValidated == pIsValidated);
		
		IsCastleValidated = pIsValidated;
		
		//only upload (queue castle upload is not appropriate).
		if (wasBoolnaIsUploading)
			PHPConnectManager.Instance.SendRequest_PutAllUserData(this);
	}
	
	public void ChangeCastleModified()
	{
		// Stamps the net clock time before the request is sent.
		dateCastleModified = Singleton<GameManager>.Instance.netSyncClock.NowTime;
		
		PHPConnectManager.Instance.SendRequest_CastleModified();
	}
	
	/// <summary>
	/// Gets the quest amount.
	/// </summary>
	/// <returns>
	/// The defaultValue amount if the quest does not exist.
	/// </returns>
	/// <param name='actionType'>
	/// Action type.
	/// </param>
	/// <param name='objectID'>
	/// Object I.
	/// </param>
	/// <param name='defaultValue'>
	/// Default value.
	/// </param>
	public int GetQuestAmount(AchievementActionType actionType, int objectID = -1, int defaultValue = 0) {
		// An action type with no list returns defaultValue without storing it. Otherwise a missing
		// entry is inserted with defaultValue, so a plain read creates a key that is saved later.
		SortedList<int, int> sortedList = ActionToSortedList(actionType);
		if (sortedList == null) return defaultValue;
		
		if (sortedList.ContainsKey(objectID))
			return sortedList[objectID];
		
		//add it
		sortedList.Add(objectID, defaultValue);
		return defaultValue;
	}
	
	/// <summary>
	/// Sets the quest amount.
	/// </summary>
	/// <returns>
	/// True on success,
	/// False if the player doesn't keep track of this type of quest.
	/// </returns>
	/// <param name='actionType'>
	/// Action type.
	/// </param>
	/// <param name='amount'>
	/// Amount.
	/// </param>
	/// <param name='objectID'>
	/// Object I.
	/// </param>
	public Boolean SetQuestAmount(AchievementActionType actionType, int amount, int objectID = -1) {
		// Overwrites an existing entry or adds a new one; returns false only for action types
		// without a list.
		SortedList<int, int> sortedList = ActionToSortedList(actionType);
		if (sortedList == null) return false;
		
		if (sortedList.ContainsKey(objectID)) {
			sortedList[objectID] = amount;
			return true;
		}
		
		//add it
		sortedList.Add(objectID, amount);
		return true;
	}
	
	/// <summary>
	/// Increments an arbitraty quest amount.
	/// </summary>
	/// <returns>
	/// False if the player doesn't keep track of this type of quest.
	/// </returns>
	/// <param name='actionType'>
	/// Action type.
	/// </param>
	/// <param name='incrementAmount'>
	/// Amount to increment by. Can be negative.
	/// </param>
	/// <param name='objectID'>
	/// Object I.
	/// </param>
	/// <param name='defaultValue'>
	/// The value to be incremented from if the object does not yet exist.
	/// </param>
	public Boolean IncrementQuestAmount(AchievementActionType actionType, int incrementAmount, int objectID = -1, int defaultValue = 0) {
		// Reads through GetQuestAmount, so a missing entry starts at defaultValue: with no entry
		// and default 0, +3 stores 3 and a further +2 stores 5; with default 10, -1 stores 9.
		int questAmount = GetQuestAmount(actionType, objectID, defaultValue);
		questAmount += incrementAmount;
		
		return SetQuestAmount(actionType, questAmount, objectID);
	}
	
	
	/// <summary>
	/// The PvP rotation values are plain auto-properties that the constructor sets to false, 0 and
	/// DateTime.MinValue.
	/// </summary>
	public bool IsNewPVPRotation {
		get;
		set;
	}
	
	public int CurrentRotationID {
		get;
		set;
	}
	
	public DateTime CurrentRotationEndDate {
		get;
		set;
	}
	
	/// <summary>
	/// Gets a TimeSpan that is equal to the time until the next scheduled PVP rotation begins.
	/// </summary>
	/// <value>
	/// The current rotation ends in.
	/// </value>
	public TimeSpan CurrentRotationEndsIn
	{
		get {
			// Negative after the rotation end date has passed on the net clock.
			return CurrentRotationEndDate - Singleton<GameManager>.Instance.netSyncClock.NowTime;
		}
	}
	
	/// <summary>
	/// Gets the current rank badge of the player based on the MP Ranking they have.
	/// </summary>
	/// <returns>
	/// The current badge.
	/// </returns>
	public BadgeData GetCurrentBadge()
	{
		return GetBadgeFromScore(_mpRanking);
	}

	/// <summary>
	/// If a player's RankPoints (modified by previous/current Battles!) drop below the minimum
	/// of the rank badge they are currently eligible for, retain the minimum for that badge.
	/// </summary>
	public void ResetRankPointsToCurrentBadge()
	{
		// Puts MPRanking at the lower bound of the current badge: 1350 points in a badge starting
		// at 1200 becomes 1200. Nothing changes when no badge matches.
		BadgeData currBadge = GetCurrentBadge();
		
		if (currBadge == null)
			return;
		
		MPRanking = currBadge.minScore;
	}
	
	/// <summary>
	/// Gets the next badge that the player(or any other) can earn right after pBadge
	/// </summary>
	/// <returns>
	/// The following badge given badge.
	/// </returns>
	/// <param name='pBadge'>
	/// The current badge.
	/// </param>
	public BadgeData GetNextBadgeGivenBadge(BadgeData pBadge)
	{
		//nothing follows no badge or the maximum badge
		if (pBadge == null || pBadge.maxScore == -1)
			return null;
			
		// A maxScore of -1 marks the top badge. Otherwise the next badge is the one that holds the
		// score just past this badge's maximum, so a 0 to 999 badge leads to the badge holding
		// 1000.
		return GetBadgeFromScore(pBadge.maxScore + 1);
	}
	
	/// <summary>
	/// Gets the badge data for a given score.
	/// </summary>
	/// <returns>
	/// The badge from score.
	/// </returns>
	/// <param name='pScore'>
	/// The score that the user has or that you wish to compare.
	/// </param>
	public BadgeData GetBadgeFromScore(int pScore)
	{
		// Picks the badge with the highest minScore that is not above the score; on equal
		// minScores the earlier list entry is kept. Returns null when the list is empty or every
		// badge starts above the score.
		BadgeData returnBadge = null;
		
		//find the highest and therefore most appropriate badge
		Singleton<DataManager>.Instance.BadgeList.ForEach((badgeData) =>
		{
			if (badgeData.minScore <= pScore)
				if (returnBadge == null || badgeData.minScore > returnBadge.minScore)
					returnBadge = badgeData;
		});
		
		return returnBadge;
	}
	
	/// <summary>
	/// Adjusts the player's ranking. DO NOT JUST SET if you are trying to decrease
	/// someone's ranking- use this.
	/// </summary>
	/// <param name='pAmount'>
	/// The ranking amount.
	/// </param>
	public void AdjustMPRanking(int pAmount)
	{
		// Gains are added as they are. A loss that would move the player into a lower badge, or
		// out of every badge, stops at the current badge's minScore: at 1050 in a badge starting
		// at 1000, -80 gives 1000 while -30 gives 1020. The MPRanking setter then clamps below
		// zero.
		int newMPRank = MPRanking + pAmount; //will be decreased if the pAmount is negative!
		
		//determine if this is a negative adjustment
		if (pAmount < 0)
		{
		
			BadgeData curBadge = GetCurrentBadge(); //after we lose this many points, we'd be in this badge range
			
			//NOTE: some badges may have unobtainable scores (between two badges... between the Walking Corpse and Bloodthirsty, there's no score!)
			BadgeData potentialBadge = GetBadgeFromScore(MPRanking + pAmount); //after we lose this many points what would our potential badge be?
			
			//if our previous Badge exists
			if (curBadge != null)
			{
				//and our new badge does not (lost a badge 'entirely') OR our potential badge is lower than our current badge
				if (potentialBadge == null || potentialBadge.minScore < curBadge.minScore)
				{
					newMPRank = curBadge.minScore; //define the floor of this badge to avoid ranking drop.
				}
			}
		}
		
		MPRanking = newMPRank;
	}
	
	/// <summary>
	/// Converts an action type to a sorted list. Use final determined variables only (no switching-only actionTypes)
	/// </summary>
	private SortedList<int, int> ActionToSortedList(AchievementActionType actionType) {
		
		// Returns the live field, not a copy, so GetQuestAmount and SetQuestAmount change the
		// stored counters directly; the listed unused types and any others give null.
		SortedList<int, int> sortedList = null;
		
		switch (actionType) {
		
			case AchievementActionType.EarnSC: sortedList = _questSCEarned; break;
			case AchievementActionType.EarnHC: sortedList = _questHCEarned; break;
			case AchievementActionType.EarnWood: sortedList = _questWoodEarned; break;
			case AchievementActionType.EarnIron: sortedList = _questIronEarned; break;
			case AchievementActionType.EarnElixir: sortedList = _questElixirEarned; break;
			case AchievementActionType.SpendSC: sortedList = _questSCSpent; break;
			case AchievementActionType.SpendHC: sortedList = _questHCSpent; break;
			case AchievementActionType.SpendWood: sortedList = _questWoodSpent; break;
			case AchievementActionType.SpendIron: sortedList = _questIronSpent; break;
			case AchievementActionType.SpendElixir: sortedList = _questElixirSpent; break;
			case AchievementActionType.BuyDefence: sortedList = _questDefencesBought; break;
			case AchievementActionType.BuyMonster: sortedList = _questMonstersBought; break;
			case AchievementActionType.BuyRevGen: sortedList = _questRevGensBought; break;
			case AchievementActionType.BuyRoom: sortedList = _questRoomsBought; break;
			case AchievementActionType.HireHero: sortedList = _questHeroesHired; break;
			case AchievementActionType.SPLevelUnlock: sortedList = _questSPLevelsUnlocked; break;
			case AchievementActionType.KillDragon: sortedList = _questDragonsKilled; break;
			case AchievementActionType.FlawlessBattle: sortedList = _questFlawlessBattles; break;
			
			case AchievementActionType.WinPVPBattle: sortedList = _questPVPBattleWins; break;
			
			//unused actionTypes:
			case AchievementActionType.BuyElixer:
			case AchievementActionType.FinishWhileAttacked:
			case AchievementActionType.SetPowerstones:
			case AchievementActionType.SPStarEarned:
				break;
				
			default:
				break;
		}
		
		
		return sortedList;
		
	}
}

/*
 * The game's central manager, kept in the persistent "Root" scene. Its Start boots the game: it
 * initializes the managers nothing else initializes, runs DataManager.Initialize (connect, CSV sync,
 * tables), PlayerData.Initialize, the login (new player through the username window, returning
 * player through the login request; a restore is sent by the username window and restarts the
 * application), loads the player's data from the server and raises OnGameDataLoaded. It also holds
 * the player's data, the server clock, the data facades over DataManager's tables, the economy
 * (award, spend, energy and its regeneration), hero recruiting and spawning, and the battle flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Reached as Singleton&lt;GameManager&gt;. The static Instance below only forwards there, so both
/// give the same object. Awake keeps it alive through the repeated loads of "Main" made by the
/// battle and viewer flows.
/// </summary>
public class GameManager : UnityMathLib.Collection
{
	// constants ---------
	public static int CASTLE_EDITOR_UNLOCK_LEVEL = 3;	// the tutorial's second level leads into the castle builder (RoundWinWindow, SlideshowInterface)
	public static int CASINO_UNLOCK_LEVEL = 6;
	public static int MAX_LEVELS = 100;					// replaced by the level table's size at start-up
	public static int HERO_UNLOCK_HARD_COST = 20;
	public static int HARD_CASH_AMOUNT_DOWNLOAD = 10;
	public static int SINGLEPLAYER_REVIVE_COST = 10;
	public static int LEVEL_UP_REWARD_HARD_CASH = 5;
	public static int DEFAULT_CASTLE_SKIN_ID = 1;
	public static int SECONDS_PER_MINUTE = 60;
	public static float LEVEL_REPLAY_REWARD_MOD = 0.5f;
	public static float MODEL_MAIN_SCALE = 1f;
	public static float RAIN_OF_FIRE_TIME = 21f;		// as long as the other sabotages (GameRoundControl)
	/// <summary>
	/// Ten minutes per energy point. UpdateEnergy moves LastEnergyTickUTC forward by exactly this
	/// span for each point it gives.
	/// </summary>
	public static TimeSpan ENERGY_REGEN_DELAY = new TimeSpan(0, 10, 0);
	public static List<int> BINARY_INCLUDED_BATTLEFIELD_IDS = new List<int>() { 1, 2 };
	private static string SQL_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

	/// <summary>
	/// Raised once, at the end of a successful __Start after login, data load and chat connect. If
	/// login fails, start-up stops before this, so listeners get no call in that run.
	/// </summary>
	public static event System.Action OnGameDataLoaded;

	public static GameManager Instance {
		get { return Singleton<GameManager>.Instance; }
	}

	// members ---------
	public PlayerData playerData;
	public NetSyncClock netSyncClock;
	public GameRoundData gameRoundData;
	public Gameplay currentGameplay;
	public GameState gameState;
	public SFXContainer sfxContainer;
	public AudioClip[] battleTracks;
	/// <summary>
	/// Read together with dailyBonusCashValues at the same index: streak day n pays entry n-1 of
	/// both arrays, so the two must be the same length. With these defaults, days 1 to 4 pay 100 to
	/// 400 soft cash and day 5 pays 5 hard cash.
	/// </summary>
	public CashType[] dailyBonusCashTypes = new CashType[] { CashType.SoftCash, CashType.SoftCash, CashType.SoftCash, CashType.SoftCash, CashType.HardCash };
	public int[] dailyBonusCashValues = new int[] { 100, 200, 300, 400, 5 };
	public string ratingURL = string.Empty;

	public bool unlockZones;
	public bool isFinalTutorialActive;
	public bool isLoadingNextLevel;
	public bool IsDevLevelEditorActive { get; set; }
	public bool IsUsernameSelected { get; set; }
	public bool IsUserNameValid { get; set; }
	public bool IsAskingForUsername { get; private set; }	// the username window waits for its OK button

	[SerializeField]
	private int _masterTextureLimit = 0;

	public int MasterTextureLimit {
		get { return _masterTextureLimit; }
	}

	/// <summary>
	/// Asks TutorialManager on every read; nothing is cached here.
	/// </summary>
	public bool isTutorialActive {
		get { return Singleton<TutorialManager>.Instance.IsTutorialActive(); }
	}

	// data facades over DataManager's tables ---------
	public List<CharacterData> PlayerCharDataList { get { return Singleton<DataManager>.Instance._playerCharDataList; } }
	public List<CharacterData> MonsterCharDataList { get { return Singleton<DataManager>.Instance._monsterCharDataList; } }
	public List<AchievementData> AchievementDataList { get { return Singleton<DataManager>.Instance._achievementsList; } }
	public List<WeaponData> WeaponDataList { get { return Singleton<DataManager>.Instance._weaponDataList; } }
	public List<ArmourData> HeadArmourDataList { get { return Singleton<DataManager>.Instance._headArmourList; } }
	public List<ArmourData> TopArmourDataList { get { return Singleton<DataManager>.Instance._topsArmourList; } }
	public List<ArmourData> BottomArmourDataList { get { return Singleton<DataManager>.Instance._bottomsArmourList; } }
	public List<PetData> PetDataList { get { return Singleton<DataManager>.Instance._petsDataList; } }
	public List<PlayerData> OtherPlayerData { get { return Singleton<DataManager>.Instance._otherPlayers; } }
	public List<BattleLogEntry> AllBattleLogs { get { return Singleton<DataManager>.Instance._battleLogList; } }

	/// <summary>
	/// A new random pick on each read. A missing or empty tip table gives an empty string instead
	/// of an out-of-range index.
	/// </summary>
	public string RandomLoadingTip {
		get {
			string[] tips = Singleton<DataManager>.Instance._loadingPlayTips;
			if (tips == null || tips.Length == 0)
				return string.Empty;
			return tips[UnityEngine.Random.Range(0, tips.Length)];
		}
	}

	#region Start-up

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);

		// The player, round data and clock exist from Awake on, before the start-up coroutine
		// fills them. gameState starts as Menu.
		playerData = new PlayerData();
		gameRoundData = new GameRoundData();
		netSyncClock = new NetSyncClock();
		gameState = GameState.Menu;

		TimeManager.Init();
		GlobalGUIValues.Initialize();
	}

	private void Start()
	{
		StartCoroutine(__Start());
	}

	private IEnumerator __Start()
	{
		Log.Instance.Add("GameManager: start-up");
		// Applies the serialized texture limit before any asset loads. In Unity, 0 keeps textures
		// at full resolution.
		QualitySettings.masterTextureLimit = MasterTextureLimit;
		// Done before any request goes out, so replies that add players or battle logs always find
		// a list to add to.
		CreateDataManagerLists();

		// managers nothing else initializes; CraftingManager before DataManager, which fills its blueprints
		Singleton<AudioManager>.Instance.Initialize();
		Singleton<ParticleManager>.Instance.Initialize();
		Singleton<ImageEffectManager>.Instance.Initialize();
		Singleton<CraftingManager>.Instance.Initialize();
		Singleton<ExpansionPackManager>.Instance.Initialize();
		Singleton<AchievementManager>.Instance.Initialize();
		if (Singleton<AchievementManager>.Instance.timedAchievementsList == null)
			Singleton<AchievementManager>.Instance.timedAchievementsList = new List<TimedAchievementData>();
		Singleton<AdManager>.Instance.Initialize();
		Singleton<GameCenterManager>.Instance.Initialize();
		Singleton<FacebookComboManager>.Instance.Initialize();
		Log.Instance.Add("GameManager: managers initialized");

		// the connect inside DataManager sends the version and time requests at once
		Singleton<NetworkUpdateManager>.Instance.Initialize();
		// Hooked before DataManager.Initialize because the connect inside it sends the time
		// request. The first time reply therefore already reaches netSyncClock.
		PHPConnectManager.Instance.onUTCNowReceive = netSyncClock.OnUTCNowReceive;

		Log.Instance.Add("GameManager: connecting, syncing the CSVs and loading the tables");
		yield return Singleton<DataManager>.Instance.Initialize();
		MAX_LEVELS = Singleton<DataManager>.Instance._levelDetailsList.Count;
		Log.Instance.Add("GameManager: data tables loaded");

		Singleton<IAPManager>.Instance.iapProducts = CSVLoader.LoadCurrencyValues();
		Singleton<IAPManager>.Instance.InitializeHardConversionRates();
		Singleton<IAPManager>.Instance.Initialize();

		ExpansionPackManager expansionPackManager = Singleton<ExpansionPackManager>.Instance;
		expansionPackManager.BuildHeroContentDataList(Singleton<DataManager>.Instance.HeroDataList);
		expansionPackManager.BuildZoneContentDataList(Singleton<DataManager>.Instance._levelDetailsList, Singleton<DataManager>.Instance._monsterCharDataList);
		// Returns whether this device has no player yet. That flag decides the tutorial reset and
		// whether the username flow runs before login.
		bool isNewPlayer = playerData.Initialize(Singleton<DataManager>.Instance._levelDetailsList.Count);
		// after the player's prefs are read: a new device's player clears them all, with the base packs' marks
		yield return StartCoroutine(expansionPackManager.__CacheBinaryExpansion(FindObjectOfType<GameTitleInterface>()));
		Log.Instance.Add("GameManager: player data initialized, new player: " + isNewPlayer);
		if (isNewPlayer)
			Singleton<TutorialManager>.Instance.ResetTutorialCompletion();	// a new player's tutorials are still ahead (else Initialize finds no version and marks them all done)
		Singleton<TutorialManager>.Instance.Initialize();

		if (isNewPlayer)
			yield return StartCoroutine(__CreateNewPlayer());

		Log.Instance.Add("GameManager: logging in player " + playerData.PlayerID);
		// The login request reads playerData. For a new player it therefore uses what
		// __CreateNewPlayer stored, and for a returning player what PlayerData.Initialize read.
		yield return StartCoroutine(__WaitForRequest(PHPConnectManager.Instance.SendRequest_AuthorizeLogin(playerData)));
		// Covers both a refused login and a request that could not be sent, because
		// __WaitForRequest returns at once on null. Either way, no player data is loaded and chat
		// never connects.
		if (!playerData.IsPlayerLoggedIn)
		{
			Log.Instance.Add("GameManager: login failed, start-up stopped", Log.EntryType.Error);
			yield break;
		}

		yield return StartCoroutine(__LoadPlayerData());

		ChatClientManager.Instance.Initialize();
		ChatClientManager.Instance.Connect();

		Log.Instance.Add("GameManager: game data loaded");
		if (OnGameDataLoaded != null)
			OnGameDataLoaded();
	}

	// Unity creates these serialized lists; here nothing else does, and the network replies add to them.
	private void CreateDataManagerLists()
	{
		DataManager dataManager = Singleton<DataManager>.Instance;
		if (dataManager._otherPlayers == null) dataManager._otherPlayers = new List<PlayerData>();
		if (dataManager._battleLogList == null) dataManager._battleLogList = new List<BattleLogEntry>();
		if (dataManager._revengeLogList == null) dataManager._revengeLogList = new List<BattleLogEntry>();
		if (dataManager._revengePlayers == null) dataManager._revengePlayers = new List<PlayerData>();
		if (dataManager._topRankedPlayersOverall == null) dataManager._topRankedPlayersOverall = new List<PlayerData>();
		if (dataManager._topRankedPlayersCurrentBadge == null) dataManager._topRankedPlayersCurrentBadge = new List<PlayerData>();
		if (dataManager._topLikedPlayers == null) dataManager._topLikedPlayers = new List<PlayerData>();
	}

	/// <summary>
	/// Blocks start-up on the username window. Each round clears IsUsernameSelected and waits for
	/// another caller to set it, then checks the name with the server. The availability reply has
	/// to set IsUserNameValid; while it stays false, the wrong-username window shows and the loop
	/// asks again.
	/// </summary>
	private IEnumerator __CreateNewPlayer()
	{
		Log.Instance.Add("GameManager: new player, asking for a username");
		UsernameInterface usernameWindow = null;
		yield return Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_UsernameWindow", delegate(Panel pPanel) {
			usernameWindow = pPanel as UsernameInterface;
		});

		IsUserNameValid = false;
		while (!IsUserNameValid)
		{
			IsUsernameSelected = false;
			IsAskingForUsername = true;
			while (!IsUsernameSelected)
				yield return new WaitForEndOfFrame();
			IsAskingForUsername = false;

			Log.Instance.Add("GameManager: checking username " + playerData.PlayerName);
			yield return StartCoroutine(__WaitForRequest(PHPConnectManager.Instance.SendRequest_CheckLoginNameAvailability(playerData.PlayerName)));
			if (!IsUserNameValid)
				Singleton<MenuManager>.Instance.DisplayWrongUsernameWindow();
		}

		Log.Instance.Add("GameManager: creating player " + playerData.PlayerName);
		// The account is created only after a name has passed the check. The login that follows in
		// __Start uses the data stored here.
		yield return StartCoroutine(__WaitForRequest(PHPConnectManager.Instance.SendRequest_NewUserCreation(playerData)));
		playerData.SavePlayerLoginInfoLocally();	// the next start logs in with this name (the creation's answer keeps only the id)

		// If the presented panel was not a UsernameInterface, the confirm step is skipped.
		// Otherwise the modal stays until the player confirms, and only then is it popped.
		if (usernameWindow != null)
		{
			usernameWindow.DisplayNewPlayerConfirm(playerData.UID, playerData.PlayerName);
			while (!usernameWindow.IsNewPlayerConfirmed)
				yield return new WaitForEndOfFrame();
			yield return Singleton<MenuManager>.Instance.PopScreen();
		}
	}

	/// <summary>
	/// Sends the requests one at a time, each awaited before the next. The order ends with resource
	/// caps, timed achievements and recruit states, which read the data these replies have loaded.
	/// </summary>
	private IEnumerator __LoadPlayerData()
	{
		PHPConnectManager phpConnectManager = PHPConnectManager.Instance;
		int playerID = playerData.PlayerID;

		Log.Instance.Add("GameManager: loading the player's data");
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetAllUserData(playerID)));
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetAllUserAchievementData(playerID)));
		playerData.LoadCityStarMasteryFromPrefsAndDeleteKey();	// one slot per level; the server's list fills the leading ones
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetAllCityStarMasteryData(playerID)));
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetUserOwnedItemData(playerID)));
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetAllCharacterData(playerID)));
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetAllRoomsData(playerID)));
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetAllPlaceablesData(playerID)));
		// Revenge logs are asked for only since the player's last revenge login, sent to the
		// server as text through DateTimeToString.
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetRevengeOpponentBattleLogs(playerID, DateTimeToString(playerData.LastRevengeLoginUTC))));
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_IsNewRotation(playerID)));
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetTopPlayers(playerID)));
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetTopLikedCastles(playerID)));

		playerData.CalculateResourceCaps();
		Singleton<AchievementManager>.Instance.LoadTimedAchievements();
		UpdateHeroRecruitStates();
		Log.Instance.Add("GameManager: player data loaded");
	}

	/// <summary>
	/// A null request means nothing was sent. The coroutine logs a warning and returns at once, so
	/// the caller carries on as if it had been answered. Otherwise it polls isHandled at each frame
	/// end, with no timeout.
	/// </summary>
	private IEnumerator __WaitForRequest(PHPRequest pRequest)
	{
		if (pRequest == null)
		{
			Log.Instance.Add("GameManager: request not sent, not connected", Log.EntryType.Warning);
			yield break;
		}

		while (!pRequest.isHandled)
			yield return new WaitForEndOfFrame();
	}

	private void Update()
	{
		TimeManager.Update();

		// Energy ticks wait for IsPlayerDataLoaded, so they never run on the default energy and
		// tick time before the server's values arrive.
		if (playerData != null && playerData.IsPlayerDataLoaded)
			UpdateEnergy();
	}

	// Gives one energy per ENERGY_REGEN_DELAY since the last tick, catching up after an absence.
	private void UpdateEnergy()
	{
		// At or above the cap no time is banked: the tick time follows the clock, so after a spend
		// the first point takes a full ENERGY_REGEN_DELAY.
		if (playerData.PlayerEnergy >= PlayerData.MAX_ENERGY)
		{
			playerData.LastEnergyTickUTC = netSyncClock.NowTime;
			return;
		}

		bool didTick = false;
		// Catches up after an absence by giving one point per pass until the cap is reached or no
		// further tick is due.
		while (playerData.PlayerEnergy < PlayerData.MAX_ENERGY && playerData.PlayerTimeToNextEnergy <= TimeSpan.Zero)
		{
			DateTime dueTime = playerData.LastEnergyTickUTC + ENERGY_REGEN_DELAY;
			playerData.DoEnergyTick();
			// The tick time moves forward by one delay from the previous tick, not to the current
			// time, so the unused part of an interval carries over. From a tick at 10:00, two
			// points later it reads 10:20 even if the check ran at 10:25.
			playerData.LastEnergyTickUTC = dueTime;
			didTick = true;
		}

		// One EnergyUpdate per call, however many points the loop added.
		if (didTick)
			Singleton<GameEventManager>.Instance.Broadcast(GameEventType.EnergyUpdate);
	}

	public void RestartApplication(float[] pParams)
	{
		Log.Instance.Add("GameManager: restarting the application");
		GameObject restartObject = new GameObject("RestartApplication_" + GetInstanceID());
		RestartApplication restart = restartObject.AddComponent<RestartApplication>();
		// The component sets itself up and then restarts at once. pParams is not read here.
		restart.Initialze();
		restart.RestartNow();
	}

	#endregion

	#region Static helpers

	// The server's "yyyy-MM-dd HH:mm:ss" or the colon format (the server echoes some fields in the
	// format the client sent them, so both are accepted either way). Empty, "N/A" and unreadable
	// strings give DateTime.MinValue.
	public static DateTime StringToDateTime(string pDateString, bool pIsSQLFormat)
	{
		DateTime result;
		// Null, empty or "N/A" give DateTime.MinValue without parsing. A string in exactly the SQL
		// layout parses with the invariant culture. Anything else goes to the base parser, and any
		// exception from it also gives MinValue, so callers test against MinValue rather than
		// catching.
		if (string.IsNullOrEmpty(pDateString) || pDateString == "N/A")
			return DateTime.MinValue;
		if (DateTime.TryParseExact(pDateString, SQL_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
			return result;
		try { return UnityMathLib.Collection.StringToDateTime(pDateString); }
		catch (Exception) { return DateTime.MinValue; }
	}

	// A castle object's times as the server keeps them: "N/A" (never upgraded) is no time, as in the form above.
	public static new DateTime StringToDateTime(string pDateString)
	{
		// Hides the base class's one-argument parse with new and routes through the form above, so
		// "N/A" and unreadable text give MinValue here as well.
		return StringToDateTime(pDateString, false);
	}

	// The inverse of TimeSpanToString ("hh:mm:ss"); hours may pass 23 and a fourth leading part is days.
	public static TimeSpan StringToTimeSpan(string pTimeString)
	{
		if (string.IsNullOrEmpty(pTimeString))
			return TimeSpan.Zero;

		// Parts are right-aligned into days, hours, minutes, seconds. "02:30:15" has offset 1 and
		// gives 2 h 30 min 15 s; "45" has offset 3 and gives 45 s; "1:02:03:04" gives 1 day, 2 h,
		// 3 min, 4 s.
		string[] parts = pTimeString.Split(':');
		int[] values = new int[4];
		int offset = 4 - parts.Length;

		// More than four parts gives zero. The check returns before the negative offset such a
		// string produces is used as an index.
		if (parts.Length > 4)
			return TimeSpan.Zero;

		for (int i = 0; i < parts.Length; i++)
		{
			// One part that is not an integer makes the whole result zero, not a partial span.
			// NumberStyles.Integer allows a leading sign and surrounding white space.
			if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i + offset]))
				return TimeSpan.Zero;
		}

		return new TimeSpan(values[0], values[1], values[2], values[3]);
	}

	public static void SetActiveRecursively(GameObject pGO, bool pIsActive)
	{
		if (pGO == null)
			return;

		// GetComponentsInChildren<Transform>(true) includes pGO itself and inactive descendants.
		// Every object in the hierarchy, root included, therefore gets its own activeSelf set.
		foreach (Transform t_current in pGO.GetComponentsInChildren<Transform>(true))
		{
			t_current.gameObject.SetActive(pIsActive);
		}
	}

	#endregion

	#region Look-ups

	// Heroes first; MetaMapCity asks with monster ids from the level waves.
	public CharacterData GetPlayerCharacterData(int pCharID)
	{
		// The hero table is searched first and the monster table only on a miss. An id present in
		// both resolves to the hero.
		CharacterData charData = PlayerCharDataList.Find(el => el.id == pCharID);
		if (charData == null && MonsterCharDataList != null)
			charData = MonsterCharDataList.Find(el => el.id == pCharID);
		return charData;
	}

	public CharacterData GetPlayerCharacterData(ClassType pClassType)
	{
		// The first hero of that class in table order, or null if there is none.
		return PlayerCharDataList.Find(el => el.classType == pClassType);
	}

	public CharacterData GetMonsterCharacterData(int pCharID)
	{
		return Singleton<DataManager>.Instance.GetMonsterCharacterData(pCharID);
	}

	public LevelDetails GetLevelDetails(int pLevelID)
	{
		return Singleton<DataManager>.Instance._levelDetailsList.Find(el => el.levelID == pLevelID);
	}

	public LevelDetails GetFirstLevelInZone(int pZoneID)
	{
		LevelDetails firstLevel = null;
		List<LevelDetails> levels = Singleton<DataManager>.Instance._levelDetailsList;

		for (int i = 0; i < levels.Count; i++)
		{
			// Keeps the lowest levelID in the zone whatever the table's order. Returns null if the
			// zone has no level.
			if (levels[i].zoneID == pZoneID && (firstLevel == null || levels[i].levelID < firstLevel.levelID))
				firstLevel = levels[i];
		}
		return firstLevel;
	}

	public PlayerData GetPlayer(int pPlayerID)
	{
		return Singleton<DataManager>.Instance.GetPlayerData(pPlayerID);
	}

	#endregion

	#region Economy

	public void AwardSoftCash(int pAmount, bool claimable = false)
	{
		// Awards follow one pattern: raise the balance first, then let OnResourceAwarded report
		// the new balance. The amount's sign is not checked.
		playerData.SoftCash += pAmount;
		OnResourceAwarded(GameEventType.SoftCashUpdate, AchievementActionType.EarnSC, GameCenterManager.LEADERBOARD_SOFTCASH, playerData.SoftCash, pAmount, claimable);
	}

	public void AwardHardCash(int pAmount, bool claimable = false)
	{
		playerData.HardCash += pAmount;
		OnResourceAwarded(GameEventType.HardCashUpdate, AchievementActionType.EarnHC, GameCenterManager.LEADERBOARD_HARDCASH, playerData.HardCash, pAmount, claimable);
	}

	public void AwardWood(int pAmount, bool claimable = false)
	{
		playerData.Wood += pAmount;
		OnResourceAwarded(GameEventType.WoodResourceUpdate, AchievementActionType.EarnWood, GameCenterManager.LEADERBOARD_WOOD, playerData.Wood, pAmount, claimable);
	}

	public void AwardIron(int pAmount, bool claimable = false)
	{
		playerData.Iron += pAmount;
		OnResourceAwarded(GameEventType.IronResourceUpdate, AchievementActionType.EarnIron, GameCenterManager.LEADERBOARD_IRON, playerData.Iron, pAmount, claimable);
	}

	public void AwardElixir(int pAmount, bool claimable = false)
	{
		playerData.Elixir += pAmount;
		OnResourceAwarded(GameEventType.ElixirResourceUpdate, AchievementActionType.EarnElixir, GameCenterManager.LEADERBOARD_ELIXIR, playerData.Elixir, pAmount, claimable);
	}

	// Claimable awards are earned rewards (tracked, with sound and particles); the others are refunds.
	private void OnResourceAwarded(GameEventType pEventType, AchievementActionType pAction, string pLeaderboardID, int pBalance, int pAmount, bool pClaimable)
	{
		// Every award, claimable or not, is broadcast with its claimable flag and reports the new
		// balance to its leaderboard. Each award saves the player's data remotely, so awarding
		// several resources sends several saves.
		Singleton<GameEventManager>.Instance.Broadcast(pEventType, new ResourceGameEventData(pClaimable));
		Singleton<GameCenterManager>.Instance.ReportScore(pLeaderboardID, pBalance);
		if (pClaimable)
			Singleton<AchievementManager>.Instance.TrackAction(pAction, pAmount);
		playerData.SavePlayerDataRemotely();
	}

	public bool SpendSoftCash(int pAmount, bool pShowOutOfCash = true)
	{
		// On a shortfall nothing changes and false is returned; the out-of-cash window shows only
		// if pShowOutOfCash is set.
		if (!HasEnoughResource(ResourceType.Gold, pAmount))
			return OnNotEnoughResource(ResourceType.Gold, pShowOutOfCash);

		playerData.SoftCash -= pAmount;
		OnResourceSpent(ResourceType.Gold, pAmount);
		playerData.SavePlayerDataRemotely();
		return true;
	}

	// pSaveRemotely is false where a dedicated request records the purchase (the shield).
	public bool SpendHardCash(int pAmount, bool pShowOutOfCash = true, string pItemName = "", bool pSaveRemotely = true)
	{
		if (!HasEnoughResource(ResourceType.Gem, pAmount))
			return OnNotEnoughResource(ResourceType.Gem, pShowOutOfCash);

		playerData.HardCash -= pAmount;
		OnResourceSpent(ResourceType.Gem, pAmount);
		Log.Instance.Add("GameManager: spent " + pAmount + " hard cash on " + pItemName);
		if (pSaveRemotely)
			playerData.SavePlayerDataRemotely();
		return true;
	}

	public bool HasEnoughResource(ResourceType pType, int pAmount)
	{
		// Any resource type not listed counts as not enough.
		switch (pType)
		{
			case ResourceType.Gold: return playerData.SoftCash >= pAmount;
			case ResourceType.Gem: return playerData.HardCash >= pAmount;
			case ResourceType.Wood: return playerData.Wood >= pAmount;
			case ResourceType.Iron: return playerData.Iron >= pAmount;
			case ResourceType.Elixir: return playerData.Elixir >= pAmount;
			default: return false;
		}
	}

	public bool CheckIfEnoughResources(int pSoftCash, int pHardCash, int pWood, int pIron, int pElixir, bool pShowOutOfCashPopup)
	{
		// Checks go in the order gold, gem, wood, iron, elixir. Only the first shortfall is
		// reported, and an amount of zero or less is skipped, so a zero cost never blocks.
		ResourceType[] types = new ResourceType[] { ResourceType.Gold, ResourceType.Gem, ResourceType.Wood, ResourceType.Iron, ResourceType.Elixir };
		int[] amounts = new int[] { pSoftCash, pHardCash, pWood, pIron, pElixir };

		for (int i = 0; i < types.Length; i++)
		{
			if (amounts[i] > 0 && !HasEnoughResource(types[i], amounts[i]))
				return OnNotEnoughResource(types[i], pShowOutOfCashPopup);
		}
		return true;
	}

	public bool SpendResources(int pSoftCash, int pHardCash, int pWood, int pIron, int pElixir, string pItemName)
	{
		// All five balances are checked before any is deducted, so a shortfall leaves them all
		// unchanged. For example, a cost of 50 gold and 10 wood against 100 gold and 5 wood shows
		// the wood window and keeps the gold at 100.
		if (!CheckIfEnoughResources(pSoftCash, pHardCash, pWood, pIron, pElixir, true))
			return false;

		playerData.SoftCash -= pSoftCash;
		playerData.HardCash -= pHardCash;
		playerData.Wood -= pWood;
		playerData.Iron -= pIron;
		playerData.Elixir -= pElixir;

		// Only non-zero costs raise events and achievement tracking, and one remote save at the
		// end covers them all.
		if (pSoftCash > 0) OnResourceSpent(ResourceType.Gold, pSoftCash);
		if (pHardCash > 0) OnResourceSpent(ResourceType.Gem, pHardCash);
		if (pWood > 0) OnResourceSpent(ResourceType.Wood, pWood);
		if (pIron > 0) OnResourceSpent(ResourceType.Iron, pIron);
		if (pElixir > 0) OnResourceSpent(ResourceType.Elixir, pElixir);

		Log.Instance.Add("GameManager: spent resources on " + pItemName);
		playerData.SavePlayerDataRemotely();
		return true;
	}

	// Short of gems, the out-of-cash window for gems; short of other resources, the equipment can still be bought for its price in gems.
	public void SpendResourcesForEquipment(BaseEquipmentData pEquipment, System.Action pOnSuccess)
	{
		// The gem cost is checked first with its window shown. A gem shortfall stops here, before
		// the silent check of the full cost below decides between paying now and the instant-buy
		// popup.
		if (!CheckIfEnoughResources(0, pEquipment.hardCashCost, 0, 0, 0, true))
			return;
		if (CheckIfEnoughResources(pEquipment.softCashCost, pEquipment.hardCashCost, pEquipment.woodCost, pEquipment.ironCost, pEquipment.elixirCost, false))
		{
			SpendResources(pEquipment.softCashCost, pEquipment.hardCashCost, pEquipment.woodCost, pEquipment.ironCost, pEquipment.elixirCost, pEquipment.displayName);
			if (pOnSuccess != null)
				pOnSuccess();
			return;
		}

		Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_ConfirmInstantItemBuyPopup", delegate(Panel pPanel) {
			((ConfirmInstantItemBuyPopup)pPanel).Initialize(pEquipment, null, pOnSuccess, null);
		});
	}

	private bool OnNotEnoughResource(ResourceType pType, bool pShowOutOfCash)
	{
		// Always returns false, so callers can return its result directly as their own failure.
		if (pShowOutOfCash)
			Singleton<MenuManager>.Instance.DisplayOutOfCashWindow(pType, false);
		return false;
	}

	private void OnResourceSpent(ResourceType pType, int pAmount)
	{
		switch (pType)
		{
			// Called after the deduction, so the leaderboard gets the new balance. Spending is
			// always tracked for achievements, unlike non-claimable awards. Saving is left to the
			// calling method.
			case ResourceType.Gold: OnResourceSpent(GameEventType.SoftCashUpdate, AchievementActionType.SpendSC, GameCenterManager.LEADERBOARD_SOFTCASH, playerData.SoftCash, pAmount); break;
			case ResourceType.Gem: OnResourceSpent(GameEventType.HardCashUpdate, AchievementActionType.SpendHC, GameCenterManager.LEADERBOARD_HARDCASH, playerData.HardCash, pAmount); break;
			case ResourceType.Wood: OnResourceSpent(GameEventType.WoodResourceUpdate, AchievementActionType.SpendWood, GameCenterManager.LEADERBOARD_WOOD, playerData.Wood, pAmount); break;
			case ResourceType.Iron: OnResourceSpent(GameEventType.IronResourceUpdate, AchievementActionType.SpendIron, GameCenterManager.LEADERBOARD_IRON, playerData.Iron, pAmount); break;
			case ResourceType.Elixir: OnResourceSpent(GameEventType.ElixirResourceUpdate, AchievementActionType.SpendElixir, GameCenterManager.LEADERBOARD_ELIXIR, playerData.Elixir, pAmount); break;
		}
	}

	private void OnResourceSpent(GameEventType pEventType, AchievementActionType pAction, string pLeaderboardID, int pBalance, int pAmount)
	{
		Singleton<GameEventManager>.Instance.Broadcast(pEventType, new ResourceGameEventData(false));
		Singleton<GameCenterManager>.Instance.ReportScore(pLeaderboardID, pBalance);
		Singleton<AchievementManager>.Instance.TrackAction(pAction, pAmount);
	}

	public bool SpendEnergy(int pAmount)
	{
		// Too little energy opens the energy purchase window and changes nothing.
		if (playerData.PlayerEnergy < pAmount)
		{
			Singleton<MenuManager>.Instance.DisplayIAPWin_Energy();
			return false;
		}

		if (playerData.PlayerEnergy >= PlayerData.MAX_ENERGY)
			playerData.LastEnergyTickUTC = netSyncClock.NowTime;	// regeneration starts counting from this spend
		playerData.PlayerEnergy -= pAmount;
		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.EnergyUpdate);
		playerData.SavePlayerDataRemotely();
		return true;
	}

	// pSaveRemotely: both callers (energy bought or watched for) pass true.
	public void AwardEnergy(int pAmount, bool pSaveRemotely)
	{
		// Adds without clamping to MAX_ENERGY, unlike RefillEnergy below, which sets the cap
		// exactly.
		playerData.PlayerEnergy += pAmount;
		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.EnergyUpdate);
		if (pSaveRemotely)
			playerData.SavePlayerDataRemotely();
	}

	public void RefillEnergy()
	{
		playerData.PlayerEnergy = PlayerData.MAX_ENERGY;
		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.EnergyUpdate);
		playerData.SavePlayerDataRemotely();
	}

	#endregion

	#region Heroes

	// pChargeCost: pay the recruit cost here (callers that paid already pass false).
	// pUpdateStates: refresh every hero's recruit state afterwards (false where the caller continues at once).
	public bool RecruitCharacter(CharacterData pCharData, bool pChargeCost = true, bool pIsInstantDelivered = false, bool pUpdateStates = true)
	{
		if (pCharData == null)
			return false;

		if (pChargeCost)
		{
			// Heroes with a hard cash cost are paid in gems, all others in gold; the amount is
			// RecruitHeroCost either way. A failed payment returns false before the hero is added.
			bool isPaid = (pCharData.costHC > 0) ?
				SpendHardCash(pCharData.RecruitHeroCost, true, "recruit " + pCharData.displayName) :
				SpendSoftCash(pCharData.RecruitHeroCost, true);
			if (!isPaid)
				return false;
		}

		playerData.AddNewCharacter(pCharData, pIsInstantDelivered);

		// callers may pass a copy; keep the table's entry in step
		CharacterData listData = PlayerCharDataList.Find(el => el.id == pCharData.id);
		// Copies delivery state, times and equipment onto the table's entry. Screens reading
		// PlayerCharDataList then see the recruit even when a copy was passed in.
		if (listData != null && listData != pCharData)
		{
			listData.charState = pCharData.charState;
			listData.curDeliveryTime = pCharData.curDeliveryTime;
			listData.curRecoveryTime = pCharData.curRecoveryTime;
			listData.charEquips = pCharData.charEquips;
		}

		Log.Instance.Add("GameManager: recruited " + pCharData.displayName + " (" + pCharData.charState + ")");
		if (pUpdateStates)
			UpdateHeroRecruitStates();
		return true;
	}

	public void UpdateHeroRecruitStates()
	{
		DateTime now = netSyncClock.NowTime;
		List<CharacterData> heroes = PlayerCharDataList;
		if (heroes == null)
			return;

		for (int i = 0; i < heroes.Count; i++)
		{
			CharacterData hero = heroes[i];
			RecruitState oldState = hero.charState;

			// else-if allows at most one transition per hero per call. Unlocking comes from
			// PlayerLevel reaching unlockLvl; delivery and recovery finish once their times are at
			// or before the clock's now.
			if (hero.charState == RecruitState.Locked && playerData.PlayerLevel >= hero.unlockLvl)
				hero.charState = RecruitState.Unlocked;
			else if (hero.charState == RecruitState.UnDelivered && hero.curDeliveryTime <= now)
				hero.charState = RecruitState.Recruited;
			else if (hero.charState == RecruitState.Recovering && hero.curRecoveryTime <= now)
				hero.charState = RecruitState.Recruited;

			if (hero.charState != oldState)
			{
				// A hero leaving Locked is only broadcast. A finished delivery or recovery is also
				// saved remotely. Each changed hero raises its own HeroStateChanged.
				if (oldState != RecruitState.Locked)
					playerData.SaveCharacterDataRemotely(hero);
				Singleton<GameEventManager>.Instance.Broadcast(GameEventType.HeroStateChanged);
			}
		}
	}

	public void SpawnCharacterForBattle(PlayerData pOwner, CharacterData pCharData, Gameplay pGameplay, Vector3 pPosition, Quaternion pRotation, Vector3 pScale, System.Action<BaseCharacter> pOnLoaded)
	{
		StartCoroutine(__SpawnCharacter(pOwner, pCharData, pGameplay, null, pPosition, pRotation, pScale, pOnLoaded, null));
	}

	// pOnEquipsLoaded: called once the equipment is on the model.
	public void SpawnCharacterForMenu(PlayerData pOwner, CharacterData pCharData, Transform pParent, Quaternion pRotation, Vector3 pScale, System.Action<BaseCharacter> pOnLoaded, System.Action<BaseCharacter> pOnEquipsLoaded = null)
	{
		StartCoroutine(__SpawnCharacter(pOwner, pCharData, null, pParent, Vector3.zero, pRotation, pScale, pOnLoaded, pOnEquipsLoaded));
	}

	// Loads the model as CastleLoader loads its actors (asset bundle, monsters also from Resources),
	// sets it up, then equips it; pGameplay null means a menu model under pParent.
	private IEnumerator __SpawnCharacter(PlayerData pOwner, CharacterData pCharData, Gameplay pGameplay, Transform pParent, Vector3 pPosition, Quaternion pRotation, Vector3 pScale, System.Action<BaseCharacter> pOnLoaded, System.Action<BaseCharacter> pOnEquipsLoaded)
	{
		bool isForMenu = (pGameplay == null);
		GameObject modelPrefab = null;
		yield return null;	// a model arrives a frame later at the soonest, as from a bundle: LevelStartWindow.ToggleInParty seats the hero after asking

		// Monsters try Resources first. internalName "Red Wolf" looks for "Characters/Monster/Red
		// Wolf/MonsterRed Wolf", keeping its spaces. On a miss, the asset bundle path below is
		// used.
		if (pCharData.actorType == ActorType.Monster)
			modelPrefab = Resources.Load<GameObject>(@"Characters/Monster/" + pCharData.internalName + @"/Monster" + pCharData.internalName);

		if (modelPrefab == null)
		{
			// heroes as ExpansionPackManager names them, monsters as CastleLoader does
			string assetName = pCharData.classType.ToString() + pCharData.internalName.Replace(" ", string.Empty);
			string assetPath = "characters/" + pCharData.classType.ToString().ToLower() + "/";
			int assetVersion = Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(assetName);
			if (pCharData.actorType == ActorType.Monster)
			{
				// The same monster looks up its version as "Monster RedWolf" in the "Monsters"
				// group, then loads the bundle named "MonsterRedWolf".
				assetName = ActorType.Monster.ToString() + " " + pCharData.internalName.Replace(" ", string.Empty);
				assetPath = "monsters/";
				assetVersion = (int)Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion("Monsters", assetName);
				assetName = assetName.Replace(" ", string.Empty);
			}
			bool isDone = false;

			// The callback sets isDone on success and on error alike. A failed load only logs,
			// leaving modelPrefab null.
			AssetBundleManager.Instance.GetAssetBundle(assetName, assetPath, assetVersion, delegate(string pError, GameObject pLoadedObject) {
				if (pError == null)
					modelPrefab = pLoadedObject;
				else
					Log.Instance.Add("GameManager: could not load " + assetName + ": " + pError, Log.EntryType.Error);
				isDone = true;
			});

			while (!isDone)
				yield return new WaitForEndOfFrame();
		}

		// With no model, the coroutine ends without calling either callback, so a caller waiting
		// on pOnLoaded gets no reply.
		if (modelPrefab == null)
			yield break;

		GameObject model = (GameObject)Instantiate(modelPrefab);
		// A menu model is parented without keeping its world position and sits at its parent's
		// origin. A battle model is placed in world space. The scale is set as local scale in both
		// cases.
		if (isForMenu)
		{
			model.transform.SetParent(pParent, false);
			model.transform.localPosition = Vector3.zero;
			model.transform.localRotation = pRotation;
		}
		else
		{
			model.transform.position = pPosition;
			model.transform.rotation = pRotation;
		}
		model.transform.localScale = pScale;

		BaseCharacter character = (BaseCharacter)CastleLoader.SetUpActorClass(model, pCharData);
		character.Initialize(pGameplay, pCharData);

		// Only non-monsters are equipped. The last argument is true when the model belongs to the
		// local player.
		if (pCharData.actorType != ActorType.Monster)
			yield return StartCoroutine(character.__ChangeEquips(character, isForMenu, pOwner == playerData));

		// a hero is handed on wearing its equipment: the screens read its equips at once, and a battle's party hero waiting
		// its turn is deactivated there, where its equipment could no longer be put on
		if (pOnLoaded != null && character != null)
			pOnLoaded(character);
		if (pOnEquipsLoaded != null && character != null)
			pOnEquipsLoaded(character);
	}

	#endregion

	#region Battles

	public bool LoadDungeon(LevelDetails pLevelDetails, BattleLogEntry pBattleLog, bool pIsValidationRound, CastleLayout pCastleLayout)
	{
		// Refuses when the level or layout is missing or a battle is still held in
		// currentGameplay. True means only that loading has started, and a caller getting false
		// must undo its own transition.
		if (pLevelDetails == null || pCastleLayout == null || currentGameplay != null)
		{
			Log.Instance.Add("GameManager: cannot load the dungeon", Log.EntryType.Warning);
			return false;
		}

		StartCoroutine(__LoadDungeon(pLevelDetails, pBattleLog, pIsValidationRound, pCastleLayout));
		return true;
	}

	private IEnumerator __LoadDungeon(LevelDetails pLevelDetails, BattleLogEntry pBattleLog, bool pIsValidationRound, CastleLayout pCastleLayout)
	{
		Log.Instance.Add("GameManager: loading dungeon " + pLevelDetails.levelID);
		gameRoundData.curLevelDetails = pLevelDetails;

		// a screen that staged "Main" (its scene identifier: castle viewer, hero screens) left its castle there: the battle gets a fresh scene
		// (the scene holds the round's class: a validation round's is a ValidationRound)
		if (Application.loadedLevelName != "Main" || FindObjectOfType<SceneIdentifier>() != null || FindObjectOfType<Gameplay>() is ValidationRound != pIsValidationRound)
		{
			// The scene is reloaded only when the check above finds it unsuitable. The wait covers
			// Application.isLoadingLevel alone.
			Application.LoadLevel("Main");
			while (Application.isLoadingLevel)
				yield return new WaitForEndOfFrame();
		}

		// Without a Gameplay the swiper reopens and currentGameplay stays null, so another
		// LoadDungeon can pass its guard.
		Gameplay gameplay = FindObjectOfType<Gameplay>();
		if (gameplay == null)
		{
			Log.Instance.Add("GameManager: no Gameplay in the battle scene", Log.EntryType.Error);
			yield return Singleton<MenuManager>.Instance.screenSwipper.PlayOpenSequence();
			yield break;
		}

		GameplayCastleLoader castleLoader = gameplay.GetComponent<GameplayCastleLoader>();
		castleLoader.Initialize(pLevelDetails);
		castleLoader.LoadCastleLayout(pCastleLayout, pIsValidationRound);
		while (!castleLoader.IsCastleLoaded)
			yield return new WaitForEndOfFrame();

		GameRoundHUD gameRoundHUD = null;
		yield return Singleton<MenuManager>.Instance.PushToScreenWithScreenName("Panel_GameRoundHUD", false, delegate(Panel pPanel) {
			gameRoundHUD = pPanel as GameRoundHUD;
		});

		currentGameplay = gameplay;
		gameplay.Initialize(pLevelDetails, pBattleLog, gameRoundHUD, pCastleLayout, pIsValidationRound);
		gameState = GameState.RoundRunning;
		// Gameplay is initialized with the HUD first. The round starts only after every player has
		// loaded and the stage reports ready.
		while (!gameplay.AllPlayersLoaded || !gameplay.IsStageReady)	// the round starts with its heroes in
			yield return new WaitForEndOfFrame();

		gameplay.StartGameRound(true);	// Gameplay's StartGameRound is its StartGameplay
		PlayRandomBattleTrack();
		yield return Singleton<MenuManager>.Instance.screenSwipper.PlayOpenSequence();
	}

	// pIsRoundOver: called from an end-of-round window, the round has stopped already.
	public void ExitBattlefield(Panel.PanelNames pPanel, int pLevelID = 0, bool pShowNextLevel = false, bool pIsRoundOver = false)
	{
		StartCoroutine(__ExitBattlefield(pPanel, pLevelID, pShowNextLevel, pIsRoundOver));
	}

	private IEnumerator __ExitBattlefield(Panel.PanelNames pPanel, int pLevelID, bool pShowNextLevel, bool pIsRoundOver)
	{
		Log.Instance.Add("GameManager: leaving the battlefield to " + pPanel);
		gameState = GameState.ExitingLevel;
		yield return Singleton<MenuManager>.Instance.screenSwipper.PlayCloseSequence();

		if (currentGameplay != null)
		{
			if (currentGameplay.isValidationRound)
			{
				// leaving a validation round: the rooms' validation and the castle's time, which a won one sets, go to the server
				CastleLayout castle = playerData.MyCastleLayout;
				// Sends every room: the other rooms plus the heart and dock rooms, one PutRoomData
				// each, then the player's data.
				foreach (RoomLayout room in new List<RoomLayout>(castle.theOtherRooms) { castle.heartRoomLayout, castle.dockRoomLayout })
					PHPConnectManager.Instance.SendRequest_PutRoomData(room.roomData);
				playerData.SavePlayerDataRemotely();
			}
			if (!pIsRoundOver)
				currentGameplay.StopGameRound();
			currentGameplay.CleanUp();
			// Cleared after CleanUp so the next LoadDungeon passes its guard.
			currentGameplay = null;
		}
		Singleton<AudioManager>.Instance.StopAmbience();
		gameState = GameState.Menu;

		switch (pPanel)
		{
			case Panel.PanelNames.CastleBuilder:
			case Panel.PanelNames.MultiplayerMap:	// the PvP and validation rounds start from the castle builder and go back to it
				yield return Singleton<MenuManager>.Instance.DisplayCastleBuilder(false, false);
				break;
			case Panel.PanelNames.SlideShow:
				yield return Singleton<MenuManager>.Instance.PushToScreenWithScreenName("Panel_CinematicSlideshow", false, delegate(Panel pLoadedPanel) {
					SlideshowInterface cinematicInterface = (SlideshowInterface)pLoadedPanel;
					cinematicInterface.Initialize();
					cinematicInterface.LoadWinCinematic(pLevelID, pShowNextLevel);
				});
				yield break;	// the slideshow comes back here with MetaMap when it closes
			default:
				yield return Singleton<MenuManager>.Instance.DisplayCastleBuilder(false, false);
				// With pLevelID 7 and pShowNextLevel set, the next level shows only if level 8
				// exists. isLoadingNextLevel records the same answer.
				isLoadingNextLevel = pShowNextLevel = pShowNextLevel && GetLevelDetails(pLevelID + 1) != null;	// the last level has none
				yield return Singleton<MenuManager>.Instance.PushToScreenWithScreenName("Panel_MetaMap2D");
				if (pShowNextLevel)
					FindObjectOfType<MetaMap2dInterface>().DisplayNextPVELevel(pLevelID + 1);
				break;
		}

		yield return Singleton<MenuManager>.Instance.screenSwipper.PlayOpenSequence();
	}

	public void OnLevelWin(RoundOverDetails pRoundOverDetails)
	{
		int levelID = pRoundOverDetails.levelID;
		bool didUnlockNextLevel = false;
		string unlockedHeroName = string.Empty;
		gameState = GameState.LevelComplete;

		// PlayerLevel is the highest unlocked city
		if (levelID == playerData.PlayerLevel)
		{
			// Only a win of the highest unlocked level moves PlayerLevel on, pays the claimable
			// hard cash reward and reports the level. With PlayerLevel 4, winning level 4 makes it
			// 5; winning level 2 changes none of this.
			playerData.PlayerLevel = levelID + 1;
			AwardHardCash(LEVEL_UP_REWARD_HARD_CASH, true);
			Singleton<AchievementManager>.Instance.TrackAction(AchievementActionType.SPLevelUnlock);
			Singleton<GameCenterManager>.Instance.ReportScore(GameCenterManager.LEADERBOARD_LEVEL, playerData.PlayerLevel);

			// Only the first hero unlocked at the new level is named in the win window.
			List<CharacterData> unlockedHeroes = Singleton<DataManager>.Instance.GetHeroUnlocksForLevel(playerData.PlayerLevel);
			if (unlockedHeroes.Count > 0)
				unlockedHeroName = unlockedHeroes[0].displayName;
			didUnlockNextLevel = true;
		}

		CityStarLevel oldCityStarLevel = playerData.GetCityStarLevel(levelID);
		// Starts from a copy of the old flags and merges the new ones in, so stars from earlier
		// wins are kept. The old object goes to the win window for comparison.
		CityStarLevel newCityStarLevel = new CityStarLevel(oldCityStarLevel.GetBitFlags());
		newCityStarLevel.MergeStars(pRoundOverDetails.cityStarLevel);
		newCityStarLevel.unlocked = true;
		playerData.SetCityMasteryLevel(levelID, newCityStarLevel);
		// The next level's slot is opened only on a level-up, within the mastery list's length,
		// and if it is not already unlocked.
		if (didUnlockNextLevel && levelID < playerData.CityStarMasteryBitList.Length && !playerData.GetCityStarLevel(levelID + 1).unlocked)
			playerData.SetCityMasteryLevel(levelID + 1, new CityStarLevel(true, false, false, false));

		// Mastery and player data are both sent before the win window opens.
		PHPConnectManager.Instance.SendRequest_PutAllCityStarMasteryData(playerData);
		playerData.SavePlayerDataRemotely();
		Log.Instance.Add("GameManager: level " + levelID + " won, next level unlocked: " + didUnlockNextLevel);

		Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_RoundWinWindow", delegate(Panel pPanel) {
			((RoundWinWindow)pPanel).Initialize(pRoundOverDetails, oldCityStarLevel, didUnlockNextLevel, unlockedHeroName);
		});
	}

	// No formula in the code: a PvP attack costs 100 gold per castle heart level of the attacker.
	public int GetBattleCost()
	{
		// Heart level 0 or 1 costs 100; heart level 3 costs 300.
		return 100 * Mathf.Max(1, playerData.CastleHeartLevel);
	}

	// No formula in the code: a win earns 10 points, plus 2 per castle heart level the defender is
	// above the attacker (at least 1); a loss costs 5. Pure, so it serves as a preview mid-battle.
	public int CalculatePVPAttackerRankPointAdjustment(bool pRoundWon)
	{
		if (!pRoundWon)
			return -5;

		int levelDifference = 0;
		if (currentGameplay != null && currentGameplay.GameRoundBattleLog != null)
		{
			PlayerData defender = GetPlayer(currentGameplay.GameRoundBattleLog.defenderID);
			if (defender != null)
				levelDifference = defender.CastleHeartLevel - playerData.CastleHeartLevel;
		}
		// Defender heart 5 against attacker 3 gives 10 + 4 = 14. Defender 1 against attacker 8
		// gives 10 - 14 = -4, raised to the floor of 1. Without a battle log the difference stays
		// 0, giving 10.
		return Mathf.Max(1, 10 + 2 * levelDifference);
	}

	public void GetRandomPlayerForMultiplayer(System.Action<PlayerData> pCallback)
	{
		StartCoroutine(__GetRandomPlayerForMultiplayer(pCallback));
	}

	private IEnumerator __GetRandomPlayerForMultiplayer(System.Action<PlayerData> pCallback)
	{
		PHPConnectManager phpConnectManager = PHPConnectManager.Instance;
		yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetNextMatchingOpponentData(playerData)));

		// PutMatchingOpponentData inserts a new match at the front but refreshes a known one in place: the match is the one loaded last
		PlayerData opponent = null;
		// The opponent is the player with the latest _lastTimeLoaded, searched only when the
		// request matched anyone.
		if (Singleton<DataManager>.Instance.numMatchedOpponents > 0)
			foreach (PlayerData other in OtherPlayerData)
				if (opponent == null || other._lastTimeLoaded > opponent._lastTimeLoaded)
					opponent = other;

		if (opponent != null)
		{
			// The loaded flags are cleared before both castle requests go out, so the layout shown
			// is the one just fetched, not one kept from an earlier match.
			opponent.IsRoomsDataLoaded = false;
			opponent.IsPlaceableDataLoaded = false;
			yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetAllRoomsData(opponent.PlayerID)));
			yield return StartCoroutine(__WaitForRequest(phpConnectManager.SendRequest_GetAllPlaceablesData(opponent.PlayerID)));
			Log.Instance.Add("GameManager: opponent " + opponent.PlayerName + " found");
		}
		else
		{
			Log.Instance.Add("GameManager: no opponent found");
		}

		// The callback runs in every case, with null when no opponent was found.
		if (pCallback != null)
			pCallback(opponent);
	}

	public void PlayRandomBattleTrack()
	{
		if (battleTracks == null || battleTracks.Length == 0)
			return;

		AudioManager audioManager = Singleton<AudioManager>.Instance;
		audioManager.SetAmbienceSourceClip(battleTracks[UnityEngine.Random.Range(0, battleTracks.Length)], true);
		audioManager.PlayAmbience();
	}

	#endregion

	#region Daily login bonus, rating

	public bool UnawardedDailyLoginBonus()
	{
		// Compares calendar dates, not 24-hour spans: a bonus late in the evening and a check just
		// after midnight count as different days.
		return playerData.LastLoginBonusUTC.Date < netSyncClock.NowTime.Date;
	}

	// The bonus window awards the cash itself.
	public void DailyLoginBonusCheck()
	{
		if (!UnawardedDailyLoginBonus())
			return;

		int daysSinceBonus = (netSyncClock.NowTime.Date - playerData.LastLoginBonusUTC.Date).Days;
		// Yesterday's bonus extends the streak, and a gap of more days restarts it at 1. The rank
		// is capped at the array length: with the defaults, rank 3 becomes 4, and any streak past
		// day 5 stays at 5 and pays the day-5 entry.
		int loginRank = (daysSinceBonus == 1) ? playerData.LoginBonusRank + 1 : 1;
		loginRank = Mathf.Min(loginRank, dailyBonusCashValues.Length);

		playerData.LoginBonusRank = loginRank;
		// Rank and time are stored before the window opens, so closing it without claiming does
		// not offer the bonus again that day.
		playerData.SetLoginBonusTimeAsNow();
		Log.Instance.Add("GameManager: daily login bonus, day " + loginRank);

		Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_DailyBonusWindow", delegate(Panel pPanel) {
			((DailyBonusInterface)pPanel).Initialize(loginRank, dailyBonusCashTypes[loginRank - 1], dailyBonusCashValues[loginRank - 1], dailyBonusCashTypes, dailyBonusCashValues);
		});
	}

	public void CheckAndPromptUserForRating(int pLevel)
	{
		// Prompts once per threshold, and only after the player has reached it. With pLevel 10,
		// PlayerLevel 12 and a last prompt of 5, the prompt shows and 10 is recorded; a later call
		// with 10 does nothing.
		if (playerData.PlayerLevel < pLevel || playerData.GetLastLevelRatePrompt() >= pLevel)
			return;

		playerData.SetLastLevelRatePrompt(pLevel);
		Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_ConfirmWindow", delegate(Panel pPanel) {
			UIConfirmWindowControl confirmWindow = (UIConfirmWindowControl)pPanel;
			confirmWindow.SetTitleText("Enjoying the game?");
			confirmWindow.SetMessageText("Please take a moment to rate us.");
			// Only the confirm callback is set, and it opens ratingURL. The other three are null.
			confirmWindow.SetCallbackFunctions(delegate(object pData) { Application.OpenURL(ratingURL); }, null, null, null);
		});
	}

	#endregion
}

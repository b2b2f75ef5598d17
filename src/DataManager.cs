/*
 * Holds every static game-data table in one singleton and answers lookups over them. __Initialize
 * fills the tables in a fixed order: it connects to the server, waits for the CSVs to sync, loads
 * badges from a server request, then reads the CSV tables and stamps each hero with its saved
 * timers. The lookup methods scan these lists linearly with Find, so each one returns the first
 * match, or null when nothing matches. Equipment, defenses, rev-gens and castle hearts hold one
 * row per upgrade level and are keyed by id plus upgradeLvl. Player lookups search the local
 * player first and then the cached opponent lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class DataManager : Singleton<DataManager>
{
	/// <summary>
	/// Joined with dots and written to the log when initialization starts.
	/// </summary>
	public static readonly string[] BUILD_VERSION = new string[] {"5","1","2"};
	
	public DataManager() { }
	
	/// <summary>
	/// The only table created with a value; __Initialize overwrites it with the loaded
	/// announcement.
	/// </summary>
	public AnnouncementData _curAnnouncement = new AnnouncementData();
	
	/// <summary>
	/// These lists stay null until __Initialize assigns them, so calling a lookup before
	/// initialization finishes throws a NullReferenceException.
	/// </summary>
	public List<CharacterData> _playerCharDataList;
	public List<CharacterData> _monsterCharDataList;
	
	public List<ActorData> _castleHeartDataList;
	public List<ActorData> _defensesDataList;
	public List<ActorData> _trapsDataList;
	public List<RevGenData> _revGensDataList;
	public List<ActorData> _roomsDataList;
	public List<ActorData> _decorDataList;
	public List<LevelDetails> _levelDetailsList;
	public List<ZoneDetails> _zoneDetailsList;
	public List<AchievementData> _achievementsList;
		
	public string[] _loadingPlayTips;
	
	//battle log contents
	public List<BattleLogEntry> _battleLogList;
	/// <summary>
	/// Entries are removed by attacker or by entry id through the RemoveFromRevengeLogList methods,
	/// and HasNewReventBattleLogs reads their isNew flag.
	/// </summary>
	public List<BattleLogEntry> _revengeLogList;
	
	//other castle details contents
	public List<PlayerData> _otherPlayers;
	public List<PlayerData> _revengePlayers;
	public List<PlayerData> _topRankedPlayersOverall;
	public List<PlayerData> _topRankedPlayersCurrentBadge;
	public List<PlayerData> _topLikedPlayers;
	
	public List<WeaponData> _weaponDataList;
	public List<ArmourData> _headArmourList;
	public List<ArmourData> _topsArmourList;
	public List<ArmourData> _bottomsArmourList;
	public List<PetData> _petsDataList;
	
	public List<SkillData> _skillsDataList;
	public List<SkinData> _skinsDataList;
	
	public List<BadgeData> _badgeDataList;
	
	public List<SlotData> _slotDataList;
	
	public List<ShieldData> _shieldList;
	
 	public int numMatchedOpponents = 0;
	/// <summary>
	/// These start at DateTime.MinValue, which compares earlier than any real timestamp, so a list
	/// counts as never refreshed until one is written here.
	/// </summary>
	public DateTime LastTopRankedPlayersOverallUpdate = DateTime.MinValue;
	public DateTime LastTopRankedPlayersCurrentBadgeUpdate = DateTime.MinValue;
	public DateTime LastRevengePlayersUpdated = DateTime.MinValue;
	public DateTime LastTopLikedPlayersUpdate = DateTime.MinValue;
	
	public List<CharacterData> HeroDataList { 
		get { return _playerCharDataList; } 
		set { _playerCharDataList = value; } 
	}
	
	public List<PlayerData> OtherPlayers { 
		get { return _otherPlayers; } 
		set { _otherPlayers = value; } 
	}
	
	public List<PlayerData> RevengePlayers { 
		get { return _revengePlayers; } 
		set { _revengePlayers = value; } 
	}
	
	public List<PlayerData> TopRankedPlayersOverall { 
		get { return _topRankedPlayersOverall; } 
		set { _topRankedPlayersOverall = value; } 
	}
	
	public List<PlayerData> TopRankedPlayersCurrentBadge { 
		get { return _topRankedPlayersCurrentBadge; } 
		set { _topRankedPlayersCurrentBadge = value; } 
	}
	
	public BadgeData CurrentLeaderboardBadge { get; set; }
	
	public List<PlayerData> TopLikedPlayers { 
		get { return _topLikedPlayers; } 
		set { _topLikedPlayers = value; } 
	}
	
	public List<BadgeData> BadgeList { 
		get { return _badgeDataList; }
	}
	
	public List<BattleLogEntry> RevengeLogList {
		get {
			return _revengeLogList;
		}
	}
	
	public AnnouncementData CurrentAnnouncement
	{
		get {
			return _curAnnouncement;
		}
	}
	
	/// <summary>
	/// RemoveAll drops every revenge entry from that attacker, not just the first one.
	/// </summary>
	public void RemoveFromRevengeLogListByAttackerID(int pAttackerID)
	{
		_revengeLogList.RemoveAll(x => x.attackerID == pAttackerID);
	}
	
	public void RemoveFromRevengeLogListByLogID(int pLogID)
	{
		_revengeLogList.RemoveAll(x => x.entryID == pLogID);
	}
	
	/// <summary>
	/// True as soon as any revenge entry still has isNew set; false on an empty list.
	/// </summary>
	public bool HasNewReventBattleLogs() {
		return _revengeLogList.Exists(x => x.isNew);
	}
	
	public PlayerData GetOtherPlayerData(int pPlayerID) 
	{	
		return _otherPlayers.Find(el => el.PlayerID == pPlayerID);
	}
	
	public PlayerData GetTopPlayerDataOverall(int pPlayerID) 
	{	
		return _topRankedPlayersOverall.Find(el => el.PlayerID == pPlayerID);
	}
	
	public PlayerData GetTopPlayerDataCurrentBadge(int pPlayerID) 
	{	
		return _topRankedPlayersCurrentBadge.Find(playerData => playerData.PlayerID == pPlayerID);
	}
	
	public PlayerData GetTopLikedPlayerData(int pPlayerID)
	{	
		return _topLikedPlayers.Find(x => x.PlayerID == pPlayerID);
	}

	public PlayerData GetRevengePlayerData(int pPlayerID) 
	{	
		return _revengePlayers.Find(x => x.PlayerID == pPlayerID);
	}
	
	/// <summary>
	/// Checks the local player first, then the opponent, overall-rank, badge-rank, most-liked and
	/// revenge lists in that order, and returns the first hit. A player cached in several lists
	/// therefore comes back as the copy from the earliest list.
	/// </summary>
	public PlayerData GetPlayerData(int pPlayerID)
	{
		//If Im looking for my own player data
		if(Singleton<GameManager>.Instance.playerData.PlayerID == pPlayerID)
			return Singleton<GameManager>.Instance.playerData;
		
		PlayerData list = Singleton<DataManager>.Instance.GetOtherPlayerData(pPlayerID);
		if(list != null)
			return list;
		
		list = Singleton<DataManager>.Instance.GetTopPlayerDataOverall(pPlayerID);
		if(list != null)
			return list;
		
		list = Singleton<DataManager>.Instance.GetTopPlayerDataCurrentBadge(pPlayerID);
		if(list != null)
			return list;
		
		list = Singleton<DataManager>.Instance.GetTopLikedPlayerData(pPlayerID);
		if(list != null)
			return list;
		
		list = Singleton<DataManager>.Instance.GetRevengePlayerData(pPlayerID);
		if(list != null)
			return list;
		
		return null;
	}
	
	/// <summary>
	/// Passes the upgrade level through unchanged to the typed getter; an equipment type with no
	/// matching case gets null.
	/// </summary>
	public BaseEquipmentData GetEquipmentData(EquipableItemType pEquipType, int pEquipmentID, int pUpgradeLevel = 1) {
		switch(pEquipType) {
			case EquipableItemType.Bottom: 	return GetBottomArmourData(pEquipmentID, pUpgradeLevel);
			case EquipableItemType.Head: 	return GetHeadArmourData(pEquipmentID, pUpgradeLevel);
			case EquipableItemType.Pet: 	return GetPetData(pEquipmentID, pUpgradeLevel);
			case EquipableItemType.Top: 	return GetTopArmourData(pEquipmentID, pUpgradeLevel);
			case EquipableItemType.Weapon: 	return GetWeaponData(pEquipmentID, pUpgradeLevel);
			
			//Invalid need to default to something 
			default: return null;
		}
	}
	
	/// <summary>
	/// Climbs upgrade levels from the given entry until a lookup misses, then returns the last
	/// entry found. Example: with rows for id 7 at levels 2 and 3 but not 4, input level 2 leads to
	/// level 3, the lookup for 4 gives null, and the level-3 row is returned. A null input returns
	/// null.
	/// </summary>
	public BaseEquipmentData GetMaxedEquipmentData(BaseEquipmentData pEquipmentData) {
		BaseEquipmentData maxEquipmentData = pEquipmentData;
		// Ends only when a row for the next level is missing, so the table's upgrade levels for an
		// id must form a continuous run.
		while(pEquipmentData != null) {
			maxEquipmentData = pEquipmentData;
			pEquipmentData = GetEquipmentData(pEquipmentData.equipType, pEquipmentData.id, pEquipmentData.upgradeLvl + 1); 
		}
		
		return maxEquipmentData;
	}
	
	/// <summary>
	/// Both id and upgradeLvl must match; calling without a level gives the level-1 row, and the
	/// same rule holds for the armour and pet getters below.
	/// </summary>
	public WeaponData GetWeaponData(int pEquipmentID, int pUpgradeLevel = 1)
	{
		return _weaponDataList.Find(element => element.id == pEquipmentID && element.upgradeLvl == pUpgradeLevel);
	}
	
	public ArmourData GetHeadArmourData(int pEquipmentID, int pUpgradeLevel = 1)
	{
		return _headArmourList.Find(element => element.id == pEquipmentID && element.upgradeLvl == pUpgradeLevel);
	}

	public ArmourData GetTopArmourData(int pEquipmentID, int pUpgradeLevel = 1)
	{
		return _topsArmourList.Find(element => element.id == pEquipmentID && element.upgradeLvl == pUpgradeLevel);
	}
	
	public ArmourData GetBottomArmourData(int pEquipmentID, int pUpgradeLevel = 1)
	{
		return _bottomsArmourList.Find(element => element.id == pEquipmentID && element.upgradeLvl == pUpgradeLevel);
	}
	
	public PetData GetPetData(int pEquipmentID, int pUpgradeLevel = 1)
	{
		return _petsDataList.Find(element => element.id == pEquipmentID && element.upgradeLvl == pUpgradeLevel);
	}
	
	public CharacterData GetPlayerCharacterData(int pCharID)
	{
		return _playerCharDataList.Find(element => element.id == pCharID);
	}
	
	public CharacterData GetPlayerCharacterData(HeroType pChar)
	{
		// The spaces are removed from internalName before it is compared to the enum member's
		// name, so an internal name "A B" matches a member named AB.
		return _playerCharDataList.Find(element => element.internalName.Replace(" ","") == pChar.ToString());
	}
	
	/// <summary>
	/// Builds a new list of the non-null, non-hidden heroes and sorts it by unlockLvl, lowest
	/// first.
	/// </summary>
	public List<CharacterData> GetCharacterListSortedForReel()
	{
		List<CharacterData> charList = new List<CharacterData>();
		
		for(int i = 0; i < _playerCharDataList.Count; ++i) {
			CharacterData charData = _playerCharDataList[i];
			
			//don't include hidden chars: used for bosses
			if(charData != null && !charData.isHidden)
				charList.Add(charData);
		}
		
		// List.Sort is not stable, so heroes that share an unlockLvl can come out in any order
		// among themselves.
		charList.Sort((p1, p2) => p1.unlockLvl.CompareTo(p2.unlockLvl));
		
		return charList;
	}
	
	public CharacterData GetMonsterCharacterData(int pCharID)
	{
		return _monsterCharDataList.Find(element => element.id == pCharID);
	}
	
	public CharacterData GetMonsterCharacterData(MonsterType pChar)
	{
		return _monsterCharDataList.Find(element => element.internalName.Replace(" ","") == pChar.ToString());
	}
	
	/// <summary>
	/// Shorthand for the level-1 row; GetRevGenData(int) below works the same way.
	/// </summary>
	public ActorData GetDefenseData(int pID) 
	{ 
		return GetDefenseData(pID, 1);
	}
	
	public ActorData GetDefenseData(int pID, int pUpgradeLevel) 
	{ 
		return _defensesDataList.Find(el => el.id == pID && el.upgradeLvl == pUpgradeLevel); 
	}
	
	public RevGenData GetRevGenData(int pID) 
	{ 
		return GetRevGenData(pID, 1);
	}
	
	public RevGenData GetRevGenData(int pID, int pUpgradeLevel) 
	{ 
		return _revGensDataList.Find(el => el.id == pID && el.upgradeLvl == pUpgradeLevel); 
	}
	
	/// <summary>
	/// Traps, rooms and decor are matched on id alone, so if an id has several rows the first one
	/// wins.
	/// </summary>
	public ActorData GetTrapData(int pID) 
	{ 
		return _trapsDataList.Find(el => el.id == pID);
	}
	
	public ActorData GetRoomData(int pID) 
	{	
		return _roomsDataList.Find(el => el.id == pID);
	}
	/// <summary>
	/// Exact, case-sensitive match on internalName.
	/// </summary>
	public ActorData GetRoomData(string pRoomName) 
	{ 
		return _roomsDataList.Find(el => el.internalName == pRoomName);
	}
	
	public ActorData GetDecorData(int pID)
	{ 
		return _decorDataList.Find(el => el.id == pID);
	}
	
	public AchievementData GetAchievementData(int pID)
	{
		return _achievementsList.Find(el => el.id == pID);
	}
	
	/// <summary>
	/// Returns 0 when no room has that name.
	/// </summary>
	public int GetRoomLayoutDataID(string pRoomName) 
	{
		int roomLayoutID = 0;
		ActorData roomData = _roomsDataList.Find(el => el.internalName == pRoomName);
		if(roomData != null)
			roomLayoutID = roomData.id;
				
		return roomLayoutID;
	}
	
	/// <summary>
	/// Returns an empty string when no room has that id.
	/// </summary>
	public string GetRoomName(int pRoomID) 
	{
		string roomName = string.Empty;
		ActorData roomData = _roomsDataList.Find(el => el.id == pRoomID);
		if(roomData != null)
			roomName = roomData.internalName;
				
		return roomName;
	}
	
	/// <summary>
	/// Castle hearts are keyed only by upgrade level, so this returns the first heart row at that
	/// level.
	/// </summary>
	public ActorData GetCastleHeartData(int pUpgradeLevel) 
	{ 
		return _castleHeartDataList.Find(el => el.upgradeLvl == pUpgradeLevel);
	}
	
	public SkillData GetSkillData(string pFileName)
	{	
		return _skillsDataList.Find(el => el.fileName == pFileName);
	}
	
	public SkinData GetSkinData(string pDisplayName)
	{	
		return _skinsDataList.Find(el => el.displayName == pDisplayName);
	}
	
	public SkinData GetSkinData(int pId)
	{	
		return _skinsDataList.Find(el => el.id == pId);
	}

	/// <summary>
	/// Chooses the table by objectType. Only castle hearts, defenses and rev-gens use the
	/// placeable's upgradeLvl; the other types are looked up by objectID alone.
	/// </summary>
	public ActorData GetActorDataFromPlaceableData(PlaceableData pPlaceableData) {
		switch(pPlaceableData.objectType) {
			case ActorType.CastleHeart: 	return GetCastleHeartData(pPlaceableData.upgradeLvl);
			case ActorType.Decor: 			return GetDecorData(pPlaceableData.objectID);
			case ActorType.Defense: 		return GetDefenseData(pPlaceableData.objectID, pPlaceableData.upgradeLvl);
			case ActorType.Monster: 		return GetMonsterCharacterData(pPlaceableData.objectID);
			case ActorType.RevGen: 			return GetRevGenData(pPlaceableData.objectID, pPlaceableData.upgradeLvl);
			case ActorType.Room: 			return GetRoomData(pPlaceableData.objectID);
			case ActorType.Trap: 			return GetTrapData(pPlaceableData.objectID);
			case ActorType.Hero: 			return GetPlayerCharacterData(pPlaceableData.objectID);
			
			// Invalid need to default to something 
			default: return null;
		}
	}
	
	/// <summary>
	/// Looks up the row one level above the current one for castle hearts, defenses and rev-gens,
	/// and gives null when that row is missing. The other types have no levels here and return the
	/// same data as GetActorDataFromPlaceableData.
	/// </summary>
	public ActorData GetActorDataFromNextUpgradedPlaceableData(PlaceableData pPlaceableData) {
		switch(pPlaceableData.objectType) {
			case ActorType.CastleHeart: 	return GetCastleHeartData(pPlaceableData.upgradeLvl + 1);
			case ActorType.Decor: 			return GetDecorData(pPlaceableData.objectID);
			case ActorType.Defense: 		return GetDefenseData(pPlaceableData.objectID, pPlaceableData.upgradeLvl + 1);
			case ActorType.Monster: 		return GetMonsterCharacterData(pPlaceableData.objectID);
			case ActorType.RevGen: 			return GetRevGenData(pPlaceableData.objectID, pPlaceableData.upgradeLvl + 1);
			case ActorType.Room: 			return GetRoomData(pPlaceableData.objectID);
			case ActorType.Trap: 			return GetTrapData(pPlaceableData.objectID);
			case ActorType.Hero: 			return GetPlayerCharacterData(pPlaceableData.objectID);
			
			// Invalid need to default to something 
			default: return null;
		}
	}
	
	/// <summary>
	/// Assigns the singleton's backing field to this component so that Instance resolves to it.
	/// </summary>
	public void Awake()
	{
		_instance = this;
	}
	
	/// <summary>
	/// Returns the started coroutine so a caller can yield on it and resume only after every table
	/// has been loaded.
	/// </summary>
	public Coroutine Initialize() {
		return StartCoroutine(__Initialize());
	}
	
	/// <summary>
	/// The order matters: the CSV tables are read only after the connection is up and
	/// NetworkUpdateManager reports the CSVs as current, so they load the synced data.
	/// </summary>
	private IEnumerator __Initialize() {
		Log.Instance.Add("Build Version: " + string.Join(".", BUILD_VERSION));
		
		PHPConnectManager.Instance.Initialize();
		PHPConnectManager.Instance.Connect();
		
		// Polls once per frame until the connection manager reports that it has initialized.
		while (!PHPConnectManager.Instance.IsInited)
			yield return new WaitForEndOfFrame();
		
		GameTitleInterface gtInterface = GameObject.FindObjectOfType<GameTitleInterface>();
		
		// Wait for CSVs to sync before continuing
		while (!Singleton<NetworkUpdateManager>.Instance.isCSVsUpToDate) { 
			yield return new WaitForEndOfFrame();
		}
		
		//Request Server for badge data
		PHPRequest badgeRequest = PHPConnectManager.Instance.SendRequest_LoadBadgeData(DeserializeBadgeData);
		while (!badgeRequest.isHandled)
			yield return new WaitForEndOfFrame();
		
		_loadingPlayTips = CSVLoader.LoadAllLoadingTips();
		_playerCharDataList = CSVLoader.LoadPlayerCharacterData();
		_monsterCharDataList = CSVLoader.LoadMonsterCharacterData();
		_levelDetailsList = CSVLoader.LoadAllLevelDetails();
		_zoneDetailsList = CSVLoader.LoadAllZoneDetails();
		_achievementsList = CSVLoader.LoadAllAchievementData();
		_shieldList = CSVLoader.LoadShieldData();
		
		_decorDataList = CSVLoader.LoadAllDecorData();
		_headArmourList = CSVLoader.LoadArmourData(ArmourType.Head);
		_topsArmourList = CSVLoader.LoadArmourData(ArmourType.Top);
		_bottomsArmourList = CSVLoader.LoadArmourData(ArmourType.Bottom);
		_weaponDataList = CSVLoader.LoadWeaponData();
		_petsDataList = CSVLoader.LoadAllPetData();
		
		
		// The blueprints are loaded only when a CraftingManager exists; otherwise that step is
		// skipped.
		if (CraftingManager.Instance != null)
			CraftingManager.Instance.weaponBlueprints = CSVLoader.LoadBlueprintData();
		
		_castleHeartDataList = CSVLoader.LoadAllCastleHeartData();
		_roomsDataList = CSVLoader.LoadAllRoomsData();
		_defensesDataList = CSVLoader.LoadAllDefensesData();
		_revGensDataList = CSVLoader.LoadAllRevGensData();
		
		// These sorts use each element type's own comparison.
		_castleHeartDataList.Sort();
		_roomsDataList.Sort();
		_defensesDataList.Sort();
		_revGensDataList.Sort();
		_monsterCharDataList.Sort();
		
		// This step needs GameManager.playerData to be set already and _playerCharDataList to be
		// loaded. It turns each hero's saved delivery, recovery and last-play time strings into
		// DateTime values.
		PlayerData playerData = Singleton<GameManager>.Instance.playerData;
		for(int i = 0; i < _playerCharDataList.Count; i ++)
		{
			_playerCharDataList[i].curDeliveryTime 	= GameManager.StringToDateTime(playerData.LoadCharDeliveryTime(_playerCharDataList[i].id), false);
			_playerCharDataList[i].curRecoveryTime 	= GameManager.StringToDateTime(playerData.LoadCharRecoveryTime(_playerCharDataList[i].id), false);
			_playerCharDataList[i].curLastPlayTime 	= GameManager.StringToDateTime(playerData.LoadCharLastPlayTime(_playerCharDataList[i].id), false);
		}
		
		_skillsDataList = CSVLoader.LoadAllSkillsData();
		_skinsDataList = CSVLoader.LoadAllSkinsData();
		
		_slotDataList = CSVLoader.LoadAllSlotsData();
		
		_curAnnouncement = CSVLoader.LoadAnnouncements();
		
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Expects a JSON array of objects whose numeric fields arrive as strings. For example,
	/// {"id":"3","min_score":"100","max_score":"199"} becomes id 3, minScore 100, maxScore 199. A
	/// value that is not a number makes int.Parse throw. Every call replaces the whole list.
	/// </summary>
	private void DeserializeBadgeData(string pBadgeJSON)
	{
		List<object> badgeList = Json.Deserialize(pBadgeJSON) as List<object>;
		
		_badgeDataList = new List<BadgeData>();
		
		badgeList.ForEach(data => {
			Dictionary<string, object> dict = data as Dictionary<string, object>;
			
			_badgeDataList.Add(new BadgeData() 
			{ 
				id = int.Parse(dict["id"] as string),
				spriteName = dict["sprite_name"] as string,
				displayName = dict["display_name"] as string,
				minScore = int.Parse(dict["min_score"] as string),
				maxScore = int.Parse(dict["max_score"] as string)
			});
		});
		
		// Orders the badges with BadgeData's own CompareTo.
		_badgeDataList.Sort((x,y) => x.CompareTo(y));
	}

	/// <summary>
	/// Reads the skill CSV again and replaces the list, so any reference held to the old list stops
	/// seeing updates.
	/// </summary>
	public void ReloadSkillData()
	{
		_skillsDataList = CSVLoader.LoadAllSkillsData();
	}
	
	/// <summary>
	/// Collects only the upgrade-level-1 row of each item whose unlockLvl equals level, so every
	/// item appears at most once. The result lists weapons first, then pets, head, tops and
	/// bottoms.
	/// </summary>
	public List<BaseEquipmentData> GetEquipmentUnlocksForLevel(int level) {
		List<BaseEquipmentData> eqUpgrades = new List<BaseEquipmentData>();
		
		//weapons
		List<BaseEquipmentData> eqData = Singleton<DataManager>.Instance._weaponDataList.ConvertAll(x => (BaseEquipmentData)x);
		for (int i = 0; i < eqData.Count; i++)
		{
			// An item whose level-1 row has a different unlockLvl is never listed, even if one of
			// its higher rows matches.
			if (eqData[i].unlockLvl == level && eqData[i].upgradeLvl == 1)
				eqUpgrades.Add(eqData[i]);
		}
		
		//pets
		eqData = Singleton<DataManager>.Instance._petsDataList.ConvertAll(x => (BaseEquipmentData)x);
		for (int i = 0; i < eqData.Count; i++) {
			if (eqData[i].unlockLvl == level && eqData[i].upgradeLvl == 1)
				eqUpgrades.Add(eqData[i]);
		}
		
		//head
		eqData = Singleton<DataManager>.Instance._headArmourList.ConvertAll(x => (BaseEquipmentData)x);
		for (int i = 0; i < eqData.Count; i++) {
			if (eqData[i].unlockLvl == level && eqData[i].upgradeLvl == 1)
				eqUpgrades.Add(eqData[i]);
		}
		
		//tops
		eqData = Singleton<DataManager>.Instance._topsArmourList.ConvertAll(x => (BaseEquipmentData)x);
		for (int i = 0; i < eqData.Count; i++) {
			if (eqData[i].unlockLvl == level && eqData[i].upgradeLvl == 1)
				eqUpgrades.Add(eqData[i]);
		}
		
		//bottoms
		eqData = Singleton<DataManager>.Instance._bottomsArmourList.ConvertAll(x => (BaseEquipmentData)x);
		for (int i = 0; i < eqData.Count; i++) {
			if (eqData[i].unlockLvl == level && eqData[i].upgradeLvl == 1)
				eqUpgrades.Add(eqData[i]);
		}
		
		return eqUpgrades;
	}
	
	/// <summary>
	/// Hidden heroes are left out, as in the reel list; the result keeps the table's order.
	/// </summary>
	public List<CharacterData> GetHeroUnlocksForLevel(int level) {
        List<CharacterData> unlockCharacters = new List<CharacterData>();

        List<CharacterData> heroData = Singleton<DataManager>.Instance._playerCharDataList;
        for (int i = 0; i < heroData.Count; i++) {
            if (heroData[i].unlockLvl == level && !heroData[i].isHidden)
                unlockCharacters.Add(heroData[i]);
        }

        return unlockCharacters;
    }
}

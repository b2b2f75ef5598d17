using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The castle and PvP jobs (J10-J16, J32) through the game's own classes: the game started from the Root scene against the
// server stand-in started in-process, its player named in the username window; the other players are made on the server.
public class PvpJobTests : GameTest
{
	private readonly GameManager _game;
	private readonly DataManager _data;
	private readonly PHPConnectManager _php;
	private readonly PlayerData _me;

	public PvpJobTests()
	{
		_game = StartGame("Me");
		_data = Singleton<DataManager>.Instance;
		_php = PHPConnectManager.Instance;
		_me = _game.playerData;
	}

	private static IEnumerator Wait(Coroutine pCoroutine, Action pDone)
	{
		yield return pCoroutine;
		pDone();
	}

	private void Send(PHPRequest pRequest)
	{
		Assert.NotNull(pRequest);
		Run(() => pRequest.isHandled);
	}

	// Lets the requests already queued reach the server (PHPHandler sends them in order).
	private void Flush()
	{
		Send(_php.SendRequest_GetUTCNow());
	}

	// Another player on the server, made through the game's own requests (they answer into the game's player, swapped back after).
	private PlayerData NewPlayer(string pName, bool pIsValidated = true)
	{
		PlayerData player = new PlayerData();
		player.PlayerName = pName;
		player.PlayerPassword = "password";
		_game.playerData = player;
		Send(_php.SendRequest_NewUserCreation(player));
		player.validateInvalidateCastle(pIsValidated);
		Flush();
		_game.playerData = _me;
		return player;
	}

	// Makes pPlayer the game's player and reloads what the server keeps of it, as the start-up does.
	private void Reload(PlayerData pPlayer)
	{
		_game.playerData = pPlayer;
		Send(_php.SendRequest_GetAllUserData(pPlayer.PlayerID));
		Send(_php.SendRequest_GetUserOwnedItemData(pPlayer.PlayerID));
		pPlayer.MyCastleLayout.theOtherRooms.Clear();
		Send(_php.SendRequest_GetAllRoomsData(pPlayer.PlayerID));
		Send(_php.SendRequest_GetAllPlaceablesData(pPlayer.PlayerID));
	}

	// The opponent the battle button's search finds for pAttacker.
	private PlayerData FindOpponent(PlayerData pAttacker)
	{
		_game.playerData = pAttacker;
		bool found = false;
		PlayerData opponent = null;
		_game.GetRandomPlayerForMultiplayer(p => { opponent = p; found = true; });
		Run(() => found);
		_game.playerData = _me;
		return opponent;
	}

	private static PlaceableData NewDefense(PlayerData pOwner, RoomLayout pRoom, int pTile)
	{
		PlaceableData placeable = new PlaceableData();
		placeable.playerID = pOwner.PlayerID;
		placeable.playerRoomID = pRoom.roomData.playerRoomID;
		placeable.objectType = ActorType.Defense;
		placeable.objectID = 1;
		placeable.upgradeLvl = 1;
		placeable.currentTileID = pTile;
		pRoom.roomObjects.Add(placeable);
		return placeable;
	}

	// A window as its prefab holds it: its text, image and button references filled with blank ones.
	private static T Wire<T>(T pWindow) where T : Component
	{
		foreach (System.Reflection.FieldInfo field in typeof(T).GetFields())
			if (field.GetValue(pWindow) == null && (field.FieldType == typeof(TMPro.TextMeshProUGUI) || field.FieldType == typeof(Button) || field.FieldType == typeof(Image)))
				field.SetValue(pWindow, new GameObject(field.Name).AddComponent(field.FieldType));
		return pWindow;
	}

	private T NewComponent<T>() where T : Component
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	// J10: what the player's builder sends when a room and its objects are placed, one moved and one sold, is the castle
	// the player finds again on the server.
	[Fact]
	public void J10_CastleBuilder_PlacedMovedAndSoldObjectsAreTheCastleReloadedFromTheServer()
	{
		Assert.Equal(_data.GetRoomLayoutDataID("CastleHeartRoom"), _me.MyCastleLayout.heartRoomLayout.roomData.roomID);
		PlayerCastleBuilder builder = NewComponent<PlayerCastleBuilder>();

		RoomLayout room = new RoomLayout();
		room.roomData.playerID = _me.PlayerID;
		room.roomData.roomID = _data.GetRoomLayoutDataID("FourDoorEmpty");
		room.roomData.roomTileID = 12;
		room.roomData.skinData = _data.GetSkinData(GameManager.DEFAULT_CASTLE_SKIN_ID);
		room.roomData.upgradeLevel = 1;
		room.roomData.playerRoomID = builder.PHPSendNewRoom(room.roomData);
		_me.MyCastleLayout.theOtherRooms.Add(room);
		PlaceableData kept = NewDefense(_me, room, 3);
		kept.placeableID = builder.PHPSendNewObject(kept);
		PlaceableData sold = NewDefense(_me, room, 4);
		sold.placeableID = builder.PHPSendNewObject(sold);
		Run(() => sold.placeableID < PHPHandler.FIRST_CONNECT_ID);
		Assert.InRange(kept.playerRoomID, 1, PHPHandler.FIRST_CONNECT_ID - 1);	// the room's temporary id replaced by the server's
		Assert.Equal(room.roomData.playerRoomID, kept.playerRoomID);

		kept.currentTileID = 9;
		builder.PHPPutPlaceableData(kept);
		_me.MyCastleLayout.RemovePlaceableData(sold);
		builder.PHPRemoveObject(sold);
		_me.ChangeCastleModified();
		Flush();

		Reload(_me);
		RoomLayout reloaded = Assert.Single(_me.MyCastleLayout.theOtherRooms);
		Assert.Equal(room.roomData.playerRoomID, reloaded.roomData.playerRoomID);
		Assert.Equal("FourDoorEmpty", reloaded.roomData.roomName);
		Assert.Equal(12, reloaded.roomData.roomTileID);
		PlaceableData placeable = Assert.Single(reloaded.roomObjects);
		Assert.Equal(kept.placeableID, placeable.placeableID);
		Assert.Equal(9, placeable.currentTileID);
	}

	// J11: the path check's result is uploaded when it flips, and only a validated castle can be found as an opponent.
	[Fact]
	public void J11_ValidatedCastle_IsStoredOnTheServerAndOpenToAttack()
	{
		PlayerData attacker = NewPlayer("Attacker");
		Assert.Null(FindOpponent(attacker));

		_me.validateInvalidateCastle(true);
		Flush();
		PlayerData opponent = FindOpponent(attacker);
		Assert.Equal(_me.PlayerID, opponent.PlayerID);
		Assert.True(opponent.IsCastleValidated);

		// a later check fails: the castle is withdrawn
		_me.validateInvalidateCastle(false);
		Flush();
		_game.OtherPlayerData.Clear();
		Assert.Null(FindOpponent(attacker));
	}

	// J12: a bought skin is charged, owned and kept by the server; equipping it sends the room's skin.
	[Fact]
	public void J12_RoomSkin_BoughtIsChargedAndOwned_EquippedIsTheRoomsSkinOnTheServer()
	{
		SkinData stone = new SkinData { id = 2, fileName = "StoneCastle", displayName = "Stone", hardcost = 15, unlockLvl = 1 };
		_data._skinsDataList.Add(stone);
		_me.CastleHeartLevel = 1;
		_me.HardCash = 20;

		RoomSkinObject shopItem = NewComponent<RoomSkinObject>();
		shopItem.skinData = stone;
		shopItem.BtnAction_Buy();
		Assert.Equal(5, _me.HardCash);
		Assert.True(_me.HasRoomSkin(stone.id));
		shopItem.BtnAction_Buy();
		Assert.Equal(5, _me.HardCash);

		MapEditorInterface editor = NewComponent<MapEditorInterface>();
		editor.enabled = false; // only its selection and builder are used by the shop item
		editor.castleBuilderScript = NewComponent<PlayerCastleBuilder>();
		PlaceableRoom heart = NewComponent<PlaceableRoom>();
		heart.roomData = _me.MyCastleLayout.heartRoomLayout.roomData;
		editor.curSelectedItem = heart;
		shopItem.mapEditorInterface = editor;
		shopItem.equipButton = NewComponent<Button>();
		shopItem.BtnAction_Equip();
		Flush();

		_me.RoomSkinsOwned = new List<int>();
		Reload(_me);
		Assert.True(_me.HasRoomSkin(stone.id));
		Assert.Equal(stone.id, _me.MyCastleLayout.heartRoomLayout.roomData.skinData.id);
	}

	// J13: the battle button pays the attack, drops the player's shield and finds a validated castle with its rooms.
	[Fact]
	public void J13_Pvp_BattleButtonPaysAndFindsAValidatedOpponentWithItsCastle()
	{
		PlayerData defender = NewPlayer("Defender");
		_me.validateInvalidateCastle(true);
		_me.SoftCash = 1000;
		_me.ShieldEndTime = _game.netSyncClock.NowTime.AddHours(-1);
		int cost = _game.GetBattleCost();

		MetaMap2dInterface map = NewComponent<MetaMap2dInterface>();
		map.battleButton = NewComponent<Button>();
		map.BtnAction_StartPVPBattle();
		Assert.Equal(1000 - cost, _me.SoftCash);
		Run(() => _data.numMatchedOpponents > 0 && _game.OtherPlayerData[0].IsPlaceableDataLoaded);
		PlayerData opponent = _game.OtherPlayerData[0];
		Assert.Equal(defender.PlayerID, opponent.PlayerID);
		Assert.Equal("Defender", opponent.PlayerName);
		Assert.Equal(_data.GetRoomLayoutDataID("Dock"), opponent.MyCastleLayout.dockRoomLayout.roomData.roomID);
		Assert.Equal(DateTime.MinValue, _me.ShieldEndTime);
	}

	// A PvP battle's log as the round sends it when it ends (Gameplay.StopGameRound).
	private void SendBattleLog(PlayerData pAttacker, PlayerData pDefender, BattleLogDetails pDetails)
	{
		_game.playerData = pAttacker;
		BattleLogEntry log = new BattleLogEntry();
		log.attackerID = pAttacker.PlayerID;
		log.attackerName = pAttacker.PlayerName;
		log.defenderID = pDefender.PlayerID;
		log.defenderName = pDefender.PlayerName;
		log.winnerID = pAttacker.PlayerID;
		log.softCashWon = 120;
		log.timeStamp = GameManager.DateTimeToString(_game.netSyncClock.NowTime);
		log.timeTaken = TimeSpan.FromSeconds(95);
		log.details = pDetails;
		Send(_php.SendRequest_NewBattleLogEntry(log));
		_game.playerData = _me;
	}

	// J14: an attack on the player's castle is in the defence log with its attacker to take revenge on, and the review
	// loads the castle's healths at the end of that battle, and revenge shows the attacker's castle.
	[Fact]
	public void J14_DefenceLog_ShowsTheAttack_ReviewLoadsTheHealths_RevengeLoadsTheAttackersCastle()
	{
		PlayerData attacker = NewPlayer("Attacker");
		BattleLogDetails details = new BattleLogDetails();
		details.RecordCastleHeartHealth(40f);
		details.RecordPlaceableHealth(7, 0f);
		SendBattleLog(attacker, _me, details);

		_me.LastRevengeLoginUTC = _me.LastRevengeLoginUTC.AddMinutes(-1); // the player logged in before the attack
		Send(_php.SendRequest_GetRevengeOpponentBattleLogs(_me.PlayerID, GameManager.DateTimeToString(_me.LastRevengeLoginUTC)));
		BattleLogEntry entry = Assert.Single(_data.RevengeLogList);
		Assert.Equal(attacker.PlayerID, entry.attackerID);
		Assert.Equal(120, entry.softCashWon);
		Assert.True(entry.canRevenge);
		Assert.True(_data.HasNewReventBattleLogs());
		Assert.Equal("Attacker", Assert.Single(_data.RevengePlayers).PlayerName);

		Send(_php.SendRequest_GetBattleLogDetails(entry));
		Assert.Equal(40f, entry.details.castleHeartHealth);
		Assert.Equal(0f, entry.details.healths[7]);

		// revenge: the battle start screen shows the attacker's castle (the menu pushes it once loaded from its prefab)
		PlayerData target = _data.RevengePlayers[0];
		BattleStartInterface battleStart = Wire(NewComponent<BattleStartInterface>());
		battleStart.Initialize(target, entry, true);
		MenuManager.Instance.PushToScreen(battleStart, true);
		Run(() => target.IsPlaceableDataLoaded);
		Assert.Equal(_data.GetRoomLayoutDataID("CastleHeartRoom"), target.MyCastleLayout.heartRoomLayout.roomData.roomID);
		Assert.Equal(attacker.PlayerID, target.MyCastleLayout.dockRoomLayout.roomData.playerID);
	}

	// J15: the rotation check, the badge collected when the new-rotation popup closes, and the leaderboard by rank.
	[Fact]
	public void J15_Ranks_CollectedBadgeResetsToItsFloor_LeaderboardIsByRankPoints()
	{
		PlayerData low = NewPlayer("Low");
		low.MPRanking = 1500;
		Send(_php.SendRequest_PutAllUserData(low));
		_me.MPRanking = 2450;
		Send(_php.SendRequest_PutAllUserData(_me));

		Send(_php.SendRequest_IsNewRotation(_me.PlayerID));
		Assert.False(_me.IsNewPVPRotation);
		Assert.True(_me.CurrentRotationEndDate > _game.netSyncClock.NowTime);

		BadgeAwardInterface popup = NewComponent<BadgeAwardInterface>();
		bool closed = false;
		popup.StartCoroutine(Wait(popup.StartCoroutine(popup.ScreenWillDisappear()), () => closed = true));
		Run(() => closed && _me.MPRanking == 2000);
		Assert.True(_me.CurrentRotationID > 0);
		Assert.Equal("Gold", _me.GetCurrentBadge().displayName);

		Send(_php.SendRequest_GetTopPlayers(_me.PlayerID));
		Assert.Equal(new[] { "Me", "Low" }, _data.TopRankedPlayersOverall.Select(p => p.PlayerName).ToArray());
	}

	// J16: a shield bought in the shop is paid, lengthens the protection and keeps the castle out of matchmaking.
	[Fact]
	public void J16_Shield_BoughtIsPaidStoredAndHidesTheCastleFromAttackers()
	{
		ShieldData shield = _data._shieldList[0];
		_me.validateInvalidateCastle(true);
		_me.HardCash = (int)shield.resourceCostValue;
		CurrencyShop shop = NewComponent<CurrencyShop>();
		shop.PurshaseShield(shield);
		Assert.Equal(0, _me.HardCash);
		Assert.InRange(_me.ShieldTimeLeft.TotalHours, shield.durationHours - 0.1, shield.durationHours);

		// not enough gems: nothing bought; a second one bought lengthens the current shield
		DateTime end = _me.ShieldEndTime;
		shop.PurshaseShield(shield);
		Assert.Equal(end, _me.ShieldEndTime);
		_me.HardCash = (int)shield.resourceCostValue;
		shop.PurshaseShield(shield);
		Assert.InRange(_me.ShieldTimeLeft.TotalHours, 2 * shield.durationHours - 0.1, 2 * shield.durationHours);
		Flush();

		Assert.Null(FindOpponent(NewPlayer("Attacker")));
	}

	// J32: an NPC castle laid out in the developer editor is uploaded as the level's XML layout and loads back.
	[Fact]
	public void J32_LevelEditor_SavedNpcLayoutLoadsBackFromTheServer()
	{
		_game.IsDevLevelEditorActive = true;
		DevCastleBuilder builder = NewComponent<DevCastleBuilder>();
		CastleLayout layout = new CastleLayout();
		layout.castleID = 4;
		layout.castleName = "Goblin Keep";
		layout.castleHeartLvl = 2;
		layout.heartRoomLayout.roomData.roomID = _data.GetRoomLayoutDataID("CastleHeartRoom");
		layout.heartRoomLayout.roomData.roomName = "CastleHeartRoom";
		layout.dockRoomLayout.roomData.roomID = _data.GetRoomLayoutDataID("Dock");
		layout.dockRoomLayout.roomData.roomName = "Dock";
		PlaceableData placed = NewDefense(_me, layout.heartRoomLayout, 5);
		placed.placeableID = builder.PHPSendNewObject(placed); // the developer's builder keeps the layout local

		XMLLayoutManager layouts = Singleton<XMLLayoutManager>.Instance;
		bool saved = false, read = false;
		layouts.StartCoroutine(Wait(layouts.StartCoroutine(layouts.__SaveCastleLayout(layout, _me.PlayerPassword)), () => saved = true));
		Run(() => saved);
		Flush();
		layouts.StartCoroutine(Wait(layouts.StartCoroutine(layouts.__LoadCastleLayout(4)), () => read = true));
		Run(() => read);

		CastleLayout loaded = Assert.Single(layouts.allXMLLayouts);
		Assert.Equal("Goblin Keep", loaded.castleName);
		Assert.Equal(2, loaded.castleHeartLvl);
		PlaceableData defense = Assert.Single(loaded.heartRoomLayout.roomObjects);
		Assert.Equal(5, defense.currentTileID);
		Assert.Equal(ActorType.Defense, defense.objectType);
	}

	// The matchmaking rules the battle button rests on: never the player's own castle, and a castle found again is the one
	// offered, the same opponent brought up to date, even when another one was found in between.
	[Fact]
	public void Matchmaking_NeverOffersTheOwnCastle_ACastleFoundAgainIsTheKnownOpponentUpdated()
	{
		_me.validateInvalidateCastle(true);
		Assert.Null(FindOpponent(_me));

		PlayerData first = NewPlayer("First");
		PlayerData second = NewPlayer("Second", false);
		PlayerData firstFound = FindOpponent(_me);
		Assert.Equal(first.PlayerID, firstFound.PlayerID);

		first.validateInvalidateCastle(false);
		second.validateInvalidateCastle(true);
		Flush();
		Assert.Equal(second.PlayerID, FindOpponent(_me).PlayerID);

		first.SoftCash = 300;
		first.validateInvalidateCastle(true);
		second.validateInvalidateCastle(false);
		Flush();
		Assert.Same(firstFound, FindOpponent(_me));
		Assert.Equal(300, firstFound.SoftCash);
		Assert.Equal(2, _game.OtherPlayerData.Count);
	}

	// The defence log rules behind the game-start popup and the review button: attacks from before the last login are
	// not new, and a battle sent without healths has no review.
	[Fact]
	public void DefenceLog_OlderAttacksAreNotNew_ALogWithoutHealthsHasNoReview()
	{
		SendBattleLog(NewPlayer("Attacker"), _me, null);

		Send(_php.SendRequest_GetRevengeOpponentBattleLogs(_me.PlayerID, GameManager.DateTimeToString(_game.netSyncClock.NowTime.AddMinutes(1))));
		BattleLogEntry entry = Assert.Single(_data.RevengeLogList);
		Assert.False(_data.HasNewReventBattleLogs());
		Assert.True(entry.detailsID <= 0);
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The castle builder and PvP from the program's start: the player's finger on the console opens the castle
// builder from the map, buys from its shop, drags on the castle's tiles and presses the screens' buttons; the results are
// read on the game's state and on the server stand-in's records. Other players are started as new players on a device of
// their own (a fresh data folder) before the player's own start.
public class PvpJobTests : GameTest
{
	private MenuManager Menu { get { return MenuManager.Instance; } }
	private PlayerData Me { get { return GameManager.Instance.playerData; } }

	// Frames until no screen is moving and pDone holds.
	private void Settle(Func<bool> pDone = null)
	{
		Run(() => Menu != null && !Menu.__isInNavigationStackTransition && !Menu.screenSwipper.IsInProgress && (pDone == null || pDone()));
	}

	// The player, past the tutorials, started: the title hands over to the castle builder; its story button opens the map.
	private void StartMe(string pName = "Me")
	{
		StartGame(pName, PastTheTutorials);
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		Type("BtnAction_Campaingn");
		Settle(() => Menu.TopMostScreen is MetaMap2dInterface);
	}

	// The map's castle button: the castle builder on top again.
	private MapEditorInterface OpenBuilder()
	{
		Type("BtnAction_OpenCastleBuilder");
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		return (MapEditorInterface)Menu.TopMostScreen;
	}

	// Another player started as the program starts a new player, on a device of its own; then a new device for the next start.
	private int StartOtherPlayer(string pName)
	{
		StartGame(pName);
		int id = Me.PlayerID;
		NewDevice();
		return id;
	}

	// The game stopped; the next start is on a device of its own (a fresh data folder).
	private static void NewDevice()
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N")));
	}

	// The N-th object of that name on the console for the grid tile of that room and number.
	private static string Tile(int pPlayerRoomID, int pTileID)
	{
		List<Transform> tiles = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "GridTile(Clone)").ToList();
		int n = tiles.FindIndex(t => t.GetComponent<GridTile>().playerRoomID == pPlayerRoomID && t.GetComponent<GridTile>().tileID == pTileID);
		Assert.True(n >= 0);
		return "GridTile(Clone)#" + (n + 1);
	}

	// What the server stand-in keeps (its records are internal: reached by reflection), handed to pUse under its lock.
	private T ServerList<T>(string pList, Func<IEnumerable<IDictionary<string, string>>, T> pUse)
	{
		object calls = typeof(GameServer.Server).GetField("_calls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_server);
		System.Collections.IEnumerable list = (System.Collections.IEnumerable)calls.GetType().GetField(pList, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(calls);
		lock (calls.GetType().GetField("_lock", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(calls))
			return pUse(list.Cast<IDictionary<string, string>>());
	}

	private List<Dictionary<string, string>> Records(string pList)
	{
		return ServerList(pList, list => list.Select(r => new Dictionary<string, string>(r)).ToList());
	}

	// The server last saw that player long ago: the player is offline (its record's last-seen time set back).
	private void Offline(int pPlayerID)
	{
		ServerList("_users", users => users.Single(u => u["player_id"] == pPlayerID.ToString())["_last_seen"] = "2000-01-01 00:00:00");
	}

	private Dictionary<string, string> ServerUser(int pPlayerID)
	{
		return Records("_users").Single(u => u["player_id"] == pPlayerID.ToString());
	}

	private List<Dictionary<string, string>> ServerPlaceables(int pPlayerID)
	{
		return Records("_placeables").Where(p => p["player_id"] == pPlayerID.ToString()).ToList();
	}

	// Bought from the builder's shop (its defences tab, or the tab given) and dragged onto the heart room's tile, then confirmed.
	private PlaceableObject BuyAndPlace(MapEditorInterface pBuilder, string pObjectName, int pTileID, int pTab = 0)
	{
		Type("BtnAction_Shop");
		Settle(() => Menu.TopMostScreen is UniversalShopInterface);
		if (pTab != 0)
			Type("BtnAction_TabSelected " + pTab);
		MapEditorObject item = UnityEngine.Object.FindObjectsOfType<MapEditorObject>().First(o => o.objectData.internalName + "(Clone)" == pObjectName);
		Type(item.placeButton.name + " OnPointerClick");
		Settle(() => pBuilder.curSelectedItem != null);
		PlaceableObject placed = (PlaceableObject)pBuilder.curSelectedItem;
		Type("drag " + placed.name + " " + Tile(Me.MyCastleLayout.heartRoomLayout.roomData.playerRoomID, pTileID));
		Type("BtnAction_ConfirmPlaceItem", () => pBuilder.curSelectedItem == null);
		return placed;
	}

	// A cannon bought from the shop and dragged onto a tile is paid and kept by the server on its tile; tapped, dragged
	// to another tile and confirmed, the server keeps it there; tapped and sold, it is gone from the server and its sell
	// value comes back.
	[Fact]
	public void CastleBuilder_PlacedMovedAndSoldCannonIsTheServersCastle()
	{
		StartMe();
		MapEditorInterface builder = OpenBuilder();
		int gold = Me.SoftCash;
		PlaceableObject cannon = BuyAndPlace(builder, "Cannon-01(Clone)", 44);
		ActorData data = cannon.ObjectData;
		Assert.Equal(gold - data.costSC, Me.SoftCash);
		Run(() => ServerPlaceables(Me.PlayerID).Count == 1 && cannon.PlaceableObjData.placeableID < PHPHandler.FIRST_CONNECT_ID);
		Dictionary<string, string> kept = ServerPlaceables(Me.PlayerID)[0];
		Assert.Equal(data.id.ToString(), kept["object_id"]);
		int tile = cannon.PlaceableObjData.currentTileID;
		Assert.Equal(tile.ToString(), kept["current_tile_id"]);

		Type("tap Cannon-01(Clone)", () => builder.curSelectedItem == cannon);
		Type("drag Cannon-01(Clone) " + Tile(Me.MyCastleLayout.heartRoomLayout.roomData.playerRoomID, 40));
		Type("BtnAction_ConfirmMoveItem", () => builder.curSelectedItem == null);
		Assert.NotEqual(tile, cannon.PlaceableObjData.currentTileID);
		tile = cannon.PlaceableObjData.currentTileID;
		Run(() => ServerPlaceables(Me.PlayerID).Single()["current_tile_id"] == tile.ToString());

		gold = Me.SoftCash;
		Type("tap Cannon-01(Clone)", () => builder.curSelectedItem == cannon);
		Type("BtnAction_SellCurrentItem");
		Settle(() => Menu.TopMostScreen is UIConfirmWindowControl);
		Type("BtnAction_Accept");
		Run(() => ServerPlaceables(Me.PlayerID).Count == 0);
		Assert.Equal(gold + data.sellValue, Me.SoftCash);
		Assert.Empty(Me.MyCastleLayout.heartRoomLayout.roomObjects);

		// the castle's count of a defence, as the build achievements take it, counts each one
		BuyAndPlace(builder, "Cannon-01(Clone)", 44);
		BuyAndPlace(builder, "Cannon-01(Clone)", 40);
		Assert.Equal(2, Me.MyCastleLayout.GetObjectsOfTypeAndID(ActorType.Defense, data.id).Count);
	}

	// The castle heart, tapped, is selected; its upgrade window pays the next level, and built at once it
	// is level 2 on the server. A Snap Dragon from the monsters tab, dragged from where it appears (the heart's place) onto a
	// tile, is kept there by the server.
	[Fact]
	public void HeartTappedAndUpgraded_MonsterDraggedOntoATileAndKept()
	{
		StartMe();
		MapEditorInterface builder = OpenBuilder();
		Type("tap CastleHeart-01(Clone)", () => builder.curSelectedItem is CastleHeart);
		int gold = Me.SoftCash;
		Type("BtnAction_OpenCurrentItemUpgrade");
		Settle(() => Menu.TopMostScreen is CastleHeartUpgrade);
		Type("BtnAction_Upgrade");
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		Assert.Equal(gold - DataManager.Instance.GetCastleHeartData(2).costSC, Me.SoftCash);
		Type("BtnAction_InstantUpgradeCurrentItem");
		Settle(() => Menu.TopMostScreen is MapEditorObjectInstantUpgrade);
		Type("BtnAction_Upgrade");
		Run(() => ServerUser(Me.PlayerID)["castle_heart_lvl"] == "2");

		PlaceableObject dragon = BuyAndPlace(builder, "SnapDragon(Clone)", 44, 2);
		Assert.Contains(dragon.GridTilesTouching, t => t.tileID == 44);
		Run(() => ServerPlaceables(Me.PlayerID).Any(p => p["object_type"] == ((int)ActorType.Monster).ToString()
			&& p["current_tile_id"] == dragon.PlaceableObjData.currentTileID.ToString()));
	}

	// A gold mine of the player's castle, shot down in another player's attack, is repairing at the player's next
	// start; its repair is refused short of gold, and paid it is done at once and kept by the server.
	[Fact]
	public void Repair_AGoldMineShotDownInAnAttackIsRepairing_RepairRefusedShortOfGold_PaidItIsDone()
	{
		StartMe();
		int me = Me.PlayerID;
		MapEditorInterface builder = OpenBuilder();
		BuyAndPlace(builder, "GoldMine-01(Clone)", 44, 1);	// built at once
		Run(() => ServerPlaceables(me).Count == 1);
		string myDevice = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		NewDevice();

		StartMe("Attacker");
		RecruitFirstHero();
		OpenBuilder();
		Gameplay battle = AttackFromTheCastleBuilder();
		Actor shotMine = UnityEngine.Object.FindObjectsOfType<Actor>().Single(a => a.myActorData.actorType == ActorType.RevGen);
		shotMine.ApplyDamage(battle.AllPlayers[0], shotMine.transform.position, new DamageData(shotMine.HealthMax));	// shot down, as a cheat would
		Assert.True(shotMine.IsDead);
		Type("BtnAction_AutoPlayToggle");	// then the heart
		Run(() => Menu.TopMostScreen is MultiplayerRoundWinLoseWindow, 100000);
		Run(() => ServerPlaceables(me).Single()["repair_start_time"] != DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss"));

		Environment.SetEnvironmentVariable("GAME_DATA_PATH", myDevice);
		StartAgain();
		Settle(() => Menu.TopMostScreen is PVPBoardsWindow);	// the battle log
		Type("BtnAction_CloseWindow");
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		builder = (MapEditorInterface)Menu.TopMostScreen;
		PlaceableObject mine = UnityEngine.Object.FindObjectsOfType<PlaceableObject>().Single(o => o.ObjectData.actorType == ActorType.RevGen);
		Assert.True(mine.IsRepairing);
		Type("tap GoldMine-01(Clone)", () => builder.curSelectedItem == mine);
		Me.SoftCash = mine.RepairCost - 1;	// as a cheat would
		Type("BtnAction_RepairCurrentItem");
		Settle(() => Menu.TopMostScreen is OutOfCashInterface);
		Assert.True(mine.IsRepairing);
		Type("MenuManager BtnAction_CloseWindow", () => Menu.TopMostScreen is MapEditorInterface);
		Me.SoftCash = mine.RepairCost;
		Type("BtnAction_RepairCurrentItem");
		Assert.False(mine.IsRepairing);
		Assert.Equal(0, Me.SoftCash);
		Run(() => ServerPlaceables(me).Single()["repair_start_time"] == DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss"));
	}

	// A level-3 player's first castle builder runs its tutorial to Part4End, each step stepped by what it
	// points at: the battle and story buttons, the rank boards, the shop; the free cannon dragged onto a tile, placed, built at
	// once and tapped into the castle; the shop's resources tab, the gold mine dragged, placed and collected; the heart tapped
	// and its upgrade paid; the rooms tab, a room dragged beside the heart room and placed; the decor tab, a torch placed; the
	// castle tested (the party recruited first) and the test round won. The server keeps the objects, the room and the gold.
	[Fact]
	public void CastleBuilderTutorial_EveryStepToPart4End_ResultsKeptOnTheServer()
	{
		StartGame("Me", p => { p.PlayerLevel = GameManager.CASTLE_EDITOR_UNLOCK_LEVEL; p.SinglePlayerTutorialComplete = p.InventoryTutorialComplete = true; });
		int gold = Me.SoftCash;
		Action<string, string> press = (panel, link) => Type(TutorialManager.FindTutorialLinkGameObject(panel, link).name + " OnPointerClick");
		// the shop opened, the tab that the step points at pressed (the shop opens on its defences tab), the item's place button
		Action<string, int, string> shopTab = (step, tab, itemStep) =>
		{
			press("Panel_CastleBuilder", "shopButton");
			TutorialStep(step);
			Type("BtnAction_TabSelected " + tab);
			TutorialStep(itemStep);
			Type("placeButton OnPointerClick");
		};
		TutorialStep("Part3V2Step1");
		Type("ContinueButton OnPointerClick");
		TutorialStep("Part3V2Step2");
		press("Panel_CastleBuilder", "rankButton");
		TutorialStep("Part3V2Step3");
		Type("ContinueButton OnPointerClick");
		TutorialStep("Part4Step1");
		Type("ContinueButton OnPointerClick");
		TutorialStep("Part4Step2");
		press("Panel_CastleBuilder", "shopButton");
		TutorialStep("Part4Step3");
		MapEditorObject item = UnityEngine.Object.FindObjectsOfType<MapEditorObject>().Single(o => o.objectData.internalName == "Cannon-01");
		Type(item.placeButton.name + " OnPointerClick");
		TutorialStep("Part4V2Step5");
		Type("drag Cannon-01(Clone) " + Tile(Me.MyCastleLayout.heartRoomLayout.roomData.playerRoomID, 44));
		TutorialStep("Part4Step6");
		press("Panel_CastleBuilder", "confirmPlaceButton");
		TutorialStep("Part4V2Step8");
		MapEditorInterface builder = (MapEditorInterface)Menu.TopMostScreen;
		PlaceableObject cannon = (PlaceableObject)builder.curSelectedItem;
		Assert.True(cannon.IsUpgrading);
		press("Panel_CastleBuilder", "upgradeNowButton");
		TutorialStep("Part4HatchCannon");
		Assert.False(cannon.IsUpgrading);
		Type("tap Cannon-01(Clone)");
		TutorialStep("Part4Step9");
		Assert.Equal(gold, Me.SoftCash);	// the tutorial's cannon is free
		Run(() => ServerPlaceables(Me.PlayerID).Count == 1);
		shopTab("Part4ShopResourcesTab", 1, "Part4Step9_2");
		TutorialStep("Part4DragGoldMine");
		Type("drag GoldMine-01(Clone) " + Tile(Me.MyCastleLayout.heartRoomLayout.roomData.playerRoomID, 95));
		TutorialStep("Part4Step10");
		press("Panel_CastleBuilder", "confirmPlaceButton");
		TutorialStep("Part4Step11");
		Type("tap GoldMine-01(Clone)");
		TutorialStep("Part4Step12");
		Type("Tick OnPointerClick");
		TutorialStep("Part4Step18");
		Type("tap CastleHeart-01(Clone)");
		CastleObject heart = builder.curSelectedItem;
		TutorialStep("Part4Step19");
		press("Panel_CastleBuilder", "upgradeButton");
		TutorialStep("Part4Step20");
		Type("BtnAction_Upgrade");	// the window's upgrade button (the builder's has the same name)
		TutorialStep("Part4Step20_2");
		Assert.True(heart.IsUpgrading);
		Run(() => ServerUser(Me.PlayerID)["soft_cash"] == Me.SoftCash.ToString());	// the upgrade paid
		shopTab("Part4ShopRoomsTab", 3, "Part4V2Step21");
		TutorialStep("Part4V2Step21_2");
		Type("drag FourDoorEmpty(Clone) " + Tile(0, 46));	// the room grid's tile beside the heart room
		TutorialStep("Part4V2Step22");
		press("Panel_CastleBuilder", "confirmPlaceButton");
		TutorialStep("Part4Step22_2");
		shopTab("Part4ShopDecorTab", 4, "Part4Step22_3");
		TutorialStep("Part4Step23");
		Run(() => builder.curSelectedItem != null && builder.curSelectedItem.CanBePlaced);	// the torch on its tile
		press("Panel_CastleBuilder", "confirmPlaceButton");
		TutorialStep("Part4V2Step23");
		Type("ContinueButton OnPointerClick");
		TutorialStep("Part4V2Step23_2");
		Type("BtnAction_Play");	// with no party yet, the heroes screen first
		Settle(() => Menu.TopMostScreen is HeroInterface);
		Type("BtnAction_RecruitSelectedChar");
		Type("BtnAction_Done");
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		Type("BtnAction_Play");
		TutorialStep("Part4Step27");
		Type("ContinueButton OnPointerClick");
		TutorialStep("Part4Step28");
		Type("ContinueButton OnPointerClick");
		TutorialStep("Part4Step29");
		Type("ContinueButton OnPointerClick");
		TutorialStep("Part4V2Step25");
		Type("ContinueButton OnPointerClick");
		TutorialStep("Part4V2Step26");
		Type("BtnAction_AutoPlayToggle");
		Settle(() => Menu.TopMostScreen is ValidationWin && !TutorialManager.Instance.IsTutorialActive());
		Assert.True(Me.MapEditorTutorialComplete);
		Assert.DoesNotContain("Could not start Tutorial Panel", ErrorLog);
		Assert.Equal(new[] { ActorType.Defense, ActorType.RevGen, ActorType.Decor }.Select(t => ((int)t).ToString()),
			ServerPlaceables(Me.PlayerID).Select(p => p["object_type"]).OrderBy(t => int.Parse(t)));
		Assert.Contains(Records("_rooms"), r => r["player_id"] == Me.PlayerID.ToString() && r["current_room_tile_id"] == "46");
	}

	// The builder's path check after a cannon is placed keeps the castle open (dock to heart), validated on the server;
	// the builder's play button without a party sends the player to the heroes screen instead of the validation round.
	[Fact]
	public void Validation_PathCheckKeepsTheCastleOpen_PlayWithoutPartyOpensTheHeroes_ValidationWinKeptOnTheServer()
	{
		StartMe();
		MapEditorInterface builder = OpenBuilder();
		BuyAndPlace(builder, "Cannon-01(Clone)", 44);
		Run(() => ServerPlaceables(Me.PlayerID).Count == 1);
		Assert.True(Me.IsCastleValidated);
		Assert.Equal("1", ServerUser(Me.PlayerID)["is_castle_validated"]);

		Type("BtnAction_Play");
		Settle(() => Menu.TopMostScreen is HeroInterface);

		// with a party the play button runs the validation round against the own castle (the cannon built at once, so that it
		// stands there); the cannon shot down and the round won, the server keeps the rooms and the cannon validated (the cannon
		// on its publish tile) and the time, and the next start loads them so
		Type("BtnAction_RecruitSelectedChar");
		Type("BtnAction_Done");
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		Type("tap Cannon-01(Clone)", () => builder.curSelectedItem != null);
		Type("BtnAction_InstantUpgradeCurrentItem");
		Settle(() => Menu.TopMostScreen is MapEditorObjectInstantUpgrade);
		Type("BtnAction_Upgrade");
		Settle(() => Menu.TopMostScreen is MapEditorInterface && UnityEngine.Object.FindObjectsOfType<PlaceableObject>().Any(o => o.IsInSpawnCompleteState));
		Type("tap Cannon-01(Clone)", () => Me.MyCastleLayout.heartRoomLayout.roomObjects.Single().upgradeLvl == 1);	// ready: taken into the castle
		Type("BtnAction_Play");
		Run(() => GameManager.Instance.currentGameplay is ValidationRound && GameManager.Instance.currentGameplay.IsGameLoopRunning);
		Type("tap Cannon-01(Clone)");	// the cannon first
		Type("BtnAction_AutoPlayToggle");
		Settle(() => Menu.TopMostScreen is ValidationWin);
		Run(() => ((ValidationWin)Menu.TopMostScreen).btnNext.interactable, 100000);
		Type("BtnAction_NextLevel");
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		Run(() => ServerPlaceables(Me.PlayerID).Single()["is_validated"] == "1" && ServerUser(Me.PlayerID)["validation_time"] != "00:00:00");
		Dictionary<string, string> cannon = ServerPlaceables(Me.PlayerID).Single();
		Assert.Equal(cannon["current_tile_id"], cannon["publish_tile_id"]);
		Assert.All(Records("_rooms").Where(r => r["player_id"] == Me.PlayerID.ToString()), r => Assert.Equal("1", r["is_validated"]));
		TimeSpan time = Me.ValidationTime;
		StartAgain();
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		Assert.Equal(TimeSpan.FromSeconds((int)time.TotalSeconds), Me.ValidationTime);	// kept to the second
		Assert.True(Me.MyCastleLayout.heartRoomLayout.roomData.isValidated);
		Assert.True(Me.MyCastleLayout.heartRoomLayout.roomObjects.Single().isValidated);
	}

	// The map's battle button pays the attack and finds another player's castle (a new player's, validated from the
	// start) with its rooms on the battle start screen; the player's shield is dropped. A new player has no party: the
	// attack is refused while the countdown runs.
	[Fact]
	public void Pvp_BattleButtonPaysFindsTheOtherPlayersCastle_AttackWithoutPartyRefused()
	{
		int defender = StartOtherPlayer("Defender");
		StartMe();
		int gold = Me.SoftCash;
		int cost = GameManager.Instance.GetBattleCost();
		Type("BtnAction_StartPVPBattle");
		Settle(() => Menu.TopMostScreen is BattleStartInterface || Menu.TopMostScreen is ShieldWarningPopup);
		if (Menu.TopMostScreen is ShieldWarningPopup)
		{
			Type("BtnAction_Continue");
			Settle(() => Menu.TopMostScreen is BattleStartInterface);
		}
		Assert.Equal(gold - cost, Me.SoftCash);
		PlayerData opponent = GameManager.Instance.OtherPlayerData[0];
		Assert.Equal(defender, opponent.PlayerID);
		Assert.Equal(DateTime.MinValue, Me.ShieldEndTime);
		Assert.True(opponent.IsPlaceableDataLoaded);
		Assert.Equal(defender, opponent.MyCastleLayout.heartRoomLayout.roomData.playerID);
		Type("BtnAction_Attack");
		Settle();
		Assert.IsType<BattleStartInterface>(Menu.TopMostScreen);
	}

	// With no other player's castle to find, the map's battle button pays its cost back (the shield warning passed once).
	[Fact]
	public void Pvp_NoOpponentFound_TheBattleCostIsPaidBack()
	{
		StartMe();
		int gold = Me.SoftCash;
		Type("BtnAction_StartPVPBattle");
		Settle(() => Menu.TopMostScreen is ShieldWarningPopup || Me.SoftCash == gold);
		if (Menu.TopMostScreen is ShieldWarningPopup)
		{
			Type("BtnAction_Continue");
			Settle(() => Me.SoftCash == gold);
		}
		Settle();
		Assert.Equal(gold, Me.SoftCash);
		Assert.IsType<MetaMap2dInterface>(Menu.TopMostScreen);
	}

	// The castle builder's battle button pressed (the shield warning passed), the opponent's castle attacked; the round runs.
	private Gameplay AttackFromTheCastleBuilder()
	{
		Type("BtnAction_OpenPVPInfoWindow");
		Settle(() => Menu.TopMostScreen is BattleStartInterface || Menu.TopMostScreen is ShieldWarningPopup);
		if (Menu.TopMostScreen is ShieldWarningPopup)
			Type("BtnAction_Continue");
		Settle(() => Menu.TopMostScreen is BattleStartInterface);
		Type("BtnAction_Attack");
		Run(() => GameManager.Instance.currentGameplay is Gameplay && GameManager.Instance.currentGameplay.IsGameLoopRunning);
		return GameManager.Instance.currentGameplay;
	}

	// A PvP round won, and one lost, end in the result window, whose return button lands on the castle builder, where the
	// battle button starts the next attack.
	[Fact]
	public void PvpRound_WonOrLost_ReturnsToTheCastleBuilder()
	{
		StartOtherPlayer("Defender");
		StartMe();
		RecruitFirstHero();
		OpenBuilder();
		foreach (bool won in new[] { true, false })
		{
			AttackFromTheCastleBuilder().EndGameRound(won);	// as the heart's fall or the party's, through the game's own end of round
			Settle(() => Menu.TopMostScreen is MultiplayerRoundWinLoseWindow);
			Run(() => ((MultiplayerRoundWinLoseWindow)Menu.TopMostScreen).btnReturn.interactable);
			Type("BtnAction_ReturnToCastle");
			Settle(() => Menu.TopMostScreen is MapEditorInterface && !Menu.screenSwipper.isClosed);
			Assert.Equal("CastleBuilder", Application.loadedLevelName);
		}
		AttackFromTheCastleBuilder();
	}

	// The shield bought in the gem store's shield tab is paid in gems and stored on the server; it hides the castle
	// from another player's battle button, which then finds no one.
	[Fact]
	public void Shield_BoughtIsPaidStoredAndHidesTheCastleFromAttackers()
	{
		StartMe();
		int me = Me.PlayerID;
		ShieldData shield = Singleton<DataManager>.Instance._shieldList[0];
		int gems = Me.HardCash;
		Type("BtnAction_GemStore");
		Settle(() => Menu.TopMostScreen is UniversalShopInterface);
		Type("BtnAction_TabSelected 2");
		Settle(() => UnityEngine.Object.FindObjectOfType<ShieldShopObject>() != null);
		Type(UnityEngine.Object.FindObjectOfType<ShieldShopObject>().name + " BtnAction_Buy");
		Assert.Equal(gems - (int)shield.resourceCostValue, Me.HardCash);
		Assert.InRange(Me.ShieldTimeLeft.TotalHours, shield.durationHours - 0.1, shield.durationHours);
		Run(() => ServerUser(me)["shield_end_time"].StartsWith(DateTime.UtcNow.AddHours(shield.durationHours).ToString("yyyy-MM-dd HH")), 300);
		Assert.Equal(Me.HardCash.ToString(), ServerUser(me)["hard_cash"]);	// the server charged it too

		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N")));
		StartMe("Attacker");
		Type("BtnAction_StartPVPBattle");
		int frames = 0;
		Run(() => ++frames > 100 || Menu.TopMostScreen is BattleStartInterface);
		Settle();
		Assert.IsNotType<BattleStartInterface>(Menu.TopMostScreen);
		Assert.DoesNotContain(GameManager.Instance.OtherPlayerData, p => p.PlayerID == me);
	}

	// The castle builder's rank button opens the overall leaderboard, the players from the server by rank points.
	[Fact]
	public void Ranks_RankButtonShowsTheLeaderboardByPoints()
	{
		int other = StartOtherPlayer("Other");
		StartMe();
		OpenBuilder();
		Type("BtnAction_RankClicked");
		Settle(() => Menu.TopMostScreen is PVPBoardsWindow);
		List<PlayerData> top = Singleton<DataManager>.Instance.TopRankedPlayersOverall;
		Assert.Contains(top, p => p.PlayerID == other);
		Assert.Contains(top, p => p.PlayerID == Me.PlayerID);
		Assert.Equal(top.OrderByDescending(p => p.MPRanking).Select(p => p.PlayerID), top.Select(p => p.PlayerID));
		Assert.Equal(Me.MPRanking.ToString(), ServerUser(Me.PlayerID)["mp_ranking"]);
	}

	// The options' level editor opens a level in the developer castle builder; a cannon placed there and the builder's
	// done button upload the level's layout to the server.
	[Fact]
	public void LevelEditor_PlacedCannonIsInTheLayoutUploadedToTheServer()
	{
		StartMe();
		Type("BtnAction_OpenOptions");
		Settle(() => Menu.TopMostScreen is OptionsWindow);
		Type("BtnAction_LevelEditor");
		Settle(() => UnityEngine.Object.FindObjectOfType<LevelEditorLevelSelectLevelObject>() != null);
		Type(UnityEngine.Object.FindObjectOfType<LevelEditorLevelSelectLevelObject>().name + " BtnAction_SelectLevel");
		Settle(() => Menu.TopMostScreen is MapEditorInterface && UnityEngine.Object.FindObjectOfType<DevCastleBuilder>() != null);
		MapEditorInterface builder = (MapEditorInterface)Menu.TopMostScreen;
		Assert.IsNotType<PlayerCastleBuilder>(builder.castleBuilderScript);
		int before = builder.castleBuilderScript.CurrentLayout.heartRoomLayout.roomObjects.Count;
		PlaceableObject cannon = BuyAndPlace(builder, "Cannon-01(Clone)", 44);
		Assert.Equal(before + 1, builder.castleBuilderScript.CurrentLayout.heartRoomLayout.roomObjects.Count);
		Type("BtnAction_Done");
		Settle(() => Menu.TopMostScreen is UIConfirmWindowControl);
		Type("BtnAction_Accept");
		object calls = typeof(GameServer.Server).GetField("_calls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_server);
		MethodInfo uploaded = calls.GetType().GetMethod("UploadedLayout");
		Run(() => uploaded.Invoke(calls, new object[] { "XMLCastleLayout_1.xml" }) != null, 600);
		string xml = System.Text.Encoding.UTF8.GetString((byte[])uploaded.Invoke(calls, new object[] { "XMLCastleLayout_1.xml" }));
		string heartRoom = xml.Substring(xml.IndexOf("<RoomTileID>45</RoomTileID>"));
		heartRoom = heartRoom.Substring(0, heartRoom.IndexOf("</AllPlaceableObjects>"));
		Assert.Equal(before + 1, heartRoom.Split("<PlaceableObject>").Length - 1);
		Assert.Contains("<CurrentTileID>" + cannon.PlaceableObjData.currentTileID + "</CurrentTileID>", heartRoom);
	}

	// A room held on in the castle builder is selected; its skin button opens the room skin shop, where the priced skin
	// is bought in gems (kept by the server among the player's owned items) and equipped on the room (the server's room skin).
	[Fact]
	public void RoomSkins_BoughtSkinIsOwnedAndEquippedOnTheServer()
	{
		StartMe();
		Type("BtnAction_OpenCastleBuilder");
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		MapEditorInterface builder = (MapEditorInterface)Menu.TopMostScreen;
		PlaceableRoom room = builder.castleBuilderScript.GetPlaceableRoom(Me.MyCastleLayout.heartRoomLayout.roomData.playerRoomID);
		List<Transform> handles = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "DragHandle").ToList();
		Type("drag CastleHeartRoom(Clone) DragHandle#" + (handles.FindIndex(t => t.parent == room.transform) + 1));
		// A room is selected only by holding the finger on it (ROOM_DRAG_HOLD_TIME) without moving: a tap does not select a
		// room while nothing is selected, so the finger goes from the room's point to its drag handle's (a few pixels).
		Assert.Same(room, builder.curSelectedItem);
		Assert.True(builder.skinButton.gameObject.activeSelf);
		Type("BtnAction_Skin");
		Settle(() => Menu.TopMostScreen is UniversalShopInterface);
		SkinData stone = Singleton<DataManager>.Instance._skinsDataList.Single(d => d.hardcost > 0);
		RoomSkinObject tile = UnityEngine.Object.FindObjectsOfType<RoomSkinObject>().Single(o => o.skinData == stone);
		List<Transform> tiles = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == tile.name).ToList();
		string item = tile.name + "#" + (tiles.IndexOf(tile.transform) + 1);
		Assert.True(tile.pricesGameObject.activeSelf);
		Assert.False(tile.skinControlButtons.activeSelf);
		int gems = Me.HardCash;
		Type(item + " BtnAction_Buy");
		Assert.Equal(gems - stone.hardcost, Me.HardCash);
		Assert.True(Me.HasRoomSkin(stone.id));
		Run(() => ServerUser(Me.PlayerID)["room_skins_owned"].Split(',', '|', ':').Contains(stone.id.ToString()));
		Assert.True(tile.equipButton.gameObject.activeInHierarchy);

		Type(item + " BtnAction_Equip");
		Assert.Equal(stone.id, room.roomData.skinData.id);
		Run(() => Records("_rooms").Single(r => r["player_room_id"] == room.roomData.playerRoomID.ToString())["skin_id"] == stone.id.ToString());
		Assert.True(tile.unequipButton.gameObject.activeInHierarchy);
	}

	// The heroes screen opened from the map, its first hero recruited into the party; back on the map.
	private void RecruitFirstHero()
	{
		Type("BtnAction_OpenHeroMenu");
		Settle(() => Menu.TopMostScreen is HeroInterface);
		Type("BtnAction_RecruitSelectedChar");
		Assert.False(Me.IsPartyEmpty);
		Type("BtnAction_Done");
		Settle(() => Menu.TopMostScreen is MetaMap2dInterface);
	}

	// The game started again on that device, as the same player; the castle builder's start popup, the battle log, on top:
	// its one new entry.
	private LocalBattleLogObject RestartToTheBattleLog(string pDevice)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", pDevice);
		StartAgain();
		Settle(() => Menu.TopMostScreen is PVPBoardsWindow && UnityEngine.Object.FindObjectOfType<LocalBattleLogObject>() != null);
		return UnityEngine.Object.FindObjectsOfType<LocalBattleLogObject>().Single(o => o.goNew.activeSelf);
	}

	// The battle's healths go to the server as JSON and come back so for the review: fractional ones too.
	[Fact]
	public void DefenceLog_FractionalHealthsComeBackFromTheirJSON()
	{
		BattleLogDetails sent = new BattleLogDetails();
		sent.RecordCastleHeartHealth(12.5f);
		sent.RecordPlaceableHealth(3, 40.25f);
		BattleLogDetails loaded = new BattleLogDetails();
		loaded.LoadHealthsFromJSON(sent.HealthsToJSON());
		Assert.Equal(12.5f, loaded.castleHeartHealth);
		Assert.Equal(40.25f, loaded.healths[3]);
	}

	// Another player (started on a device of its own) with a hero in the party attacks the player's castle from the
	// map's battle button; the round is ended through the game's own Gameplay.EndGameRound and the attack reaches the
	// server's battle log. The player, started again on the own device, is shown the battle log by the castle builder:
	// the attack is listed as new; its review shows the attacker and the castle as left, and a tapped object's window. The
	// attacker attacks again from its castle builder at its next start: at the player's next start only that attack is new,
	// and revenge opens the attacker's castle once the attacker is offline, and the battle there reaches the server's log. At
	// the start after that nothing is new and the battle log does not open.
	[Fact]
	public void DefenceLog_AttackListed_ReviewShowsIt_RevengeAttacksTheAttackerAndIsLoggedAsRevenge()
	{
		StartMe();
		int me = Me.PlayerID;
		RecruitFirstHero();
		string myDevice = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		NewDevice();

		StartMe("Attacker");
		int attacker = Me.PlayerID;
		string attackerDevice = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		RecruitFirstHero();
		Type("BtnAction_StartPVPBattle");
		Settle(() => Menu.TopMostScreen is BattleStartInterface || Menu.TopMostScreen is ShieldWarningPopup);
		if (Menu.TopMostScreen is ShieldWarningPopup)
		{
			Type("BtnAction_Continue");
			Settle(() => Menu.TopMostScreen is BattleStartInterface);
		}
		Assert.Equal(me, GameManager.Instance.OtherPlayerData[0].PlayerID);
		Type("BtnAction_Attack");
		Run(() => GameManager.Instance.currentGameplay is Gameplay && ((Gameplay)GameManager.Instance.currentGameplay).IsGameLoopRunning);
		((Gameplay)GameManager.Instance.currentGameplay).EndGameRound(true);
		Run(() => Records("_logs").Any(l => l["defender_id"] == me.ToString() && l["attacker_id"] == attacker.ToString()));
		Dictionary<string, string> log = Records("_logs").Single();
		Assert.Equal(attacker.ToString(), log["winner_id"]);
		Assert.Equal("1", log["can_revenge"]);

		LocalBattleLogObject entry = RestartToTheBattleLog(myDevice);
		Assert.Equal(me, Me.PlayerID);
		Assert.Equal("Attacker", entry.lblUserName.text);
		Assert.True(entry.textLoss.enabled);
		Assert.True(entry.btnRevengeNotAvailable.gameObject.activeSelf);	// the attacker is online
		Type(entry.name + " BtnAction_DisplayBattleReview");
		Settle(() => Menu.TopMostScreen is BattleReviewInterface);
		BattleReviewInterface review = (BattleReviewInterface)Menu.TopMostScreen;
		BattleLogEntry reviewed = Singleton<DataManager>.Instance.RevengeLogList.Single();
		Run(() => reviewed.details != null);	// the battle's details fetched from the server
		Assert.Equal("Attacker", review.ownersUsernameText.text);
		Assert.True(review.goLose.activeSelf);
		Type("tap CastleHeart-01(Clone)");	// a castle object tapped: its review window
		Settle(() => Menu.TopMostScreen is BattleReviewItemWindow);

		Environment.SetEnvironmentVariable("GAME_DATA_PATH", attackerDevice);
		StartAgain();
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		AttackFromTheCastleBuilder().EndGameRound(true);
		Run(() => Records("_logs").Count == 2);
		Dictionary<string, string> second = Records("_logs")[1];
		Offline(attacker);
		entry = RestartToTheBattleLog(myDevice);
		Type(ConsoleName(entry.gameObject) + " BtnAction_Revenge");
		Settle(() => Menu.TopMostScreen is BattleStartInterface);
		Assert.Equal("Attacker", ((BattleStartInterface)Menu.TopMostScreen).ownersUsernameText.text);
		Type("BtnAction_Attack");
		Run(() => GameManager.Instance.currentGameplay is Gameplay && ((Gameplay)GameManager.Instance.currentGameplay).IsGameLoopRunning);
		((Gameplay)GameManager.Instance.currentGameplay).EndGameRound(true);
		Run(() => Records("_logs").Any(l => l["defender_id"] == attacker.ToString() && l["attacker_id"] == me.ToString()));
		// every request the round's end sent answered: the revenge's log went once
		Run(() => ((System.Collections.ICollection)typeof(PHPHandler).GetField("_requestQueue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PHPConnectManager.Instance.php)).Count == 0);
		Dictionary<string, string> revenge = Records("_logs").Single(l => l["defender_id"] == attacker.ToString());
		Assert.Equal("1", revenge["is_revenge_battle"]);	// logged as the revenge of the second attack, which offers no more revenge
		Assert.Equal(second["entry_id"], revenge["revenge_battle_id"]);
		Assert.Equal("0", Records("_logs").Single(l => l["entry_id"] == second["entry_id"])["can_revenge"]);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", myDevice);
		StartAgain();
		Settle(() => Menu.TopMostScreen is MapEditorInterface);
		BattleLogEntry first = Singleton<DataManager>.Instance.RevengeLogList.Single();	// the avenged attack is not offered
		Assert.Equal(log["entry_id"], first.entryID.ToString());
		Assert.False(first.isNew);
	}
}

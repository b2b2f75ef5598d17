using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The room skin and PvP log jobs (J12, J14) from the program's start: the player's finger on the console opens the castle
// builder, selects a room and buys a skin in its shop; another player, started on a device of its own, attacks the player's
// castle, and the player's battle log lists the attack, offers revenge and the battle's review. Results are read on the
// game's state and on the server stand-in's records.
public class PvpLogTests : GameTest
{
	private MenuManager Menu { get { return MenuManager.Instance; } }
	private PlayerData Me { get { return GameManager.Instance.playerData; } }

	// Frames until no screen is moving and pDone holds.
	private void Settle(Func<bool> pDone = null)
	{
		Run(() => Menu != null && !Menu.__isInNavigationStackTransition && !Menu.screenSwipper.IsInProgress && (pDone == null || pDone()));
	}

	// What the server stand-in keeps (its records are internal: read by reflection).
	private List<Dictionary<string, string>> Records(string pList)
	{
		object calls = typeof(GameServer.Server).GetField("_calls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_server);
		System.Collections.IEnumerable list = (System.Collections.IEnumerable)calls.GetType().GetField(pList, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(calls);
		lock (calls.GetType().GetField("_lock", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(calls))
			return list.Cast<IDictionary<string, string>>().Select(r => new Dictionary<string, string>(r)).ToList();
	}

	private Dictionary<string, string> ServerUser(int pPlayerID)
	{
		return Records("_users").Single(u => u["player_id"] == pPlayerID.ToString());
	}

	// The N-th object of that name on the console for the grid tile of that room and number.
	private static string Tile(int pPlayerRoomID, int pTileID)
	{
		List<Transform> tiles = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "GridTile(Clone)").ToList();
		int n = tiles.FindIndex(t => t.GetComponent<GridTile>().playerRoomID == pPlayerRoomID && t.GetComponent<GridTile>().tileID == pTileID);
		Assert.True(n >= 0);
		return "GridTile(Clone)#" + (n + 1);
	}

	// J12: a room held on in the castle builder is selected; its skin button opens the room skin shop, where the priced skin
	// is bought in gems (kept by the server among the player's owned items) and equipped on the room (the server's room skin).
	[Fact]
	public void J12_RoomSkins_BoughtSkinIsOwnedAndEquippedOnTheServer()
	{
		StartGame("Me");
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

	// J14 (in part): another player (started on a device of its own) with a hero recruited in the party attacks the player's
	// castle from the map's battle button; the round is ended through the game's own Gameplay.EndGameRound (combat does not
	// finish by itself in the test's time) and the attack reaches the server's battle log. The player, started again on the
	// own device, loads it at the start as a new revenge log of that attacker.
	[Fact]
	public void J14_DefenceLog_AttackReachesTheServersLogAndTheDefendersStart()
	{
		StartGame("Me");
		int me = Me.PlayerID;
		string myDevice = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N")));

		StartGame("Attacker");
		int attacker = Me.PlayerID;
		Type("BtnAction_OpenHeroMenu");
		Settle(() => Menu.TopMostScreen is HeroInterface);
		Type("BtnAction_RecruitSelectedChar");
		Assert.False(Me.IsPartyEmpty);
		Type("BtnAction_Done");
		Settle(() => Menu.TopMostScreen is MetaMap2dInterface);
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
		Assert.True(int.Parse(log["details_id"]) > 0);	// the battle's details kept for its review
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", myDevice);

		RootScene.Register();
		Application.LoadLevel("Root");
		Settle(() => GameManager.Instance != null && GameManager.Instance.playerData != null && Me.PlayerID == me && !(Menu.TopMostScreen is GameTitleInterface));
		BattleLogEntry entry = Singleton<DataManager>.Instance.RevengeLogList.Single();
		Assert.Equal(attacker, entry.attackerID);
		Assert.True(entry.isNew);
		Assert.True(Singleton<DataManager>.Instance.HasNewReventBattleLogs());
		Assert.Contains(Singleton<DataManager>.Instance.RevengePlayers, p => p.PlayerID == attacker);
		// Left out: the battle log's only entry is the builder's game-start popup (MapEditorInterface.__ShowBattleLogWindow),
		// which the start of a player below CASTLE_EDITOR_UNLOCK_LEVEL never offers (the title hands over to the map and
		// the builder is shown with pCanShowGameStartPopups false); so the list, revenge and review are not reached here.
	}
}

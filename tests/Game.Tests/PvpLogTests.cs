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
}

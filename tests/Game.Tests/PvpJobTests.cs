using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The castle and PvP jobs (J10-J16, J32) from the program's start: the player's finger on the console opens the castle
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
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N")));
		return id;
	}

	// The N-th object of that name on the console for the grid tile of that room and number.
	private static string Tile(int pPlayerRoomID, int pTileID)
	{
		List<Transform> tiles = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "GridTile(Clone)").ToList();
		int n = tiles.FindIndex(t => t.GetComponent<GridTile>().playerRoomID == pPlayerRoomID && t.GetComponent<GridTile>().tileID == pTileID);
		Assert.True(n >= 0);
		return "GridTile(Clone)#" + (n + 1);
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

	private List<Dictionary<string, string>> ServerPlaceables(int pPlayerID)
	{
		return Records("_placeables").Where(p => p["player_id"] == pPlayerID.ToString()).ToList();
	}

	// Bought from the builder's shop (its first tab) and dragged onto the heart room's tile, then confirmed.
	private PlaceableObject BuyAndPlace(MapEditorInterface pBuilder, string pObjectName, int pTileID)
	{
		Type("BtnAction_Shop");
		Settle(() => Menu.TopMostScreen is UniversalShopInterface);
		MapEditorObject item = UnityEngine.Object.FindObjectsOfType<MapEditorObject>().First(o => o.objectData.internalName + "(Clone)" == pObjectName);
		Type(item.placeButton.name + " OnPointerClick");
		Settle(() => pBuilder.curSelectedItem != null);
		PlaceableObject placed = (PlaceableObject)pBuilder.curSelectedItem;
		Type("drag " + pObjectName + " " + Tile(Me.MyCastleLayout.heartRoomLayout.roomData.playerRoomID, pTileID));
		Type("BtnAction_ConfirmPlaceItem", () => pBuilder.curSelectedItem == null);
		return placed;
	}

	// J10: a cannon bought from the shop and dragged onto a tile is paid and kept by the server on its tile; tapped and sold,
	// it is gone from the server and its sell value comes back.
	[Fact]
	public void J10_CastleBuilder_PlacedAndSoldCannonIsTheServersCastle()
	{
		StartGame("Me");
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

		gold = Me.SoftCash;
		Type("tap Cannon-01(Clone)", () => builder.curSelectedItem == cannon);
		Type("BtnAction_SellCurrentItem");
		Settle(() => Menu.TopMostScreen is UIConfirmWindowControl);
		Type("BtnAction_Accept");
		Run(() => ServerPlaceables(Me.PlayerID).Count == 0);
		Assert.Equal(gold + data.sellValue, Me.SoftCash);
		Assert.Empty(Me.MyCastleLayout.heartRoomLayout.roomObjects);
	}
}

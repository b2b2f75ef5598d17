using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

// PHPConnectManager's own requests, sent by PHPHandler to the server stand-in started in-process.
public class ServerTests : IDisposable
{
    private readonly GameServer.Server _server = new GameServer.Server();
    private readonly GameObject _managers;
    private readonly PHPConnectManager _php;
    private readonly GameManager _game;

    public ServerTests()
    {
        EngineLoop.Reset();
        _server.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.Url);
        _managers = new GameObject("Managers");
        _managers.AddComponent<Log>();
        _managers.AddComponent<GameEventManager>();
        _game = _managers.AddComponent<GameManager>();
        _game.enabled = false; // its start-up flow is not under test
        _managers.AddComponent<DataManager>()._skinsDataList = new List<SkinData>();
        _php = _managers.AddComponent<PHPConnectManager>();
    }

    public void Dispose()
    {
        _server.Stop();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
        EngineLoop.Reset();
    }

    private static void Run(Func<bool> pDone)
    {
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return pDone(); }, 5000));
    }

    private void Send(PHPRequest pRequest)
    {
        Run(() => pRequest.isHandled);
    }

    private PlayerData ConnectAndCreateUser()
    {
        _php.Initialize();
        _php.Connect();
        Run(() => _php.IsInited);
        Assert.True(_php.IsConnected);
        PlayerData player = _game.playerData;
        player.PlayerName = "Alice";
        player.PlayerPassword = "password";
        Send(_php.SendRequest_NewUserCreation(player));
        return player;
    }

    [Fact]
    public void NewUserIsCreatedAndLogsInAgainWithTheSavedID()
    {
        PlayerData created = ConnectAndCreateUser();
        Assert.True(created.PlayerID > 0);

        PlayerData again = new PlayerData();
        again.PlayerID = PlayerPrefs.GetInt(PlayerData.PP_PLAYER_ID, 0);
        again.PlayerName = "Alice";
        again.PlayerPassword = "password";
        _game.playerData = again;
        Send(_php.SendRequest_AuthorizeLogin(again));

        Assert.Equal(created.PlayerID, again.PlayerID);
        Assert.True(again.IsPlayerLoggedIn);
    }

    [Fact]
    public void PlaceableCreatedWithTemporaryIDGetsTheServersID()
    {
        PlayerData player = ConnectAndCreateUser();
        RoomLayout room = new RoomLayout();
        room.roomData.playerID = player.PlayerID;
        room.roomData.roomTileID = 10;
        room.roomData.playerRoomID = _php.SendRequest_NewRoomCreation(room.roomData).action.connect_id;
        player.MyCastleLayout.theOtherRooms.Add(room);
        PlaceableData placeable = new PlaceableData();
        placeable.playerID = player.PlayerID;
        placeable.playerRoomID = room.roomData.playerRoomID;
        PHPRequest request = _php.SendRequest_NewPlaceableCreation(placeable);
        placeable.placeableID = request.action.connect_id;
        room.roomObjects.Add(placeable);

        Send(request);

        Assert.InRange(placeable.placeableID, 1, PHPHandler.FIRST_CONNECT_ID - 1);
        Assert.InRange(room.roomData.playerRoomID, 1, PHPHandler.FIRST_CONNECT_ID - 1);
        Assert.Equal(room.roomData.playerRoomID, placeable.playerRoomID);
    }

    [Fact]
    public void UnreachableServerEndsRequestAsFailedAndHandled()
    {
        _server.Stop();
        _php.Initialize();
        _php.Connect();
        Run(() => _php.IsInited);
        Assert.False(_php.IsConnected);

        string answer = null;
        PHPRequest request = _php.SendRequest_LoadBadgeData(data => answer = data);
        Send(request);

        Assert.Equal(string.Empty, answer);
    }
}

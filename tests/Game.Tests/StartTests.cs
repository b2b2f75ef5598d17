using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The start as the host program runs it: the Root scene built by RootScene, loaded, and frames run.
public class StartTests : IDisposable
{
	private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
	private readonly GameServer.Server _server = new GameServer.Server();
	private bool _loaded;

	public StartTests()
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", _dataPath);
		GameManager.OnGameDataLoaded += OnLoaded;
	}

	public void Dispose()
	{
		GameManager.OnGameDataLoaded -= OnLoaded;
		EngineLoop.Reset();
		_server.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
		try { Directory.Delete(_dataPath, true); } catch (Exception) { }
	}

	private void OnLoaded() { _loaded = true; }

	private static bool Run(Func<bool> pDone, int pMaxFrames)
	{
		return EngineLoop.RunUntil(() => { Thread.Sleep(1); return pDone(); }, pMaxFrames);
	}

	private void StartRoot()
	{
		_loaded = false;
		EngineLoop.Reset();
		RootScene.Register();
		Application.LoadLevel("Root");
	}

	[Fact]
	public void NewDeviceCreatesThePlayerFromTheUsername_SecondRunLogsThatPlayerIn()
	{
		_server.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.Url);
		StartRoot();
		Assert.True(Run(() => GameManager.Instance.IsAskingForUsername, 2000));
		Assert.False(_loaded);
		RootScene.AnswerUsername("Alice");
		Assert.True(Run(() => _loaded, 2000));

		PlayerData player = GameManager.Instance.playerData;
		Assert.Equal("Alice", player.PlayerName);
		Assert.True(player.PlayerID > 0 && player.IsPlayerLoggedIn && player.IsPlayerDataLoaded);
		Assert.NotEmpty(Singleton<DataManager>.Instance._levelDetailsList);
		Assert.NotEmpty(GameManager.Instance.PlayerCharDataList);
		Assert.True(File.Exists(Path.Combine(_dataPath, "GameData_LevelData.dat")));

		int playerID = player.PlayerID;
		StartRoot();
		Assert.True(Run(() => _loaded, 2000));
		Assert.Equal(playerID, GameManager.Instance.playerData.PlayerID);
		Assert.True(GameManager.Instance.playerData.IsPlayerLoggedIn);
	}

	[Fact]
	public void ServerUnreachable_StartWaitsWithoutRaisingGameDataLoaded()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + closedPort);
		StartRoot();

		Assert.False(Run(() => _loaded, 300));
		Assert.True(PHPConnectManager.Instance.IsInited);
		Assert.False(PHPConnectManager.Instance.IsConnected);
		Assert.False(GameManager.Instance.playerData.IsPlayerLoggedIn);
	}
}

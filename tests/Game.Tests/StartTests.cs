using System;
using System.IO;
using UnityEngine;
using Xunit;

// The start as the host program runs it: the Root scene built by RootScene, loaded, and frames run.
public class StartTests : GameTest
{
	[Fact]
	public void NewDeviceCreatesThePlayerFromTheUsername_SecondRunLogsThatPlayerIn()
	{
		PlayerData player = StartGame("Alice").playerData;
		Assert.Equal("Alice", player.PlayerName);
		Assert.True(player.PlayerID > 0 && player.IsPlayerLoggedIn && player.IsPlayerDataLoaded);
		Assert.NotEmpty(Singleton<DataManager>.Instance._levelDetailsList);
		Assert.NotEmpty(GameManager.Instance.PlayerCharDataList);
		Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_PATH"), "GameData_LevelData.dat")));

		int playerID = player.PlayerID;
		bool loaded = false;
		Action onLoaded = () => loaded = true;
		GameManager.OnGameDataLoaded += onLoaded;
		EngineLoop.Reset();
		RootScene.Register();
		Application.LoadLevel("Root");
		Run(() => loaded, 2000);
		GameManager.OnGameDataLoaded -= onLoaded;
		Assert.Equal(playerID, GameManager.Instance.playerData.PlayerID);
		Assert.True(GameManager.Instance.playerData.IsPlayerLoggedIn);
	}
}

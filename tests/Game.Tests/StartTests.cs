using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using UnityEngine;
using Xunit;

// Boot, new player, login and account restore, title screen and launch, reconnect and soft restart,
// from the program's start with the server stand-in; the player's finger is the console.
public class StartTests : GameTest
{
	MenuManager Menu { get { return Singleton<MenuManager>.Instance; } }

	// A call to the server stand-in as the game posts it; the answer's text.
	string Server(string pCall, params string[] pNameValues)
	{
		string[] names = pCall.Split(new[] { '_' }, 2);
		Dictionary<string, string> form = new Dictionary<string, string> { { "connect_id", "1" }, { "class_name", names[0] }, { "method_name", names[1] } };
		for (int i = 0; i < pNameValues.Length; i += 2)
			form[pNameValues[i]] = pNameValues[i + 1];
		using (HttpClient http = new HttpClient())
			return http.PostAsync(_server.Url + "/MultiCallHandler.php", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
	}

	// The server's answer to "is this name taken?": 1 when it holds a player of that name.
	bool NameTaken(string pName)
	{
		return Server("LoginService_RequestLoginNameAvailability", "login_name", pName).EndsWith(";1");
	}

	// pAction, then frames until the game (re)started by it has loaded the game data.
	void UntilLoaded(Action pAction)
	{
		bool loaded = false;
		Action onLoaded = () => loaded = true;
		GameManager.OnGameDataLoaded += onLoaded;
		try
		{
			pAction();
			Run(() => loaded);
		}
		finally { GameManager.OnGameDataLoaded -= onLoaded; }
	}

	// The Root scene loaded again as the program loads it (the device's files kept).
	void Restart()
	{
		EngineLoop.Reset();
		RootScene.Register();
		Application.LoadLevel("Root");
	}

	// Frames until the title screen's hand-over is over (no transition, the swiper open).
	void Settle()
	{
		Run(() => Menu.TopMostScreen != null && !(Menu.TopMostScreen is GameTitleInterface) && !Menu.__isInNavigationStackTransition
			&& !Menu.screenSwipper.IsInProgress && !Menu.screenSwipper.isClosed);
	}

	// With no server the start shows the reconnect window and waits; once the server answers and the window's retry is
	// pressed, the start downloads the server's CSVs into the device's cache and loads the tables from them.
	[Fact]
	public void Boot_NoConnectionShowsTheReconnectWindow_ThenTheServersCSVsFillTheTables()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
		RootScene.Register();
		Application.LoadLevel("Root");
		Run(() => Menu.TopMostScreen is ReconnectWindow);
		EngineLoop.RunUntil(() => false, 60);
		Assert.IsType<ReconnectWindow>(Menu.TopMostScreen);
		Assert.False(PHPConnectManager.Instance.IsConnected);
		Assert.False(GameManager.Instance.IsAskingForUsername);
		Assert.Null(Singleton<DataManager>.Instance._levelDetailsList);

		Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.Url);
		Type("BtnAction_RetryConnection");
		Run(() => GameManager.Instance.IsAskingForUsername);
		Assert.True(PHPConnectManager.Instance.IsConnected);
		Assert.IsType<UsernameInterface>(Menu.TopMostScreen);

		DataManager data = Singleton<DataManager>.Instance;
		string cached = Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_PATH"), "GameData_LevelData.dat");
		Assert.Equal(File.ReadAllText(Path.Combine(_server.DataFolder, "LevelData.csv")), File.ReadAllText(cached));
		Assert.Equal(File.ReadAllLines(Path.Combine(_server.DataFolder, "LevelData.csv")).Length - 1, data._levelDetailsList.Count);
		Assert.Equal(GameManager.MAX_LEVELS, data._levelDetailsList.Count);
		Assert.NotEmpty(data._playerCharDataList);
		Assert.NotEmpty(data.BadgeList);
		Assert.InRange(GameManager.Instance.netSyncClock.NowTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
	}

	// A listed swear word and a name the server already holds are refused with the wrong-username window; a free name
	// creates the player on the server, and the device's next start logs in with it. On that device the options' account
	// recovery, given another player's name typed with a wrong support key, restores nothing; with the right key it restores
	// that account and restarts the game, logged in as that player.
	[Fact]
	public void BadAndTakenNamesRefused_NewPlayerCreated_RestoredAccountRestartsAsThatPlayer()
	{
		PlayerData alice = StartGame("Alice").playerData;
		int aliceID = alice.PlayerID;
		string aliceKey = alice.UID;
		Assert.True(NameTaken("Alice"));
		Assert.True(alice.IsPlayerLoggedIn);

		// another device
		PlayerPrefs.DeleteAll();
		Restart();
		Run(() => GameManager.Instance.IsAskingForUsername);
		Type("inputFieldName = xxSwearWordxx");
		Type("BtnAction_NewPlayer", () => Menu.TopMostScreen is WrongUsernameWindow);
		Type("BtnAction_Close", () => Menu.TopMostScreen is UsernameInterface);
		Type("inputFieldName = Alice");
		Type("BtnAction_NewPlayer", () => Menu.TopMostScreen is WrongUsernameWindow);
		Type("BtnAction_Close", () => Menu.TopMostScreen is UsernameInterface && GameManager.Instance.IsAskingForUsername);
		Assert.False(NameTaken("xxSwearWordxx"));
		Type("inputFieldName = Bob");
		Type("BtnAction_NewPlayer", () => ((UsernameInterface)Menu.TopMostScreen).newPlayerConfirmPanelGO.activeSelf);
		UntilLoaded(() => Type("BtnAction_NewPlayerConfirm"));
		Settle();
		PlayerData bob = GameManager.Instance.playerData;
		Assert.Equal("Bob", bob.PlayerName);
		Assert.NotEqual(aliceID, bob.PlayerID);
		Assert.True(NameTaken("Bob"));
		Assert.True(bob.IsPlayerLoggedIn);

		// the device's next start logs Bob in by the name it kept
		Assert.Equal("Bob", PlayerPrefs.GetString(PlayerData.PP_PLAYER_NAME));
		UntilLoaded(Restart);
		Assert.Equal("Bob", GameManager.Instance.playerData.PlayerName);
		Assert.True(GameManager.Instance.playerData.IsPlayerLoggedIn);
		Settle();

		Type("BtnAction_OpenOptions", () => Menu.TopMostScreen is OptionsWindow);
		Type("BtnAction_RecoverAccount", () => Menu.TopMostScreen is UsernameInterface);
		UsernameInterface restore = (UsernameInterface)Menu.TopMostScreen;
		Type("inputFieldName = Alice");
		Type("inputFieldUniqueKey = " + aliceKey + "x");
		Assert.True(restore.btnSignIn.interactable);
		GameManager bobsGame = GameManager.Instance;
		Type("BtnAction_ExistingPlayerRestoreAccountConfirm");
		PHPRequest after = PHPConnectManager.Instance.SendRequest_GetUserOwnedItemData(bobsGame.playerData.PlayerID);	// answered after the restore
		Run(() => after.isHandled);
		EngineLoop.RunUntil(() => false, 100);	// a restart would have begun
		Assert.Equal("Bob", bobsGame.playerData.PlayerName);	// a wrong key restores nothing
		Assert.Same(restore, Menu.TopMostScreen);
		Type("inputFieldUniqueKey = " + aliceKey);
		UntilLoaded(() => Type("BtnAction_ExistingPlayerRestoreAccountConfirm"));
		Assert.True(bobsGame == null);
		Assert.Equal(aliceID, GameManager.Instance.playerData.PlayerID);
		Assert.Equal("Alice", GameManager.Instance.playerData.PlayerName);
		Assert.True(GameManager.Instance.playerData.IsPlayerLoggedIn);
		Assert.True(Singleton<TutorialManager>.Instance.HasCompletedTutorial(TutorialType.SinglePlayer));
	}

	// The title screen waits for the game data, then a level-1 player is handed over to the map, the castle builder
	// beneath it; a player at the castle builder's level goes straight to the castle builder.
	[Fact]
	public void TitleLaunchesToTheMapOverTheCastleBuilder_OrAtItsLevelToTheCastleBuilder()
	{
		GameManager game = StartGame("Alice");
		Settle();
		Assert.IsType<MetaMap2dInterface>(Menu.TopMostScreen);
		Assert.Equal("CastleBuilder", Application.loadedLevelName);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<PlayerCastleBuilder>());

		game.playerData.PlayerLevel = GameManager.CASTLE_EDITOR_UNLOCK_LEVEL;
		game.playerData.SavePlayerDataRemotely();
		Run(() => Server("UserService_GetAllUserData", "player_id", game.playerData.PlayerID.ToString()).Split(';')[6] == GameManager.CASTLE_EDITOR_UNLOCK_LEVEL.ToString());
		UntilLoaded(Restart);
		Settle();
		Assert.IsType<MapEditorInterface>(Menu.TopMostScreen);
		Assert.Equal("CastleBuilder", Application.loadedLevelName);
	}

	// The connection lost in play (as a failed ping ends it) brings up the reconnect window; its retry fails while the
	// server is down and, the server back, connects and takes the window down. The soft restart then rebuilds the game
	// from scratch and logs the same player in.
	[Fact]
	public void LostConnectionRetried_SoftRestartRebuildsTheGameWithTheSamePlayer()
	{
		GameManager game = StartGame("Alice");
		Settle();
		int playerID = game.playerData.PlayerID;
		int port = new Uri(_server.Url).Port;
		_server.Stop();
		PHPConnectManager.Instance.DisconnectFromTimeout();	// as a failed ping does (PHPHandler's ping timer)
		Run(() => Menu.TopMostScreen is ReconnectWindow && !Menu.__isInNavigationStackTransition);
		Assert.False(PHPConnectManager.Instance.IsConnected);
		Type("BtnAction_RetryConnection", () => !PHPConnectManager.Instance._isConnecting);	// the server still down
		Assert.IsType<ReconnectWindow>(Menu.TopMostScreen);
		Assert.False(PHPConnectManager.Instance.IsConnected);

		_server.Start(port);
		Type("BtnAction_RetryConnection", () => !(Menu.TopMostScreen is ReconnectWindow));
		Assert.True(PHPConnectManager.Instance.IsConnected);
		Assert.IsType<MetaMap2dInterface>(Menu.TopMostScreen);

		MenuManager oldMenu = Menu;
		UntilLoaded(() => game.RestartApplication(null));
		Assert.True(game == null && oldMenu == null);
		Assert.Equal(playerID, GameManager.Instance.playerData.PlayerID);
		Assert.True(GameManager.Instance.playerData.IsPlayerLoggedIn);
		Settle();
		Assert.IsType<MetaMap2dInterface>(Menu.TopMostScreen);
	}
}

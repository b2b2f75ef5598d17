using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The job tests' shared start: the server stand-in in-process on a free port and a data folder of the test's own,
// both set for the game; the game started as the program starts it.
public abstract class GameTest : IDisposable
{
	protected readonly GameServer.Server _server = new GameServer.Server();
	private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
	private readonly string _runDataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");	// the test run's own (AssemblyInfo)

	protected GameTest()
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", _dataPath);
		_server.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.Url);
		// The billing plug-in's events are static: drop the handlers of managers from earlier tests.
		foreach (string name in new[] { "queryInventorySucceededEvent", "queryInventoryFailedEvent", "purchaseSucceededEvent", "purchaseFailedEvent" })
			typeof(GoogleIABManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	public void Dispose()
	{
		GoogleIAB.paid = false;
		// The username and chat windows' filter keeps the word list it loaded: let other tests load their own.
		typeof(SwearWordsFilter).GetField("_swearWords", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		EngineLoop.Reset();
		_server.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", _runDataPath);
		try { Directory.Delete(_dataPath, true); } catch (Exception) { }
	}

	// The Root scene loaded as the program loads it, pName typed into the username window, run until the game data is loaded.
	protected static GameManager StartGame(string pName)
	{
		bool loaded = false;
		Action onLoaded = () => loaded = true;
		GameManager.OnGameDataLoaded += onLoaded;
		try
		{
			RootScene.Register();
			Application.LoadLevel("Root");
			Run(() => GameManager.Instance.IsAskingForUsername);
			Assert.False(loaded);
			UsernameInterface window = Assert.IsType<UsernameInterface>(Singleton<MenuManager>.Instance.TopMostScreen);
			window.inputFieldName.text = pName;
			window.BtnAction_NewPlayer();
			Run(() => window.newPlayerConfirmPanelGO.activeSelf);
			window.BtnAction_NewPlayerConfirm();
			Run(() => loaded);
		}
		finally { GameManager.OnGameDataLoaded -= onLoaded; }
		return GameManager.Instance;
	}

	protected static void Run(Func<bool> pDone, int pMaxFrames = 3000)
	{
		Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return pDone(); }, pMaxFrames));
	}
}

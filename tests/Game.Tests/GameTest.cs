using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The job tests' shared start: the server stand-in in-process on a free port (the chat service's too) and a data folder of the
// test's own, all set for the game; the game started as the program starts it. A test fails when the game logs an exception while it runs
// (the engine stand-in, as the engine, logs a script's exception instead of throwing it).
public abstract class GameTest : IDisposable
{
	private readonly TextWriter _error = Console.Error;
	private readonly StringWriter _exceptions = new StringWriter(), _errors = new StringWriter();

	protected readonly GameServer.Server _server = new GameServer.Server();
	private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
	private readonly string _runDataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");	// the test run's own (AssemblyInfo)

	protected GameTest()
	{
		EngineLoop.Reset();
		Console.SetError(new ExceptionWatch(_error, _errors, _exceptions));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", _dataPath);
		_server.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.Url);
		Environment.SetEnvironmentVariable("PHOTON_CHAT_URL", _server.Url + "/chat");
		// The billing plug-in's events are static: drop the handlers of managers from earlier tests.
		foreach (string name in new[] { "queryInventorySucceededEvent", "queryInventoryFailedEvent", "purchaseSucceededEvent", "purchaseFailedEvent" })
			typeof(GoogleIABManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	public void Dispose()
	{
		Console.SetError(_error);
		GoogleIAB.paid = false;
		// The username and chat windows' filter keeps the word list it loaded: let other tests load their own.
		typeof(SwearWordsFilter).GetField("_swearWords", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		EngineLoop.Reset();
		_server.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		Environment.SetEnvironmentVariable("PHOTON_CHAT_URL", null);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", _runDataPath);
		try { Directory.Delete(_dataPath, true); } catch (Exception) { }
		Assert.True(_exceptions.ToString().Length == 0, "the game logged an exception:\n" + _exceptions);
	}

	// The console output (the game's log, the analytics wrappers, OpenURL, the console's screens) written while pAction runs.
	protected static string Output(Action pAction)
	{
		TextWriter old = Console.Out;
		StringWriter writer = new StringWriter();
		Console.SetOut(writer);
		try { pAction(); }
		finally { Console.SetOut(old); }
		return writer.ToString();
	}

	// What the game has logged as errors so far in this test.
	protected string ErrorLog { get { lock (_errors) return _errors.ToString(); } }

	// The error output passed on, its lines also kept, and those of each logged exception apart.
	private class ExceptionWatch : TextWriter
	{
		private readonly TextWriter _out, _errors, _exceptions;
		public ExceptionWatch(TextWriter pOut, TextWriter pErrors, TextWriter pExceptions) { _out = pOut; _errors = pErrors; _exceptions = pExceptions; }
		public override System.Text.Encoding Encoding { get { return _out.Encoding; } }
		public override void Write(char pChar) { _out.Write(pChar); }
		public override void WriteLine(string pLine)
		{
			_out.WriteLine(pLine);
			lock (_errors) _errors.WriteLine(pLine);
			if (pLine != null && pLine.StartsWith("Exception: "))
				lock (_exceptions) _exceptions.WriteLine(pLine);
		}
	}

	// The player's finger: lines typed as on the console, carried out between frames as the program does.
	protected readonly PlayerConsole _console = new PlayerConsole();

	// The Root scene loaded as the program loads it; pName typed into the username window and its buttons pressed from the
	// console; run until the game data is loaded and the title screen has handed over to the castle builder and the map.
	// pSaved gives the loaded player the progress of a returning one before the title hands over.
	protected GameManager StartGame(string pName, Action<PlayerData> pSaved = null)
	{
		bool loaded = false;
		Action onLoaded = () => { loaded = true; if (pSaved != null) pSaved(GameManager.Instance.playerData); };
		GameManager.OnGameDataLoaded += onLoaded;
		try
		{
			RootScene.Register();
			Application.LoadLevel("Root");
			Run(() => GameManager.Instance.IsAskingForUsername);
			Assert.False(loaded);
			Type("inputFieldName = " + pName);
			Type("BtnAction_NewPlayer");
			UsernameInterface window = Assert.IsType<UsernameInterface>(MenuManager.Instance.TopMostScreen);
			Run(() => window.newPlayerConfirmPanelGO.activeSelf);
			Type("BtnAction_NewPlayerConfirm");
			Run(() => loaded);
		}
		finally { GameManager.OnGameDataLoaded -= onLoaded; }
		MenuManager menu = MenuManager.Instance;
		Run(() => !(menu.TopMostScreen is GameTitleInterface) && !menu.__isInNavigationStackTransition && !menu.screenSwipper.IsInProgress);
		return GameManager.Instance;
	}

	// The game started again on this device, as the program's next run: the saved player is loaded.
	protected void StartAgain()
	{
		EngineLoop.Reset();
		RootScene.Register();
		Application.LoadLevel("Root");
	}

	// Frames until that tutorial step is the only one shown (the last one gone) and no screen is moving.
	protected void TutorialStep(string pName, int pMaxFrames = 3000)
	{
		Run(() => UnityEngine.Object.FindObjectsOfType<TutorialPanel>().Select(p => p.name).SequenceEqual(new[] { pName + "(Clone)" })
			&& !MenuManager.Instance.__isInNavigationStackTransition && !MenuManager.Instance.screenSwipper.IsInProgress, pMaxFrames);
	}

	// A line typed on the console, carried out; then frames until pDone holds (if given).
	protected void Type(string pLine, Func<bool> pDone = null, int pMaxFrames = 3000)
	{
		_console.Type(pLine);
		Run(() => _console.IsIdle && (pDone == null || pDone()), pMaxFrames);
	}

	// A player past the first battles and the castle builder's tutorial: the castle builder and the PvP battles are open.
	protected static void PastTheTutorials(PlayerData pPlayer)
	{
		pPlayer.PlayerLevel = GameManager.CASTLE_EDITOR_UNLOCK_LEVEL;
		pPlayer.SinglePlayerTutorialComplete = pPlayer.InventoryTutorialComplete = pPlayer.MapEditorTutorialComplete = true;
	}

	// The active object's console name: "Name", or "Name#N" when other active objects share its name.
	protected static string ConsoleName(GameObject pObject)
	{
		List<GameObject> same = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == pObject.name).ToList();
		return same.Count == 1 ? pObject.name : pObject.name + "#" + (same.IndexOf(pObject) + 1);
	}

	// A player past the tutorials who has won every level below pLevel with all its stars: the map opens on pLevel's zone.
	protected static void WonTheLevelsBelow(int pLevel, PlayerData pPlayer)
	{
		PastTheTutorials(pPlayer);
		pPlayer.PlayerLevel = pLevel;
		for (int id = 1; id < pLevel; id++)
			pPlayer.SetCityMasteryLevel(id, new CityStarLevel(true, true, true, true));
	}

	// Frames, each followed by the console's turn, until pDone holds.
	protected void Run(Func<bool> pDone, int pMaxFrames = 3000)
	{
		Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); _console.AfterFrame(); return pDone(); }, pMaxFrames));
	}
}

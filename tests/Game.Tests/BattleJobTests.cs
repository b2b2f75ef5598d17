using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs J3-J9 and J33 (title, tutorials, map, level start, battle round, round result, cinematic, reconnect and
// restart) in the game as the program starts it, the server stand-in in-process; then the rules they rest on.
// Prefab content the jobs read (windows, unlock icons, item drops) is given as a Resources prefab with its script.
public class BattleJobTests : GameTest
{
	private GameManager _gm;
	private MenuManager _menu;

	// The game as the program starts it (host RootScene), a new player created through the username window,
	// run until the game data is loaded and the title screen's hand-over is over; then the player at pLevel.
	private void NewWorld(int pLevel)
	{
		MetaMap2dInterface map = Window<MetaMap2dInterface>("Panel_MetaMap2D");
		map.blockingGO.AddComponent<Canvas>();
		map.airship.enabled = false;
		Prefab<RoundWinHeroUnlock>("InterfaceObjects_New/RoundWinHeroUnlock");
		Prefab<RoundWinUnlock>("InterfaceObjects_New/RoundWinUnlock");
		Prefab<HeroReelObject>("InterfaceObjects_New/SmallHeroReelObject").gameObject.AddComponent<UnityEngine.UI.Button>();
		_gm = StartGame("Hero");
		_menu = Singleton<MenuManager>.Instance;
		Run(() => !_menu.screenSwipper.isClosed && !_menu.screenSwipper.IsInProgress, 600);
		_gm.playerData.PlayerLevel = pLevel;
	}

	// As the prefab would: every serialized reference to an object filled with a blank one (the game's own components wired too).
	private static T Wire<T>(T pComponent, int pDepth = 2) where T : Component
	{
		foreach (FieldInfo field in pComponent.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			Type type = field.FieldType;
			if ((field.GetValue(pComponent) != null && !type.IsArray) || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
				|| typeof(Actor).IsAssignableFrom(type) || typeof(CastleObject).IsAssignableFrom(type))	// the battle's actors are found, not wired
				continue;
			if (type == typeof(GameObject))
				field.SetValue(pComponent, Child(pComponent, field.Name));
			else if (type == typeof(Transform))
				field.SetValue(pComponent, Child(pComponent, field.Name).transform);
			else if (type == typeof(Transform[]))
				field.SetValue(pComponent, new[] { Child(pComponent, field.Name).transform });
			else if (type.IsArray && field.GetValue(pComponent) == null && typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType()))
				field.SetValue(pComponent, Array.CreateInstance(type.GetElementType(), 0));
			else if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()) && pDepth > 0)
			{
				Array items = (Array)field.GetValue(pComponent);
				for (int i = 0; i < items.Length; i++)
					if (items.GetValue(i) == null)
						items.SetValue(Wire(Child(pComponent, field.Name + i).AddComponent(type.GetElementType()), pDepth - 1), i);
			}
			else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				field.SetValue(pComponent, Activator.CreateInstance(type));
			else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && pDepth > 0)
			{
				Component component = Child(pComponent, field.Name).AddComponent(type);
				field.SetValue(pComponent, component);
				if (type.Assembly == typeof(GameManager).Assembly)
					Wire(component, pDepth - 1);
			}
		}
		return pComponent;
	}

	// A wired component on its own object, woken once wired, as a scene object or loaded prefab is.
	private static T Make<T>(string pName) where T : Component
	{
		GameObject go = new GameObject(pName);
		go.SetActive(false);
		T component = Wire(go.AddComponent<T>());
		go.SetActive(true);
		return component;
	}

	// The prefab at that Resources path given its script, as the art would hold it.
	private static T Prefab<T>(string pPath) where T : Component
	{
		GameObject prefab = (GameObject)Resources.Load(pPath);
		return prefab.GetComponent<T>() ?? Wire(prefab.AddComponent<T>());
	}

	private static GameObject Child(Component pParent, string pName)
	{
		GameObject go = new GameObject(pName);
		go.transform.SetParent(pParent.transform, false);
		return go;
	}

	private static RoundOverDetails Result(int pLevelID, bool pHeart, bool pDefenses, bool pTime)
	{
		RoundOverDetails result = new RoundOverDetails();
		result.levelID = pLevelID;
		result.didWin = true;
		result.cityStarLevel = new CityStarLevel(false, pHeart, pDefenses, pTime);
		result.charactersInRound = new PlayerCharacter[0];
		return result;
	}

	// The battle scene's objects as "Main" holds them.
	private Gameplay NewBattle()
	{
		foreach (string coin in new[] { "GoldCoin", "GemCoin", "WoodCoin", "IronCoin", "ElixirCoin" })
			Prefab<ItemDrop>("ItemDrops/" + coin).gameObject.AddComponent<Rigidbody>();
		GameObject battle = new GameObject("Gameplay");
		battle.AddComponent<ProjectileManager>();
		Wire(battle.AddComponent<GameplayCastleLoader>());
		Gameplay gameplay = Wire(battle.AddComponent<Gameplay>());
		gameplay.sfxContainer = new SFXContainer { audioClipList = new List<AudioClip>() };
		return gameplay;
	}

	// The level-1 castle heart as CastleLoader sets it up, on a blank model holding the parts the code looks up by name.
	private static Structure NewHeart(Gameplay pGameplay)
	{
		GameObject model = new GameObject("CastleHeart");
		model.transform.SetParent(pGameplay.actorsParent, false);
		GameObject bar = new GameObject("HealthBarCanvas", typeof(CanvasGroup));
		bar.transform.SetParent(model.transform, false);
		new GameObject("HealthBar", typeof(UnityEngine.UI.Slider)).transform.SetParent(bar.transform, false);
		CastleHeart heart = model.AddComponent<CastleHeart>();
		ActorData data = Singleton<DataManager>.Instance.GetCastleHeartData(1);
		Structure structure = (Structure)CastleLoader.SetUpActorClass(model, data);
		heart.ObjectData = data;
		heart.PlaceableObjData = new PlaceableData();
		heart.PlaceableObjData.objectType = ActorType.CastleHeart;
		structure.placeableObjectUpgradeLvl = 1;
		structure.team = Team.Enemy;
		heart.myActor = structure;
		return structure;
	}

	private T Window<T>(string pPrefabPath) where T : Panel
	{
		T window = Prefab<T>(pPrefabPath);
		if (window.GetComponent<Canvas>() == null)
		{
			window.gameObject.AddComponent<Canvas>();
			window.gameObject.AddComponent<Animator>();
		}
		return window;
	}

	private void Settle()
	{
		Run(() => !_menu.__isInNavigationStackTransition && !_menu.screenSwipper.IsInProgress, 600);
		EngineLoop.Frame();
	}

	// J3: on the game data loaded, the title screen (its splash images downloaded) hands over below the castle
	// builder's level: swiper closed, the map screen pushed, swiper open again.
	[Fact]
	public void J3_TitleScreen_HandsOverToTheMapOnceTheGameDataIsLoaded()
	{
		NewWorld(1);
		GameTitleInterface title = _menu.GetComponentInChildren<GameTitleInterface>(true);
		Run(() => title == null || title.spriteList.Count == GameTitleInterface.MAX_SPLASHSCREENS_LOADED, 600);	// the castle builder replaces it
		Assert.IsType<MetaMap2dInterface>(_menu.TopMostScreen);
		Assert.False(_menu.screenSwipper.isClosed);
	}

	// J5 -> J6: a city tap opens the level's start window; Play spends the energy, downloads the castle layout
	// from the server and hands the level to GameManager.LoadDungeon, which loads the battle scene.
	[Fact]
	public void J6_StartLevel_FromTheCityTap_SpendsEnergyDownloadsTheLayoutAndLoadsTheBattleScene()
	{
		NewWorld(1);
		Window<LevelStartWindow>("Panel_LevelStartWindow");
		_gm.playerData.PlayerPartyMembersID = new int[] { _gm.PlayerCharDataList[0].id, 0, 0 };
		_gm.playerData.SetCinematicAsViewed(1, CinematicEventType.Start);
		MetaMap2dCity city = Make<MetaMap2dCity>("City");
		city.cityID = 1;

		city.BtnAction_SelectCity();
		Settle();
		LevelStartWindow window = Assert.IsType<LevelStartWindow>(_menu.TopMostScreen);
		int energy = _gm.playerData.PlayerEnergy;
		window.PlaySelectedLevel();
		Run(() => Application.loadedLevelName == "Main", 600);
		Settle();

		LevelDetails level = _gm.GetLevelDetails(1);
		Assert.Equal(energy - level.energyCost, _gm.playerData.PlayerEnergy);
		Assert.Contains(Singleton<XMLLayoutManager>.Instance.allXMLLayouts, l => l.castleID == 1);
		Assert.Same(level, _gm.gameRoundData.curLevelDetails);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<Gameplay>());	// the battle scene, which goes on to load the castle
	}

	// J6 rules: Play with an empty party, or with less energy than the level costs, launches nothing.
	[Fact]
	public void J6_PlayIsRefusedWithAnEmptyPartyOrTooLittleEnergy()
	{
		NewWorld(1);
		Window<LevelStartWindow>("Panel_LevelStartWindow");
		LevelDetails level = _gm.GetLevelDetails(1);
		Assert.True(level.energyCost > 0);
		_menu.DisplayLevelStartWindow(level);
		Settle();
		LevelStartWindow window = Assert.IsType<LevelStartWindow>(_menu.TopMostScreen);

		_gm.playerData.PlayerPartyMembersID = new int[3];
		int energy = _gm.playerData.PlayerEnergy;
		window.PlaySelectedLevel();
		Settle();
		_gm.playerData.PlayerPartyMembersID = new int[] { _gm.PlayerCharDataList[0].id, 0, 0 };
		_gm.playerData.PlayerEnergy = energy = level.energyCost - 1;
		window.PlaySelectedLevel();
		Settle();

		Assert.Equal(energy, _gm.playerData.PlayerEnergy);
		Assert.False(_menu.screenSwipper.isClosed);
		Assert.IsType<IAPEnergyInterface>(_menu.TopMostScreen);	// short of energy: the refill window over the start window
		Assert.NotEqual("Main", Application.loadedLevelName);	// the castle builder's scene since the title's hand-over
	}

	// J5: a city above the player's level is locked and shows its info instead.
	[Fact]
	public void J5_LockedCityShowsItsInfo_NotTheStartWindow()
	{
		NewWorld(1);
		Window<LevelStartWindow>("Panel_LevelStartWindow");
		Window<CityInfoInterface>("Panel_CityInfoPopup");
		MetaMap2dCity city = Make<MetaMap2dCity>("City");
		city.cityID = 2;
		city.BtnAction_SelectCity();
		Settle();
		Assert.IsType<CityInfoInterface>(_menu.TopMostScreen);
		Assert.Equal(2, _gm.gameRoundData.curLevelDetails.levelID);
	}

	// J8: a first win of the highest level unlocks the next one, keeps the best stars, pays the level-up
	// cash and the round's rewards; Next (cinematic seen) goes back to the map and opens the next level.
	[Fact]
	public void J8_StoryWin_UnlocksTheNextLevel_AwardsRewards_AndNextOpensLevelTwo()
	{
		NewWorld(1);
		Window<RoundWinWindow>("Panel_RoundWinWindow");
		Window<LevelStartWindow>("Panel_LevelStartWindow");
		int hardCash = _gm.playerData.HardCash, softCash = _gm.playerData.SoftCash;

		RoundOverDetails result = Result(1, true, false, true);
		result.rewardSoftCash = 100;
		result.pickupGold = 7;
		_gm.OnLevelWin(result);
		Settle();
		RoundWinWindow window = Assert.IsType<RoundWinWindow>(_menu.TopMostScreen);
		Run(() => window.btnNext.interactable, 2000);

		Assert.Equal(2, _gm.playerData.PlayerLevel);
		Assert.Equal(hardCash + GameManager.LEVEL_UP_REWARD_HARD_CASH, _gm.playerData.HardCash);
		Assert.Equal(softCash + 107, _gm.playerData.SoftCash);
		Assert.Equal(1 + 2 + 8, _gm.playerData.GetCityStarLevel(1).GetBitFlags());
		Assert.True(_gm.playerData.GetCityStarLevel(2).unlocked);

		_gm.playerData.SetCinematicAsViewed(1, CinematicEventType.Win);
		window.BtnAction_NextLevel();
		Run(() => _gm.gameRoundData.curLevelDetails != null && _gm.gameRoundData.curLevelDetails.levelID == 2, 600);
		Settle();
		Assert.IsType<LevelStartWindow>(_menu.TopMostScreen);
		Assert.False(_gm.isLoadingNextLevel);
	}

	// J8 rules: a replay of a won level keeps the better stars and neither levels up nor pays the level-up cash.
	[Fact]
	public void J8_ReplayWin_MergesStarsWithoutLevelUp()
	{
		NewWorld(3);
		_gm.playerData.SetCityMasteryLevel(1, new CityStarLevel(true, true, true, false));
		int hardCash = _gm.playerData.HardCash;
		_gm.OnLevelWin(Result(1, true, false, true));
		Assert.Equal(3, _gm.playerData.PlayerLevel);
		Assert.Equal(hardCash, _gm.playerData.HardCash);
		Assert.Equal(3, _gm.playerData.GetCityStarLevel(1).StarCount());
	}

	// J9: the win cinematic downloads its slides, loads the battle stage scene, and on close marks itself seen
	// and (Next pressed) returns to the map with the next level.
	[Fact]
	public void J9_WinCinematic_ShowsSlides_MarksSeenOnClose_AndGoesOnToTheNextLevel()
	{
		NewWorld(2);
		SlideshowInterface slideshow = Window<SlideshowInterface>("Panel_CinematicSlideshow");
		foreach (GameObject holder in new[] { slideshow.cinematicHolder1, slideshow.cinematicHolder2 })
		{
			holder.AddComponent<UnityEngine.UI.Image>();
			holder.AddComponent<CanvasGroup>();
		}
		Window<LevelStartWindow>("Panel_LevelStartWindow");

		_gm.ExitBattlefield(Panel.PanelNames.SlideShow, 1, true, true);
		Run(() => Application.loadedLevelName == "Main", 600);
		slideshow = Assert.IsType<SlideshowInterface>(_menu.TopMostScreen);
		Assert.NotEmpty(slideshow.spriteList);
		Assert.True(slideshow.btnNext.interactable);
		Assert.False(_gm.playerData.HasCinematicBeenViewed(1, CinematicEventType.WinAndShowNext));

		slideshow.Close();
		Run(() => _gm.gameRoundData.curLevelDetails != null && _gm.gameRoundData.curLevelDetails.levelID == 2, 600);
		Assert.True(_gm.playerData.HasCinematicBeenViewed(1, CinematicEventType.WinAndShowNext));
	}

	// J4: a tutorial starts on its linked screen, disables the other controls, steps on when its button is
	// pressed, and at its end re-enables them, announces TutorialEnded and stays completed.
	[Fact]
	public void J4_Tutorial_StepsThroughItsPanelsAndEndsCompleted()
	{
		NewWorld(1);
		TutorialManager tutorials = Singleton<TutorialManager>.Instance;
		tutorials.ResetTutorialCompletion();
		GameEventRecorder recorder = _gm.gameObject.AddComponent<GameEventRecorder>();
		Singleton<GameEventManager>.Instance.Subscribe(GameEventType.TutorialEnded, recorder.OnGameEvent);
		Panel screen = Make<ReconnectWindow>("Panel_Screen(Clone)");
		screen.gameObject.AddComponent<Canvas>();
		screen.transform.SetParent(_menu.transform, false);
		UnityEngine.UI.Button other = Child(screen, "Other").AddComponent<UnityEngine.UI.Button>();
		_menu.PushToScreen(screen);
		Settle();

		ButtonTutorialPanel step1 = Window<ButtonTutorialPanel>("Tutorials/Step1");
		step1.linkedPanel = "Panel_Screen";
		InstantEndTutorial step2 = Window<InstantEndTutorial>("Tutorials/Step2");
		step2.tutorialTransitionType = TutorialTransitionType.DontWait;
		tutorials.singlePlayerTutorialPrefabs = new TutorialPanel[] { step1, step2 };

		tutorials.StartTutorial(TutorialType.SinglePlayer);
		EngineLoop.Frame();
		Assert.True(tutorials.IsTutorialActive(TutorialType.SinglePlayer));
		Assert.False(other.enabled);
		ButtonTutorialPanel shown = UnityEngine.Object.FindObjectOfType<ButtonTutorialPanel>();
		shown.button.onClick.Invoke();
		Run(() => !tutorials.IsTutorialActive(), 20);

		Assert.True(other.enabled);
		Assert.Single(recorder.received);
		Assert.True(_gm.playerData.SinglePlayerTutorialComplete);
		tutorials.StartTutorial(TutorialType.SinglePlayer);
		Assert.False(tutorials.IsTutorialActive());
	}

	// J33: with no connection at start the reconnect window comes up and the start waits; its retry, the
	// server reachable again, connects, takes the window down and the start goes on to the new player.
	[Fact]
	public void J33_NoConnectionAtStart_ReconnectRetryResumesTheStart()
	{
		Window<ReconnectWindow>("Panel_ReconnectWindow");
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
		RootScene.Register();
		Application.LoadLevel("Root");
		_menu = Singleton<MenuManager>.Instance;
		Run(() => _menu.TopMostScreen is ReconnectWindow, 3000);
		Assert.False(PHPConnectManager.Instance.IsConnected);

		Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.Url);
		((ReconnectWindow)_menu.TopMostScreen).BtnAction_RetryConnection();
		Run(() => GameManager.Instance.IsAskingForUsername, 3000);
		Assert.True(PHPConnectManager.Instance.IsConnected);
		Assert.IsType<UsernameInterface>(_menu.TopMostScreen);
	}

	// J33: the soft restart (after an account restore) empties the world, persistent managers included, and
	// loads "Root" again: the game starts from scratch and logs the same player in.
	[Fact]
	public void J33_SoftRestart_RebuildsTheGameAndLogsTheSamePlayerIn()
	{
		NewWorld(1);
		GameManager oldGame = _gm;
		int playerID = _gm.playerData.PlayerID;
		bool loaded = false;
		System.Action onLoaded = delegate() { loaded = true; };
		GameManager.OnGameDataLoaded += onLoaded;
		oldGame.RestartApplication(null);
		Run(() => loaded, 3000);
		GameManager.OnGameDataLoaded -= onLoaded;
		Assert.True(oldGame == null && _menu == null);
		Assert.Equal("Root", Application.loadedLevelName);
		Assert.Equal(playerID, GameManager.Instance.playerData.PlayerID);
		Assert.True(GameManager.Instance.playerData.IsPlayerLoggedIn);
	}

	// The level-1 battle as GameManager.LoadDungeon starts it, on a castle holding its heart (hero and castle
	// models, and so the party's spawn, need art: the party is empty here). Runs until the loop goes.
	private Gameplay StartBattle()
	{
		Gameplay gameplay = NewBattle();
		NewHeart(gameplay);
		_gm.playerData.PlayerPartyMembersID = new int[3];
		_gm.currentGameplay = gameplay;
		gameplay.Initialize(_gm.GetLevelDetails(1), null, Make<GameRoundHUD>("HUD"), new CastleLayout(), false);
		gameplay.StartGameRound(true);
		EngineLoop.RunUntil(() => false, 40);	// past the round's one-second start
		Assert.True(gameplay.IsGameLoopRunning);
		return gameplay;
	}

	// J7: destroying the castle heart ends the round won, and the story result follows: all three stars
	// (heart, no defences left, inside the goal time) and the next level unlocked; closing the win window
	// (cinematic seen) leaves the battlefield for the map.
	[Fact]
	public void J7_BattleRound_HeartDestroyedWinsTheRoundWithItsStars()
	{
		NewWorld(1);
		Window<RoundWinWindow>("Panel_RoundWinWindow");
		_gm.playerData.SetCinematicAsViewed(1, CinematicEventType.Win);
		Gameplay gameplay = StartBattle();
		gameplay.EnemyDied(gameplay.castleHeart.myActor);
		Run(() => _menu.TopMostScreen is RoundWinWindow, 300);
		Assert.Equal(2, _gm.playerData.PlayerLevel);
		Assert.False(gameplay.IsGameLoopRunning);
		Assert.Equal(3, _gm.playerData.GetCityStarLevel(1).StarCount());

		((RoundWinWindow)_menu.TopMostScreen).BtnAction_CloseWindow();
		Run(() => _menu.TopMostScreen is MetaMap2dInterface && !_menu.screenSwipper.isClosed, 600);
		Assert.Null(_gm.currentGameplay);
		Assert.Equal(GameState.Menu, _gm.gameState);
	}

	// J8 lose: the round lost shows the lose window; Revive is refused without the hard cash, and with it
	// charges SINGLEPLAYER_REVIVE_COST, closes the window and resumes the round.
	[Fact]
	public void J8_Lose_ReviveChargesItsCostOrIsRefused()
	{
		NewWorld(1);
		Window<RoundLoseWindow>("Panel_RoundLoseWindow");
		Gameplay gameplay = StartBattle();
		gameplay.EndGameRound(false);
		Settle();
		RoundLoseWindow window = Assert.IsType<RoundLoseWindow>(_menu.TopMostScreen);
		Assert.True(gameplay.IsPaused);

		_gm.playerData.HardCash = GameManager.SINGLEPLAYER_REVIVE_COST - 1;
		window.BtnAction_Revive();
		Settle();
		Assert.Same(window, _menu.TopMostScreen);
		Assert.Equal(GameManager.SINGLEPLAYER_REVIVE_COST - 1, _gm.playerData.HardCash);

		_gm.playerData.HardCash = GameManager.SINGLEPLAYER_REVIVE_COST + 2;
		window.BtnAction_Revive();
		Settle();
		Assert.IsType<MetaMap2dInterface>(_menu.TopMostScreen);
		Assert.Equal(2, _gm.playerData.HardCash);
		Assert.False(gameplay.IsPaused);
	}
}

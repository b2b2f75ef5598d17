using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Tutorials, map, level start, battle round, round result and cinematic in the game as the program starts it, the server
// stand-in in-process, the player's taps typed on the console; then the rules they rest on.
public class BattleJobTests : GameTest
{
	private GameManager _gm;
	private MenuManager _menu;

	// A new player from the username window to the map.
	private PlayerData NewPlayer()
	{
		_gm = StartGame("Hero");
		_menu = MenuManager.Instance;
		return _gm.playerData;
	}

	// The screens' navigation has settled.
	private bool Settled()
	{
		return !_menu.__isInNavigationStackTransition && !_menu.screenSwipper.IsInProgress;
	}

	private T Top<T>() where T : Panel
	{
		Run(() => _menu.TopMostScreen is T && Settled());
		return (T)_menu.TopMostScreen;
	}

	// A returning player who has won the levels below pLevel, seen its start cinematic and been asked for a rating:
	// from the castle builder, where the title hands over, to the map.
	private PlayerData PlayerAtLevel(int pLevel)
	{
		_gm = StartGame("Hero", p => { WonTheLevelsBelow(pLevel, p); p.SetCinematicAsViewed(pLevel, CinematicEventType.Start); p.SetLastLevelRatePrompt(pLevel); });
		_menu = MenuManager.Instance;
		Top<MapEditorInterface>();
		Type("BtnAction_Campaingn");
		Top<MetaMap2dInterface>();
		return _gm.playerData;
	}

	// The first city tapped on the map, its level's first hero (free) recruited from the start window's mugshots; the play
	// button unlocks once the hero stands in the party.
	private LevelStartWindow LevelOneWithItsHero()
	{
		return LevelWithItsHero("Kingdom01-Citiy-01");
	}

	private LevelStartWindow LevelWithItsHero(string pCity)
	{
		Type(pCity + " BtnAction_SelectCity");
		Top<LevelStartWindow>();
		Type("BtnAction_SelectHero SmallHeroReelObject(Clone)#1");
		Top<UIHeroInfoPopupInterface>();
		Type("BtnAction_Recruit");
		LevelStartWindow window = Top<LevelStartWindow>();
		Run(() => window.btnPlay.interactable);
		return window;
	}

	// The battle started: the round's loop running with the party spawned.
	private Gameplay Battle()
	{
		Run(() => _gm.currentGameplay is Gameplay && ((Gameplay)_gm.currentGameplay).IsGameLoopRunning);
		return (Gameplay)_gm.currentGameplay;
	}

	// What the server stand-in keeps of the player: a field of its user row.
	private string ServerUser(string pField)
	{
		object calls = typeof(GameServer.Server).GetField("_calls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_server);
		IEnumerable users = (IEnumerable)calls.GetType().GetField("_users", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(calls);
		IDictionary<string, string> user = users.Cast<IDictionary<string, string>>().Single(u => u["player_id"] == _gm.playerData.PlayerID.ToString());
		string value;
		return user.TryGetValue(pField, out value) ? value : string.Empty;
	}

	// Lets the requests already queued reach the server (PHPHandler sends them in order).
	private void Flush()
	{
		PHPRequest request = PHPConnectManager.Instance.SendRequest_GetUserOwnedItemData(_gm.playerData.PlayerID);
		Run(() => request.isHandled);
	}

	// The heroes screen, opened the first time, runs the inventory tutorial: each step shown over the screen, stepped
	// by the button it points at (the inventory button, the weapons tab, the free Long Bow, then its continue buttons);
	// at its end the bow is the player's and the tutorial is saved as completed and does not start again.
	[Fact]
	public void InventoryTutorial_StepsShownAndSteppedByTheirButtons_CompletedAndSaved()
	{
		PlayerData player = NewPlayer();
		LevelOneWithItsHero();	// the tutorial dresses the archer
		Type("BtnAction_Close");
		Top<MetaMap2dInterface>();
		Assert.False(player.InventoryTutorialComplete);
		Type("BtnAction_OpenHeroMenu");
		HeroInterface heroes = Top<HeroInterface>();
		TutorialManager tutorials = TutorialManager.Instance;

		string[] steps = { "Part1Step1", "Part1Step2", "Part1Step3", "Part1Step4", "Part1Step5" };
		foreach (string name in steps)
		{
			TutorialPanel step = null;
			Run(() => (step = UnityEngine.Object.FindObjectOfType<TutorialPanel>()) != null && step.name.StartsWith(name));
			Assert.True(tutorials.IsTutorialActive(TutorialType.Inventory));
			Assert.Same(heroes, _menu.TopMostScreen);
			TutorialObjectTracker arrow = step.GetComponentInChildren<TutorialObjectTracker>();
			if (name == "Part1Step2")
				Type("BtnAction_SwitchToWeaponInventoryStore");	// the weapons tab: its toggle is switched on by the screen
			else if (step.transform.Find("ContinueButton") != null)
				Type("ContinueButton OnPointerClick");
			else
				Type(ConsoleName(arrow.targetGameObject) + " OnPointerClick");
		}
		Run(() => !tutorials.IsTutorialActive() && UnityEngine.Object.FindObjectOfType<TutorialPanel>() == null);	// the last step dismissed
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(2));	// the Long Bow, free
		Assert.True(player.InventoryTutorialComplete);	// kept in PlayerPrefs
		tutorials.StartTutorial(TutorialType.Inventory);
		Assert.False(tutorials.IsTutorialActive());
	}

	// A new player's first battle runs the single-player tutorial on the round's HUD, stepped by what the player does:
	// walking out (a tap ahead), tapping the monster, killing it, a skill, the won round; the win window's next button,
	// the second level's play button and round, its next button, the castle builder unlocked, then the map's continue button
	// ends it, saved as completed.
	[Fact]
	public void SinglePlayerTutorial_SteppedByTapsAndButtons_FromTheFirstBattleToTheMap_CompletedAndSaved()
	{
		PlayerData player = NewPlayer();
		player.SetCinematicAsViewed(1, CinematicEventType.Start);
		player.SetCinematicAsViewed(2, CinematicEventType.Start);
		TutorialManager tutorials = TutorialManager.Instance;
		LevelOneWithItsHero();
		Type("BtnAction_PlaySelectedLevel");
		Gameplay battle = Battle();
		EnemyCharacter monster = UnityEngine.Object.FindObjectsOfType<EnemyCharacter>().Single();
		TutorialStep("Part2Step1", 5000);
		Assert.True(tutorials.IsTutorialActive(TutorialType.SinglePlayer));
		Type("tap " + monster.name);	// the heroes walk out of the dock towards it
		TutorialStep("Part2Step2", 5000);
		Type("tap " + monster.name);	// the monster selected as the target
		TutorialStep("Part2Step3", 5000);
		Run(() => monster.IsDead, 100000);
		TutorialStep("Part2Step4", 5000);
		Type("HeroHUD BtnAction_Skill 1");
		TutorialStep("Part2Step5", 5000);
		Type("BtnAction_AutoPlayToggle");
		TutorialStep("Part2Step6", 5000);
		Run(() => Top<RoundWinWindow>().btnNext.interactable);
		Type("BtnAction_NextLevel");
		TutorialStep("Part2Step7", 5000);
		Run(() => Top<LevelStartWindow>().btnPlay.interactable);
		Type("BtnAction_PlaySelectedLevel");
		TutorialStep("Part2Step8", 5000);
		if (!Battle().IsAutoPlaying)
			Type("BtnAction_AutoPlayToggle");
		TutorialStep("Part2Step9", 5000);
		Run(() => Top<RoundWinWindow>().btnNext.interactable);
		Type("BtnAction_NextLevel");
		SlideshowInterface slideshow = Top<SlideshowInterface>();	// the second level's win cinematic
		while (_menu.TopMostScreen == slideshow)
		{
			Run(() => _menu.TopMostScreen != slideshow || slideshow.btnNext.interactable);
			if (_menu.TopMostScreen == slideshow)
				Type("BtnAction_NextImage", () => _menu.TopMostScreen != slideshow || !slideshow.btnNext.interactable);
		}
		Top<CastleBuilderLockInterface>();	// the castle builder unlocked, shown over the map: its button leads there
		Type("BtnAction_GoToCastleBuilder");
		Top<MapEditorInterface>();
		Type("BtnAction_Campaingn");	// back to the map: its first step points at the party, the castle and the next city
		Top<MetaMap2dInterface>();
		TutorialStep("Part3Step1", 5000);
		Type("ContinueButton OnPointerClick");
		TutorialStep("Part3V2Step5", 5000);	// the next city shown
		Type("ContinueButton OnPointerClick");
		Run(() => !tutorials.IsTutorialActive() && UnityEngine.Object.FindObjectOfType<TutorialPanel>() == null);
		Assert.True(player.SinglePlayerTutorialComplete);
		Assert.Equal(3, player.PlayerLevel);
		// each screen left behind on the way out of a battle (the map and the level start window, hidden under it) has run
		// its leave-taking while it was shown
		Assert.DoesNotContain("couldn't be started", ErrorLog);
	}

	// With auto-play on, the archer stops at her bow's range, trades hits with the castle's monster until it dies, picks
	// up the gold it drops when the player taps it; the party's second hero, selected, uses its skill and shoots the castle's
	// heart down: the round is won, the win window opens, the next level is unlocked and the win pays the loot.
	[Fact]
	public void BattleRound_AutoPlay_HeroKillsTheMonsterAndTheHeart_RoundWon()
	{
		PlayerData player = NewPlayer();
		player.SetCinematicAsViewed(1, CinematicEventType.Start);
		player.SinglePlayerTutorialComplete = true;	// a returning player: the first battle's tutorial has a test of its own
		LevelStartWindow window = LevelOneWithItsHero();
		_gm.GetPlayerCharacterData(2).charState = RecruitState.Recruited;	// a second hero, recruited, put in the party
		Type("BtnAction_SelectHero SmallHeroReelObject(Clone)#2", () => window.btnPlay.interactable);
		Assert.Equal(new[] { 1, 2, 0 }, player.PlayerPartyMembersID);
		Type("BtnAction_PlaySelectedLevel");
		Gameplay battle = Battle();
		Assert.IsType<GameRoundHUD>(_menu.TopMostScreen);

		Type("BtnAction_AutoPlayToggle");
		Assert.True(battle.IsAutoPlaying);
		PlayerCharacter hero = battle.AllPlayers[0];
		EnemyCharacter monster = UnityEngine.Object.FindObjectsOfType<EnemyCharacter>().Single();
		Actor heart = battle.castleHeart.myActor;
		Run(() => hero.actorsInAttackRadius.Contains(monster), 100000);
		Assert.Equal(6f, hero.totalAttackRange);	// the bow's range (EquipmentData_Weapon)
		Assert.InRange(Vector3.Distance(hero.transform.position, monster.transform.position), 3f, 6f);

		string log = Output(() => Run(() => monster.IsDead, 100000));
		Assert.True(hero.myActorData.health < hero.HealthMax);	// the monster hit back
		Assert.DoesNotContain("Could not locate", log);	// the hits' damage indicators and flashes are in the battle scene
		// the monster's gold falls onto the floor and rests there; tapped, the hero walks into it and picks it up
		ItemDrop coin = null;
		Run(() => (coin = UnityEngine.Object.FindObjectOfType<ItemDrop>()) != null && coin.GetComponent<Rigidbody>().velocity == Vector3.zero);
		Type("tap GoldCoin(Clone)", () => !coin.IsActive);
		int loot = monster.myActorData.destroyReward, gold = player.SoftCash;
		Assert.Equal(loot, battle.GoldLoot);
		PlayerCharacter second = battle.AllPlayers[1];
		Type("HeroHUD BtnAction_SelectHero 2", () => battle.ActivePlayers[0] == second);
		Type("HeroHUD BtnAction_Skill 1");
		Assert.True(second.Mana < second.ManaMax);
		Run(() => _menu.TopMostScreen is RoundWinWindow, 100000);
		Assert.True(heart.IsDead);
		Assert.False(hero.IsDead);
		Assert.DoesNotContain("couldn't be started", ErrorLog);	// every hero of the party equipped
		Assert.Equal(2, player.PlayerLevel);
		Assert.True(player.GetCityStarLevel(2).unlocked);
		Run(() => ServerUser("soft_cash") == (gold + _gm.gameRoundData.curLevelDetails.softCashReward + loot).ToString());	// the win pays the loot
	}

	// On the map a locked city (above the player's level) shows its info; the first city opens its level's start window.
	[Fact]
	public void Map_LockedCityShowsItsInfo_UnlockedCityOpensItsLevelStart()
	{
		NewPlayer();
		string screen = Output(() => { Type("Kingdom01-Citiy-02 BtnAction_SelectCity"); Top<CityInfoInterface>(); });
		Assert.Contains("buttons: PopScreen", screen);	// the console shows how to leave the popup
		Assert.Equal(2, _gm.gameRoundData.curLevelDetails.levelID);

		Type("PopScreen");	// the popup's close button
		Top<MetaMap2dInterface>();
		Type("Kingdom01-Citiy-01 BtnAction_SelectCity");
		Top<LevelStartWindow>();
		Assert.Equal(1, _gm.gameRoundData.curLevelDetails.levelID);
	}

	// Winning level 3, the first zone's last city, unlocks level 4: Next takes the map to the second zone, its cities
	// (levels 4 to 8) shown with only level 4's open, and opens level 4's start window. Once the last level is unlocked,
	// the map shown again opens all of them and counts the stars.
	[Fact]
	public void Map_LevelFourUnlocked_TheSecondZoneShowsItsCities_UpToTheLastLevel()
	{
		PlayerData player = PlayerAtLevel(3);
		player.SetCinematicAsViewed(3, CinematicEventType.Win);
		LevelWithItsHero("Kingdom01-Citiy-03");
		Type("BtnAction_PlaySelectedLevel");
		Battle();
		Type("BtnAction_AutoPlayToggle");
		Run(() => _menu.TopMostScreen is RoundWinWindow, 100000);
		Run(() => Top<RoundWinWindow>().btnNext.interactable);
		Type("BtnAction_NextLevel");
		MetaMap2dCity[] cities = null;
		Run(() => _menu.TopMostScreen is LevelStartWindow && Settled()
			&& (cities = UnityEngine.Object.FindObjectsOfType<MetaMap2dCity>().OrderBy(c => c.cityID).ToArray()).Length > 0 && cities[0].cityID == 4 && cities[1].IsLocked);
		Assert.Equal(4, _gm.gameRoundData.curLevelDetails.levelID);
		Assert.Equal(new[] { 4, 5, 6, 7, 8 }, cities.Select(c => c.cityID));
		Assert.Equal(new[] { false, true, true, true, true }, cities.Select(c => c.IsLocked));

		// levels 4 to 7 won (as a cheat would), the last one unlocked
		WonTheLevelsBelow(8, player);
		player.SetCityMasteryLevel(8, new CityStarLevel(true, false, false, false));
		player.SetLastLevelRatePrompt(8);
		Type("BtnAction_Close");
		Top<MetaMap2dInterface>();
		Type("BtnAction_OpenCastleBuilder");
		Top<MapEditorInterface>();
		Type("BtnAction_Campaingn");
		MetaMap2dInterface map = Top<MetaMap2dInterface>();
		Run(() => (cities = UnityEngine.Object.FindObjectsOfType<MetaMap2dCity>()).Length == 5 && cities.All(c => !c.IsLocked));
		Assert.Equal("21", map.starCountText.text);

		// the first zone, where no city is the player's level, chosen on the world map: the map shows its cities
		Type("BtnAction_OpenWorldMap");
		Top<WorldMapWindow>();
		Type("Zone_1 BtnAction_SelectZone");
		Run(() => Settled() && (cities = UnityEngine.Object.FindObjectsOfType<MetaMap2dCity>()).Length == 3 && cities.All(c => c.cityID <= 3));
	}

	// The level's free hero recruited from the start window joins the party (saved on the server); Play spends the
	// level's energy, downloads the castle layout and loads the battle scene, where the party spawns and the round runs.
	[Fact]
	public void LevelStart_PartySet_PlaySpendsEnergy_LoadsTheLayoutAndTheBattle()
	{
		PlayerData player = NewPlayer();
		player.SetCinematicAsViewed(1, CinematicEventType.Start);	// seen on an earlier play
		LevelOneWithItsHero();
		Assert.Equal(new[] { 1, 0, 0 }, player.PlayerPartyMembersID);
		int energy = player.PlayerEnergy, cost = _gm.GetLevelDetails(1).energyCost;
		Assert.True(cost > 0);

		Type("BtnAction_PlaySelectedLevel");
		Gameplay battle = Battle();
		Assert.Equal("Main", Application.loadedLevelName);
		Assert.Equal(energy - cost, player.PlayerEnergy);
		Assert.Contains(XMLLayoutManager.Instance.allXMLLayouts, l => l.castleID == 1);
		Assert.Equal(1, battle.CurrentLevelDetails.levelID);
		Assert.Equal("Velma", Assert.Single(battle.AllPlayers).myActorData.displayName);
		Assert.NotNull(battle.castleHeart);

		Flush();
		Assert.Equal((energy - cost).ToString(), ServerUser("energy"));
		Assert.StartsWith("1", ServerUser("current_chars"));
	}

	// Play with an empty party launches nothing; with less energy than the level costs the energy window comes up.
	[Fact]
	public void PlayIsRefusedWithAnEmptyPartyOrTooLittleEnergy()
	{
		PlayerData player = NewPlayer();
		Type("Kingdom01-Citiy-01 BtnAction_SelectCity");
		LevelStartWindow window = Top<LevelStartWindow>();
		int energy = player.PlayerEnergy;
		Type("BtnAction_PlaySelectedLevel");
		Run(() => Settled());
		Assert.Same(window, _menu.TopMostScreen);
		Assert.Equal(energy, player.PlayerEnergy);

		LevelOneWithItsHero();
		player.PlayerEnergy = energy = _gm.GetLevelDetails(1).energyCost - 1;
		Type("BtnAction_PlaySelectedLevel");
		Top<IAPEnergyInterface>();
		Assert.Equal(energy, player.PlayerEnergy);
		Assert.NotEqual("Main", Application.loadedLevelName);
	}

	// A first play of a level shows its start cinematic: the slides (the server's) stepped by Next, the last one
	// closes it, marked seen, and the level's battle loads.
	[Fact]
	public void StartCinematic_SlidesSteppedByNext_MarkedSeen_ThenTheBattle()
	{
		PlayerData player = NewPlayer();
		LevelOneWithItsHero();
		Type("BtnAction_PlaySelectedLevel");
		SlideshowInterface slideshow = Top<SlideshowInterface>();
		Assert.False(player.HasCinematicBeenViewed(1, CinematicEventType.Start));
		int next = 0;
		while (_menu.TopMostScreen == slideshow)
		{
			Run(() => _menu.TopMostScreen != slideshow || slideshow.btnNext.interactable);
			if (_menu.TopMostScreen != slideshow)
				break;
			Assert.NotNull(slideshow.cinematicHolder1.GetComponent<UnityEngine.UI.Image>().sprite ?? slideshow.cinematicHolder2.GetComponent<UnityEngine.UI.Image>().sprite);
			Type("BtnAction_NextImage", () => _menu.TopMostScreen != slideshow || !slideshow.btnNext.interactable);
			next++;
		}
		Assert.Equal(GameServer.Server.CINEMATIC_IMAGES, next);
		Assert.True(player.HasCinematicBeenViewed(1, CinematicEventType.Start));
		Assert.Equal(1, Battle().CurrentLevelDetails.levelID);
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

	// A first win of the highest level unlocks the next one, keeps its stars and pays the level-up cash and
	// the round's rewards; a replay of a won level keeps the better stars and neither levels up nor pays the level-up cash;
	// the last level's Next goes to the map.
	[Fact]
	public void FirstWinLevelsUpAndPays_ReplayMergesStarsWithoutLevelUp()
	{
		PlayerData player = NewPlayer();
		int hardCash = player.HardCash, softCash = player.SoftCash;
		RoundOverDetails result = Result(1, true, false, true);
		result.rewardSoftCash = 100;
		result.pickupGold = 7;
		_gm.OnLevelWin(result);
		RoundWinWindow window = Top<RoundWinWindow>();
		Run(() => window.btnNext.interactable);
		Assert.Equal(2, player.PlayerLevel);
		Assert.Equal(hardCash + GameManager.LEVEL_UP_REWARD_HARD_CASH, player.HardCash);
		Assert.Equal(softCash + 107, player.SoftCash);
		Assert.Equal(1 + 2 + 8, player.GetCityStarLevel(1).GetBitFlags());
		Assert.True(player.GetCityStarLevel(2).unlocked);

		hardCash = player.HardCash;
		_gm.OnLevelWin(Result(1, true, true, false));
		Assert.Equal(2, player.PlayerLevel);
		Assert.Equal(hardCash, player.HardCash);
		Assert.Equal(3, player.GetCityStarLevel(1).StarCount());

		// the last level won: Next lands on the map, there being no next level
		WonTheLevelsBelow(8, player);
		player.SetCinematicAsViewed(8, CinematicEventType.Win);
		player.SetLastLevelRatePrompt(8);
		_gm.OnLevelWin(Result(8, true, true, true));
		Run(() => Top<RoundWinWindow>().btnNext.interactable);
		Type("BtnAction_NextLevel");
		Top<MetaMap2dInterface>();
	}

	// A later level lost by play: a lone starting hero (the free archer with her starting bow) falls to the castle's
	// monsters and the lose window shows over the paused battle; Revive is refused without the hard cash, and with it
	// charges SINGLEPLAYER_REVIVE_COST (saved on the server), closes the window and resumes the round.
	[Fact]
	public void LostRound_ALoneStartingHeroFallsOnALaterLevel_ReviveChargesItsCostOrIsRefused()
	{
		PlayerData player = PlayerAtLevel(8);
		LevelWithItsHero("Kingdom02-Citiy-08");
		Type("BtnAction_PlaySelectedLevel");
		Gameplay battle = Battle();
		Assert.Equal(8, battle.CurrentLevelDetails.levelID);
		Type("BtnAction_AutoPlayToggle");
		Run(() => _menu.TopMostScreen is RoundLoseWindow, 100000);	// the castle's monsters kill the hero
		RoundLoseWindow window = Top<RoundLoseWindow>();
		Assert.True(battle.AllPlayers[0].IsDead);
		Assert.True(battle.IsPaused);

		player.HardCash = GameManager.SINGLEPLAYER_REVIVE_COST - 1;
		Type("BtnAction_Revive");
		Run(() => Settled());
		Assert.Same(window, _menu.TopMostScreen);
		Assert.Equal(GameManager.SINGLEPLAYER_REVIVE_COST - 1, player.HardCash);

		player.HardCash = GameManager.SINGLEPLAYER_REVIVE_COST + 2;
		Type("BtnAction_Revive");
		Top<GameRoundHUD>();
		Assert.Equal(2, player.HardCash);
		Run(() => !battle.IsPaused);	// resumed once the revived hero is in, equipped
		Flush();
		Assert.Equal("2", ServerUser("hard_cash"));
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

// Options, notifications, expansion packs, ads, analytics, announcements and the rating prompt
// from the program's start with the server stand-in; the player's finger is the console.
public class MetaJobTests : GameTest
{
	GameManager _gm;
	MenuManager Menu { get { return Singleton<MenuManager>.Instance; } }

	// The game started as the program starts it, a new player named in the username window; frames until the title's
	// hand-over to the map is over.
	void Start()
	{
		_gm = StartGame("Alice");
		Settle();
	}

	void Settle()
	{
		Run(() => Menu.TopMostScreen != null && !(Menu.TopMostScreen is GameTitleInterface) && !Menu.__isInNavigationStackTransition
			&& !Menu.screenSwipper.IsInProgress && !Menu.screenSwipper.isClosed);
	}

	// The player raised to pLevel (tutorials done and the levels below won, as a restored account has them), saved on the
	// server; the game started again on the device: the title hands over to the castle builder.
	void RestartAtLevel(int pLevel)
	{
		WonTheLevelsBelow(pLevel, _gm.playerData);
		Singleton<TutorialManager>.Instance.SetAllTutorialsToCompleted();
		PHPConnectManager.Instance.SendRequest_PutAllCityStarMasteryData(_gm.playerData);
		_gm.playerData.SavePlayerDataRemotely();
		Run(() => ServerUser(_gm.playerData.PlayerID)[6] == pLevel.ToString());
		bool loaded = false;
		Action onLoaded = () => loaded = true;
		GameManager.OnGameDataLoaded += onLoaded;
		try
		{
			EngineLoop.Reset();
			RootScene.Register();
			Application.LoadLevel("Root");
			Run(() => loaded);
		}
		finally { GameManager.OnGameDataLoaded -= onLoaded; }
		_gm = GameManager.Instance;
		Settle();
		Assert.IsType<MapEditorInterface>(Menu.TopMostScreen);
	}

	// The player's row as the server stand-in keeps it (UserService_GetAllUserData; field 0 is the call's id).
	string[] ServerUser(int pPlayerID)
	{
		Dictionary<string, string> form = new Dictionary<string, string> { { "connect_id", "1" }, { "class_name", "UserService" },
			{ "method_name", "GetAllUserData" }, { "player_id", pPlayerID.ToString() } };
		using (HttpClient http = new HttpClient())
			return http.PostAsync(_server.Url + "/MultiCallHandler.php", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result.Split(';');
	}

	// The map's options button opens the options window with the support key the server gave the player; its music
	// and sound switches flip their buttons, and the choice is kept on the device for the next start; the credits open and close.
	[Fact]
	public void OptionsShowTheServersSupportKey_TogglesFlipAndAreKept()
	{
		Start();
		Type("BtnAction_OpenOptions", () => Menu.TopMostScreen is OptionsWindow && !Menu.__isInNavigationStackTransition);
		OptionsWindow options = (OptionsWindow)Menu.TopMostScreen;
		Assert.Equal(ServerUser(_gm.playerData.PlayerID)[27], options.textSupportKey.text);
		Assert.Equal("Alice", options.textPlayerName.text);
		Assert.True(options.buttonMusic.secondaryStateIsActive && options.buttonSound.secondaryStateIsActive);

		Type("BtnAction_ToggleMusic");
		Assert.False(options.buttonMusic.secondaryStateIsActive);
		Assert.True(options.buttonSound.secondaryStateIsActive);
		Type("BtnAction_ToggleSound");
		Assert.False(options.buttonSound.secondaryStateIsActive);
		Type("BtnAction_ToggleSound");
		Type("BtnAction_Credits", () => Menu.TopMostScreen.name == "Panel_Credits(Clone)" && !Menu.__isInNavigationStackTransition);
		Type("PopScreen", () => Menu.TopMostScreen == options && !Menu.__isInNavigationStackTransition);	// the credits' close button
		Type("MenuManager BtnAction_CloseWindow", () => options == null);
		Assert.IsType<MetaMap2dInterface>(Menu.TopMostScreen);

		EngineLoop.Reset();	// the device's next start reads its stored preferences
		Assert.False(GamePreferences.IsPreferanceEnabled(GamePreference.Music));
		Assert.True(GamePreferences.IsPreferanceEnabled(GamePreference.Sound));
	}

	// Going to the background (the console's pause) schedules the reminders (the away ones and a recovering hero's), shown
	// in the log; coming back cancels them.
	[Fact]
	public void PauseSchedulesTheReminders_ReturnCancelsThem()
	{
		Start();
		CharacterData hero = Singleton<DataManager>.Instance._playerCharDataList[0];
		hero.charState = RecruitState.Recovering;
		hero.recoveryTime = 30f;

		string log = Output(() => Type("pause"));	// the player leaves the app
		List<EtceteraAndroid.ScheduledNotification> scheduled = new List<EtceteraAndroid.ScheduledNotification>(EtceteraAndroid.scheduledNotifications);
		Assert.All(scheduled, n => Assert.Contains("device: notification in " + n.secondsFromNow + " s: " + n.title, log));
		Assert.Contains(scheduled, n => Math.Abs(n.secondsFromNow - 20 * 3600) <= 2 && n.title.Contains("daily bonus"));
		Assert.Contains(scheduled, n => Math.Abs(n.secondsFromNow - 5 * 86400) <= 2);
		Assert.Contains(scheduled, n => Math.Abs(n.secondsFromNow - 30 * 60) <= 2 && n.title.StartsWith(hero.displayName + " is done healing"));

		Type("resume");
		Assert.Empty(EtceteraAndroid.scheduledNotifications);
	}

	// The start lists each pack's bundles from the tables at the bundle host's folders (the heroes by their pack; zone 1's
	// environment, cities, battlefields and dragons) and marks the base packs as downloaded. Nothing in the tree opens the
	// download window (ExpansionNotOwnedWindow), so no other pack is fetched.
	[Fact]
	public void ExpansionPacks_TheStartListsThePacksBundles_BasePacksMarkedDownloaded()
	{
		Start();
		ExpansionPackManager packs = Singleton<ExpansionPackManager>.Instance;
		Assert.True(packs.IsExpansionPackDownloaded(ExpansionType.Character, 0) && packs.IsExpansionPackDownloaded(ExpansionType.Zone, 0));
		Assert.False(packs.IsExpansionPackDownloaded(ExpansionType.Zone, 1));
		string bundles = NetworkUpdateManager.AssetBundlesURI;
		Assert.Equal(new[] { bundles + "characters/archer/ArcherVelma", bundles + "characters/archer/ArcherTigerium" },
			packs.expansionPackContents_Chars[0].Select(c => c.assetFolderURL + c.assetName).Take(2));
		List<string> zone1 = packs.expansionPackContents_Zones[0].Select(c => c.assetFolderURL + c.assetName).ToList();
		Assert.Equal(bundles + "zones/ZoneEnviron_1", zone1[0]);
		Assert.Equal(new[] { "MapCity_01", "MapCity_02", "MapCity_03" }, zone1.Where(u => u.StartsWith(bundles + "cities/")).Select(u => u.Substring(u.LastIndexOf('/') + 1)));
		Assert.Contains(zone1, u => u.StartsWith(bundles + "battlefields/WorldBkg_Stage_"));
		Assert.Contains(zone1, u => u.StartsWith(bundles + "characters/dragon/"));
	}

	// Ads are off in the code: after the start and the screens that ask for the banner, none is shown and no
	// interstitial loads; the play counter starts at zero and counts to its limit.
	[Fact]
	public void AdsOff_NothingShown_PlayCounterKept()
	{
		AdManager.currentPlayCounter = 5;
		Start();
		Type("BtnAction_OpenOptions", () => Menu.TopMostScreen is OptionsWindow);
		AdManager ads = Singleton<AdManager>.Instance;
		Assert.Equal(0, AdManager.currentPlayCounter);	// the start's Initialize
		Assert.False(ads.IsBannerShowing || AdManager.adViewIsShowing);
		Assert.False(ads.InitInterstitial(true));
		Assert.False(ads.IsInterstitialLoaded());

		for (int i = 0; i <= AdManager.PLAYS_BETWEEN_INTERSTITIAL; i++)
		{
			Assert.False(ads.IsPlayCountMaxReached());
			ads.IncrementPlayCounter();
		}
		Assert.True(ads.IsPlayCountMaxReached());
		ads.ResetPlayCounter();
		Assert.False(ads.IsPlayCountMaxReached());
	}

	// The analytics events go to the log: the username window, the login, a tap on the map's quests button, a level's start.
	[Fact]
	public void AnalyticsEventsAreWrittenToTheLog()
	{
		string log = Output(Start);
		Assert.Contains("Localytics: " + LocalyticsManager.EVENT_USERNAME_ENTRY_WINDOW, log);
		Assert.Contains("Localytics: " + LocalyticsManager.EVENT_AUTHORIZED, log);
		log = Output(() => Type("BtnAction_OpenQuestsWindow", () => Menu.TopMostScreen is AchievementsWindow));
		Assert.Contains("Localytics: " + LocalyticsManager.EVENT_QUESTS_BUTTON_TAPPED, log);

		Type("PopScreen", () => Menu.TopMostScreen is MetaMap2dInterface);	// then the first level started: it names the party's hero
		_gm.playerData.SetCinematicAsViewed(1, CinematicEventType.Start);
		Type("Kingdom01-Citiy-01 BtnAction_SelectCity", () => Menu.TopMostScreen is LevelStartWindow && !Menu.__isInNavigationStackTransition);
		Type("BtnAction_SelectHero SmallHeroReelObject(Clone)#1", () => Menu.TopMostScreen is UIHeroInfoPopupInterface && !Menu.__isInNavigationStackTransition);
		Type("BtnAction_Recruit", () => Menu.TopMostScreen is LevelStartWindow && ((LevelStartWindow)Menu.TopMostScreen).btnPlay.interactable);
		log = Output(() => { Type("BtnAction_PlaySelectedLevel", () => Menu.TopMostScreen is GameRoundHUD); Settle(); });
		Assert.Contains("Localytics: " + LocalyticsManager.EVENT_LEVEL_STARTED + " {level_index=1, level_name=First Castle, hero_1=Velma,", log);
	}

	// The announcement from the server's what's-new table shows the castle builder's button, which opens its page.
	[Fact]
	public void WhatsNewButtonOpensTheAnnouncementPage()
	{
		Start();
		RestartAtLevel(GameManager.CASTLE_EDITOR_UNLOCK_LEVEL);
		AnnouncementData news = Singleton<DataManager>.Instance.CurrentAnnouncement;
		Assert.True(news.showNotification);
		Assert.True(((MapEditorInterface)Menu.TopMostScreen).announcementButton.gameObject.activeInHierarchy);
		Assert.Contains("OpenURL: " + news.url, Output(() => Type("BtnAction_OpenAnnouncements")));
	}

	// The map asks a player of level 5 once for a rating; accepting opens the store page; the answer is remembered,
	// so the map's next appearance does not ask again.
	[Fact]
	public void RatingAskedOnceAtItsLevel_AnswerRemembered()
	{
		Start();
		Assert.Equal(0, _gm.playerData.GetLastLevelRatePrompt());	// level 1: not asked
		RestartAtLevel(5);
		Type("BtnAction_Campaingn", () => Menu.TopMostScreen is UIConfirmWindowControl && !Menu.__isInNavigationStackTransition);
		Assert.Equal(5, _gm.playerData.GetLastLevelRatePrompt());
		Assert.Contains("OpenURL: " + _gm.ratingURL, Output(() => Type("BtnAction_Accept", () => Menu.TopMostScreen is MetaMap2dInterface && !Menu.__isInNavigationStackTransition)));

		Type("BtnAction_OpenCastleBuilder", () => Menu.TopMostScreen is MapEditorInterface && !Menu.__isInNavigationStackTransition);
		Type("BtnAction_Campaingn", () => Menu.TopMostScreen is MetaMap2dInterface && !Menu.__isInNavigationStackTransition);
		EngineLoop.RunUntil(() => false, 30);
		Assert.IsType<MetaMap2dInterface>(Menu.TopMostScreen);
		Assert.Equal(5, _gm.playerData.GetLastLevelRatePrompt());
	}
}

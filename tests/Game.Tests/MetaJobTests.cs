using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ExitGames.Client.Photon.Chat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The meta jobs (shop, achievements, daily bonus, spin island, chat, options, notifications, expansion packs,
// ads, analytics, announcements, rating) through the game's managers and windows as the game joins them.
public class MetaJobTests : GameTest
{
	GameManager _gm;
	MenuManager _menu;

	public MetaJobTests()
	{
		PlayerPrefs.DeleteAll();
	}

	// The game started as the program starts it, with the server stand-in: a new player named in the username window, up to its data loaded.
	void StartGame()
	{
		_gm = StartGame("Alice");
		_menu = MenuManager.Instance;
		Run(() => !_menu.screenSwipper.isClosed && !_menu.screenSwipper.IsInProgress, 600);	// the title's hand-over to the map
	}

	// The player's data as the server holds it, read back into the player.
	void ReloadFromServer()
	{
		Send(PHPConnectManager.Instance.SendRequest_GetAllUserData(_gm.playerData.PlayerID));
	}

	static void Send(PHPRequest pRequest)
	{
		Assert.NotNull(pRequest);
		Run(() => pRequest.isHandled);
	}

	// The managers a job goes through, without the start-up: the data tables from the CSVs, a player of level 1.
	void Managers()
	{
		GameObject root = new GameObject("Root");
		root.AddComponent<Log>();
		root.AddComponent<GameEventManager>();
		DataManager data = root.AddComponent<DataManager>();
		data._playerCharDataList = CSVLoader.LoadPlayerCharacterData();
		data._monsterCharDataList = CSVLoader.LoadMonsterCharacterData();
		data._achievementsList = CSVLoader.LoadAllAchievementData();
		data._slotDataList = CSVLoader.LoadAllSlotsData();
		data._defensesDataList = CSVLoader.LoadAllDefensesData();
		data._skinsDataList = new List<SkinData>();
		root.AddComponent<AchievementManager>().timedAchievementsList = new List<TimedAchievementData>();
		root.AddComponent<GameCenterManager>();
		root.AddComponent<PHPConnectManager>();
		root.AddComponent<InventoryManager>().weaponsOwned = new List<WeaponData>();
		root.AddComponent<FlurryManager>();
		root.AddComponent<AdManager>();
		root.AddComponent<ParticleManager>();
		root.AddComponent<EtceteraComboManager>();
		root.AddComponent<AudioManager>();
		root.AddComponent<SpriteUtils>();
		root.AddComponent<NetworkUpdateManager>();
		root.AddComponent<Utilities.CameraManager>();	// the hero preview stage's pillar canvas takes its camera
		root.AddComponent<ExpansionPackManager>().Initialize();
		_gm = root.AddComponent<GameManager>();
		_gm.enabled = false; // its start-up is not under test here
		_gm.playerData.PlayerLevel = 1;
		_gm.playerData.PlayerName = "Alice";
		_gm.playerData.AchievementsStatus = new int[data._achievementsList.Count];
		_gm.playerData.MyCastleLayout = new CastleLayout();
		_menu = new GameObject("MenuManager").AddComponent<MenuManager>();
	}

	void ConnectToServer()
	{
		PHPConnectManager.Instance.Initialize();
		PHPConnectManager.Instance.Connect();
		Run(() => PHPConnectManager.Instance.IsInited);
	}

	static void Frames(int pCount) { for (int i = 0; i < pCount; i++) EngineLoop.Frame(); }

	// The console output (Log, analytics wrappers, OpenURL) written while pAction runs.
	static string Console(Action pAction)
	{
		TextWriter old = System.Console.Out;
		StringWriter writer = new StringWriter();
		System.Console.SetOut(writer);
		try { pAction(); }
		finally { System.Console.SetOut(old); }
		return writer.ToString();
	}

	static T Child<T>(GameObject pParent, string pName) where T : Component
	{
		GameObject go = new GameObject(pName);
		go.transform.SetParent(pParent.transform, false);
		return go.AddComponent<T>();
	}

	#region J19 shop

	[Fact]
	public void Shop_GemPackIsRefusedByTheUnpaidStore_APaidPurchaseAwardsTheGemsAndTheServerKeepsThem()
	{
		StartGame();
		IAPManager iap = Singleton<IAPManager>.Instance;
		Run(() => iap.productListReceiveStatus == ProductListStatus.Received);
		IAPPurchaseData gemPack = Array.Find(iap.iapProducts, p => p.resourceCostType == ResourceType.Real && p.rewardCashType == ResourceType.Gem);
		int completed = 0, gems = _gm.playerData.HardCash;
		iap.SetOnPurchaseCompleteCallback(() => completed++); // CurrencyShop.OnEnable

		string log = Console(() => { _menu.BtnAction_IAP_BuyCurrencyItem(gemPack); Run(() => completed == 1); }); // CurrencyShop.BtnAction_IAP_BuyCurrencyItem
		Assert.Equal(gems, _gm.playerData.HardCash);
		Assert.Contains("Error Purchasing", log);
		Assert.Contains("Flurry: " + FlurryManager.EVENT_DIAMONDS_ATTEMPT_299, log);

		GoogleIAB.paid = true;
		log = Console(() => { _menu.BtnAction_IAP_BuyCurrencyItem(gemPack); Run(() => completed == 2); });
		Assert.Equal(gems + gemPack.rewardCashValue, _gm.playerData.HardCash);
		Assert.Contains("Flurry: " + FlurryManager.EVENT_DIAMONDS_COMPLETE_299, log);
		Assert.Equal(string.Empty, iap._curProductID);

		_gm.playerData.HardCash = 0;
		ReloadFromServer();
		Assert.Equal(gems + gemPack.rewardCashValue, _gm.playerData.HardCash);
	}

	[Fact]
	public void Shop_PurchasesNeedTheServerConnection_GemsTradeForResourcesOnlyWhenThePlayerHasThem()
	{
		Managers();
		IAPManager iap = new GameObject("IAPManager").AddComponent<IAPManager>();
		iap.iapProducts = CSVLoader.LoadCurrencyValues();
		iap.Initialize();
		Frames(3);
		iap.PurchaseCurrency(iap.iapProducts[0]);
		Frames(3);
		Assert.Equal(string.Empty, iap._curProductID); // not connected: no store request

		CurrencyShop shop = new GameObject("CurrencyShop").AddComponent<CurrencyShop>();
		IAPPurchaseData goldSack = Array.Find(iap.iapProducts, p => p.resourceCostType == ResourceType.Gem && p.rewardCashType == ResourceType.Gold);
		_gm.playerData.HardCash = (int)goldSack.resourceCostValue - 1;
		shop.SwapGemsForResources(goldSack);
		Frames(3);
		Assert.Equal(0, _gm.playerData.SoftCash);
		Assert.Equal((int)goldSack.resourceCostValue - 1, _gm.playerData.HardCash);

		_gm.playerData.HardCash = (int)goldSack.resourceCostValue;
		string log = Console(() => shop.SwapGemsForResources(goldSack));
		Assert.Equal(0, _gm.playerData.HardCash);
		Assert.Equal(goldSack.rewardCashValue, _gm.playerData.SoftCash);
		Assert.Contains("Flurry: " + FlurryManager.EVENT_GEM_TO_CASH_SWAP, log);

		// A fill offer grants the gap to the cap, priced by the cheapest fixed offer's gems per unit.
		IAPPurchaseData fill = new IAPPurchaseData { fillToMaxCap = true, resourceCostType = ResourceType.Gem, rewardCashType = ResourceType.Gold };
		iap.InitializeHardConversionRates();
		_gm.playerData._softCashMax = 1000;
		_gm.playerData.SoftCash = 750;
		Assert.Equal(250, fill.GetRewardCashValue());
		Assert.Equal(Mathf.Ceil(250 * iap.hardToSoftConversion), fill.GetResourceCostValue());
	}

	#endregion

	#region J22 achievements

	[Fact]
	public void Achievements_TrackedKillsReadyTheQuest_CollectingPaysOnceAndTheServerKeepsItCompleted()
	{
		StartGame();
		AchievementManager achievements = Singleton<AchievementManager>.Instance;
		AchievementData slayer = Singleton<DataManager>.Instance.GetAchievementData(0);
		Assert.Equal(AchievementActionType.KillDragon, slayer.action);

		achievements.CheckAchievementsStatus(); // the quests window opening
		for (int i = 1; i < slayer.amount; i++)
			achievements.TrackAction(AchievementActionType.KillDragon); // as the battle does
		Assert.Equal(AchievementStatus.NotComplete, slayer.GetPlayerAchievementStatus());
		string log = Console(() => achievements.TrackAction(AchievementActionType.KillDragon));
		Assert.Equal(AchievementStatus.ReadyToPassIn, slayer.GetPlayerAchievementStatus());
		Assert.Contains("Flurry: " + FlurryManager.EVENT_COMPLETE_ACHIEVEMENT, log);

		int gems = _gm.playerData.HardCash;
		achievements.PassInAchievement(slayer); // UIAchievementButton.BtnAction_Reclaim
		Assert.Equal(gems + slayer.rewardHC, _gm.playerData.HardCash);
		Assert.Equal(AchievementStatus.Completed, slayer.GetPlayerAchievementStatus());
		Assert.False(Singleton<GameCenterManager>.Instance.IsGameCenterActive()); // leaderboards stay inert

		// The next login reads the quests and the player back from the server: collected stays collected.
		Send(PHPConnectManager.Instance.SendRequest_GetAllUserAchievementData(_gm.playerData.PlayerID));
		achievements.CheckAchievementsStatus();
		Assert.Equal(AchievementStatus.Completed, slayer.GetPlayerAchievementStatus());
		ReloadFromServer();
		Assert.Equal(gems + slayer.rewardHC, _gm.playerData.HardCash);
	}

	[Fact]
	public void Achievements_ATimedQuestCountsOnlyOnceStarted_AndCollectingResetsItsCount()
	{
		Managers();
		AchievementManager achievements = Singleton<AchievementManager>.Instance;
		AchievementData timed = new AchievementData { id = 1, isTimed = true, amount = 2, action = AchievementActionType.EarnWood, optionalValue = "Total", objectID = -1, rewardSC = 50, title = "Lumberjack" };
		Singleton<DataManager>.Instance._achievementsList[1] = timed;

		_gm.AwardWood(5, true);
		Assert.Null(achievements.GetTimedAchievementData(timed.id));
		Assert.Equal(AchievementStatus.NotStarted, timed.GetPlayerAchievementStatus());

		TimedAchievementData run = achievements.StartTimedAchievement(timed); // BtnAction_StartChallenge
		Assert.Same(run, achievements.StartTimedAchievement(timed));
		_gm.AwardWood(1, true);
		Assert.Equal(AchievementStatus.NotComplete, timed.GetPlayerAchievementStatus());
		_gm.AwardWood(1, true);
		Assert.Equal(AchievementStatus.ReadyToPassIn, timed.GetPlayerAchievementStatus());

		achievements.PassInAchievement(timed);
		Assert.Equal(50, _gm.playerData.SoftCash);
		Assert.Equal(0, run.currentAmount);

		// A quest above the player's level is not tracked at all.
		AchievementData slayer = Singleton<DataManager>.Instance.GetAchievementData(0);
		slayer.requiredLevel = 2;
		achievements.TrackAction(AchievementActionType.KillDragon);
		Assert.Equal(0, _gm.playerData.GetQuestAmount(AchievementActionType.KillDragon));
	}

	#endregion

	#region J23 daily bonus, J30 ads

	DailyBonusInterface NewDailyBonusWindow()
	{
		GameObject go = new GameObject("Panel_DailyBonusWindow");
		go.AddComponent<Canvas>();
		DailyBonusInterface window = go.AddComponent<DailyBonusInterface>();
		window.icoCashType = Child<Image>(go, "Icon");
		window.lblCashValue = Child<TextMeshProUGUI>(go, "Value");
		window.btnOk = Child<Button>(go, "Ok");
		window.btnClose = Child<Button>(go, "Close");
		int days = _gm.dailyBonusCashValues.Length;
		window.dailyCashTypeImages = new Image[days];
		window.dailyCashValueTexts = new TextMeshProUGUI[days];
		window.fullStarImages = new Image[days];
		window.emptyStarImages = new Image[days];
		for (int i = 0; i < days; i++)
		{
			window.dailyCashTypeImages[i] = Child<Image>(go, "DayIcon" + i);
			window.dailyCashValueTexts[i] = Child<TextMeshProUGUI>(go, "DayValue" + i);
			window.fullStarImages[i] = Child<Image>(go, "Star" + i);
			window.emptyStarImages[i] = Child<Image>(go, "EmptyStar" + i);
			window.fullStarImages[i].gameObject.SetActive(false);
		}
		return window;
	}

	[Fact]
	public void DailyBonus_TheNextDaysLoginRaisesTheRank_TheWindowAwardsThatDaysCashOnce_TheServerKeepsBoth()
	{
		StartGame();
		Run(() => !(_menu.TopMostScreen is GameTitleInterface) && !_menu.__isInNavigationStackTransition);	// the title screen's hand-over
		PlayerData player = _gm.playerData;
		player.LastLoginBonusUTC = _gm.netSyncClock.NowTime.AddDays(-1);
		player.LoginBonusRank = 2;
		int gold = player.SoftCash;
		Assert.True(_gm.UnawardedDailyLoginBonus()); // MapEditorInterface.DisplayNextGameStartPopUp

		_gm.DailyLoginBonusCheck();
		Assert.Equal(3, player.LoginBonusRank);
		Assert.False(_gm.UnawardedDailyLoginBonus());

		// the window the check opened from Panel_DailyBonusWindow, set up by the check's callback
		DailyBonusInterface window = UnityEngine.Object.FindObjectOfType<DailyBonusInterface>();
		Assert.False(window.btnOk.interactable);
		Run(() => window.btnOk.interactable);
		Assert.Equal(gold + _gm.dailyBonusCashValues[2], player.SoftCash);
		Assert.True(window.fullStarImages[2].gameObject.activeSelf);
		Assert.False(window.fullStarImages[3].gameObject.activeSelf);
		window.BtnAction_CloseWindow();
		Run(() => window == null);
		_gm.DailyLoginBonusCheck(); // the same day again
		Assert.Equal(3, player.LoginBonusRank);

		player.LoginBonusRank = 0;
		player.SoftCash = 0;
		ReloadFromServer();
		Assert.Equal(3, player.LoginBonusRank);
		Assert.False(_gm.UnawardedDailyLoginBonus());
		Assert.Equal(gold + _gm.dailyBonusCashValues[2], player.SoftCash);
	}

	[Fact]
	public void DailyBonus_AMissedDayStartsOver_TheRankStopsAtTheLastDay()
	{
		Managers();
		PlayerData player = _gm.playerData;
		player.LastLoginBonusUTC = _gm.netSyncClock.NowTime.AddDays(-2);
		player.LoginBonusRank = 3;
		_gm.DailyLoginBonusCheck();
		Assert.Equal(1, player.LoginBonusRank);

		player.LastLoginBonusUTC = _gm.netSyncClock.NowTime.AddDays(-1);
		player.LoginBonusRank = _gm.dailyBonusCashValues.Length;
		_gm.DailyLoginBonusCheck();
		Assert.Equal(_gm.dailyBonusCashValues.Length, player.LoginBonusRank);
	}

	[Fact]
	public void Ads_AreSwitchedOff_OnlyTheDeviceCallbacksAndThePlayCounterAreLive()
	{
		Managers();
		AdManager ads = Singleton<AdManager>.Instance;
		DailyBonusInterface window = NewDailyBonusWindow(); // a window that hides the banner while it shows
		window.Initialize(1, CashType.SoftCash, 100, _gm.dailyBonusCashTypes, _gm.dailyBonusCashValues);
		ads.ShowBanner(true);
		Assert.False(ads.IsBannerShowing);
		Assert.False(ads.InitInterstitial(true));

		bool? shown = null;
		Action<bool> onBanner = b => shown = b;
		AdManager.bannerViewDidChangeEvent += onBanner;
		try { ads.adViewDidShow("1"); }
		finally { AdManager.bannerViewDidChangeEvent -= onBanner; }
		Assert.True(shown);
		AdManager.isInterstitialLoading = true;
		ads.interstitialFailed("no fill");
		Assert.False(ads.IsInterstitialLoading);

		ads.Initialize();
		for (int i = 0; i <= AdManager.PLAYS_BETWEEN_INTERSTITIAL; i++)
		{
			Assert.False(ads.IsPlayCountMaxReached());
			ads.IncrementPlayCounter();
		}
		Assert.True(ads.IsPlayCountMaxReached());
	}

	#endregion

	#region J24 bonus spin island

	// The spin island screen as its prefab holds it: three machines, four crossable tokens and the free-play token.
	BonusSpinIslandInterface NewSpinIsland()
	{
		GameObject go = new GameObject("Panel_BonusSpinIsland");
		go.SetActive(false);
		go.transform.SetParent(_menu.transform, false);
		go.AddComponent<Canvas>();
		go.AddComponent<Animator>();
		NarrativeModelControl narrator = go.AddComponent<NarrativeModelControl>();
		narrator.modelSpawnPoint = Child<Transform>(go, "ModelSpawn");
		BonusSpinIslandInterface island = go.AddComponent<BonusSpinIslandInterface>();
		HeaderView header = Child<HeaderView>(go, "Header");
		header.partySingleButton = Child<Button>(header.gameObject, "Party");
		header.partyHeroButtons = new Button[0];
		island.winnerTextSpawnPoint = new GameObject("WinnerText");
		island.winnerTextSpawnPoint.transform.SetParent(go.transform, false);
		island.spinTokens = new List<SpinToken>();
		for (int i = 0; i < 5; i++)
		{
			SpinToken token = Child<SpinToken>(go, "Token" + i);
			if (i < 4) token.crossContainer = Child<Transform>(token.gameObject, "Cross").gameObject;
			island.spinTokens.Add(token);
		}
		island.spinMachines = new List<SpinMachine>();
		for (int i = 0; i < 3; i++)
		{
			SpinMachine machine = Child<SpinMachine>(go, "Machine" + i);
			GameObject m = machine.gameObject;
			machine.prizeAmountText = Child<TextMeshProUGUI>(m, "Prize");
			machine.prizeCurrency = Child<Image>(m, "PrizeCurrency");
			machine.spinner = Child<Image>(m, "Spinner");
			machine.spinnerAnimator = machine.spinner.gameObject.AddComponent<Animator>();
			machine.spinButton = Child<Button>(m, "Spin");
			machine.spinButtonCostText = Child<TextMeshProUGUI>(m, "Cost");
			machine.rewardGameObject = Child<Transform>(m, "Reward").gameObject;
			machine.costSpinGameObject = Child<Transform>(m, "CostSpin").gameObject;
			machine.freeSpinGameObject = Child<Transform>(m, "FreeSpin").gameObject;
			machine.rewardAmountLabel = Child<TextMeshProUGUI>(m, "RewardAmount");
			machine.rewardIcon = Child<Image>(m, "RewardIcon");
			machine.betCurrencyType = CashType.SoftCash;
			island.spinMachines.Add(machine);
		}
		go.SetActive(true);
		island.Initialize(); // as Panel.LoadPanel does
		_menu.PushToScreen(island, true);
		Run(() => !_menu.__isInNavigationStackTransition, 300);
		return island;
	}

	[Fact]
	public void SpinIsland_ASpinTakesTheBetCrossesAToken_AndPaysTheRolledPrize()
	{
		Managers();
		BonusSpinIslandInterface island = NewSpinIsland();
		Assert.Same(island, _menu.TopMostScreen);
		SpinMachine machine = island.spinMachines[0];
		SlotData slot = Singleton<DataManager>.Instance._slotDataList[0];
		Assert.Equal(slot.betAmount.ToString(), machine.spinButtonCostText.text);
		_gm.playerData.SoftCash = 1000;

		machine.BtnAction_Spin();
		Run(() => island.spinMachines[1].spinButton.interactable, 300);
		int prize = _gm.playerData.SoftCash - (1000 - slot.betAmount);
		Assert.InRange(prize, 0, 150);
		if (prize > 0) Assert.Equal("x " + prize, machine.rewardAmountLabel.text);
		Assert.True(island.spinTokens[0].crossContainer.activeSelf);
		Assert.False(island.spinTokens[1].crossContainer.activeSelf);
		Assert.False(island.isFreePlay);
	}

	[Fact]
	public void SpinIsland_TheFourthSpinMakesTheNextFree_AndAShortBetSpinsNothing()
	{
		Managers();
		BonusSpinIslandInterface island = NewSpinIsland();
		SpinMachine machine = island.spinMachines[1];
		int bet = Singleton<DataManager>.Instance._slotDataList[1].betAmount;
		_gm.playerData.SoftCash = bet - 1;
		machine.BtnAction_Spin();
		Frames(3);
		Assert.Equal(bet - 1, _gm.playerData.SoftCash);
		Assert.False(island.spinTokens[0].crossContainer.activeSelf);
		Assert.True(machine.spinButton.interactable);

		for (int i = 0; i < 4; i++) island.OnSpin();
		Assert.True(island.isFreePlay);
		_gm.playerData.SoftCash = 0;
		machine.BtnAction_Spin();
		Run(() => machine.spinButton.interactable, 300);
		Assert.True(_gm.playerData.SoftCash >= 0);
		Assert.False(island.isFreePlay); // the free spin used the last token and cleared the row
		Assert.False(island.spinTokens[0].crossContainer.activeSelf);
	}

	[Fact]
	public void SpinIsland_AnEmptyRollLeavesTheMachinesSpinnable()
	{
		Managers();
		SlotData empty = new SlotData { betAmount = 5 };
		empty.rewards.Add(new SlotReward { probability = 1f, rewardType = CashType.SoftCash, minWinAmount = 0, maxWinAmount = 0 });
		Singleton<DataManager>.Instance._slotDataList[2] = empty;
		BonusSpinIslandInterface island = NewSpinIsland();
		_gm.playerData.SoftCash = 5;
		island.spinMachines[2].BtnAction_Spin();
		Frames(5);
		Assert.Equal(0, _gm.playerData.SoftCash);
		Assert.False(island.spinMachines[2].rewardGameObject.activeSelf);
		Assert.True(island.spinMachines.TrueForAll(m => m.spinButton.interactable));
	}

	#endregion

	#region J25 chat

	static ChatClientManager NewChat(string pName)
	{
		ChatClientManager chat = new GameObject("ChatClientManager_" + pName).AddComponent<ChatClientManager>();
		Singleton<GameManager>.Instance.playerData.PlayerName = pName;
		chat.Initialize();
		chat.Connect();
		return chat;
	}

	static bool OnGlobal(ChatClientManager pChat)
	{
		return pChat.CurrentChatClient.CanChat && pChat.CurrentChatClient.PublicChannels.Count == 2 && pChat.CurrentChannelName == ChatClientManager.CHANNEL_GLOBAL;
	}

	[Fact]
	public void Chat_AMessageSentFromTheChatWindowReachesAnotherPlayerOnTheGlobalChannel()
	{
		ChatClient.ResetService();
		StartGame(); // which connects the player's chat once its data is loaded
		ChatClientManager alice = ChatClientManager.Instance;
		ChatClientManager bob = NewChat("Bob"); // another device
		_gm.playerData.PlayerName = "Alice";
		Run(() => OnGlobal(alice) && OnGlobal(bob), 300);
		Assert.Equal(ChatClientManager.WELCOME_TEXT, alice.CurrentChannel.Messages[0]);

		GameObject go = new GameObject("Panel_ChatWindow");
		ChatClientInterface window = go.AddComponent<ChatClientInterface>();
		window.lblInputMessage = Child<InputField>(go, "Input");
		window.lblInputMessage.text = "Hello Bob|";
		window.BtnAction_SendMessage();
		Assert.Equal(string.Empty, window.lblInputMessage.text);

		ChatChannel bobsGlobal = bob.CurrentChatClient.PublicChannels[ChatClientManager.CHANNEL_GLOBAL];
		Run(() => bobsGlobal.Messages.Contains("Hello Bob"), 300);
		Assert.Equal("Alice", bobsGlobal.Senders[bobsGlobal.Messages.IndexOf("Hello Bob")]);
		Assert.Equal(0, bob.CurrentChatClient.PublicChannels[ChatClientManager.CHANNEL_REGION].MessageCount);
	}

	[Fact]
	public void Chat_CommandsAndEmptyTextAreNotSent_PrivateMessagesReachOnlyTheReceiver()
	{
		Managers();
		ChatClient.ResetService();
		ChatClientManager alice = NewChat("Alice");
		ChatClientManager bob = NewChat("Bob");
		ChatClientManager carol = NewChat("Carol");
		Run(() => OnGlobal(alice) && OnGlobal(bob) && OnGlobal(carol), 300);
		int seen = bob.CurrentChannel.MessageCount;

		alice.SendChatMessage("\\help");
		alice.SendChatMessage(string.Empty);
		alice.SendPrivateMessage("psst", "Bob");
		Frames(3);
		Assert.Equal(seen, bob.CurrentChannel.MessageCount);
		Assert.Single(bob.CurrentChatClient.PrivateChannels);
		Assert.Empty(carol.CurrentChatClient.PrivateChannels);
		Assert.Single(alice.CurrentChatClient.PrivateChannels); // the sender keeps its own copy

		bob.SwitchToChannel(ChatClientManager.CHANNEL_REGION);
		Assert.Equal(ChatClientManager.CHANNEL_REGION, bob.CurrentChannelName);
		Assert.False(bob.IsPrivateChatting);
	}

	#endregion

	#region J26 options, J35 rating and email prompt

	static SwapButton NewSwapButton(GameObject pParent, string pName)
	{
		GameObject go = new GameObject(pName);
		go.SetActive(false);
		go.transform.SetParent(pParent.transform, false);
		go.AddComponent<Image>();
		go.AddComponent<Button>();
		SwapButton button = go.AddComponent<SwapButton>();
		button.childImage = Child<Image>(go, "Icon");
		go.SetActive(true);
		return button;
	}

	[Fact]
	public void Options_TheWindowShowsTheSupportKey_MusicToggleStopsTheAmbienceAndFlipsItsButton()
	{
		Managers();
		AudioManager audio = Singleton<AudioManager>.Instance;
		audio.sourceSFXList = new List<AudioSource>();
		audio.sourceAmbient = audio.gameObject.AddComponent<AudioSource>();
		audio.sourceAmbient.clip = Resources.Load<AudioClip>("Audio/Ambience");
		audio.sourceAmbient.loop = true;
		audio.Initialize();
		audio.sourceAmbient.Play();
		_gm.playerData.UID = "SUPPORT-KEY-1";

		// Panel_OptionsWindow is a prefab: the window is built as it holds it and presented as DisplayOptionsWindow does.
		GameObject go = new GameObject("Panel_OptionsWindow");
		go.AddComponent<Canvas>();
		OptionsWindow options = go.AddComponent<OptionsWindow>();
		options.buttonMusic = NewSwapButton(go, "Music");
		options.buttonSound = NewSwapButton(go, "Sound");
		options.buttonVibration = NewSwapButton(go, "Vibration");
		options.textSupportKey = Child<TextMeshProUGUI>(go, "SupportKey");
		options.textPlayerName = Child<TextMeshProUGUI>(go, "PlayerName");
		_menu.PresentModalScreen(options);
		Run(() => !_menu.__isInNavigationStackTransition, 300);
		Assert.Equal("SUPPORT-KEY-1", options.textSupportKey.text);
		Assert.Equal("Alice", options.textPlayerName.text);
		Assert.True(options.buttonMusic.secondaryStateIsActive);

		options.BtnAction_ToggleMusic();
		Assert.False(audio.sourceAmbient.isPlaying);
		Assert.False(options.buttonMusic.secondaryStateIsActive);
		Assert.True(options.buttonSound.secondaryStateIsActive);
		options.BtnAction_ToggleMusic();
		Assert.True(audio.sourceAmbient.isPlaying);

		Assert.Contains("OpenURL: https://www.youtube.com/", Console(() => options.BtnAction_YouTube()));
		_menu.BtnAction_CloseWindow();
		Run(() => options == null, 300);
		GamePreferences.TogglePreferance(GamePreference.Music); // no closed window left listening
	}

	[Fact]
	public void Rating_AskedOnceOnReachingTheLevel_EmailPromptOpensTheSiteAndIsRemembered()
	{
		Managers();
		_gm.playerData.PlayerLevel = 4;
		_gm.CheckAndPromptUserForRating(5);
		Assert.Equal(0, _gm.playerData.GetLastLevelRatePrompt());

		_gm.playerData.PlayerLevel = 5;
		_gm.CheckAndPromptUserForRating(5);
		Assert.Equal(5, _gm.playerData.GetLastLevelRatePrompt());
		_gm.playerData.PlayerLevel = 9;
		_gm.CheckAndPromptUserForRating(5);
		Assert.Equal(5, _gm.playerData.GetLastLevelRatePrompt());
		_gm.CheckAndPromptUserForRating(8);
		Assert.Equal(8, _gm.playerData.GetLastLevelRatePrompt());

		EmailPromptWindow email = new GameObject("Panel_EmailPrompt").AddComponent<EmailPromptWindow>();
		Assert.Contains("OpenURL: http://www.gamestudio.example/", Console(() => email.BtnAction_Details()));
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerData.PP_EMAIL_PROMPT_SHOWN));
	}

	#endregion

	#region J27 notifications

	[Fact]
	public void Notifications_GoingToTheBackgroundSchedulesTheRemindersAndComingBackCancelsThem()
	{
		StartGame();
		CharacterData hero = Singleton<DataManager>.Instance._playerCharDataList[0];
		hero.charState = RecruitState.Recovering;
		hero.recoveryTime = 30f;

		EngineLoop.Pause(true);
		List<EtceteraAndroid.ScheduledNotification> scheduled = new List<EtceteraAndroid.ScheduledNotification>(EtceteraAndroid.scheduledNotifications);
		Assert.Contains(scheduled, n => Math.Abs(n.secondsFromNow - 20 * 3600) <= 2 && n.title.Contains("daily bonus"));
		Assert.Contains(scheduled, n => Math.Abs(n.secondsFromNow - 5 * 86400) <= 2);
		Assert.Contains(scheduled, n => Math.Abs(n.secondsFromNow - 30 * 60) <= 2 && n.title.StartsWith(hero.displayName + " is done healing"));

		EngineLoop.Pause(false);
		Assert.Empty(EtceteraAndroid.scheduledNotifications);
	}

	[Fact]
	public void Notifications_AnUpgradingDefenceIsAnnouncedWhenDone_FinishedWorkIsNot()
	{
		Managers();
		ActorData cannon2 = Singleton<DataManager>.Instance.GetDefenseData(1, 2);
		RoomLayout room = _gm.playerData.MyCastleLayout.heartRoomLayout;
		room.roomObjects.Add(new PlaceableData { placeableID = 7, objectType = ActorType.Defense, objectID = 1, upgradeLvl = 1, lastUpgradeTime = GameManager.DateTimeToString(DateTime.UtcNow) });
		room.roomObjects.Add(new PlaceableData { placeableID = 8, objectType = ActorType.Defense, objectID = 1, upgradeLvl = 1, lastUpgradeTime = GameManager.DateTimeToString(DateTime.UtcNow.AddDays(-1)) });
		room.roomObjects.Add(new PlaceableData { placeableID = 9, objectType = ActorType.Defense, objectID = 1, upgradeLvl = 1 });
		new GameObject("NotificationManager").AddComponent<NotificationManager>();

		EngineLoop.Pause(true);
		List<EtceteraAndroid.ScheduledNotification> built = new List<EtceteraAndroid.ScheduledNotification>(EtceteraAndroid.scheduledNotifications).FindAll(n => n.title.Contains("done building"));
		EngineLoop.Pause(false);
		EtceteraAndroid.ScheduledNotification only = Assert.Single(built);
		Assert.StartsWith(cannon2.displayName, only.title);
		Assert.InRange(only.secondsFromNow, cannon2.deliverTime * 60 - 3, cannon2.deliverTime * 60);
	}

	#endregion

	#region J28 expansion packs

	[Fact]
	public void ExpansionPack_ConfirmingTheDownloadCachesThePacksBundles_TheDoneWindowPaysTheGems()
	{
		Managers();
		ConnectToServer();
		List<CharacterData> heroes = new List<CharacterData>(Singleton<DataManager>.Instance._playerCharDataList);
		CharacterData packHero = new CharacterData();
		packHero.Copy(heroes[1]);
		packHero.id = 90;
		packHero.internalName = "Pack Hero";
		packHero.ExpansionPackID = 1;
		heroes.Add(packHero);
		ExpansionPackManager packs = Singleton<ExpansionPackManager>.Instance;
		packs.BuildHeroContentDataList(heroes);
		Assert.Equal(2, packs.totalCharacterExpansionPacks);
		ExpansionPackContentData content = Assert.Single(packs.expansionPackContents_Chars[1]);
		Assert.StartsWith(_server.Url + "/assetbundles/android/characters/", content.assetFolderURL);

		ExpansionNotOwnedWindow gate = new GameObject("ExpansionNotOwnedWindow").AddComponent<ExpansionNotOwnedWindow>();
		gate.Initialize(1);
		gate.BtnAction_Confirm();
		Assert.True(packs.IsExpansionPackCurrentlyDownloading(ExpansionType.Character, 1));
		Run(() => !packs.IsDownloadingExpansion);
		Assert.True(packs.IsExpansionPackDownloaded(ExpansionType.Character, 1));
		Assert.True(packHero.IsLoaded && !packHero.IsLoading);
		Assert.False(packs.IsExpansionPackDownloaded(ExpansionType.Character, 0));
		Assert.True(gate == null);

		// The done window is a prefab: its button as the window would have it.
		new GameObject("ExpansionDownloadDoneWindow").AddComponent<ExpansionDownloadDoneWindow>().BtnAction_Confirm();
		Assert.Equal(GameManager.HARD_CASH_AMOUNT_DOWNLOAD, _gm.playerData.HardCash);
	}

	#endregion

	#region J31 analytics, J34 announcements

	[Fact]
	public void Analytics_TheQuestsTapReachesTheLocalyticsWrapper()
	{
		Managers();
		MetaMap2dInterface map = new GameObject("Panel_MetaMap2d").AddComponent<MetaMap2dInterface>();
		string log = Console(() => map.BtnAction_OpenQuestsWindow());
		Assert.Contains("Localytics: " + LocalyticsManager.EVENT_QUESTS_BUTTON_TAPPED, log); // Flurry's: see the shop and quest tests
	}

	[Fact]
	public void Announcements_TheWhatsNewRowSetsTheButton_OpeningItShowsItsPage()
	{
		Managers();
		Singleton<DataManager>.Instance._curAnnouncement = CSVLoader.LoadAnnouncements();
		AnnouncementData news = Singleton<DataManager>.Instance.CurrentAnnouncement;
		Assert.False(news.showNotification);
		Assert.Equal("Welcome", news.titleText);

		MapEditorInterface castle = new GameObject("Panel_MapEditor").AddComponent<MapEditorInterface>();
		Assert.Contains("OpenURL: " + news.url, Console(() => castle.BtnAction_OpenAnnouncements()));
	}

	#endregion
}

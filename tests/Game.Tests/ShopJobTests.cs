using System;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using Xunit;

// Shop and in-app purchase, energy, builders, achievements, spin island and chat from the program's
// start, on the game's own screens pressed from the console; what the server kept read back through the game's own loads. Then the rules they rest on.
public class ShopJobTests : GameTest
{
	GameManager _gm;
	MenuManager _menu;
	PlayerData _player;

	public ShopJobTests()
	{
		PlayerPrefs.DeleteAll();
	}

	// The game started; the map on top.
	PlayerData Start(int pLevel = 1, int pGold = 0, int pGems = 0)
	{
		_gm = StartGame("Shopper");
		_menu = MenuManager.Instance;
		_player = _gm.playerData;
		_player.PlayerLevel = pLevel;	// as a cheat would
		_player.SoftCash = pGold;
		_player.HardCash = pGems;
		Top<MetaMap2dInterface>();
		return _player;
	}

	T Top<T>() where T : Panel
	{
		Run(() => _menu.TopMostScreen is T && !_menu.__isInNavigationStackTransition && !_menu.screenSwipper.IsInProgress, 1000);
		return (T)_menu.TopMostScreen;
	}

	// "name#N Method": a method of an active object (a list item, a button) typed on the console, N its place among the
	// active objects of its name.
	void Call(Component pTarget, string pMethod)
	{
		GameObject go = pTarget.gameObject;
		int n = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == go.name).ToList().IndexOf(go) + 1;
		Assert.True(n > 0, go.name + " is not active");
		Type(go.name + "#" + n + " " + pMethod);
	}

	void Send(PHPRequest pRequest)
	{
		Run(() => pRequest.isHandled);
	}

	// The requests already queued have reached the server (PHPHandler sends them in order); the player read back from it.
	void ReloadFromServer()
	{
		Send(PHPConnectManager.Instance.SendRequest_GetUserOwnedItemData(_player.PlayerID));
		_player.SoftCash = _player.HardCash = _player.BuilderCount = _player.LoginBonusRank = 0;
		Send(PHPConnectManager.Instance.SendRequest_GetAllUserData(_player.PlayerID));
	}

	[Fact]
	public void Shop_GemsTradeForGold_GemPackRefusedUnpaid_PaidGems_AreSavedOnTheServer()
	{
		Start();
		IAPManager iap = Singleton<IAPManager>.Instance;
		Run(() => iap.productListReceiveStatus == ProductListStatus.Received);
		Type("BtnAction_GemStore");
		Top<UniversalShopInterface>();
		Type("BtnAction_TabSelected 1");	// resources
		IAPCurrencyObject goldSack = UnityEngine.Object.FindObjectsOfType<IAPCurrencyObject>()
			.First(o => o.ProductData.resourceCostType == ResourceType.Gem && o.ProductData.rewardCashType == ResourceType.Gold && !o.ProductData.fillToMaxCap);
		int cost = (int)goldSack.ProductData.GetResourceCostValue(), gold = goldSack.ProductData.GetRewardCashValue();
		_player.HardCash = cost;	// as a cheat would
		Call(goldSack, "BtnAction_Buy");
		Assert.Equal(0, _player.HardCash);
		Assert.Equal(gold, _player.SoftCash);

		Top<UniversalShopInterface>();
		Type("BtnAction_TabSelected 0");	// gems
		IAPCurrencyObject gemPack = UnityEngine.Object.FindObjectsOfType<IAPCurrencyObject>()
			.First(o => o.ProductData.resourceCostType == ResourceType.Real && o.ProductData.rewardCashType == ResourceType.Gem);
		Call(gemPack, "BtnAction_Buy");
		Assert.False(EngineLoop.RunUntil(() => _player.HardCash != 0, 60));	// billing answers unpaid

		GoogleIAB.paid = true;
		Top<UniversalShopInterface>();
		Call(gemPack, "BtnAction_Buy");
		Run(() => _player.HardCash == gemPack.ProductData.rewardCashValue);
		Top<CashConfirmInterface>();	// the purchase's confirmation

		ReloadFromServer();
		Assert.Equal(gemPack.ProductData.rewardCashValue, _player.HardCash);
		Assert.Equal(gold, _player.SoftCash);
	}

	[Fact]
	public void Energy_TicksUpOverTime_RefillInTheEnergyWindowRefusedUnpaid()
	{
		Start();
		_player.PlayerEnergy = 0;
		_player.LastEnergyTickUTC = _gm.netSyncClock.NowTime.AddSeconds(-_player.PlayerTimeToNextEnergy.TotalSeconds - 1);
		Run(() => _player.PlayerEnergy == 1);
		ReloadFromServer();
		Assert.Equal(1, _player.PlayerEnergy);	// each tick saved

		_gm.RecruitCharacter(_gm.GetPlayerCharacterData(1), false);	// a party for the first level, as a cheat would
		_player.PlayerPartyMembersID = new[] { 1, 0, 0 };
		_player.SetCinematicAsViewed(1, CinematicEventType.Start);
		MetaMap2dCity city = UnityEngine.Object.FindObjectsOfType<MetaMap2dCity>().First(c => c.cityID == 1);
		_player.PlayerEnergy = 0;
		Call(city, "BtnAction_SelectCity");
		Run(() => Top<LevelStartWindow>().btnPlay.interactable);	// the party's hero shown
		Type("BtnAction_PlaySelectedLevel");	// short of energy: the energy window
		Top<IAPEnergyInterface>();
		Type("BtnAction_BuyInstantRefill");
		Assert.False(EngineLoop.RunUntil(() => _player.PlayerEnergy > 0, 30));	// billing answers unpaid
	}

	[Fact]
	public void Builders_TheThirdBuilderBoughtForGems_IsSavedOnTheServer()
	{
		_gm = StartGame("Shopper", PastTheTutorials);	// the title hands over to the castle builder
		_menu = MenuManager.Instance;
		_player = _gm.playerData;
		_player.HardCash = 60;	// as a cheat would
		Top<MapEditorInterface>();
		Type("BtnAction_BuyBuilders");
		Top<BuilderBuyWindow>();
		Type("BtnAction_BuyBuilder");
		Top<MapEditorInterface>();
		Assert.Equal(3, _player.BuilderCount);
		Assert.Equal(60 - MapEditorInterface.BUILDER_GEM_COSTS[2], _player.HardCash);

		ReloadFromServer();
		Assert.Equal(3, _player.BuilderCount);
		Assert.Equal(60 - MapEditorInterface.BUILDER_GEM_COSTS[2], _player.HardCash);
	}

	[Fact]
	public void Achievements_TrackedKillsReadyTheQuest_CollectingPaysOnce_SavedOnTheServer()
	{
		Start();
		AchievementManager achievements = Singleton<AchievementManager>.Instance;
		AchievementData slayer = Singleton<DataManager>.Instance.GetAchievementData(0);
		Assert.Equal(AchievementActionType.KillDragon, slayer.action);
		for (int i = 0; i < slayer.amount; i++)
			achievements.TrackAction(AchievementActionType.KillDragon);	// as the battle does
		Assert.Equal(AchievementStatus.ReadyToPassIn, slayer.GetPlayerAchievementStatus());

		Type("BtnAction_OpenQuestsWindow");
		Top<AchievementsWindow>();
		UIAchievementButton quest = null;
		Run(() => (quest = UnityEngine.Object.FindObjectsOfType<UIAchievementButton>().FirstOrDefault(b => b.myAchievementData == slayer)) != null);
		Call(quest, "BtnAction_Reclaim");
		Assert.Equal(slayer.rewardHC, _player.HardCash);
		Assert.Equal(AchievementStatus.Completed, slayer.GetPlayerAchievementStatus());
		Assert.False(quest.btnCollectReward.gameObject.activeSelf);	// paid once: nothing left to collect
		Type("PopScreen");	// the window's close button
		Top<MetaMap2dInterface>();

		Send(PHPConnectManager.Instance.SendRequest_GetAllUserAchievementData(_player.PlayerID));
		achievements.CheckAchievementsStatus();
		Assert.Equal(AchievementStatus.Completed, slayer.GetPlayerAchievementStatus());
		ReloadFromServer();
		Assert.Equal(slayer.rewardHC, _player.HardCash);
	}

	// A player who took the first day's bonus yesterday starts at the castle builder, whose start popup is the daily
	// bonus window: the second day's cash is paid once the window's stars have run, the rank is kept by the server, and a
	// start again on the same day shows no window.
	[Fact]
	public void DailyBonus_TheDaysCashPaidOnce_RankSavedOnTheServer()
	{
		_gm = StartGame("Shopper", p => { PastTheTutorials(p); p.LastLoginBonusUTC = GameManager.Instance.netSyncClock.NowTime.AddDays(-1); p.LoginBonusRank = 1; p.SoftCash = 0; });
		_menu = MenuManager.Instance;
		_player = _gm.playerData;
		DailyBonusInterface window = Top<DailyBonusInterface>();
		Run(() => window.btnOk.interactable);
		Assert.Equal(_gm.dailyBonusCashValues[1], _player.SoftCash);
		Type("BtnAction_CloseWindow");
		Top<MapEditorInterface>();
		ReloadFromServer();
		Assert.Equal(2, _player.LoginBonusRank);
		Assert.Equal(_gm.dailyBonusCashValues[1], _player.SoftCash);

		StartAgain();
		Run(() => GameManager.Instance != null && GameManager.Instance.playerData != null && MenuManager.Instance.TopMostScreen is MapEditorInterface);
		Assert.False(EngineLoop.RunUntil(() => MenuManager.Instance.TopMostScreen is DailyBonusInterface, 200));
		Assert.Equal(_gm.dailyBonusCashValues[1], GameManager.Instance.playerData.SoftCash);
	}

	[Fact]
	public void DailyBonus_AMissedDayStartsOver_TheRankStopsAtTheLastDay()
	{
		Start();
		_player.LastLoginBonusUTC = _gm.netSyncClock.NowTime.AddDays(-2);
		_player.LoginBonusRank = 3;
		_gm.DailyLoginBonusCheck();
		Assert.Equal(1, _player.LoginBonusRank);

		_player.LastLoginBonusUTC = _gm.netSyncClock.NowTime.AddDays(-1);
		_player.LoginBonusRank = _gm.dailyBonusCashValues.Length;
		_gm.DailyLoginBonusCheck();
		Assert.Equal(_gm.dailyBonusCashValues.Length, _player.LoginBonusRank);
	}

	// A new player finds the map's spin island locked: its button does nothing, its lock opens the lock popup. At the
	// casino's level the island opens from the map's button; a spin of the third machine takes its bet in gems, crosses a
	// token and pays the rolled prize.
	[Fact]
	public void SpinIsland_UnlockedAtItsLevel_ASpinTakesTheBetCrossesAToken_AndPaysTheRolledPrize()
	{
		Start();
		Assert.Contains("casinoButton is not interactable", Output(() => Type("BtnAction_OpenSpinGame")));
		Type("BtnAction_OpenLockedCasinoPopup");
		Top<CasinoLockInterface>();
		Type("BtnAction_Close");
		Top<MetaMap2dInterface>();

		WonTheLevelsBelow(GameManager.CASINO_UNLOCK_LEVEL, _player);	// as a cheat would; the map moved to that level's zone
		_player.SetLastLevelRatePrompt(GameManager.CASINO_UNLOCK_LEVEL);
		_player.SoftCash = _player.HardCash = 1000;
		Type("BtnAction_OpenWorldMap");
		Top<WorldMapWindow>();
		Type("Zone_2 BtnAction_SelectZone");
		Run(() => UnityEngine.Object.FindObjectsOfType<MetaMap2dCity>().Any(c => c.cityID == GameManager.CASINO_UNLOCK_LEVEL) && !_menu.screenSwipper.isClosed);
		Top<MetaMap2dInterface>();
		Type("BtnAction_OpenSpinGame");
		BonusSpinIslandInterface island = Top<BonusSpinIslandInterface>();
		SlotData slot = Singleton<DataManager>.Instance._slotDataList[2];

		Call(island.spinMachines[2], "BtnAction_Spin");
		Run(() => island.spinMachines[0].spinButton.interactable);
		Assert.Equal(1000, _player.SoftCash);
		Assert.InRange(_player.HardCash - (1000 - slot.betAmount), 0, slot.rewards.Max(r => r.maxWinAmount));
		Assert.True(island.spinTokens[0].crossContainer.activeSelf);
		Assert.False(island.spinTokens[1].crossContainer.activeSelf);
		Type("PopScreen");	// the island's close button: back to the map
		Top<MetaMap2dInterface>();
	}

	[Fact]
	public void SpinIsland_AShortBetSpinsNothing_TheFourthSpinMakesTheNextFree()
	{
		Start(GameManager.CASINO_UNLOCK_LEVEL);
		Type("BonusSpinIsland BtnAction_OpenSpinGame");
		BonusSpinIslandInterface island = Top<BonusSpinIslandInterface>();
		SpinMachine machine = island.spinMachines[1];
		int bet = Singleton<DataManager>.Instance._slotDataList[1].betAmount;
		_player.SoftCash = bet - 1;
		Call(machine, "BtnAction_Spin");
		Assert.Equal(bet - 1, _player.SoftCash);
		Assert.False(island.spinTokens[0].crossContainer.activeSelf);
		Assert.True(machine.spinButton.interactable);

		_player.SoftCash = 4 * bet;
		for (int i = 0; i < 4; i++)
		{
			Call(machine, "BtnAction_Spin");
			Run(() => machine.spinButton.interactable);
		}
		Assert.True(island.isFreePlay);
		_player.SoftCash = 0;
		Call(machine, "BtnAction_Spin");
		Run(() => machine.spinButton.interactable);
		Assert.False(island.isFreePlay);	// the free spin used the last token and cleared the row
		Assert.False(island.spinTokens[0].crossContainer.activeSelf);
	}

	// Another device's chat: a Photon chat client of its own (no game object) that shares only the chat service's address
	// (PHOTON_CHAT_URL, the server stand-in's) with the game, under the game's app id.
	class OtherDevice : IChatClientListener
	{
		public readonly ChatClient Client;
		public OtherDevice(string pName)
		{
			Client = new ChatClient(this);
			string appId = (string)typeof(ChatClientManager).GetField("chatAppId", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ChatClientManager.Instance);
			Client.Connect(appId, "1.0", pName, null);
		}
		public void OnConnected() { Client.Subscribe(new[] { ChatClientManager.CHANNEL_REGION, ChatClientManager.CHANNEL_GLOBAL }, 30); }
		public void OnDisconnected() { }
		public void OnChatStateChange(ChatState state) { }
		public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
		public void OnPrivateMessage(string sender, object message, string channelName) { }
		public void OnSubscribed(string[] channels, bool[] results) { }
		public void OnUnsubscribed(string[] channels) { }
		public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
	}

	[Fact]
	public void Chat_AMessageFromTheChatWindowReachesAnotherDevice_ItsAnswerIsShownInTheWindow_AnEmptyOneSendsNothing()
	{
		Start();	// which connects the player's chat once its data is loaded
		ChatClientManager chat = ChatClientManager.Instance;
		OtherDevice bob = new OtherDevice("Bob");
		Run(() => { bob.Client.Service(); return chat.CurrentChatClient.CanChat && bob.Client.PublicChannels.Count == 2; });
		for (int i = 1; i <= 11; i++)	// more than the ten that the window opens with
			Assert.True(bob.Client.PublishMessage(ChatClientManager.CHANNEL_REGION, "r" + i));
		Run(() => { bob.Client.Service(); return chat.CurrentChatClient.PublicChannels[ChatClientManager.CHANNEL_REGION].MessageCount == 11; });

		Type("BtnAction_OpenChatWindow");
		ChatClientInterface window = Top<ChatClientInterface>();
		Type("lblInputMessage = Hello Bob");
		Type("BtnAction_SendMessage");
		ChatChannel bobsGlobal = bob.Client.PublicChannels[ChatClientManager.CHANNEL_GLOBAL];
		Run(() => { bob.Client.Service(); return bobsGlobal.Messages.Contains("Hello Bob"); });
		Assert.Equal("Shopper", bobsGlobal.Senders[bobsGlobal.Messages.IndexOf("Hello Bob")]);

		Assert.True(bob.Client.PublishMessage(ChatClientManager.CHANNEL_GLOBAL, "Hi Shopper"));
		// The window's list of messages (the global page's, the channel it opens on).
		Func<string[]> shown = () => window.globalMessagesParent.content.GetComponentsInChildren<ChatMessageObject>()
			.Select(m => m.lblUserName.text + ": " + m.lblMessage.text).ToArray();
		Run(() => shown().Contains("Bob: Hi Shopper"));
		Assert.Contains("Shopper: Hello Bob", shown());

		Type("lblInputMessage = ");
		Type("BtnAction_SendMessage");
		Type("lblInputMessage = Bye");
		Type("BtnAction_SendMessage");	// sent after whatever the empty one sent
		Run(() => { bob.Client.Service(); return bobsGlobal.Messages.Contains("Bye"); });
		Assert.Equal(new object[] { "Hello Bob", "Hi Shopper", "Bye" }, bobsGlobal.Messages);

		// the region page shows the latest ten of the messages that were there when the window opened
		Type("BtnAction_SwitchToRegion");
		Func<string[]> shownInRegion = () => window.regionMessagesParent.content.GetComponentsInChildren<ChatMessageObject>()
			.Select(m => m.lblMessage.text).ToArray();
		Run(() => shownInRegion().Contains("r11"));
		Assert.Equal(Enumerable.Range(2, 10).Select(i => "r" + i), shownInRegion());
	}
}

using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;
using Xunit;

// Records the game events it is subscribed to (GameEventManager needs a MonoBehaviour listener); other job tests use it.
public class GameEventRecorder : MonoBehaviour
{
	public List<GameEventData> received = new List<GameEventData>();
	public void OnGameEvent(GameEventData pData) { received.Add(pData); }
}

// GameManager's rules that the shop, builder, hero and battle jobs rest on, in the game as the program starts it.
public class GameManagerTests : GameTest
{
	// The player's row as the server stand-in keeps it (UserService_GetAllUserData; field 0 is the call's id).
	string[] ServerUser(int pPlayerID)
	{
		Dictionary<string, string> form = new Dictionary<string, string> { { "connect_id", "1" }, { "class_name", "UserService" },
			{ "method_name", "GetAllUserData" }, { "player_id", pPlayerID.ToString() } };
		using (HttpClient http = new HttpClient())
			return http.PostAsync(_server.Url + "/MultiCallHandler.php", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result.Split(';');
	}

	// A spend short of any one resource is refused whole and opens the out-of-cash window for that resource; a spend the
	// player can afford takes every resource and the server keeps the balance. Energy short: the energy window; energy
	// comes back one per delay, catching up after an absence.
	[Fact]
	public void Economy_ShortSpendRefusedWhole_AffordableSpendSaved_EnergyCatchesUp()
	{
		GameManager gm = StartGame("Alice");
		MenuManager menu = MenuManager.Instance;
		PlayerData player = gm.playerData;
		gm.AwardSoftCash(100);
		gm.AwardWood(5);
		int gold = player.SoftCash, wood = player.Wood;

		Assert.False(gm.SpendResources(10, 0, wood + 1, 0, 0, "test"));
		Run(() => menu.TopMostScreen is OutOfCashInterface && !menu.__isInNavigationStackTransition);
		Assert.Equal(gold, player.SoftCash);
		Assert.Equal(wood, player.Wood);
		Type("MenuManager BtnAction_CloseWindow", () => !(menu.TopMostScreen is OutOfCashInterface));

		Assert.True(gm.SpendResources(10, 0, wood, 0, 0, "test"));
		Assert.Equal(gold - 10, player.SoftCash);
		Assert.Equal(0, player.Wood);
		Run(() => ServerUser(player.PlayerID)[10] == (gold - 10).ToString());

		player.PlayerEnergy = 0;
		Assert.False(gm.SpendEnergy(1));
		Run(() => menu.TopMostScreen is IAPEnergyInterface);
		player.LastEnergyTickUTC = gm.netSyncClock.NowTime - GameManager.ENERGY_REGEN_DELAY - GameManager.ENERGY_REGEN_DELAY - new TimeSpan(GameManager.ENERGY_REGEN_DELAY.Ticks / 2);
		EngineLoop.Frame();
		Assert.Equal(2, player.PlayerEnergy);
		Assert.InRange(player.PlayerTimeToNextEnergy.TotalSeconds, GameManager.ENERGY_REGEN_DELAY.TotalSeconds / 2 - 5, GameManager.ENERGY_REGEN_DELAY.TotalSeconds / 2);
	}

	static readonly List<string> s_heard = new List<string>();
	static void StaticListener(GameEventData pData) { s_heard.Add("static"); }

	// A game event reaches every listener in order: the one after a listener that unsubscribes itself in its callback, a
	// closure, a static method.
	[Fact]
	public void GameEvents_ReachClosuresStaticMethodsAndTheListenerAfterOneThatUnsubscribes()
	{
		StartGame("Eve");
		GameEventManager events = GameEventManager.Instance;
		GameEventManager.OnGameEvent once = null;
		once = d => { s_heard.Add("once"); events.Unsubscribe(GameEventType.HeroStateChanged, once); };
		events.Subscribe(GameEventType.HeroStateChanged, once);
		events.Subscribe(GameEventType.HeroStateChanged, d => s_heard.Add("closure"));
		events.Subscribe(GameEventType.HeroStateChanged, StaticListener);
		events.Broadcast(GameEventType.HeroStateChanged);
		events.Broadcast(GameEventType.HeroStateChanged);
		Assert.Equal(new[] { "once", "closure", "static", "closure", "static" }, s_heard);
	}

	[Fact]
	public void Dates_ServerAndColonFormatsBothWays()
	{
		DateTime date = new DateTime(2025, 1, 31, 12, 5, 9);
		Assert.Equal(date, GameManager.StringToDateTime("2025-01-31 12:05:09", true));
		Assert.Equal(date, GameManager.StringToDateTime("2025-01-31 12:05:09", false));
		Assert.Equal(date, GameManager.StringToDateTime(GameManager.DateTimeToString(date), false));
		Assert.Equal(DateTime.MinValue, GameManager.StringToDateTime("N/A", false));
		Assert.Equal(DateTime.MinValue, GameManager.StringToDateTime(string.Empty, true));

		TimeSpan span = new TimeSpan(1, 5, 9);
		Assert.Equal(span, GameManager.StringToTimeSpan(GameManager.TimeSpanToString(span)));
		Assert.Equal(TimeSpan.FromHours(26), GameManager.StringToTimeSpan("26:00:00"));
		// the colon format's reader takes any delimiter's whole width
		Assert.Equal(new[] { 3, 14, 9 }, UnityMathLib.Collection.ExplodeArray("3::14::9", "::"));
		Assert.Equal(new[] { 3f, 14f }, UnityMathLib.Collection.ExplodeArrayAsFloat("3::14", "::"));

		NetSyncClock clock = new NetSyncClock();
		clock.OnUTCNowReceive("2025-01-31 12:05:09");
		Assert.InRange(clock.NowTime, date, date.AddSeconds(5));
		clock.OnUTCNowReceive("Fail");
		Assert.InRange(clock.NowTime, date, date.AddSeconds(5));
	}
}

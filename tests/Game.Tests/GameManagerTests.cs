using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Records the game events it is subscribed to (GameEventManager needs a MonoBehaviour listener).
public class GameEventRecorder : MonoBehaviour
{
	public List<GameEventData> received = new List<GameEventData>();
	public void OnGameEvent(GameEventData pData) { received.Add(pData); }
}

public class GameManagerTests
{
	// The managers the economy and recruiting touch, without GameManager's start-up (no frame runs).
	private static GameManager NewGameManager(out GameEventRecorder pRecorder)
	{
		EngineLoop.Reset();
		GameObject root = new GameObject("Root");
		root.AddComponent<Log>();
		root.AddComponent<GameEventManager>();
		DataManager data = root.AddComponent<DataManager>();
		data._achievementsList = new List<AchievementData>();
		data._playerCharDataList = new List<CharacterData>();
		data._monsterCharDataList = new List<CharacterData>();
		data._weaponDataList = new List<WeaponData>();
		data._headArmourList = new List<ArmourData>();
		data._topsArmourList = new List<ArmourData>();
		data._bottomsArmourList = new List<ArmourData>();
		data._petsDataList = new List<PetData>();
		root.AddComponent<AchievementManager>();
		root.AddComponent<GameCenterManager>();
		root.AddComponent<PHPConnectManager>();
		root.AddComponent<InventoryManager>();
		GameManager gm = root.AddComponent<GameManager>();
		gm.playerData.PlayerLevel = 1;

		pRecorder = root.AddComponent<GameEventRecorder>();
		foreach (GameEventType type in new[] { GameEventType.SoftCashUpdate, GameEventType.HardCashUpdate, GameEventType.WoodResourceUpdate, GameEventType.EnergyUpdate, GameEventType.HeroStateChanged })
			Singleton<GameEventManager>.Instance.Subscribe(type, pRecorder.OnGameEvent);
		return gm;
	}

	private static CharacterData NewHero(int pID, int pCostSC, float pDeliverMinutes)
	{
		CharacterData hero = new CharacterData();
		hero.id = pID;
		hero.displayName = "Hero" + pID;
		hero.costSC = pCostSC;
		hero.deliverTime = pDeliverMinutes;
		hero.startingEquipIDs = new int[5];
		Singleton<DataManager>.Instance._playerCharDataList.Add(hero);
		return hero;
	}

	[Fact]
	public void Economy_SpendIsRefusedWhenShort_AwardAndSpendChangeTheBalanceAndRaiseTheirEvents()
	{
		GameEventRecorder recorder;
		GameManager gm = NewGameManager(out recorder);
		PlayerData player = gm.playerData;
		player.SoftCash = 50;

		Assert.False(gm.SpendSoftCash(100, false));
		Assert.False(gm.SpendHardCash(1, false));
		Assert.Equal(50, player.SoftCash);
		Assert.Empty(recorder.received);

		gm.AwardSoftCash(100, true);
		Assert.Equal(150, player.SoftCash);
		ResourceGameEventData awarded = Assert.IsType<ResourceGameEventData>(recorder.received[0]);
		Assert.Equal(GameEventType.SoftCashUpdate, awarded.gameEventType);
		Assert.True(awarded.playAudioAndParticleEffect);

		Assert.True(gm.SpendSoftCash(120, false));
		Assert.Equal(30, player.SoftCash);
		Assert.Equal(GameEventType.SoftCashUpdate, recorder.received[1].gameEventType);

		gm.AwardWood(5);
		Assert.False(gm.CheckIfEnoughResources(0, 0, 6, 0, 0, false));
		Assert.True(gm.HasEnoughResource(ResourceType.Wood, 5));
		Assert.True(gm.SpendResources(30, 0, 5, 0, 0, "test"));
		Assert.Equal(0, player.SoftCash);
		Assert.Equal(0, player.Wood);
	}

	[Fact]
	public void Energy_SpendAndRegenerateOneEnergyPerDelay()
	{
		GameEventRecorder recorder;
		GameManager gm = NewGameManager(out recorder);
		PlayerData player = gm.playerData;
		player.PlayerEnergy = PlayerData.MAX_ENERGY;

		Assert.True(gm.SpendEnergy(3));
		Assert.Equal(PlayerData.MAX_ENERGY - 3, player.PlayerEnergy);
		Assert.Equal(GameEventType.EnergyUpdate, recorder.received[0].gameEventType);

		// 2.5 delays ago: two energies now, the third due in half a delay
		player.IsPlayerDataLoaded = true;
		player.PlayerEnergy = 0;
		player.LastEnergyTickUTC = gm.netSyncClock.NowTime - GameManager.ENERGY_REGEN_DELAY - GameManager.ENERGY_REGEN_DELAY - new TimeSpan(GameManager.ENERGY_REGEN_DELAY.Ticks / 2);
		gm.gameObject.SendMessage("Update");
		Assert.Equal(2, player.PlayerEnergy);
		Assert.InRange(player.PlayerTimeToNextEnergy.TotalSeconds, GameManager.ENERGY_REGEN_DELAY.TotalSeconds / 2 - 5, GameManager.ENERGY_REGEN_DELAY.TotalSeconds / 2);

		gm.RefillEnergy();
		Assert.Equal(PlayerData.MAX_ENERGY, player.PlayerEnergy);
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

		NetSyncClock clock = new NetSyncClock();
		clock.OnUTCNowReceive("2025-01-31 12:05:09");
		Assert.InRange(clock.NowTime, date, date.AddSeconds(5));
		clock.OnUTCNowReceive("Fail");
		Assert.InRange(clock.NowTime, date, date.AddSeconds(5));
	}

	[Fact]
	public void Heroes_RecruitChargesTheCostAndRecruitStatesFollowTheClockAndLevel()
	{
		GameEventRecorder recorder;
		GameManager gm = NewGameManager(out recorder);
		gm.playerData.SoftCash = 600;
		CharacterData instant = NewHero(1, 500, 0f);
		CharacterData delivered = NewHero(2, 0, 30f);
		CharacterData locked = NewHero(3, 0, 0f);
		locked.unlockLvl = 2;

		Assert.True(gm.RecruitCharacter(instant));
		Assert.Equal(RecruitState.Recruited, instant.charState);
		Assert.Equal(100, gm.playerData.SoftCash);

		Assert.True(gm.RecruitCharacter(delivered, false));
		Assert.Equal(RecruitState.UnDelivered, delivered.charState);
		Assert.Equal(RecruitState.Locked, locked.charState);

		delivered.curDeliveryTime = gm.netSyncClock.NowTime.AddSeconds(-1);
		gm.playerData.PlayerLevel = 2;
		gm.UpdateHeroRecruitStates();
		Assert.Equal(RecruitState.Recruited, delivered.charState);
		Assert.Equal(RecruitState.Unlocked, locked.charState);
		Assert.Contains(recorder.received, e => e.gameEventType == GameEventType.HeroStateChanged);
	}
}

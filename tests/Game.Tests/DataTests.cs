/*
 * Starts the whole program once per test and checks the tables it loaded. LoadAll and Capture
 * route stdout and stderr into one StringWriter, so a test can search the log of what it ran. The
 * writers are always restored in a finally block, so a failed run cannot leave the console
 * redirected for later tests. The first test checks row counts and how columns are parsed, the
 * second checks that ids in one table resolve in another, and the third checks that each level's
 * castle layout XML loads and writes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The shipped data files as the game loads them at its start: the server stand-in serves src/Resources/TextAssets, the
// game downloads them into its cache and DataManager fills its tables; then the XML layout loader and writer on them.
public class DataTests : GameTest
{
	// The program's start up to the username window (the tables are loaded by then); returns the console output.
	static DataManager LoadAll(out string log)
	{
		TextWriter oldOut = Console.Out, oldErr = Console.Error;
		StringWriter sw = new StringWriter();
		// Both streams go to the same writer so errors land in the log in the order they happened.
		Console.SetOut(sw); Console.SetError(sw);
		try
		{
			RootScene.Register();
			Application.LoadLevel("Root");
			// RunUntil is given a limit of 3000; if the username prompt is not reached within it,
			// the test fails before any table is read.
			Assert.True(EngineLoop.RunUntil(() => GameManager.Instance.IsAskingForUsername, 3000));
		}
		finally { Console.SetOut(oldOut); Console.SetError(oldErr); }
		// The log is read only after the console is restored, so it holds just the startup's
		// output.
		log = sw.ToString();
		return Singleton<DataManager>.Instance;
	}

	// What the loader pLoad logs when it reads its table again.
	static string Capture(Action pLoad)
	{
		TextWriter oldOut = Console.Out, oldErr = Console.Error;
		StringWriter sw = new StringWriter();
		Console.SetOut(sw); Console.SetError(sw);
		// Nothing redirects here except pLoad, so the text shows only what this one reload logged.
		try { pLoad(); }
		finally { Console.SetOut(oldOut); Console.SetError(oldErr); }
		return sw.ToString();
	}

	[Fact]
	public void EveryTableLoadsItsRowsWithoutErrors()
	{
		DataManager dm = LoadAll(out string log);
		Assert.DoesNotContain("Error:", log);
		Assert.DoesNotContain("Exception", log);
		int[] counts = { dm._loadingPlayTips.Length, dm._playerCharDataList.Count, dm._monsterCharDataList.Count, dm._levelDetailsList.Count,
			dm._zoneDetailsList.Count, dm._achievementsList.Count, dm._shieldList.Count, dm._decorDataList.Count, dm._headArmourList.Count,
			dm._topsArmourList.Count, dm._bottomsArmourList.Count, dm._weaponDataList.Count, dm._petsDataList.Count, CraftingManager.Instance.weaponBlueprints.Count,
			dm._castleHeartDataList.Count, dm._roomsDataList.Count, dm._defensesDataList.Count, dm._revGensDataList.Count,
			dm._skillsDataList.Count, dm._skinsDataList.Count };
		// The counts are compared by position: the fourth entry is the 8 levels and the twelfth is
		// the 6 weapons.
		Assert.Equal(new[] { 2, 2, 1, 8, 2, 2, 1, 1, 2, 2, 2, 6, 1, 1, 2, 3, 2, 2, 4, 2 }, counts);
		Assert.Equal(new[] { 100, 500, 5 }, dm._slotDataList.Select(s => s.betAmount));
		// Only each slot's last reward is checked, and it must have probability 1.
		Assert.All(dm._slotDataList, s => Assert.Equal(1f, s.rewards.Last().probability));
		Assert.Equal("Welcome", dm.CurrentAnnouncement.titleText);
		// the two tables GameManager (IAP products) and SwearWordsFilter load
		IAPPurchaseData[] products = null;
		Dictionary<string, string> swearWords = null;
		// Both loaders run inside Capture so their errors are checked apart from the startup log.
		Assert.DoesNotContain("Error:", Capture(() => { products = CSVLoader.LoadCurrencyValues(); swearWords = CSVLoader.LoadAllSwearWords(); }));
		Assert.Equal(new[] { ResourceType.Real, ResourceType.Gem }, products.Select(p => p.resourceCostType));
		Assert.Equal(IAPManager.ANDROID_PRODUCT_HARDCASH299, products[0].bundleID);
		Assert.Single(swearWords);
		// enum names and the HH:MM:SS time columns
		Assert.Equal(ClassType.Archer, dm.GetPlayerCharacterData(1).classType);
		Assert.Equal(ElementType.Fire, dm.GetMonsterCharacterData(MonsterType.SnapDragon).elementType);
		Assert.Equal(AchievementActionType.UpgradeWeapon, dm.GetAchievementData(1).action);
		// The first level's goal time is read from an HH:MM:SS column and must come out as three
		// minutes.
		Assert.Equal(TimeSpan.FromMinutes(3), dm._levelDetailsList[0].goalTime);
		Assert.Equal(TimeSpan.FromMinutes(5), dm.GetRevGenData(1, 2).repairTimeSpan);
		Assert.Equal("Cannon", dm.GetDefenseData(1, 2).strScriptClass);
		Assert.Equal("Structure", dm.GetCastleHeartData(2).strScriptClass);
	}

	[Fact]
	public void CrossTableReferencesResolve()
	{
		DataManager dm = LoadAll(out _);
		// A private static map is read through reflection; every hero's internal name must be one
		// of its keys.
		var leaderOrder = (Dictionary<string, int>)typeof(PHPConnectManager).GetField("sortOrderByCharName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		foreach (CharacterData hero in dm._playerCharDataList) {
			Assert.True(hero.id > 0);
			Assert.Contains(hero.internalName, leaderOrder.Keys);
			Assert.All(new[] { hero.skillName1, hero.skillName2, hero.skillName3 }, s => Assert.NotNull(dm.GetSkillData(s)));
			// There are five equipment slots, and the index i is cast to EquipableItemType. Slot 0
			// must be filled, while a 0 in any other slot means it is empty and is skipped.
			Assert.Equal(5, hero.startingEquipIDs.Length);
			Assert.NotEqual(0, hero.startingEquipIDs[0]);
			for (int i = 0; i < 5; i++)
				if (hero.startingEquipIDs[i] != 0)
					Assert.NotNull(dm.GetEquipmentData((EquipableItemType)i, hero.startingEquipIDs[i], 1));
		}
		Assert.All(dm._monsterCharDataList, m => Assert.NotNull(dm.GetSkillData(m.skillName1)));
		// Level ids must run from 1 to the row count in order, so 8 levels must be numbered 1 to
		// 8.
		Assert.Equal(Enumerable.Range(1, dm._levelDetailsList.Count), dm._levelDetailsList.Select(l => l.levelID));
		foreach (LevelDetails level in dm._levelDetailsList) {
			Assert.Contains(dm._zoneDetailsList, z => z.zoneID == level.zoneID);
			Assert.True(level.waveTotal > 0);
			// Only the first waveTotal waves are checked; any later waves in the row are ignored.
			Assert.All(level.waves.Take(level.waveTotal), w => Assert.All(w.waveCharacters, c => Assert.NotNull(dm.GetMonsterCharacterData(c.charID))));
		}
		Assert.Equal(new[] { 1, 4 }, dm._zoneDetailsList.Select(z => z.FirstLevelID));
		Assert.NotEqual(0, dm.GetRoomLayoutDataID("CastleHeartRoom"));
		Assert.NotEqual(0, dm.GetRoomLayoutDataID("Dock"));
		Assert.Equal(1, dm._skinsDataList[0].id);
		Assert.All(new[] { EquipableItemType.Weapon, EquipableItemType.Head, EquipableItemType.Top, EquipableItemType.Bottom },
			t => Assert.Equal(2, dm.GetMaxedEquipmentData(dm.GetEquipmentData(t, 1, 1)).upgradeLvl));
		Assert.Equal("LongBow", CraftingManager.Instance.weaponBlueprints[0].resultWeapon.internalName);
	}

	[Fact]
	public void EachLevelLayoutLoadsAndWritesBackTheSame()
	{
		DataManager dm = LoadAll(out _);
		foreach (LevelDetails level in dm._levelDetailsList) {
			// Each level's layout is read from Resources by its level id.
			string xml = (Resources.Load("TextAssets/XMLCastleLayout_" + level.levelID, typeof(TextAsset)) as TextAsset).text;
			CastleLayout layout = new XMLCastleLayoutLoader().LoadLayoutFromXml(xml);
			Assert.Equal(level.levelID, layout.castleID);
			Assert.NotNull(dm.GetCastleHeartData(layout.castleHeartLvl));
			Assert.Equal("Dock", layout.dockRoomLayout.roomData.roomName);
			Assert.Equal("CastleHeartRoom", layout.heartRoomLayout.roomData.roomName);
			// The dock and heart rooms are added to the other rooms so every room gets the same
			// checks.
			foreach (RoomLayout room in layout.theOtherRooms.Concat(new[] { layout.dockRoomLayout, layout.heartRoomLayout })) {
				Assert.NotEqual(string.Empty, room.roomData.roomName);
				Assert.NotNull(room.roomData.skinData);
				Assert.All(room.roomObjects, o => Assert.NotNull(dm.GetActorDataFromPlaceableData(o)));
			}
			// Line endings are unified and trailing whitespace trimmed, so only real content
			// differences fail the comparison.
			Assert.Equal(xml.Replace("\r\n", "\n").TrimEnd(), new XMLCastleLayoutWriter().WriteCastleLayout(layout).Replace("\r\n", "\n").TrimEnd());
		}
		// an empty download falls back to TextAssets/XMLLayout, the first level's castle
		Assert.Equal(1, new XMLCastleLayoutLoader().LoadLayoutFromXml(string.Empty).castleID);
	}
}

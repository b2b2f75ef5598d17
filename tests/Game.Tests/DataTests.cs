using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The shipped data files (src/Resources/TextAssets) through CSVLoader, DataManager and the XML layout loader/writer.
public class DataTests
{
	// The table loads of DataManager.__Initialize, in its order, on the shipped Resources files; returns the console log.
	static DataManager LoadAll(out string log)
	{
		EngineLoop.Reset();
		DataManager dm = new GameObject("DataManager").AddComponent<DataManager>();
		dm.gameObject.AddComponent<CraftingManager>();
		log = Capture(() => {
			dm._loadingPlayTips = CSVLoader.LoadAllLoadingTips();
			dm._playerCharDataList = CSVLoader.LoadPlayerCharacterData();
			dm._monsterCharDataList = CSVLoader.LoadMonsterCharacterData();
			dm._levelDetailsList = CSVLoader.LoadAllLevelDetails();
			dm._zoneDetailsList = CSVLoader.LoadAllZoneDetails();
			dm._achievementsList = CSVLoader.LoadAllAchievementData();
			dm._shieldList = CSVLoader.LoadShieldData();
			dm._decorDataList = CSVLoader.LoadAllDecorData();
			dm._headArmourList = CSVLoader.LoadArmourData(ArmourType.Head);
			dm._topsArmourList = CSVLoader.LoadArmourData(ArmourType.Top);
			dm._bottomsArmourList = CSVLoader.LoadArmourData(ArmourType.Bottom);
			dm._weaponDataList = CSVLoader.LoadWeaponData();
			dm._petsDataList = CSVLoader.LoadAllPetData();
			CraftingManager.Instance.weaponBlueprints = CSVLoader.LoadBlueprintData();
			dm._castleHeartDataList = CSVLoader.LoadAllCastleHeartData();
			dm._roomsDataList = CSVLoader.LoadAllRoomsData();
			dm._defensesDataList = CSVLoader.LoadAllDefensesData();
			dm._revGensDataList = CSVLoader.LoadAllRevGensData();
			dm.ReloadSkillData();
			dm._skinsDataList = CSVLoader.LoadAllSkinsData();
			dm._slotDataList = CSVLoader.LoadAllSlotsData();
			dm._curAnnouncement = CSVLoader.LoadAnnouncements();
		});
		return dm;
	}

	// Runs the loads on the shipped Resources files (not a downloaded GameData_*.dat) and returns what was logged.
	static string Capture(Action load)
	{
		TextWriter oldOut = Console.Out, oldErr = Console.Error;
		StringWriter sw = new StringWriter();
		Console.SetOut(sw); Console.SetError(sw);
		bool oldFlag = CSVLoader.LOAD_CSVS_FROM_RESOURCES;
		CSVLoader.LOAD_CSVS_FROM_RESOURCES = true;
		try { load(); }
		finally {
			CSVLoader.LOAD_CSVS_FROM_RESOURCES = oldFlag;
			Console.SetOut(oldOut); Console.SetError(oldErr);
		}
		return sw.ToString();
	}
	[Fact]
	public void EveryTableLoadsItsRowsWithoutErrors()
	{
		DataManager dm = LoadAll(out string log);
		Assert.DoesNotContain("Error:", log);
		int[] counts = { dm._loadingPlayTips.Length, dm._playerCharDataList.Count, dm._monsterCharDataList.Count, dm._levelDetailsList.Count,
			dm._zoneDetailsList.Count, dm._achievementsList.Count, dm._shieldList.Count, dm._decorDataList.Count, dm._headArmourList.Count,
			dm._topsArmourList.Count, dm._bottomsArmourList.Count, dm._weaponDataList.Count, dm._petsDataList.Count, CraftingManager.Instance.weaponBlueprints.Count,
			dm._castleHeartDataList.Count, dm._roomsDataList.Count, dm._defensesDataList.Count, dm._revGensDataList.Count,
			dm._skillsDataList.Count, dm._skinsDataList.Count };
		Assert.Equal(new[] { 2, 2, 1, 3, 2, 2, 1, 1, 2, 2, 2, 3, 1, 1, 2, 3, 2, 2, 4, 1 }, counts);
		Assert.Equal(new[] { 100, 500, 5 }, dm._slotDataList.Select(s => s.betAmount));
		Assert.All(dm._slotDataList, s => Assert.Equal(1f, s.rewards.Last().probability));
		Assert.Equal("Welcome", dm.CurrentAnnouncement.titleText);
		// the two tables GameManager (IAP products) and SwearWordsFilter load
		IAPPurchaseData[] products = null;
		Dictionary<string, string> swearWords = null;
		Assert.DoesNotContain("Error:", Capture(() => { products = CSVLoader.LoadCurrencyValues(); swearWords = CSVLoader.LoadAllSwearWords(); }));
		Assert.Equal(new[] { ResourceType.Real, ResourceType.Gem }, products.Select(p => p.resourceCostType));
		Assert.Equal(IAPManager.ANDROID_PRODUCT_HARDCASH299, products[0].bundleID);
		Assert.Single(swearWords);
		// enum names and the HH:MM:SS time columns
		Assert.Equal(ClassType.Archer, dm.GetPlayerCharacterData(1).classType);
		Assert.Equal(ElementType.Fire, dm.GetMonsterCharacterData(MonsterType.SnapDragon).elementType);
		Assert.Equal(AchievementActionType.UpgradeWeapon, dm.GetAchievementData(1).action);
		Assert.Equal(TimeSpan.FromMinutes(3), dm._levelDetailsList[0].goalTime);
		Assert.Equal(TimeSpan.FromMinutes(5), dm.GetRevGenData(1, 2).repairTimeSpan);
		Assert.Equal("Cannon", dm.GetDefenseData(1, 2).strScriptClass);
		Assert.Equal("Structure", dm.GetCastleHeartData(2).strScriptClass);
	}

	[Fact]
	public void CrossTableReferencesResolve()
	{
		DataManager dm = LoadAll(out _);
		var leaderOrder = (Dictionary<string, int>)typeof(PHPConnectManager).GetField("sortOrderByCharName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		foreach (CharacterData hero in dm._playerCharDataList) {
			Assert.True(hero.id > 0);
			Assert.Contains(hero.internalName, leaderOrder.Keys);
			Assert.All(new[] { hero.skillName1, hero.skillName2, hero.skillName3 }, s => Assert.NotNull(dm.GetSkillData(s)));
			Assert.Equal(5, hero.startingEquipIDs.Length);
			Assert.NotEqual(0, hero.startingEquipIDs[0]);
			for (int i = 0; i < 5; i++)
				if (hero.startingEquipIDs[i] != 0)
					Assert.NotNull(dm.GetEquipmentData((EquipableItemType)i, hero.startingEquipIDs[i], 1));
		}
		Assert.All(dm._monsterCharDataList, m => Assert.NotNull(dm.GetSkillData(m.skillName1)));
		Assert.Equal(Enumerable.Range(1, dm._levelDetailsList.Count), dm._levelDetailsList.Select(l => l.levelID));
		foreach (LevelDetails level in dm._levelDetailsList) {
			Assert.Contains(dm._zoneDetailsList, z => z.zoneID == level.zoneID);
			Assert.True(level.waveTotal > 0);
			Assert.All(level.waves.Take(level.waveTotal), w => Assert.All(w.waveCharacters, c => Assert.NotNull(dm.GetMonsterCharacterData(c.charID))));
		}
		Assert.Equal(new[] { 1, 3 }, dm._zoneDetailsList.Select(z => z.FirstLevelID));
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
			string xml = (Resources.Load("TextAssets/XMLCastleLayout_" + level.levelID, typeof(TextAsset)) as TextAsset).text;
			CastleLayout layout = new XMLCastleLayoutLoader().LoadLayoutFromXml(xml);
			Assert.Equal(level.levelID, layout.castleID);
			Assert.NotNull(dm.GetCastleHeartData(layout.castleHeartLvl));
			Assert.Equal("Dock", layout.dockRoomLayout.roomData.roomName);
			Assert.Equal("CastleHeartRoom", layout.heartRoomLayout.roomData.roomName);
			foreach (RoomLayout room in layout.theOtherRooms.Concat(new[] { layout.dockRoomLayout, layout.heartRoomLayout })) {
				Assert.NotEqual(string.Empty, room.roomData.roomName);
				Assert.NotNull(room.roomData.skinData);
				Assert.All(room.roomObjects, o => Assert.NotNull(dm.GetActorDataFromPlaceableData(o)));
			}
			Assert.Equal(xml.Replace("\r\n", "\n").TrimEnd(), new XMLCastleLayoutWriter().WriteCastleLayout(layout).Replace("\r\n", "\n").TrimEnd());
		}
		// an empty download falls back to TextAssets/XMLLayout, the first level's castle
		Assert.Equal(1, new XMLCastleLayoutLoader().LoadLayoutFromXml(string.Empty).castleID);
	}
}

using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Heroes, equipment and crafting from the program's start, on the game's own screens pressed from
// the console; what the server kept read back through the game's own loads. Then the rules they rest on.
public class HeroJobTests : GameTest
{
	GameManager _gm;
	MenuManager _menu;
	PHPConnectManager _php;
	Panel _home;

	PlayerData Start(int pLevel, int pGold, int pGems)
	{
		_gm = StartGame("Hero");
		_menu = MenuManager.Instance;
		_php = PHPConnectManager.Instance;
		_home = _menu.TopMostScreen;
		PlayerData player = _gm.playerData;
		player.PlayerLevel = pLevel;	// as a cheat would
		player.InventoryTutorialComplete = true;	// the heroes screen's own tutorial has a test of its own
		player.SoftCash = pGold;
		player.HardCash = pGems;
		return player;
	}

	T Top<T>() where T : Panel
	{
		Run(() => _menu.TopMostScreen is T && !_menu.__isInNavigationStackTransition);
		return (T)_menu.TopMostScreen;
	}

	// The map's hero button pressed; the heroes screen with its reel and store filled, its hero shown.
	HeroInterface OpenHeroes()
	{
		Type("BtnAction_OpenHeroMenu");
		HeroInterface heroes = Top<HeroInterface>();
		Run(() => heroes.heroSelectReel.GetComponentsInChildren<HeroReelObject>().Length == _gm.PlayerCharDataList.Count);
		Shown(heroes, _gm.GetPlayerCharacterData(1));
		return heroes;
	}

	// Frames until the screen shows that hero, dressed, and takes touches again.
	void Shown(HeroInterface pHeroes, CharacterData pHero)
	{
		Run(() => pHeroes.inventoryStore.storeHero != null && pHeroes.inventoryStore.storeHero.myCharacterData.id == pHero.id
			&& pHeroes.GetComponent<GraphicRaycaster>().enabled);
	}

	// A UI button pressed from the console: "name#N OnPointerClick", N its place among the active objects of its name.
	void Press(Component pButton)
	{
		GameObject go = pButton.gameObject;
		int n = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == go.name).ToList().IndexOf(go) + 1;
		Assert.True(n > 0, go.name + " is not active");
		Type(go.name + "#" + n + " OnPointerClick");
	}

	void PressHero(HeroInterface pHeroes, CharacterData pHero)
	{
		Press(pHeroes.heroSelectReel.GetComponentsInChildren<HeroReelObject>().First(m => m.myCharacterData == pHero));
		Shown(pHeroes, pHero);
	}

	// The store's cell of that item, once the store has (re)filled it.
	InventoryObject Cell(HeroInterface pHeroes, string pInternalName)
	{
		Transform cell = null;
		Run(() => (cell = pHeroes.inventoryStore.contentContainer.transform.Find("InventoryObject_" + pInternalName)) != null && cell.gameObject.activeInHierarchy);
		return cell.GetComponent<InventoryObject>();
	}

	void Send(PHPRequest pRequest)
	{
		Run(() => pRequest.isHandled);
	}

	// The requests already queued have reached the server (PHPHandler sends them in order); then the player, its heroes and
	// its items read back from it.
	void ReloadFromServer(CharacterData pHero)
	{
		Send(_php.SendRequest_GetUserOwnedItemData(_gm.playerData.PlayerID));
		pHero.charState = RecruitState.Locked;
		pHero.charEquips = null;
		_gm.playerData.PlayerPartyMembersID = new int[3];
		_gm.playerData.SoftCash = _gm.playerData.HardCash = 0;
		InventoryManager.Instance.weaponsOwned.Clear();
		Send(_php.SendRequest_GetAllCharacterData(_gm.playerData.PlayerID));
		Send(_php.SendRequest_GetUserOwnedItemData(_gm.playerData.PlayerID));
		Send(_php.SendRequest_GetAllUserData(_gm.playerData.PlayerID));
	}

	[Fact]
	public void Heroes_RecruitDeliverAtOnceHealAtOnceAndParty_AreSavedOnTheServer()
	{
		PlayerData player = Start(2, 1000, 50);
		CharacterData velma = _gm.GetPlayerCharacterData(1), hero = _gm.GetPlayerCharacterData(2);	// free; 500 gold and a minute away
		HeroInterface heroes = OpenHeroes();

		Type("BtnAction_RecruitSelectedChar");	// the inventory tutorial's hero is selected first
		Assert.Equal(RecruitState.Recruited, velma.charState);
		Assert.Equal(new[] { 1, 0, 0 }, player.PlayerPartyMembersID);

		PressHero(heroes, hero);
		Type("BtnAction_RecruitSelectedChar");
		Assert.Equal(RecruitState.UnDelivered, hero.charState);
		Assert.Equal(500, player.SoftCash);
		Send(_php.SendRequest_GetUserOwnedItemData(player.PlayerID));	// the creation's answer sets the state it was sent with

		Type("BtnAction_InstantRecruit");
		Top<IAPInstantRecruitInterface>();
		Type("BtnAction_InstantRecruit");
		Assert.Same(heroes, Top<HeroInterface>());
		Assert.Equal(RecruitState.Recruited, hero.charState);
		Assert.Equal(45, player.HardCash);
		Assert.Equal(new[] { 1, 2, 0 }, player.PlayerPartyMembersID);

		// fallen in a battle, then healed at once for gold
		Send(_php.SendRequest_GetUserOwnedItemData(player.PlayerID));
		hero.charState = RecruitState.Recovering;
		hero.curRecoveryTime = _gm.netSyncClock.NowTime.AddMinutes(1);
		player.PlayerPartyMembersID[1] = 0;	// as the battle leaves a fallen hero
		Type("BtnAction_Recover");
		Top<InstantRecoveryInterface>();
		Type("BtnAction_InstantRecovery");
		Assert.Same(heroes, Top<HeroInterface>());
		Assert.Equal(RecruitState.Recruited, hero.charState);
		Assert.InRange(player.SoftCash, 440, 442);	// a gold a second left, times the castle heart level
		Type("BtnAction_Done");
		Assert.Same(_home, Top<Panel>());

		ReloadFromServer(hero);
		Assert.Equal(RecruitState.Recruited, hero.charState);
		Assert.Equal(new[] { 1, 1, 1, 1, 0 }, hero.charEquips);
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(1));
		Assert.Equal(new[] { 1, 2, 0 }, player.PlayerPartyMembersID);
		Assert.Equal(45, player.HardCash);
		Assert.InRange(player.SoftCash, 440, 442);
	}

	[Fact]
	public void Equipment_BuyForGoldAndForGems_UpgradeAndEquipInTheHeroesStore_AreSavedOnTheServer()
	{
		PlayerData player = Start(2, 1000, 40);
		CharacterData velma = _gm.GetPlayerCharacterData(1);	// the inventory tutorial's hero, with the Hunter Bow
		HeroInterface heroes = OpenHeroes();
		Type("BtnAction_RecruitSelectedChar");
		Send(_php.SendRequest_GetUserOwnedItemData(player.PlayerID));	// the creation's answer sets the state it was sent with
		Type("BtnAction_SwitchToInventory");
		// the preview hero wears its equipment; each store shows its stats: an armour piece's skill with the piece's health
		// bonus, the hero's own with its weapon and pet
		Assert.All(heroes.inventoryStore.storeHero.equips.Take(4), e => Assert.Equal(1, e.equipData.id));
		foreach (string[] store in new[] { new[] { "Head", "Rain of Arrows", "+20" }, new[] { "Armor", "Piercing Shot", "+30" }, new[] { "Pants", "Arrow Volley", "+10" } })
		{
			Type("BtnAction_SwitchTo" + store[0] + "InventoryStore");
			Assert.Equal(store[1], heroes.weaponStats.textTitle.text);
			Assert.Equal(store[2], heroes.weaponStats.textHPBonus.text);
		}
		Type("BtnAction_SwitchToPetInventoryStore");
		Assert.Equal("Hero", heroes.weaponStats.textTitle.text);
		Cell(heroes, "Owl");	// a pet of the hero's class
		Type("BtnAction_SwitchToWeaponInventoryStore");
		Assert.Equal("6", heroes.weaponStats.textRange.text);	// the Hunter Bow's

		Press(Cell(heroes, "RecurveBow").buyButton);
		Assert.Equal(400, player.SoftCash);
		Assert.Equal(3, velma.WeaponOwnedEquipID);	// bought for gold and put on
		player.HardCash = 28;	// short of the Elven Bow's 30 gems: the out-of-cash window for gems, nothing bought
		Press(Cell(heroes, "ElvenBow").buyButton);
		Assert.Equal("Not enough Gems.", Top<OutOfCashInterface>().lblCashTypePhrase.text);
		Type("BtnAction_CloseWindow");
		Assert.Null(InventoryManager.Instance.GetOwnedWeapon(4));
		player.HardCash = 40;
		Press(Cell(heroes, "ElvenBow").buyButton);
		Assert.Equal(10, player.HardCash);
		Assert.Equal(400, player.SoftCash);
		Assert.Equal(4, velma.WeaponOwnedEquipID);	// bought for gems and put on

		Press(Cell(heroes, "HunterBow").upgradeButton);
		Top<WeaponUpgradeWindow>();
		Type("BtnAction_Upgrade");
		Assert.Same(heroes, Top<HeroInterface>());
		Assert.Equal(100, player.SoftCash);
		Assert.Equal(2, InventoryManager.Instance.GetOwnedWeapon(1).upgradeLvl);
		Assert.False(Cell(heroes, "HunterBow").sellButton.gameObject.activeSelf);	// selling is switched off
		Press(Cell(heroes, "HunterBow").equipButton);
		Assert.Equal(1, velma.WeaponOwnedEquipID);

		ReloadFromServer(velma);
		Assert.Equal(2, InventoryManager.Instance.GetOwnedWeapon(1).upgradeLvl);
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(3));
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(4));
		Assert.Equal(1, velma.WeaponOwnedEquipID);
		Assert.Equal(100, player.SoftCash);
		Assert.Equal(10, player.HardCash);
	}

	[Fact]
	public void Crafting_TransformsTheHunterBowIntoALongBow_OnTheServer()
	{
		PlayerData player = Start(2, 150, 0);
		CharacterData velma = _gm.GetPlayerCharacterData(1);
		OpenHeroes();
		Type("BtnAction_RecruitSelectedChar");	// brings the Hunter Bow
		Type("BtnAction_Done");

		// no screen reaches crafting: its host is the inspector's test hook, the plan for weapon 2 (Hunter Bow + 100 gold)
		Type("Managers TestCheck 2");
		Assert.Equal(50, player.SoftCash);
		Assert.Null(InventoryManager.Instance.GetOwnedWeapon(1));
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(2));

		ReloadFromServer(velma);
		Assert.Null(InventoryManager.Instance.GetOwnedWeapon(1));
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(2));
	}

	[Fact]
	public void Heroes_LockedHeroUnlocksForGems_ShortOfGemsOrGoldNothingChanges()
	{
		PlayerData player = Start(1, 0, GameManager.HERO_UNLOCK_HARD_COST - 1);
		CharacterData hero = _gm.GetPlayerCharacterData(2);	// locked until level 2
		HeroInterface heroes = OpenHeroes();
		PressHero(heroes, hero);
		Assert.Equal(RecruitState.Locked, hero.charState);

		Type("BtnAction_UnlockSelectedModel");
		Top<UIConfirmWindowControl>();
		Type("BtnAction_Accept");
		Assert.Equal(RecruitState.Locked, hero.charState);	// short of gems
		Assert.Equal(GameManager.HERO_UNLOCK_HARD_COST - 1, player.HardCash);
		_menu.HideLastWindow();	// whatever the refusal opened
		Top<HeroInterface>();

		player.HardCash = GameManager.HERO_UNLOCK_HARD_COST;
		Type("BtnAction_UnlockSelectedModel");
		Top<UIConfirmWindowControl>();
		Type("BtnAction_Accept");
		Assert.Same(heroes, Top<HeroInterface>());
		Assert.Equal(RecruitState.Unlocked, hero.charState);
		Assert.Equal(0, player.HardCash);

		// unlocked, but short of gold for its recruiting: it stays unlocked, the out-of-cash window over the screen
		player.SoftCash = hero.RecruitHeroCost - 1;
		Type("BtnAction_RecruitSelectedChar");
		Assert.Equal(RecruitState.Unlocked, hero.charState);
		Assert.Equal(hero.RecruitHeroCost - 1, player.SoftCash);
		Top<OutOfCashInterface>();
	}

	[Fact]
	public void Equipment_LockedItemUnlocksEarlyForGems_ShortOfGoldItsGemPriceBuysIt()
	{
		PlayerData player = Start(1, 0, 100);
		CharacterData velma = _gm.GetPlayerCharacterData(1);
		HeroInterface heroes = OpenHeroes();
		Type("BtnAction_RecruitSelectedChar");
		Type("BtnAction_SwitchToInventory");
		Type("BtnAction_SwitchToWeaponInventoryStore");
		WeaponData dragonBow = DataManager.Instance.GetWeaponData(5, 1);	// a level 6 item, 1200 gold
		Assert.True(Cell(heroes, "DragonBow").lockedGO.activeSelf);
		Assert.False(Cell(heroes, "DragonBow").upgradeButton.gameObject.activeInHierarchy);	// only an owned item offers its upgrade

		Press(Cell(heroes, "DragonBow").unlockButton);
		Top<UIConfirmWindowControl>();
		Type("BtnAction_Accept");
		Top<HeroInterface>();
		int unlocked = 100 - dragonBow.unlockLvl * InventoryStore.ITEM_UNLOCK_COST_MOD;
		Assert.Equal(unlocked, player.HardCash);
		Assert.True(Cell(heroes, "DragonBow").unlockedGO.activeSelf);

		int gems = Singleton<IAPManager>.Instance.GetInstantHardCostForEquipment(dragonBow);
		Assert.InRange(gems, 1, unlocked - 1);
		Press(Cell(heroes, "DragonBow").buyButton);
		Top<ConfirmInstantItemBuyPopup>();
		Assert.Null(InventoryManager.Instance.GetOwnedWeapon(5));
		Type("BtnAction_BuyNow");
		Top<HeroInterface>();
		Assert.Equal(unlocked - gems, player.HardCash);
		Assert.Equal(0, player.SoftCash);
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(5));
		Assert.Equal(5, velma.WeaponOwnedEquipID);
	}

	[Fact]
	public void Inventory_OneEntryPerItemAtItsHighestLevel_UpgradeAndRemoveRules_CraftingRefusedWhenShort()
	{
		PlayerData player = Start(1, 0, 0);
		InventoryManager inventory = InventoryManager.Instance;
		WeaponData bow1 = DataManager.Instance.GetWeaponData(1, 1), bow2 = DataManager.Instance.GetWeaponData(1, 2);
		Assert.False(inventory.AddEquipmentItem(null));
		Assert.True(inventory.AddEquipmentItem(bow1));
		Assert.False(inventory.AddEquipmentItem(bow1));
		Assert.Same(bow2, inventory.UpgradeEquipment(bow1));
		Assert.False(inventory.AddEquipmentItem(bow1));	// a lower level never replaces a higher one
		Assert.Single(inventory.weaponsOwned);
		Assert.Same(bow2, inventory.GetOwnedWeapon(1));

		Assert.Null(inventory.UpgradeEquipment(bow2));	// the top level
		Assert.False(inventory.CanUpgradeEquipment(bow2));
		Assert.False(inventory.CanUpgradeEquipment(bow1));	// needs the owned entry itself

		inventory.RemoveEquipmentItem(bow1);	// the exact entry only
		Assert.NotNull(inventory.GetOwnedWeapon(1));
		inventory.RemoveEquipmentItem(bow1, false, false);	// any level
		Assert.Null(inventory.GetOwnedWeapon(1));
		Assert.Null(inventory.UpgradeEquipment(bow1));

		CraftingManager crafting = CraftingManager.Instance;
		BlueprintData plan = crafting.GetTransformWeaponBlueprint(1);	// Hunter Bow + 100 gold
		player.SoftCash = 100;
		Assert.False(crafting.CraftWeapon(plan));	// no Hunter Bow
		inventory.AddEquipmentItem(plan.consumedWeapon);
		player.SoftCash = 99;
		Assert.False(crafting.CraftWeapon(plan));
		Assert.Equal(99, player.SoftCash);
		Assert.NotNull(inventory.GetOwnedWeapon(1));
		Assert.Null(inventory.GetOwnedWeapon(2));
	}
}

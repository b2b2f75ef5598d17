using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs J17 (heroes), J18 (inventory and equipment), J20 (energy refill), J21 (builders) and J29 (crafting)
// through the game's own classes with the server stand-in started in-process; then the rules they rest on.
public class HeroJobTests : GameTest
{
	private GameManager _gm;
	private MenuManager _menu;
	private PHPConnectManager _php;
	private Panel _home;

	// The game started as the program starts it, a new player named in the username window, up to its data loaded.
	private PlayerData StartGame()
	{
		_gm = StartGame("Hero");
		_menu = MenuManager.Instance;
		_php = PHPConnectManager.Instance;
		Run(() => !(_menu.TopMostScreen is GameTitleInterface) && !_menu.__isInNavigationStackTransition);	// the title screen's hand-over
		_home = _menu.TopMostScreen;
		return _gm.playerData;
	}

	private void Send(PHPRequest pRequest)
	{
		Run(() => pRequest.isHandled);
	}

	// Lets the requests already queued reach the server (PHPHandler sends them in order).
	private void Flush()
	{
		Send(_php.SendRequest_GetUserOwnedItemData(_gm.playerData.PlayerID));
	}

	// A window as its prefab would hold it: every serialized engine/UI reference filled with a blank object.
	private static T Wire<T>(T pComponent, int pDepth = 0) where T : Component
	{
		foreach (FieldInfo field in pComponent.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			Type type = field.FieldType;
			bool own = type.Assembly == typeof(GameManager).Assembly && (pDepth > 0 || typeof(Panel).IsAssignableFrom(type));
			if (own || field.GetValue(pComponent) != null || field.IsDefined(typeof(HideInInspector), false)
				|| !(type == typeof(GameObject) || type == typeof(Transform) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)))
				continue;
			GameObject child = new GameObject(field.Name);
			child.transform.SetParent(pComponent.transform, false);
			if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type))
				child.AddComponent<UnityEngine.UI.Image>();	// its target graphic
			field.SetValue(pComponent, type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : (object)Wire(child.AddComponent(type), pDepth + 1));
		}
		return pComponent;
	}

	// The window's prefab as Resources holds it, for the game's own launcher (MenuManager.Display*) to load.
	private static T Prefab<T>(string pName) where T : Panel
	{
		GameObject prefab = Resources.Load<GameObject>(pName);
		if (prefab.GetComponent<T>() != null)
			return prefab.GetComponent<T>();	// the game ships it
		prefab.AddComponent<Canvas>();
		prefab.AddComponent<UnityEngine.UI.GraphicRaycaster>();
		prefab.AddComponent<Animator>();
		return Wire(prefab.AddComponent<T>());
	}

	private T Top<T>() where T : Panel
	{
		Settle();
		return Assert.IsType<T>(_menu.TopMostScreen);
	}

	private void Settle()
	{
		Run(() => !_menu.__isInNavigationStackTransition);
		EngineLoop.Frame();
	}

	private static InventoryObject Cell(InventoryStore pStore, string pInternalName)
	{
		return pStore.contentContainer.transform.Find("InventoryObject_" + pInternalName).GetComponent<InventoryObject>();
	}

	// The hero's weapon tab in HeroInterface, its cells as the InventoryObject prefab holds them.
	private InventoryStore WeaponStore(CharacterData pHero)
	{
		PlayerCharacter model = new GameObject(pHero.displayName).AddComponent<PlayerCharacter>();	// the preview model (its art is not here)
		model.myCharacterData = pHero.ReturnCopy();
		model.equips = new Equipment[5];
		model.enabled = false;
		InventoryStore store = Wire(new GameObject("InventoryStore").AddComponent<InventoryStore>());
		store.cellPrefab = Wire(new GameObject("InventoryObject").AddComponent<InventoryObject>()).gameObject;
		store.storeCharacter = pHero;
		store.storeHero = model;
		store.DisplayStoreItems(new List<int> { 1, 2 }, EquipableItemType.Weapon);
		return store;
	}

	[Fact]
	public void J18_Inventory_BuyEquipAndUpgrade_AreSavedOnTheServer()
	{
		PlayerData player = StartGame();
		player.PlayerLevel = 2;
		player.SoftCash = 1000;
		CharacterData hero = _gm.GetPlayerCharacterData(1);
		Assert.True(_gm.RecruitCharacter(hero, true));	// free, with the starting Hunter Bow
		InventoryStore store = WeaponStore(hero);

		Cell(store, "LongBow").buyButton.onClick.Invoke();
		Assert.Equal(600, player.SoftCash);
		Assert.Equal(2, hero.WeaponOwnedEquipID);

		Prefab<WeaponUpgradeWindow>("Panel_WeaponUpgradeWindow");
		Cell(store, "HunterBow").upgradeButton.onClick.Invoke();
		Top<WeaponUpgradeWindow>().BtnAction_Upgrade();
		Assert.Equal(300, player.SoftCash);
		Assert.Equal(2, InventoryManager.Instance.GetOwnedWeapon(1).upgradeLvl);
		Assert.False(Cell(store, "HunterBow").sellButton.gameObject.activeSelf);	// selling is switched off
		Cell(store, "HunterBow").equipButton.onClick.Invoke();
		Assert.Equal(1, hero.WeaponOwnedEquipID);
		Flush();

		// what the server kept, read back through the game's own loads
		InventoryManager.Instance.weaponsOwned.Clear();
		hero.charEquips = null;
		player.SoftCash = 0;
		Send(_php.SendRequest_GetUserOwnedItemData(player.PlayerID));
		Send(_php.SendRequest_GetAllCharacterData(player.PlayerID));
		Send(_php.SendRequest_GetAllUserData(player.PlayerID));
		Assert.Equal(2, InventoryManager.Instance.GetOwnedWeapon(1).upgradeLvl);
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(2));
		Assert.Equal(1, hero.WeaponOwnedEquipID);
		Assert.Equal(300, player.SoftCash);
	}

	[Fact]
	public void J20_Energy_RefillBoughtInTheEnergyWindowOnlyWhenPaid_IsSavedOnTheServer()
	{
		PlayerData player = StartGame();
		player.PlayerEnergy = 1;
		Prefab<IAPEnergyInterface>("Panel_IAPEnergyWindow");

		_menu.DisplayIAPWin_Energy();	// GameManager.SpendEnergy when short, or the HUD
		Top<IAPEnergyInterface>().BtnAction_BuyInstantRefill();
		Assert.False(EngineLoop.RunUntil(() => player.PlayerEnergy != 1, 30));	// billing answers unpaid
		Assert.Same(_home, _menu.TopMostScreen);

		GoogleIAB.paid = true;
		_menu.DisplayIAPWin_Energy();
		Top<IAPEnergyInterface>().BtnAction_BuyInstantRefill();
		Run(() => player.PlayerEnergy == PlayerData.MAX_ENERGY);
		Assert.Equal(string.Empty, Singleton<IAPManager>.Instance._curProductID);	// no cash to confirm: the purchase is complete
		Flush();

		player.PlayerEnergy = 0;
		Send(_php.SendRequest_GetAllUserData(player.PlayerID));
		Assert.Equal(PlayerData.MAX_ENERGY, player.PlayerEnergy);
	}

	[Fact]
	public void J21_Builders_BuyingTheThirdBuilderForGems_IsSavedOnTheServer()
	{
		PlayerData player = StartGame();
		player.HardCash = 60;
		Prefab<BuilderBuyWindow>("Panel_BuilderBuyWindow");

		_menu.DisplayBuyBuildersWindow();	// MapEditorInterface.BtnAction_BuyBuilders
		Top<BuilderBuyWindow>().BtnAction_BuyBuilder();
		Settle();
		Assert.Equal(3, player.BuilderCount);
		Assert.Equal(60 - MapEditorInterface.BUILDER_GEM_COSTS[2], player.HardCash);
		Assert.Same(_home, _menu.TopMostScreen);
		Flush();

		player.BuilderCount = 0;
		player.HardCash = 0;
		Send(_php.SendRequest_GetAllUserData(player.PlayerID));
		Assert.Equal(3, player.BuilderCount);
		Assert.Equal(10, player.HardCash);
	}

	[Fact]
	public void J29_Crafting_TransformsTheHunterBowIntoALongBow_OnTheServer()
	{
		PlayerData player = StartGame();
		player.PlayerLevel = 2;
		player.SoftCash = 150;
		Assert.True(_gm.RecruitCharacter(_gm.GetPlayerCharacterData(1), true));	// brings the Hunter Bow
		CraftingManager crafting = CraftingManager.Instance;
		BlueprintData plan = crafting.weaponBlueprints.Find(b => b.id == 1);

		Assert.True(crafting.CanAffordWeaponTransform(1));
		Assert.True(crafting.CraftWeapon(plan));
		Assert.Equal(50, player.SoftCash);
		Flush();

		InventoryManager.Instance.weaponsOwned.Clear();
		Send(_php.SendRequest_GetUserOwnedItemData(player.PlayerID));
		Assert.Null(InventoryManager.Instance.GetOwnedWeapon(1));
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(2));
	}

	[Fact]
	public void Heroes_LockedHeroUnlocksAndRecruitsAtOnceForGems_ShortOfGemsNothingChanges()
	{
		PlayerData player = StartGame();
		CharacterData hero = _gm.GetPlayerCharacterData(2);	// locked until level 2
		int cost = hero.InstantUnlockAndRecruitCost;
		Assert.Equal(RecruitState.Locked, hero.charState);
		Prefab<UIHeroInfoPopupInterface>("Panel_HeroInfoPopup");
		CharacterData recruited = null;
		_menu.DisplayHeroInfoPopUpRecruit(hero, c => recruited = c);	// RequiredClassNotInPartyWindow.BtnAction_Recruit
		UIHeroInfoPopupInterface info = Top<UIHeroInfoPopupInterface>();

		player.HardCash = cost - 1;
		info.BtnAction_InstantUnlockAndRecruit();
		Assert.Equal(RecruitState.Locked, hero.charState);
		Assert.Null(recruited);
		player.HardCash = cost;
		info.BtnAction_InstantUnlockAndRecruit();
		Settle();
		Assert.Equal(RecruitState.Recruited, hero.charState);	// no delivery wait either
		Assert.Same(hero, recruited);
		Assert.Equal(0, player.HardCash);
		Assert.Same(_home, _menu.TopMostScreen);

		// on its way again, and no gems for the instant delivery: it stays on its way
		Flush();	// the creation's answer sets the state it was sent with
		hero.charState = RecruitState.UnDelivered;
		hero.curDeliveryTime = _gm.netSyncClock.NowTime.AddMinutes(1);
		Prefab<IAPInstantRecruitInterface>("Panel_InstantRecruitWindow");
		_menu.DisplayIAPWin_InstantRecruit(hero);
		Top<IAPInstantRecruitInterface>().BtnAction_InstantRecruit();
		Settle();
		Assert.Equal(RecruitState.UnDelivered, hero.charState);
		Assert.IsType<OutOfCashInterface>(_menu.TopMostScreen);	// short of gems: the out-of-cash window over it
	}

	[Fact]
	public void Equipment_LockedItemUnlocksEarlyForGems_ShortOfGoldItsGemPriceBuysIt()
	{
		PlayerData player = StartGame();
		player.SoftCash = 0;
		player.HardCash = 100;
		CharacterData hero = _gm.GetPlayerCharacterData(1);
		Assert.True(_gm.RecruitCharacter(hero, true));
		InventoryStore store = WeaponStore(hero);
		WeaponData longBow = DataManager.Instance.GetWeaponData(2, 1);	// level 2 item, 400 gold
		Prefab<UIConfirmWindowControl>(MenuManager.CONFIRM_WINDOW_NAME);
		Prefab<ConfirmInstantItemBuyPopup>("Panel_ConfirmInstantItemBuyPopup");
		Assert.True(Cell(store, "LongBow").lockedGO.activeSelf);

		Cell(store, "LongBow").unlockButton.onClick.Invoke();
		Top<UIConfirmWindowControl>().BtnAction_Accept();
		Settle();
		Assert.Equal(100 - longBow.unlockLvl * InventoryStore.ITEM_UNLOCK_COST_MOD, player.HardCash);
		Assert.True(Cell(store, "LongBow").unlockedGO.activeSelf);

		int gems = Singleton<IAPManager>.Instance.GetInstantHardCostForEquipment(longBow);
		Assert.InRange(gems, 1, 95);
		Cell(store, "LongBow").buyButton.onClick.Invoke();
		Assert.Null(InventoryManager.Instance.GetOwnedWeapon(2));
		Top<ConfirmInstantItemBuyPopup>().BtnAction_BuyNow();
		Settle();
		Assert.Equal(96 - gems, player.HardCash);
		Assert.Equal(0, player.SoftCash);
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(2));
		Assert.Equal(2, hero.WeaponOwnedEquipID);
	}

	[Fact]
	public void Inventory_OneEntryPerItemAtItsHighestLevel_UpgradeAndRemoveRules()
	{
		StartGame();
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
	}

	[Fact]
	public void BuildersAndCrafting_PriceFollowsTheCount_RefusedWhenShort()
	{
		PlayerData player = StartGame();
		player.BuilderCount = 3;
		player.HardCash = 249;
		Prefab<BuilderBuyWindow>("Panel_BuilderBuyWindow");
		_menu.DisplayBuyBuildersWindow();
		BuilderBuyWindow window = Top<BuilderBuyWindow>();
		window.BtnAction_BuyBuilder();
		Assert.Equal(3, player.BuilderCount);
		Assert.Equal(249, player.HardCash);
		player.HardCash = 250;
		window.BtnAction_BuyBuilder();
		Assert.Equal(4, player.BuilderCount);
		Assert.Equal(0, player.HardCash);

		CraftingManager crafting = CraftingManager.Instance;
		BlueprintData plan = crafting.weaponBlueprints.Find(b => b.id == 1);	// Hunter Bow + 100 gold
		player.SoftCash = 100;
		Assert.False(crafting.CraftWeapon(plan));	// no Hunter Bow
		InventoryManager.Instance.AddEquipmentItem(plan.consumedWeapon);
		player.SoftCash = 99;
		Assert.False(crafting.CraftWeapon(plan));
		Assert.Equal(99, player.SoftCash);
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(1));
		Assert.Null(InventoryManager.Instance.GetOwnedWeapon(2));
	}

	// HeroInterface from the game's prefab, with the hero reel's and the inventory cells' prefabs.
	private HeroInterface OpenHeroMenu()
	{
		Prefab<AlertText>("Panel_TextLabel");
		_menu.DisplayHeroMenu();	// MetaMap2dInterface.BtnAction_OpenHeroMenu
		return Top<HeroInterface>();
	}

	[Fact]
	public void J17_Heroes_RecruitDeliverAtOnceHealAtOnceAndParty_AreSavedOnTheServer()
	{
		PlayerData player = StartGame();
		player.PlayerLevel = 2;
		player.SoftCash = 1000;
		player.HardCash = 50;
		CharacterData velma = _gm.GetPlayerCharacterData(1), hero = _gm.GetPlayerCharacterData(2);	// free; 500 gold and a minute away
		HeroInterface heroMenu = OpenHeroMenu();

		heroMenu.BtnAction_RecruitSelectedChar();	// the inventory tutorial's hero is selected first
		Assert.Equal(RecruitState.Recruited, velma.charState);
		Assert.Equal(new[] { 1, 0, 0 }, player.PlayerPartyMembersID);

		Array.Find(heroMenu.heroSelectReel.GetComponentsInChildren<HeroReelObject>(), m => m.myCharacterData == hero).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		heroMenu.BtnAction_RecruitSelectedChar();
		Assert.Equal(RecruitState.UnDelivered, hero.charState);
		Assert.Equal(500, player.SoftCash);
		Flush();	// the creation's answer sets the state it was sent with

		Prefab<IAPInstantRecruitInterface>("Panel_InstantRecruitWindow");
		heroMenu.BtnAction_InstantRecruit();
		Top<IAPInstantRecruitInterface>().BtnAction_InstantRecruit();
		Assert.Same(heroMenu, Top<HeroInterface>());
		Assert.Equal(RecruitState.Recruited, hero.charState);
		Assert.Equal(45, player.HardCash);
		Assert.Equal(new[] { 1, 2, 0 }, player.PlayerPartyMembersID);

		heroMenu.BtnAction_Done();
		Settle();
		Assert.Same(_home, _menu.TopMostScreen);

		// wounded in a battle, then healed at once for gold from the level start (its preview model is not here)
		Flush();
		hero.charState = RecruitState.Recovering;
		hero.curRecoveryTime = _gm.netSyncClock.NowTime.AddMinutes(1);
		Prefab<InstantRecoveryInterface>("Panel_InstantRecoveryWindow");
		_menu.DisplayIAPWin_InstantRecovery(hero);	// LevelStartWindow, HeroInterface.BtnAction_Recover
		Top<InstantRecoveryInterface>().BtnAction_InstantRecovery();
		Settle();
		Assert.Equal(RecruitState.Recruited, hero.charState);
		Assert.InRange(player.SoftCash, 440, 442);	// a gold a second left, times the castle heart level
		Flush();

		// what the server kept, read back through the game's own loads
		hero.charState = RecruitState.Locked;
		hero.charEquips = null;
		player.PlayerPartyMembersID = new int[3];
		InventoryManager.Instance.weaponsOwned.Clear();
		Send(_php.SendRequest_GetAllCharacterData(player.PlayerID));
		Send(_php.SendRequest_GetUserOwnedItemData(player.PlayerID));
		Send(_php.SendRequest_GetAllUserData(player.PlayerID));
		Assert.Equal(RecruitState.Recruited, hero.charState);
		Assert.Equal(new[] { 1, 1, 1, 1, 0 }, hero.charEquips);
		Assert.NotNull(InventoryManager.Instance.GetOwnedWeapon(1));
		Assert.Equal(new[] { 1, 2, 0 }, player.PlayerPartyMembersID);
		Assert.Equal(45, player.HardCash);
		Assert.InRange(player.SoftCash, 440, 442);
	}
}

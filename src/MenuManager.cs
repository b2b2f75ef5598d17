/*
 * Keeps the game's screens on a list used as a stack, each entry marked modal or full, and runs
 * every navigation request as a coroutine that waits for a ticket. A full screen hides the visible
 * group under it (the top full screen and the modals above it), while a modal only takes focus,
 * and popping re-shows that group when a full screen goes. Stack indexes give each panel its
 * canvas sorting order, and the lifecycle callbacks run in a fixed order: lost focus, disappear,
 * appear, broadcast, gain focus. The Display methods load panels by resource name, set them up and
 * hand them to the stack; the hero preview stage, scene identifier and floating-label helpers
 * share no state with the stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/// <summary>
/// Shows every screen of the game. Screens are Panels on a navigation stack: a pushed screen hides the screens it covers
/// and a pop shows them again; a modal screen is presented over the screens below it, which only lose focus.
/// Navigation calls made during a transition wait their turn. Also holds the scene-wide UI helpers.
/// </summary>
public class MenuManager : Singleton<MenuManager>
{
	/// <summary>
	/// Sorting order is SORTING_ORDER_BASE + index * SORTING_ORDER_STEP, so the bottom screen gets
	/// 10 and the screen at index 2 gets 30, leaving room between neighbours.
	/// </summary>
	public const int SORTING_ORDER_BASE = 10;
	public const int SORTING_ORDER_STEP = 10;
	/// <summary>
	/// Resources path prefix for every floating-label prefab spawned by __SpawnFloatingLabel.
	/// </summary>
	public const string FLOATING_LABEL_FOLDER = "InterfaceObjects_New/";
	/// <summary>
	/// Prefab shared by __DisplayMessage and DisplayUnlockConfirmWindow; each call loads a fresh
	/// copy.
	/// </summary>
	public const string CONFIRM_WINDOW_NAME = "Panel_ConfirmWindow";

	/// <summary>
	/// Closed around swiper-backed pushes and pops and opened again afterwards; Awake sets
	/// IsOutroAllowed so the open sequence can play.
	/// </summary>
	public CloudScreenSwiper screenSwipper;
	public HeroPreviewStage heroPreviewStage;
	/// <summary>
	/// Resources path that LoadHeroPreviewStage instantiates when no stage is assigned.
	/// </summary>
	public string heroPreviewStagePrefabName = "InterfaceObjects_New/HeroPreviewStage";
	/// <summary>
	/// Set when a GameRoundHUD or CharacterMainHUDInterface is pushed, and to the top screen after
	/// DisplayGameRoundGUI finishes.
	/// </summary>
	public Panel curUIHUD;
	/// <summary>
	/// Parent of every pushed or instantiated panel; Awake falls back to this object when it is
	/// unset.
	/// </summary>
	public GameObject uiPanelSpawnRoot;
	public Image backgroundObject;
	public Color projectGoldColor = new Color(1f, 0.78f, 0.2f);

	// True while a navigation operation runs (or waits); button handlers ignore input meanwhile.
	public bool __isInNavigationStackTransition;

	/// <summary>
	/// One stack slot: isModal decides whether pushing hides the screens below and whether popping
	/// must re-show them, and usedScreenSwiper makes an animated pop of this entry replay the
	/// swiper.
	/// </summary>
	class StackEntry
	{
		public Panel panel;
		public bool isModal;
		public bool usedScreenSwiper;
	}

	/// <summary>
	/// Index 0 is the bottom screen. Entries whose panel was destroyed elsewhere are purged before
	/// each read that matters.
	/// </summary>
	readonly List<StackEntry> __stack = new List<StackEntry>();
	/// <summary>
	/// Ticket queue: each request takes __nextTicket and waits until __servingTicket reaches it, so
	/// requests run one at a time in call order; the two are equal when nothing is pending.
	/// </summary>
	int __nextTicket;
	int __servingTicket;
	/// <summary>
	/// The message screen shown by DisplayiTunesLoadingScreen, so a repeat call shows nothing new
	/// until HideiTunesLoadingScreen clears it.
	/// </summary>
	Panel __storeLoadingScreen;

	#region LIFECYCLE

	void Awake()
	{
		// DontDestroyOnLoad acts on root objects only, so a nested manager stays tied to its
		// parent's lifetime.
		if (transform.parent == null)
			DontDestroyOnLoad(gameObject);

		if (uiPanelSpawnRoot == null)
			uiPanelSpawnRoot = gameObject;

		if (screenSwipper != null)
			screenSwipper.IsOutroAllowed = true;
	}

	// The title screen is placed in the Root scene: the first screen, it waits there for GameManager.OnGameDataLoaded.
	void Start()
	{
		GameTitleInterface title = FindObjectOfType<GameTitleInterface>();
		if (title != null)
		{
			// Initialize runs before the push is queued, so the title is set up before its appear
			// callbacks run.
			title.Initialize();
			PushToScreen(title);
		}
	}

	#endregion

	#region NAVIGATION STACK

	public Panel TopMostScreen
	{
		get
		{
			// Purging first means a panel destroyed outside the manager is never returned; an
			// empty stack gives null.
			__RemoveDestroyedEntries();
			return __stack.Count > 0 ? __stack[__stack.Count - 1].panel : null;
		}
	}

	/// <summary>
	/// pOnLoaded runs at once on the loaded panel, before the push is queued, so its setup is in
	/// place when the screen appears; a failed load returns null and queues nothing.
	/// </summary>
	public Coroutine PushToScreenWithScreenName(string pScreenName, bool pUseScreenSwiper = false, Action<Panel> pOnLoaded = null)
	{
		Panel panel = Panel.LoadPanel(pScreenName);
		if (panel == null)
			return null;
		if (pOnLoaded != null)
			pOnLoaded(panel);
		return PushToScreen(panel, pUseScreenSwiper);
	}

	public Coroutine PresentModalScreenWithScreenName(string pScreenName, Action<Panel> pOnLoaded = null)
	{
		Panel panel = Panel.LoadPanel(pScreenName);
		if (panel == null)
			return null;
		if (pOnLoaded != null)
			pOnLoaded(panel);
		return PresentModalScreen(panel);
	}

	public Coroutine PushToScreenWithPrefab(Panel pScreenPrefab)
	{
		// A null prefab gives a null panel, and PushToScreen then returns null without queuing.
		return PushToScreen(__InstantiatePrefab(pScreenPrefab), false);
	}

	public Coroutine PresentModalScreenWithPrefab(Panel pScreenPrefab)
	{
		return PresentModalScreen(__InstantiatePrefab(pScreenPrefab));
	}

	public Coroutine PushToScreen(Panel pPanel, bool pUseScreenSwiper = false)
	{
		if (pPanel == null)
			return null;
		// The returned Coroutine ends when the push is done, so a caller can yield on it, as
		// __DisplayNextBattleStartInterface does.
		return __Enqueue(__Push(pPanel, false, pUseScreenSwiper), null);
	}

	public Coroutine PresentModalScreen(Panel pPanel)
	{
		if (pPanel == null)
			return null;
		return __Enqueue(__Push(pPanel, true, false), null);
	}

	/// <summary>
	/// Pops the top screen; pOnComplete runs once the pop is over and TopMostScreen is the revealed screen.
	/// </summary>
	public Coroutine PopScreen(Action pOnComplete = null, bool pAnimated = true)
	{
		// The index is read when the operation's turn comes, not when queued, so two PopScreen
		// calls in one frame pop two different screens.
		return __Enqueue(__PopAbove(() => __stack.Count - 1, pAnimated, false), pOnComplete);
	}

	public Coroutine PopScreen(bool pAnimated)
	{
		return PopScreen(null, pAnimated);
	}

	/// <summary>
	/// Pops the stack down to and including pPanel (nothing when it is not on the stack).
	/// </summary>
	public Coroutine PopScreen(Panel pPanel)
	{
		// Looked up at run time; a panel not on the stack then gives -1 and nothing is popped,
		// though pending requests still wait for this turn.
		return __Enqueue(__PopAbove(() => __IndexOf(pPanel), true, false), null);
	}

	/// <summary>
	/// Pops every screen above the top-most screen of that type.
	/// </summary>
	public Coroutine PopToScreen(Type pScreenType, bool pAnimated, bool pUseScreenSwiper)
	{
		return __Enqueue(__PopAbove(() =>
		{
			// index + 1 keeps the matching screen: with [Map, Builder, Popup] and the Map type,
			// index 0 pops from 1, removing Builder and Popup; when the match is the top, index +
			// 1 equals Count and nothing is popped.
			int index = __LastIndexWhere(e => pScreenType.IsInstanceOfType(e.panel));
			if (index < 0)
				Debug.LogError("MenuManager.PopToScreen: no " + pScreenType.Name + " on the stack");
			return index < 0 ? -1 : index + 1;
		}, pAnimated, pUseScreenSwiper), null);
	}

	Coroutine __Enqueue(IEnumerator pOperation, Action pOnComplete)
	{
		// The post-increment hands out the current ticket. StartCoroutine runs __RunInTurn up to
		// its first yield at once, so the transition flag is already set when this returns.
		return StartCoroutine(__RunInTurn(__nextTicket++, pOperation, pOnComplete));
	}

	IEnumerator __RunInTurn(int pTicket, IEnumerator pOperation, Action pOnComplete)
	{
		// Raised even while waiting, so input is blocked from the moment a request is made.
		__isInNavigationStackTransition = true;
		while (pTicket != __servingTicket)
			yield return null;

		yield return StartCoroutine(pOperation);

		// Advancing the serving ticket releases the next waiter on its next frame; the flag drops
		// only when no ticket is still outstanding.
		__servingTicket++;
		__isInNavigationStackTransition = __servingTicket != __nextTicket;

		// Runs after the turn is released, so a navigation call made in it is queued after any
		// requests already waiting.
		if (pOnComplete != null)
			pOnComplete();
	}

	IEnumerator __Push(Panel pPanel, bool pIsModal, bool pUseScreenSwiper)
	{
		__RemoveDestroyedEntries();
		// A null panel, or one already on the stack, ends the operation at once; the ticket is
		// still released.
		if (pPanel == null || __IndexOf(pPanel) >= 0)
			yield break;
		if (pPanel is GameRoundHUD || pPanel is CharacterMainHUDInterface)
			curUIHUD = pPanel;

		bool closedSwiper = false;
		// closedSwiper records whether this operation closed the swiper, so only it reopens it; an
		// already closed swiper, as in __ReplaceStack or the next-battle flow, is left for its
		// closer.
		if (pUseScreenSwiper && screenSwipper != null && !screenSwipper.isClosed)
		{
			closedSwiper = true;
			yield return screenSwipper.PlayCloseSequence();
		}

		if (__stack.Count > 0)
		{
			// The old top loses focus first in every push, modal or not.
			yield return __stack[__stack.Count - 1].panel.ScreenLostFocus();

			if (!pIsModal)
			{
				// Hides the visible group from the top down: with [A, B, M1, M2] and M1, M2 modal,
				// the group starts at 1, so M2, M1 and B hide while A was hidden by an earlier
				// push.
				for (int i = __stack.Count - 1; i >= __VisibleGroupStart(); --i)
				{
					Panel covered = __stack[i].panel;
					yield return covered.ScreenWillDisappear();
					yield return covered.ScreenDidDisappear();
					covered.Hide(true);
				}
			}
		}

		// Moving to the last sibling draws the new panel over its siblings; __Appear then gives it
		// the highest sorting order.
		pPanel.transform.SetParent(uiPanelSpawnRoot.transform, false);
		pPanel.transform.SetAsLastSibling();

		StackEntry entry = new StackEntry();
		entry.panel = pPanel;
		entry.isModal = pIsModal;
		entry.usedScreenSwiper = pUseScreenSwiper;
		// The entry is added before __Appear, which reads the panel and its sorting order from the
		// stack by index.
		__stack.Add(entry);

		yield return __Appear(__stack.Count - 1, false);
		// Broadcast after appearing and before focus, so listeners already see the new panel as
		// TopMostScreen.
		__BroadcastTopMostScreenChanged();
		yield return __GainFocus();

		// Not yielded, so the operation finishes and the next request may start while the swiper
		// opens.
		if (closedSwiper)
			screenSwipper.PlayOpenSequence();
	}

	// Pops every entry from the top down to the index pFirstPoppedIndex() gives when the operation runs (none if < 0).
	IEnumerator __PopAbove(Func<int> pFirstPoppedIndex, bool pAnimated, bool pUseScreenSwiper)
	{
		__RemoveDestroyedEntries();
		// The index is computed after the purge, so destroyed panels do not shift it; out of range
		// means nothing is popped, but pOnComplete still runs.
		int firstPopped = pFirstPoppedIndex();
		if (firstPopped < 0 || firstPopped >= __stack.Count)
			yield break;

		bool useSwiper = pUseScreenSwiper;
		// An animated pop replays the swiper when any popped entry was pushed with it, even if the
		// caller did not ask for it.
		for (int i = firstPopped; i < __stack.Count; ++i)
			useSwiper |= pAnimated && __stack[i].usedScreenSwiper;

		bool closedSwiper = false;
		if (useSwiper && screenSwipper != null && !screenSwipper.isClosed)
		{
			closedSwiper = true;
			yield return screenSwipper.PlayCloseSequence();
		}

		bool revealsScreens = false;
		// Only the first popped entry, the top, may animate its hide and only when pAnimated;
		// every deeper one hides at once.
		bool isFirst = true;
		while (__stack.Count > firstPopped)
		{
			StackEntry entry = __stack[__stack.Count - 1];
			if (!entry.isModal)
				revealsScreens = true;

			if (entry.panel.gameObject.activeSelf)	// a screen hidden under another has run its disappearance already
			{
				yield return entry.panel.ScreenLostFocus();
				yield return entry.panel.ScreenWillDisappear();
				yield return entry.panel.ScreenDidDisappear();
				entry.panel.Hide(!(pAnimated && isFirst));
			}
			// Removed before the object is destroyed; Unity destroys it at the end of the frame.
			__stack.Remove(entry);
			Destroy(entry.panel.gameObject);
			isFirst = false;
		}

		if (__stack.Count > 0)
		{
			// Popping only modals never hid anything, so nothing is re-shown. Otherwise the new
			// visible group re-appears bottom up: popping B from [A, M1, B] re-shows A and M1.
			if (revealsScreens)
			{
				for (int i = __VisibleGroupStart(); i < __stack.Count; ++i)
					yield return __Appear(i, true);
			}
			__BroadcastTopMostScreenChanged();
			yield return __GainFocus();
		}
		else
		{
			// Broadcast on an empty stack too, so listeners learn that TopMostScreen is now null;
			// no focus call since there is no top.
			__BroadcastTopMostScreenChanged();
		}

		if (closedSwiper)
			screenSwipper.PlayOpenSequence();
	}

	IEnumerator __Appear(int pIndex, bool pImmediate)
	{
		Panel panel = __stack[pIndex].panel;
		// The sorting order comes from the index, so a re-shown screen gets the same order it had
		// when pushed at that position.
		panel.Show(pImmediate, SORTING_ORDER_BASE + pIndex * SORTING_ORDER_STEP);
		yield return panel.ScreenWillAppear();
		yield return panel.ScreenDidAppear();
	}

	IEnumerator __GainFocus()
	{
		// Callers reach this only with a non-empty stack.
		Panel top = __stack[__stack.Count - 1].panel;
		yield return top.ScreenWillGainFocus();
		yield return top.ScreenDidGainFocus();
	}

	// Index of the bottom of the visible group: the nearest non-modal screen under the top (0 if none).
	int __VisibleGroupStart()
	{
		// With [A, M1, M2], where only A is full, this gives 0; a stack of modals only also gives
		// 0.
		int index = __LastIndexWhere(e => !e.isModal);
		return index < 0 ? 0 : index;
	}

	int __IndexOf(Panel pPanel)
	{
		// Searches from the top, so the entry nearest the top wins.
		return __LastIndexWhere(e => e.panel == pPanel);
	}

	int __LastIndexWhere(Predicate<StackEntry> pMatch)
	{
		for (int i = __stack.Count - 1; i >= 0; --i)
		{
			if (pMatch(__stack[i]))
				return i;
		}
		return -1;
	}

	void __RemoveDestroyedEntries()
	{
		// Destroyed Unity objects compare equal to null, so this drops entries whose panel was
		// destroyed outside the manager.
		__stack.RemoveAll(e => e.panel == null);
	}

	void __BroadcastTopMostScreenChanged()
	{
		if (Singleton<GameEventManager>.Instance != null)
			Singleton<GameEventManager>.Instance.Broadcast(GameEventType.TopMostScreenChanged);
	}

	Panel __InstantiatePrefab(Panel pScreenPrefab)
	{
		if (pScreenPrefab == null)
			return null;
		// The copy is parented and initialized here, before any push, so the caller gets a ready
		// panel.
		GameObject go = Instantiate(pScreenPrefab.gameObject) as GameObject;
		go.transform.SetParent(uiPanelSpawnRoot.transform, false);
		Panel panel = go.GetComponent<Panel>();
		panel.Initialize();
		return panel;
	}

	// Loads a panel and gives it as T; logs and destroys it when the prefab holds no T.
	T __Load<T>(string pPanelName) where T : Panel
	{
		Panel panel = Panel.LoadPanel(pPanelName);
		if (panel == null)
			return null;
		// A prefab without a T is destroyed rather than left in the scene, and null goes back;
		// PresentModalScreen and PushToScreen ignore null, so launchers that pass it on show
		// nothing.
		T window = panel as T;
		if (window == null)
		{
			Debug.LogError("MenuManager: " + pPanelName + " holds no " + typeof(T).Name);
			Destroy(panel.gameObject);
		}
		return window;
	}

	// Loads a window, sets it up with pSetUp and presents it as a modal (nothing when the prefab holds no T).
	void __PresentModal<T>(string pPanelName, Action<T> pSetUp) where T : Panel
	{
		T window = __Load<T>(pPanelName);
		if (window == null)
			return;
		// Setup runs before the window is queued, so it is done when the window's appear callbacks
		// run.
		pSetUp(window);
		PresentModalScreen(window);
	}

	#endregion

	#region WINDOW LAUNCHERS

	public void DisplayAchievementsWindow()
	{
		PresentModalScreenWithScreenName("Panel_AchievementsWindow");
	}

	public void DisplayBadgeListWindow()
	{
		PresentModalScreen(__Load<PVPBadgesWindow>("Panel_PVPBadgesWindow"));
	}

	public void DisplayBattleReview(PlayerData pAttacker, BattleLogEntry pBattleLog)
	{
		BattleReviewInterface window = __Load<BattleReviewInterface>("Panel_BattleReview");
		if (window == null)
			return;
		window.Initialize(Singleton<GameManager>.Instance.playerData, pAttacker, pBattleLog);
		// A full screen pushed with the swiper, so it hides the screens under it.
		PushToScreen(window, true);
	}

	public void DisplayBattleReviewItemWindow(CastleObject pCastleObject)
	{
		__PresentModal<BattleReviewItemWindow>("Panel_BattleReviewItemWindow", window => window.Initialize(pCastleObject));
	}

	public void DisplayBattleReviewNotAvailable()
	{
		__DisplayMessage("Battle Review", "The review of this battle is no longer available.");
	}

	public Coroutine DisplayBattleStartInterface(PlayerData pOpponent, BattleLogEntry pRevengeLog, bool pShowNextButton)
	{
		BattleStartInterface window = __Load<BattleStartInterface>("Panel_BattleStart");
		if (window == null)
			return null;
		window.Initialize(pOpponent, pRevengeLog, pShowNextButton);
		window.RevengeBattleLog = pRevengeLog;
		return PushToScreen(window, true);
	}

	public void DisplayBonusSpinIslandScreen()
	{
		PushToScreenWithScreenName("Panel_BonusSpinIsland", true, null);
	}

	public void DisplayBuildAllPopup(List<PlaceableObject> pUpgradeObjects, int pUpgradeLimit, Action pBuyCallback)
	{
		__PresentModal<ConfirmBuildAllPopup>("Panel_ConfirmBuildAllPopup", window => window.Initialize(pUpgradeObjects, pUpgradeLimit, pBuyCallback));
	}

	public void DisplayBuyBuildersWindow()
	{
		PresentModalScreen(__Load<BuilderBuyWindow>("Panel_BuilderBuyWindow"));
	}

	public void DisplayCasinoLockWindow()
	{
		__PresentModal<CasinoLockInterface>("Panel_CasinoLock", window => window.InitializeAsLocked());
	}

	public void DisplayCasinoUnlock()
	{
		CasinoLockInterface window = __Load<CasinoLockInterface>("Panel_CasinoLock");
		if (window == null)
			return;
		window.InitializeAsUnlocked();
		// Both calls are queued, so the unlock window appears only after the pop to the world map
		// is done; with no map on the stack the pop logs an error and the window opens over the
		// current screens.
		PopToScreen(typeof(MetaMap2dInterface), true, true);
		PresentModalScreen(window);
	}

	/// <summary>
	/// The castle builder is the root screen: it is popped back to when on the stack, otherwise it replaces the stack.
	/// </summary>
	public Coroutine DisplayCastleBuilder(bool pUseScreenSwiper, bool pCanShowGameStartPopups)
	{
		// Already on the stack: pops back to it, with pUseScreenSwiper used for both animation and
		// swiper.
		if (__LastIndexWhere(e => e.panel is MapEditorInterface) >= 0)
			return PopToScreen(typeof(MapEditorInterface), pUseScreenSwiper, pUseScreenSwiper);

		MapEditorInterface window = __Load<MapEditorInterface>("Panel_CastleBuilder");
		if (window == null)
			return null;
		// Set up as a player castle builder: no level and not in dev editor mode.
		window.Initialize(null, false, pCanShowGameStartPopups);
		return __Enqueue(__ReplaceStack(window, pUseScreenSwiper), null);
	}

	IEnumerator __ReplaceStack(Panel pRootPanel, bool pUseScreenSwiper)
	{
		// The swiper closes once around the whole replacement, and the nested pop and push get
		// false, so they neither close it again nor reopen it in between.
		bool closedSwiper = false;
		if (pUseScreenSwiper && screenSwipper != null && !screenSwipper.isClosed)
		{
			closedSwiper = true;
			yield return screenSwipper.PlayCloseSequence();
		}

		// Popping from index 0 empties the stack without animation; on an empty stack it does
		// nothing. The nested iterators run inside this operation's turn, so no other request
		// interleaves.
		yield return __PopAbove(() => 0, false, false);
		yield return __Push(pRootPanel, false, false);

		if (closedSwiper)
			screenSwipper.PlayOpenSequence();
	}

	public void DisplayCastleBuilderLockWindow()
	{
		__PresentModal<CastleBuilderLockInterface>("Panel_CastleBuilderLock", window => window.InitializeAsLocked());
	}

	public void DisplayCastleBuilderUnlockWindow()
	{
		CastleBuilderLockInterface window = __Load<CastleBuilderLockInterface>("Panel_CastleBuilderLock");
		if (window == null)
			return;
		window.InitializeAsUnlocked();
		PopToScreen(typeof(MetaMap2dInterface), true, true);
		PresentModalScreen(window);
	}

	public void DisplayCityInfoPopup(LevelDetails pLevelDetails)
	{
		__PresentModal<CityInfoInterface>("Panel_CityInfoPopup", window => window.Initialize(pLevelDetails));
	}

	public void DisplayClaimPrizeWindow(CashType pPrizeType, int pAmount)
	{
		__PresentModal<ClaimPrizeInterace>("Panel_ClaimPrizeWindow", window => window.SetPrize(pPrizeType, pAmount));
	}

	public void DisplayConfirmCastleBuilderExitWindow(bool pIsCastleValid, bool pFlag)
	{
		// Leaving with a valid castle pushes the world map with the swiper; an invalid castle only
		// shows the warning and stays.
		if (pIsCastleValid)
		{
			PushToScreenWithScreenName("Panel_MetaMap2D", true, null);
			return;
		}
		__DisplayMessage("Invalid Castle", "Your castle has no valid path to its Castle Heart. Fix it before you leave, or your changes will not be saved.");
	}

	public void DisplayConfirmSellMapEditorObjectWindow(ActorData pData)
	{
		UIConfirmWindowControl window = __DisplayMessage("Sell " + pData.displayName + "?", "Do you want to sell this item?", delegate(object pUserData)
		{
			MapEditorInterface mapEditor = FindObjectOfType<MapEditorInterface>();
			if (mapEditor != null)
				mapEditor.RemoveSelectedObject();
		}, true);
		if (window != null)
		{
			// Set after __DisplayMessage, which clears cash type and cost, so the sell value
			// replaces those defaults.
			window.SetCashType(CashType.SoftCash.ToString());
			window.SetCashCost(pData.sellValue);
		}
	}

	public void DisplayCurrencyShopWindow(ResourceType pResourceType)
	{
		__PresentModal<UniversalShopInterface>("Panel_UniversalShop", window => window.InitializeCurrencyShop(pResourceType, false));
	}

	public void DisplayEnemyInfoPopup(CharacterData pCharData)
	{
		__PresentModal<UIEnemyInfoPopupInterface>("Panel_EnemyInfoPopup", window => window.Initialize(pCharData));
	}

	public void DisplayEquipmentInfoWindow(BaseEquipmentData pData)
	{
		EquipmentInfoWindow window;
		// Every type other than Weapon or Pet uses the armour window.
		if (pData.equipType == EquipableItemType.Weapon)
			window = __Load<WeaponInfoWindow>("Panel_WeaponInfoWindow");
		else if (pData.equipType == EquipableItemType.Pet)
			window = __Load<PetInfoWindow>("Panel_PetInfoWindow");
		else
			window = __Load<ArmorInfoWindow>("Panel_ArmorInfoWindow");
		if (window == null)
			return;
		window.Initialize(pData, (SkillData)null);
		PresentModalScreen(window);
	}

	public void DisplayEquipmentUpgradeWindow(BaseEquipmentData pData, Action<BaseEquipmentData, Action<BaseEquipmentData>> pOnUpgrade)
	{
		if (pData.equipType == EquipableItemType.Weapon)
		{
			WeaponUpgradeWindow window = __Load<WeaponUpgradeWindow>("Panel_WeaponUpgradeWindow");
			if (window == null)
				return;
			window.Initialize(pData, (SkillData)null, pOnUpgrade);
			PresentModalScreen(window);
		}
		else
		{
			ArmorUpgradeWindow window = __Load<ArmorUpgradeWindow>("Panel_ArmorUpgradeWindow");
			if (window == null)
				return;
			// Armour windows get the skill that slot carries on the preview hero, or null when no
			// hero is shown.
			window.Initialize(pData, __PreviewHeroSkillFor(pData.equipType), pOnUpgrade);
			PresentModalScreen(window);
		}
	}

	// The skill an armour slot carries on the hero shown on the preview stage (as InventoryStore picks it).
	SkillData __PreviewHeroSkillFor(EquipableItemType pType)
	{
		PlayerCharacter hero = heroPreviewStage != null ? heroPreviewStage.GetPreviewHero() : null;
		if (hero == null)
			return null;
		// Head maps to SkillData3, Top to SkillData2 and Bottom to SkillData1; any other slot gets
		// no skill.
		if (pType == EquipableItemType.Head)
			return hero.SkillData3;
		if (pType == EquipableItemType.Top)
			return hero.SkillData2;
		if (pType == EquipableItemType.Bottom)
			return hero.SkillData1;
		return null;
	}

	/// <summary>
	/// Called back by the expansion download (an Action&lt;bool&gt;): the legacy done window, or a failure message.
	/// </summary>
	public void DisplayExpansionDownloadDoneWindow(bool pSuccess)
	{
		if (!pSuccess)
		{
			__DisplayMessage("Download Failed", "The download could not be completed. Please try again later.");
			return;
		}

		// The done window is instantiated directly under the spawn root, not pushed, so the
		// navigation stack never tracks or pops it.
		GameObject prefab = Resources.Load("InterfaceObjects_New/ExpansionDownloadDoneWindow") as GameObject;
		GameObject go = prefab != null ? Instantiate(prefab) as GameObject : null;
		ExpansionDownloadDoneWindow window = go != null ? go.GetComponent<ExpansionDownloadDoneWindow>() : null;
		if (window == null)
		{
			Debug.LogError("MenuManager: no ExpansionDownloadDoneWindow prefab");
			if (go != null)
				Destroy(go);
			return;
		}
		go.transform.SetParent(uiPanelSpawnRoot.transform, false);
		window.Initialize();
	}

	public void DisplayExpansionDownloadNotificationWindow()
	{
		__DisplayMessage("Download Started", "The download has started. You will be told when it is done.");
	}

	public void DisplayGameCenterFailWindow()
	{
		__DisplayMessage("Game Center", "Could not sign in to Game Center.");
	}

	public void DisplayGamePauseScreen(LevelDetails pLevelDetails, CharacterData[] pDeadPlayers)
	{
		__PresentModal<GamePauseScreen>("Panel_GamePauseScreen", window => window.Initialize(pLevelDetails, pDeadPlayers));
	}

	/// <summary>
	/// Back to the round's HUD: pops every modal above the nearest full screen.
	/// </summary>
	public void DisplayGameRoundGUI()
	{
		// Pops from just above the nearest full screen: [HUD, Pause, Confirm] keeps HUD and pops
		// the two modals. With a full screen on top, or an empty stack, the index is at or past
		// Count and nothing is popped.
		__Enqueue(__PopAbove(() => __VisibleGroupStart() + 1, false, false), delegate ()
		{
			// Runs after the pop, so curUIHUD becomes whichever screen is then on top.
			if (TopMostScreen != null)
				curUIHUD = TopMostScreen;
		});
	}

	public void DisplayHeroInfoPopUp(CharacterData pCharData, bool pOnlyShowStats, Func<CharacterData> pSelectNext, Func<CharacterData> pSelectPrevious)
	{
		__PresentModal<UIHeroInfoPopupInterface>("Panel_HeroInfoPopup", delegate(UIHeroInfoPopupInterface window)
		{
			// The browse callbacks are set before Initialize, so they are in place when it runs.
			window.OnSelectNextHero = pSelectNext;
			window.OnSelectPreviousHero = pSelectPrevious;
			window.Initialize(Singleton<GameManager>.Instance.playerData, pCharData, pOnlyShowStats);
		});
	}

	public void DisplayHeroInfoPopUpRecruit(CharacterData pCharData, Action<CharacterData> pOnHeroRecruited)
	{
		__PresentModal<UIHeroInfoPopupInterface>("Panel_HeroInfoPopup", delegate(UIHeroInfoPopupInterface window)
		{
			window.OnHeroRecruited = pOnHeroRecruited;
			window.Initialize(Singleton<GameManager>.Instance.playerData, pCharData, false);
		});
	}

	public void DisplayHeroMenu(int pCharacterID = -1)
	{
		PushToScreenWithScreenName("Panel_HeroInterface", true, delegate(Panel pLoadedPanel)
		{
			// The id reaches the hero screen before it is pushed; -1 is passed through as given.
			HeroInterface heroInterface = pLoadedPanel as HeroInterface;
			if (heroInterface != null)
				heroInterface.initialCharacterIDToSelect = pCharacterID;
		});
	}

	public Panel DisplayIAPValidatingWindow()
	{
		// The message screen is shown through its own instance and is not pushed here; the result
		// is that instance, or null.
		MessageScreen screen = MessageScreen.Instance;
		if (screen != null)
			screen.ShowMessageScreen("Validating purchase...");
		return screen;
	}

	public void DisplayIAPWin_ConfirmCashFinal(string pCashName, int pAmount, Action pOnClose)
	{
		__PresentModal<CashConfirmInterface>("Panel_CashConfirmWindow", window => window.Initialize(pCashName, pAmount.ToString(), pOnClose));
	}

	public void DisplayIAPWin_Energy()
	{
		PresentModalScreen(__Load<IAPEnergyInterface>("Panel_IAPEnergyWindow"));
	}

	public void DisplayIAPWin_InstantRecovery(CharacterData pCharData)
	{
		__PresentModal<InstantRecoveryInterface>("Panel_InstantRecoveryWindow", window => window.Initialize(pCharData));
	}

	public void DisplayIAPWin_InstantRecruit(CharacterData pCharData)
	{
		__PresentModal<IAPInstantRecruitInterface>("Panel_InstantRecruitWindow", window => window.Initialize(pCharData));
	}

	public void DisplayInventoryItemUnlockConfirmWindow(string pMessage, string pCashTypeName, int pCost, UIConfirmWindowControl.ConfirmWindowCallback pOnAccept)
	{
		DisplayUnlockConfirmWindow(pMessage, pCashTypeName, pCost, pOnAccept);
	}

	public void DisplayLevelEditorDataSendWindow()
	{
		__DisplayMessage("Send Level", "Upload this castle layout as the level's layout?", delegate(object pUserData)
		{
			MapEditorInterface mapEditor = FindObjectOfType<MapEditorInterface>();
			// The editor is looked up when the player accepts; with no editor or builder script
			// nothing is saved.
			if (mapEditor != null && mapEditor.castleBuilderScript != null)
				Singleton<XMLLayoutManager>.Instance.StartCoroutine(Singleton<XMLLayoutManager>.Instance.__SaveCastleLayout(mapEditor.castleBuilderScript.CurrentLayout, Singleton<GameManager>.Instance.playerData.PlayerPassword));
		}, true);
	}

	public void DisplayLevelEditorLevelSelectWindow()
	{
		PresentModalScreen(__Load<LevelEditorLevelSelectWindow>("Panel_LevelEditorLevelSelectWindow"));
	}

	public Coroutine DisplayLevelStartWindow(LevelDetails pLevelDetails, bool pIsLocked = false)
	{
		LevelStartWindow window = __Load<LevelStartWindow>("Panel_LevelStartWindow");
		if (window == null)
			return null;
		window.Initialize(pLevelDetails, pIsLocked);
		return PresentModalScreen(window);
	}

	public void DisplayMapEditorCastleHeartInfoWindow(ActorData pData)
	{
		__PresentModal<CastleHeartInfoWindow>("Panel_CastleHeartInfoWindow", window => window.Initialize(pData));
	}

	/// <summary>
	/// Shows the upgrade to the next Castle Heart level; false when the heart is at its last level.
	/// </summary>
	public bool DisplayMapEditorCastleHeartUpgradeWindow()
	{
		int level = Singleton<GameManager>.Instance.playerData.CastleHeartLevel;
		ActorData nextData = Singleton<DataManager>.Instance.GetCastleHeartData(level + 1);
		// No data for the next level means the heart is at its last level: false. A failed window
		// load still returns true.
		if (nextData == null)
			return false;

		CastleHeartUpgrade window = __Load<CastleHeartUpgrade>("Panel_CastleHeartUpgradeWindow");
		if (window != null)
		{
			window.Initialize(nextData, Singleton<DataManager>.Instance.GetCastleHeartData(level));
			PresentModalScreen(window);
		}
		return true;
	}

	public void DisplayMapEditorDefenseInfoWindow(ActorData pData)
	{
		__PresentModal<MapEditorDefenseInfoWindow>("Panel_DefenseInfoWindow", window => window.Initialize(pData));
	}

	public void DisplayMapEditorDefenseUpgradeWindow(ActorData pCurrent)
	{
		// The next level's data is looked up by id and upgradeLvl + 1; at the last level nothing
		// is shown.
		ActorData nextData = Singleton<DataManager>.Instance.GetDefenseData(pCurrent.id, pCurrent.upgradeLvl + 1);
		if (nextData == null)
			return;
		__PresentModal<MapEditorDefenseUpgradeWindow>("Panel_DefenseUpgradeWindow", window => window.Initialize(nextData, pCurrent));
	}

	public void DisplayMapEditorObjectInstantUpgradeWindow(PlaceableData pObjectData)
	{
		__PresentModal<MapEditorObjectInstantUpgrade>("Panel_InstantUpgradeWindow", window => window.Initialize(pObjectData));
	}

	public void DisplayMapEditorRevGenInfoWindow(RevGenData pData)
	{
		__PresentModal<MapEditorRevGenInfoWindow>("Panel_RevGenInfoWindow", window => window.Initialize(pData));
	}

	public void DisplayMapEditorRevGenUpgradeWindow(RevGenData pCurrent)
	{
		RevGenData nextData = Singleton<DataManager>.Instance.GetRevGenData(pCurrent.id, pCurrent.upgradeLvl + 1);
		if (nextData == null)
			return;
		__PresentModal<MapEditorRevGenUpgradeWindow>("Panel_RevGenUpgradeWindow", window => window.Initialize(nextData, pCurrent));
	}

	public void DisplayMapEditorShopWindow(MapEditorInterface pMapEditorInterface)
	{
		__PresentModal<UniversalShopInterface>("Panel_UniversalShop", window => window.InitializeMapEditorShop(pMapEditorInterface));
	}

	public void DisplayMetaMap()
	{
		PushToScreenWithScreenName("Panel_MetaMap2D", true, null);
	}

	/// <summary>
	/// The world map at a zone (its current zone when pMetaMapZoneId is negative).
	/// </summary>
	public void DisplayMetaMapMenu(int pMetaMapZoneId = -1)
	{
		WorldControlInterface world = FindObjectOfType<WorldControlInterface>();
		// With no world control in the scene the map screen is pushed; otherwise the world loads a
		// zone in place, its current one for a negative id.
		if (world == null)
		{
			DisplayMetaMap();
		}
		else if (pMetaMapZoneId < 0)
		{
			world.LoadMapZone();
		}
		else
		{
			world.LoadMapZone(pMetaMapZoneId);
		}
	}

	public void DisplayMultiplayerMapMenu()
	{
		WorldControlInterface world = FindObjectOfType<WorldControlInterface>();
		if (world != null)
			world.LoadBattleZone();
		else
			PushToScreenWithScreenName("Panel_MultiplayerMap", true, null);
	}

	public void DisplayMultiplayerRoundWinLoseWindow(RoundOverDetails pRoundOverDetails, bool pDidWin)
	{
		__PresentModal<MultiplayerRoundWinLoseWindow>("Panel_MultiplayerRoundWinLoseWindow", window => window.Initialize(pRoundOverDetails, pDidWin));
	}

	public void DisplayNewPVPRotationPopup()
	{
		PresentModalScreen(__Load<BadgeAwardInterface>("Panel_BadgeAward"));
	}

	/// <summary>
	/// Finds the next opponent, leaves the round and shows the opponent's castle (the battle cost is paid by the caller).
	/// </summary>
	public void DisplayNextBattleStartInterface()
	{
		Singleton<GameManager>.Instance.GetRandomPlayerForMultiplayer(delegate(PlayerData pPlayerData)
		{
			// With no opponent the battle cost is returned as soft cash and the player leaves to
			// the multiplayer map.
			if (pPlayerData == null)
			{
				AlertText.Show("There are no warriors around to battle you, Brave one.", 2f);
				Singleton<GameManager>.Instance.AwardSoftCash(Singleton<GameManager>.Instance.GetBattleCost());
				Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.MultiplayerMap, 0, false, true);
				return;
			}
			Singleton<GameManager>.Instance.playerData._shieldEndTime = DateTime.MinValue;
			StartCoroutine(__DisplayNextBattleStartInterface(pPlayerData));
		});
	}

	IEnumerator __DisplayNextBattleStartInterface(PlayerData pOpponent)
	{
		if (screenSwipper != null)
			yield return screenSwipper.PlayCloseSequence();

		// Leave the round to the castle builder, then show the next castle over it.
		Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.CastleBuilder, 0, false, true);
		// Polls each frame until the builder is on top and no request is pending, so the battle
		// start is pushed over the builder rather than queued behind the exit.
		while (!(TopMostScreen is MapEditorInterface) || __isInNavigationStackTransition)
			yield return null;

		// The swiper is already closed, so the push inside leaves it alone and the open below runs
		// once; the next button shows only when more than one opponent was matched.
		yield return DisplayBattleStartInterface(pOpponent, null, Singleton<DataManager>.Instance.numMatchedOpponents > 1);

		if (screenSwipper != null)
			yield return screenSwipper.PlayOpenSequence();
	}

	public void DisplayNoVideosAvailableWindow()
	{
		__DisplayMessage("No Videos", "There are no videos available right now. Please try again later.");
	}

	public void DisplayOptionsWindow()
	{
		PresentModalScreenWithScreenName("Panel_OptionsWindow");
	}

	public void DisplayOutOfCashWindow(ResourceType pResourceType, bool pUseScreenSwiper)
	{
		__PresentModal<OutOfCashInterface>("Panel_OutOfCashWindow", window => window.Initialize(pResourceType));
	}

	public void DisplayPVPBoardsWindow(PVPBoardsWindow.SelectedPanel pSelectedPanel)
	{
		__PresentModal<PVPBoardsWindow>("Panel_PVPBoardsWindow", window => window.Initialize(pSelectedPanel));
	}

	public void DisplayPartyConflictWindow(CharacterData pRequiredHero, LevelStartWindow pLevelStartWindow)
	{
		__PresentModal<RequiredClassNotInPartyWindow>("Panel_PartyConflictWindow", window => window.Initialize(pRequiredHero, pLevelStartWindow));
	}

	public void DisplayRequiredClassNotInPartyWindow(CharacterData pRequiredHero, LevelStartWindow pLevelStartWindow)
	{
		__PresentModal<RequiredClassNotInPartyWindow>("Panel_RequiredClassNotInPartyWindow", window => window.Initialize(pRequiredHero, pLevelStartWindow));
	}

	public void DisplayRevengNotAvailablePopup()
	{
		__DisplayMessage("Revenge", "This warrior is online or shielded right now. Try your revenge later.");
	}

	public void DisplayRoomInfoWindow(ActorData pData)
	{
		__PresentModal<RoomInfoWindow>("Panel_RoomInfoWindow", window => window.Initialize(pData));
	}

	public void DisplayRoomSellWarningWindow()
	{
		__DisplayMessage("Room Not Empty", "Remove everything from this room before you sell it.");
	}

	public void DisplayRoomSkinShopWindow(MapEditorInterface pMapEditorInterface)
	{
		__PresentModal<UniversalShopInterface>("Panel_UniversalShop", window => window.InitializeRoomSkinShop(pMapEditorInterface));
	}

	public void DisplayRoundLoseWindow(LevelDetails pLevelDetails, CharacterData[] pDeadPlayers)
	{
		__PresentModal<RoundLoseWindow>("Panel_RoundLoseWindow", window => window.Initialize(pLevelDetails, pDeadPlayers));
	}

	public void DisplayShieldShopWindow()
	{
		__PresentModal<UniversalShopInterface>("Panel_UniversalShop", window => window.InitializeCurrencyShop(ResourceType.Gem, true));
	}

	public ShieldWarningPopup DisplayShieldWarningPopup()
	{
		ShieldWarningPopup window = __Load<ShieldWarningPopup>("Panel_ShieldWarningPopup");
		PresentModalScreen(window);
		return window;
	}

	public void DisplaySkillInfoWindow(SkillData pSkillData)
	{
		__PresentModal<SkillInfoWindow>("Panel_SkillInfoWindow", window => window.Initialize(pSkillData));
	}

	public void DisplayUnlockConfirmWindow(string pMessage, string pCashTypeName, int pCost, UIConfirmWindowControl.ConfirmWindowCallback pOnAccept)
	{
		__PresentModal<UIConfirmWindowControl>(CONFIRM_WINDOW_NAME, delegate(UIConfirmWindowControl window)
		{
			window.SetMessageText(pMessage);
			window.SetCashType(pCashTypeName);
			window.SetCashCost(pCost);
			window.SetCallbackFunctions(pOnAccept, null, null, null);
		});
	}

	public void DisplayValidationLoseWindow(Gameplay pGameplay)
	{
		__PresentModal<ValidationLose>("Panel_ValidationLoseWindow", window => window.Initialize(pGameplay));
	}

	public void DisplayValidationPauseScreen()
	{
		PresentModalScreen(__Load<ValidationPauseScreen>("Panel_ValidationPauseScreen"));
	}

	public void DisplayValidationWinWindow(RoundOverDetails pRoundOverDetails)
	{
		__PresentModal<ValidationWin>("Panel_ValidationWinWindow", window => window.Initialize(pRoundOverDetails));
	}

	public void DisplayWrongUsernameWindow()
	{
		PresentModalScreen(__Load<WrongUsernameWindow>("Panel_WrongUsernameWindow"));
	}

	public void DisplayZoneInfoPopup(ZoneDetails pZoneDetails)
	{
		__PresentModal<ZoneInfoPopup>("Panel_ZoneInfoPopup", window => window.Initialize(pZoneDetails));
	}

	public void DisplayiTunesLoadingScreen()
	{
		// Guards against a second store message while one is remembered; a missing message screen
		// leaves the field null, so a later call tries again.
		if (__storeLoadingScreen != null)
			return;
		MessageScreen screen = MessageScreen.Instance;
		if (screen != null)
			screen.ShowMessageScreen("Connecting to the store...");
		__storeLoadingScreen = screen;
	}

	public void HideiTunesLoadingScreen()
	{
		if (__storeLoadingScreen == null)
			return;
		// The pop is queued and acts only if this panel is on the stack when its turn comes; the
		// field clears at once.
		PopScreen(__storeLoadingScreen);
		__storeLoadingScreen = null;
	}

	public void HideLoadingScreen()
	{
		// Destroys every loading screen in the scene, whether or not it is on the stack.
		LoadingScreenInterface[] screens = FindObjectsOfType<LoadingScreenInterface>();
		for (int i = 0; i < screens.Length; ++i)
			Destroy(screens[i].gameObject);
	}

	public void DisplayReconnectWindow()
	{
		// Checked at call time, so a reconnect window already on the stack is not shown twice.
		if (__LastIndexWhere(e => e.panel is ReconnectWindow) < 0)
			PresentModalScreen(__Load<ReconnectWindow>("Panel_ReconnectWindow"));
	}

	public void HideReconnectWindow()
	{
		int index = __LastIndexWhere(e => e.panel is ReconnectWindow);
		// Pops the reconnect window nearest the top together with every screen above it.
		if (index >= 0)
			PopScreen(__stack[index].panel);
	}

	/// <summary>
	/// Closes the top window: pops the top screen when it is a modal (when the call's turn comes).
	/// </summary>
	public void HideLastWindow()
	{
		// The top is checked when the turn comes; a full screen on top, or an empty stack, gives
		// -1 and nothing is popped.
		__Enqueue(__PopAbove(() => (__stack.Count > 0 && __stack[__stack.Count - 1].isModal) ? __stack.Count - 1 : -1, true, false), null);
	}

	public void BtnAction_CloseWindow()
	{
		HideLastWindow();
	}

	// A confirm window showing a message; with an accept callback it asks, otherwise it informs.
	UIConfirmWindowControl __DisplayMessage(string pTitle, string pMessage, UIConfirmWindowControl.ConfirmWindowCallback pOnAccept = null, bool pShowAcceptButton = false)
	{
		UIConfirmWindowControl window = __Load<UIConfirmWindowControl>(CONFIRM_WINDOW_NAME);
		if (window == null)
			return null;
		window.SetTitleText(pTitle);
		window.SetMessageText(pMessage);
		// Cleared so a plain message shows no price; callers that need one set it on the returned
		// window.
		window.SetCashType(string.Empty);
		window.SetCashCost(0);
		window.SetCallbackFunctions(pOnAccept, null, null, null, pShowAcceptButton);
		PresentModalScreen(window);
		return window;
	}

	#endregion

	#region BUTTON RELAYS

	public void BtnAction_IAP_BuyCurrencyItem(IAPPurchaseData pData)
	{
		Singleton<IAPManager>.Instance.PurchaseCurrency(pData);
	}

	public void BtnAction_IAP_ConfirmCurrencyDeal(float[] pParams)
	{
		Singleton<IAPManager>.Instance.PurchaseCurrencyDeal();
	}

	public void BtnAction_RealMoneyEnergyRefill(float[] pParams)
	{
		Singleton<IAPManager>.Instance.PurchaseEnergy(1);
	}

	public void BtnAction_RetryNetConnection()
	{
		PHPConnectManager.Instance.Connect();
	}

	#endregion

	#region HERO PREVIEW STAGE

	public bool IsCharPreviewStageShowing
	{
		// The stage counts as showing only while it is active in the hierarchy.
		get { return heroPreviewStage != null && heroPreviewStage.gameObject.activeInHierarchy; }
	}

	/// <summary>
	/// Loads the hero preview stage (at once) if it is not loaded and shows it.
	/// </summary>
	public void LoadHeroPreviewStage(bool pShowEmbers = true)
	{
		if (heroPreviewStage == null)
		{
			// Created once and parented to the manager, so it shares the manager's lifetime; a
			// missing prefab or component is logged and leaves the field null.
			GameObject prefab = Resources.Load(heroPreviewStagePrefabName) as GameObject;
			GameObject go = prefab != null ? Instantiate(prefab) as GameObject : null;
			heroPreviewStage = go != null ? go.GetComponent<HeroPreviewStage>() : null;
			if (heroPreviewStage == null)
			{
				Debug.LogError("MenuManager: no HeroPreviewStage prefab at " + heroPreviewStagePrefabName);
				if (go != null)
					Destroy(go);
				return;
			}
			go.transform.SetParent(transform, false);
			heroPreviewStage.Initialize(pShowEmbers);
		}
		else
		{
			// A stage that already exists is reactivated and its embers switched to pShowEmbers.
			heroPreviewStage.gameObject.SetActive(true);
			heroPreviewStage.ActivateFloatingEmber(pShowEmbers);
		}
	}

	public void UnloadHeroPreviewStage()
	{
		if (heroPreviewStage == null)
			return;
		// The hero is destroyed as well as the stage, and the field is cleared so the next load
		// builds a new stage.
		if (heroPreviewStage.hero != null)
			Destroy(heroPreviewStage.hero.gameObject);
		Destroy(heroPreviewStage.gameObject);
		heroPreviewStage = null;
	}

	/// <summary>
	/// Spawns a hero on the preview stage; pOnLoaded gets it once it is the stage's hero.
	/// </summary>
	public void LoadPreviewCharacter(PlayerData pPlayerData, CharacterData pCharData, Quaternion pRotation, Vector3 pScale, Action<BaseCharacter> pOnLoaded)
	{
		// Loads the stage without embers when needed and gives up silently when it still cannot be
		// created.
		if (heroPreviewStage == null)
			LoadHeroPreviewStage(false);
		if (heroPreviewStage == null)
			return;

		Singleton<GameManager>.Instance.SpawnCharacterForMenu(pPlayerData, pCharData, heroPreviewStage.heroSpawnPoint, pRotation, pScale, delegate(BaseCharacter pCharacter)
		{
			// Added only when missing, so repeated spawns never stack the component.
			if (pCharacter.GetComponent<RotateThrow>() == null)
				pCharacter.gameObject.AddComponent<RotateThrow>();	// the preview hero spins under the finger (HeroInterface switches it)
			// Checked again in case the stage was unloaded before the spawn callback ran.
			if (heroPreviewStage != null)
				heroPreviewStage.SetNewHero(pCharacter);
			if (pOnLoaded != null)
				pOnLoaded(pCharacter);
		});
	}

	/// <summary>
	/// Plays a state of the background's animator and waits for it.
	/// </summary>
	public IEnumerator AnimateBackground(string pStateName)
	{
		Animator animator = backgroundObject != null ? backgroundObject.GetComponent<Animator>() : null;
		if (animator == null)
			yield break;

		animator.Play(pStateName, 0, 0f);
		// One frame is waited so the animator reports clips of the new state rather than the old
		// one.
		yield return null;

		AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
		float time = 0f;
		// Waits for the longest clip on layer 0: clips of 0.5 s and 1.2 s wait 1.2 s, and no clips
		// waits 0.
		for (int i = 0; i < clipInfo.Length; ++i)
			time = Mathf.Max(time, clipInfo[i].clip.length);
		yield return new WaitForSeconds(time);
	}

	#endregion

	#region SCENE IDENTIFIER

	// The identifier lives in the loaded scene, so a level load forgets it.
	SceneIdentifier __GetSceneIdentifier(bool pCreate)
	{
		// Found by a scene search; only the setters create one when none exists.
		SceneIdentifier identifier = FindObjectOfType<SceneIdentifier>();
		if (identifier == null && pCreate)
			identifier = new GameObject("SceneIdentifier").AddComponent<SceneIdentifier>();
		return identifier;
	}

	public void SetSceneIdentifier(string pIdString)
	{
		SceneIdentifier identifier = __GetSceneIdentifier(true);
		// The string and the panel exclude each other: setting one clears the other.
		identifier.idString = pIdString;
		identifier.panel = null;
	}

	public void SetSceneIdentifier(Panel pPanel)
	{
		SceneIdentifier identifier = __GetSceneIdentifier(true);
		identifier.panel = pPanel;
		identifier.idString = string.Empty;
	}

	public bool IsCurrentSceneIdentifier(string pIdString)
	{
		SceneIdentifier identifier = __GetSceneIdentifier(false);
		return identifier != null && identifier.idString == pIdString;
	}

	public bool IsCurrentSceneIdentifier(Panel pPanel)
	{
		SceneIdentifier identifier = __GetSceneIdentifier(false);
		// A null stored panel never matches, so a string identifier or a destroyed panel does not
		// count as this panel.
		return identifier != null && identifier.panel != null && identifier.panel == pPanel;
	}

	#endregion

	#region FLOATING LABELS & EFFECTS

	/// <summary>
	/// Scale "pop" of a UI object.
	/// </summary>
	public void BloopObject(GameObject pTarget, float pScale = 1.15f)
	{
		if (pTarget == null)
			return;
		Transform target = pTarget.transform;
		// Completing running tweens first returns the target to its rest scale, so a repeated
		// bloop does not grow the object.
		target.DOKill(true);
		// Scales up over 0.1 s and back in a yoyo, 0.2 s in all; unscaled update lets it play
		// while time is paused.
		target.DOScale(target.localScale * pScale, 0.1f).SetLoops(2, LoopType.Yoyo).SetUpdate(true);
	}

	public void DisplayFloatingLabel(string pPrefabName, Vector3 pWorldPosition, int pLayer, float duration = 1f, string overrideLabel = null)
	{
		__SpawnFloatingLabel(pPrefabName, pWorldPosition, pLayer, duration, overrideLabel, Color.white, 1f, false);
	}

	public void DisplayFloatingLabel(FloatingLabelType pType, GameObject pTarget, SkillData pSkillData = null, int pSkillNumber = 0)
	{
		if (pTarget == null)
			return;
		string text = pSkillData != null ? pSkillData.displayName : null;
		// The prefab name is the enum name followed by "FloatingTextLabel"; a skill's display name
		// replaces the label text.
		__SpawnFloatingLabel(pType.ToString() + "FloatingTextLabel", pTarget.transform.position, pTarget.layer, 1f, text, Color.white, 1f, false);
	}

	public void DisplayGenericFloatingLabel(int pAmount, Color pColor, Vector3 pWorldPosition, float pScale, float pDuration, LayerMask pLayer)
	{
		// The amount is shown signed, so 25 reads "+25"; this is the only caller that applies
		// pColor.
		__SpawnFloatingLabel("GenericFloatingTextLabel", pWorldPosition, pLayer.value, pDuration, "+" + pAmount, pColor, pScale, true);
	}

	void __SpawnFloatingLabel(string pPrefabName, Vector3 pWorldPosition, int pLayer, float pDuration, string pText, Color pColor, float pScale, bool pSetColor)
	{
		GameObject prefab = Resources.Load(FLOATING_LABEL_FOLDER + pPrefabName) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("MenuManager: no floating label " + pPrefabName);
			return;
		}

		GameObject go = Instantiate(prefab, pWorldPosition, Quaternion.identity) as GameObject;
		// The scale multiplies the prefab's own scale, so 1 keeps it unchanged.
		go.transform.localScale = go.transform.localScale * pScale;
		GameManager.SetLayerRecursively(go, pLayer);

		TextMeshProUGUI label = go.GetComponentInChildren<TextMeshProUGUI>(true);
		if (label != null)
		{
			// Without text or colour the prefab's own label and colour stay.
			if (pText != null)
				label.text = pText;
			if (pSetColor)
				label.color = pColor;
		}

		FloatingTextLabel floatingLabel = go.GetComponent<FloatingTextLabel>();
		// A label with its own animation plays it, and pDuration is then unused; otherwise the
		// object is destroyed after pDuration seconds.
		if (floatingLabel != null)
			floatingLabel.PlayAnimation();
		else
			StartCoroutine(__DestroyAfter(go, pDuration));
	}

	IEnumerator __DestroyAfter(GameObject pObject, float pDelay)
	{
		yield return new WaitForSeconds(pDelay);
		// Checked because the object may already be destroyed by something else.
		if (pObject != null)
			Destroy(pObject);
	}

	#endregion

	#region LEGACY TUTORIAL

	/// <summary>
	/// Loads a legacy tutorial step panel under the UI spawn root.
	/// </summary>
	public Panel LoadUITutorialStep(string pPanelName)
	{
		// Resources path prefix for tutorial panels; the result is null when Panel.LoadPanel finds
		// nothing.
		return Panel.LoadPanel("TutorialObjects/" + pPanelName);
	}

	#endregion
}

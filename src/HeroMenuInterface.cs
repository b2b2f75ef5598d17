/*
 * Drives the hero-selection menu panel. It builds a scrolling reel of hero mugshot buttons from
 * the player's character data, shows the selected hero's 3D preview model and stats, and switches
 * the recruit, unlock, party, inventory and instant-recovery buttons to match the hero's recruit
 * state. Initialize creates the reel, and ScreenDidAppear picks the first hero and runs the unlock
 * checks. SelectHero leads to DisplayHero, which swaps preview models through UnloadCurrentHero,
 * LoadHero and SetHero; the _isLoadingHero and _isUnloadingHero flags keep loads from overlapping
 * and block most button actions while set. Every handler acts on the shared selection
 * _currentCharData; party edits write ids into playerData.PlayerPartyMembersID, where 0 marks an
 * empty slot. Delivery and recovery countdowns run as named coroutines that end by marking the
 * hero Recruited.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using ExtensionMethods;
using Holoville.HOTween;
using DG.Tweening;

public class HeroMenuInterface : Panel {
	/// <summary>
	/// Cash type string passed to the unlock confirmation window together with
	/// GameManager.HERO_UNLOCK_HARD_COST.
	/// </summary>
	[SerializeField] private string _unlockModelCashCostType = "HardCash";
	public Image icoCashType;
	public Button btnExLockedModel;
	public Button btnBack;
	public Text healthStatValue;
	public Text damageStatValue;
	public Text rangeStatValue;
	public Text reloadSpeedStatValue;
	public Text aoeDurationStatValue;
	public Text aoeRadiusStatValue;
	public Text recruitText;
	public Text instantRecruitText;
	public Text instantRecoverText;
	public Slider progRecoveryBar;
	public Button btnRecruit;
	public Button btnInstantRecruit;
	public Button btnInstantRecovery;
	public Button btnInstantRecoveryLock;
	public Button btnInventory;
	public Button btnAddToParty;
	public Button btnRemoveFromParty;
	public Text lblCharName;
	public Text lblClassType;
	public Image iconElement;
	/// <summary>
	/// Initialize instantiates each HeroReelObject under this transform, and scrollRect scrolls
	/// over these entries.
	/// </summary>
	public Transform heroMugshotsParent;
	/// <summary>
	/// Filled by Initialize in display order. _curDisplayListIndex indexes into it, and most
	/// methods find an entry by matching myCharacterData.id.
	/// </summary>
	public List<HeroReelObject> heroMugshots;
	public ScrollRect scrollRect;
	public Color btnSelectedColor;
	public Color btnUnselectedColor;
	public PartyHeader partyHeader;
	
	/// <summary>
	/// True while __UnloadCurrentHero shrinks and destroys the old preview model. SelectHero
	/// ignores clicks and __LoadHero waits each frame while it is set.
	/// </summary>
	private bool _isUnloadingHero = false;
	/// <summary>
	/// True from LoadHero until __SetHero receives the spawned model. Most button handlers do
	/// nothing while it is set, and DisplayHero shows dashes instead of stats.
	/// </summary>
	private bool _isLoadingHero = false;
	private bool _isHeroShowing = false;
	private bool _isIAdsActive = false;
	private bool _isExiting = false;
	private HeroReelObject currentHeroReelObject;
	/// <summary>
	/// Index in heroMugshots of the entry last passed to SelectHero.
	/// </summary>
	public int _curDisplayListIndex;
	/// <summary>
	/// Setter only. It writes the recruit button label with the given text on a second line, for
	/// example "--" once a hero is recruited or delivering.
	/// </summary>
	public string costValue {
		set { recruitText.text = "Recruit Hero\n" + value; }
	}
	/// <summary>
	/// Set each frame by __DeliveryCountdown with the remaining time, and once by SetActiveButtons
	/// with the delivery cost.
	/// </summary>
	public string lblDeliveryTime {
		set { instantRecruitText.text = "Arriving In\n" + value; }
	}
	public string lblRecoveryTime {
		set { instantRecoverText.text = "Healing\n" + value; }
	}
	public bool IsLoadingHero { get { return _isLoadingHero; } }
	/// <summary>
	/// Setting this false makes a running delivery countdown leave its loop at the next check and
	/// then run its completion steps. StopDeliveryCountdown ends the coroutine without those steps.
	/// </summary>
	public bool IsCountingDownDeliveryTime { get { return _isCountingDownDeliveryTime; } set { _isCountingDownDeliveryTime = value; } }
	public bool IsCountingDownRecoveryTime { get { return _isCountingDownRecoveryTime; } set { _isCountingDownRecoveryTime = value; } }

	/// <summary>
	/// Character data the panel shows and every handler acts on. DisplayHero sets it; Initialize
	/// resets it to null.
	/// </summary>
	private CharacterData _currentCharData;
	/// <summary>
	/// Preview model spawned by MenuManager.LoadPreviewCharacter. It is null before the first load
	/// and from the moment an unload begins.
	/// </summary>
	private BaseCharacter _curHero;

	private Button _btnNextRank;
	private Button _btnPrevRank;
	/// <summary>
	/// Character ids looked up in GameManager.PlayerCharDataList to build the reel. Ids with no
	/// matching data are skipped, and this order is kept only while the tutorial is active.
	/// </summary>
	public static int[] CHARS_TO_SHOW = {1, 6, 7, 11, 15, 16, 17};
	public static Vector3 CHAR_SPAWN_SIZE = new Vector3(0.75f, 0.75f, 0.75f);
	public BaseCharacter CurrentHero { get { return _curHero; } }

	public override IEnumerator ScreenDidAppear() {
		Utilities.CameraManager.Instance.SetGameCameraMode(Utilities.GameCameraMode.Default);
		
		// If the preview stage is already showing, the hero on it is reused so the panel opens on
		// that hero. Otherwise the stage is loaded and curHero stays null.
		BaseCharacter curHero = null;
		if (Singleton<MenuManager>.Instance.IsCharPreviewStageShowing) {
			curHero = Singleton<MenuManager>.Instance.heroPreviewStage.GetPreviewHero();
			Singleton<MenuManager>.Instance.heroPreviewStage.MoveHeroToCharacterSelect();
		} else {
			Singleton<MenuManager>.Instance.LoadHeroPreviewStage(true);
			Singleton<MenuManager>.Instance.heroPreviewStage.MoveHeroToCharacterSelect();
		}
		Singleton<MenuManager>.Instance.heroPreviewStage.ActivateFloatingEmber(true);
		// Waits for the base panel's appear sequence before fading in the background and selecting
		// a hero.
		yield return StartCoroutine(base.ScreenDidAppear());
		
		Singleton<MenuManager>.Instance.backgroundObject.sprite = background;
		Singleton<MenuManager>.Instance.backgroundObject.DOFade(1.0f, 1.0f);

		if (curHero != null) {
			_currentCharData = curHero.myCharacterData;
			HeroReelObject heroReelToShow = heroMugshots.Find(el => el.myCharacterData.id == _currentCharData.id);
			SelectHero(heroReelToShow);
		} else {
			// With no hero on stage, the first nonzero id in party-slot order is shown. For
			// example, slots {0, 7, 6} give id 7; a party of all zeros falls back to id 1.
			int idToShow = 1;
			for (int cnt = 0; cnt < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; ++cnt) {
				if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[cnt] > 0) {
					idToShow = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[cnt];
					break;
				}
			}
			
			HeroReelObject heroReelToShow = heroMugshots.Find(el => el.myCharacterData.id == idToShow);
			SelectHero(heroReelToShow);
		}
		// Runs after the selection, so a Locked hero whose unlock level the player has already
		// reached is unlocked through DoUnlockCheck.
		for (int cnt = 0; cnt < heroMugshots.Count; cnt++) {
			DoUnlockCheck(heroMugshots[cnt].myCharacterData);
		}
		UpdateMugshots();
		Singleton<AdManager>.Instance.HideBanner();
		
		// Starts the inventory tutorial when the first reel entry is in the Unlocked state,
		// meaning available but not yet recruited.
		if (heroMugshots[0].myCharacterData.charState == RecruitState.Unlocked) {
			Singleton<TutorialManager>.Instance.StartTutorial(TutorialType.Inventory);
		}
	}

	/// <summary>
	/// When the panel is destroyed, the preview stage is unloaded and then loaded again with false,
	/// but only if MenuManager still exists.
	/// </summary>
	private void OnDestroy() {
		if (Singleton<MenuManager>.Instance != null) {
			Singleton<MenuManager>.Instance.UnloadHeroPreviewStage();
			Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
		}
	}

	/// <summary>
	/// Callback from the unlock confirm window. The hero is unlocked only when SpendHardCash
	/// succeeds for the unlock cost, and an analytics event tagged with the hero's internalName is
	/// logged.
	/// </summary>
	public void OnEventUnlockSelectedModel(object pObject) {
		if (Singleton<GameManager>.Instance.SpendHardCash(GameManager.HERO_UNLOCK_HARD_COST)) {
			UnlockSelectedModel();
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_UNLOCK_MODEL + "_" + _currentCharData.internalName);
		}
	}

	/// <summary>
	/// Clicks are ignored while MenuManager is in a navigation-stack transition.
	/// </summary>
	public void BtnAction_SelectHero(HeroReelObject pButtonClicked) {
		if (Singleton<MenuManager>.Instance.__isInNavigationStackTransition) {
			return;
		}
		SelectHero(pButtonClicked);
	}

	public void BtnAction_RecruitSelectedChar() {
		if (_isLoadingHero) {
			return;
		}
		
		if (_currentCharData == null) {
			return;
		}
		// GameManager.RecruitCharacter decides success. On success, the preview model's data is
		// replaced by ReturnCopy of the selection, and DisplayHero refreshes labels and buttons
		// for the new state.
		if (Singleton<GameManager>.Instance.RecruitCharacter(_currentCharData)) {
			_curHero.myCharacterData = _currentCharData.ReturnCopy();
			DisplayHero(_currentCharData);
			
			// Outside the tutorial, a hero with no delivery time joins the party at once if any
			// slot holds 0. BtnAction_AddToParty then repeats its own slot search.
			if (_currentCharData.deliverTime <= 0 && !Singleton<GameManager>.Instance.isTutorialActive) {
				int freeIndex = -1;
				for (int cnt = 0; cnt < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; ++cnt) {
					if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[cnt] == 0) {
						freeIndex = cnt;
						break;
					}
				}
				if (freeIndex > -1) {
					BtnAction_AddToParty();
				}
			}
			
			// Recruit effect at the model, a sound, an analytics event using displayName, and a
			// HireHero achievement action for this id.
			Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_HeroRecruit", _curHero.transform.position, LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU));
			Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("SFX_UpradeAdded"), AudioPriority.Player);
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_RECRUIT_MODEL + "_" + _currentCharData.displayName);
			Singleton<AchievementManager>.Instance.TrackAction(AchievementActionType.HireHero, _currentCharData.id,1);
		}
			
			// The mugshots are refreshed whether or not recruiting succeeded.
			UpdateMugshots();
	}

	public void BtnAction_RemoveFromParty() {
		if (_currentCharData == null) {
			return;
		}
		// Linear search for the party slot holding the selected hero's id.
		int removalIndex = 0;
		for (int cnt = 0; cnt < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; ++cnt) {
			if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[cnt] == _currentCharData.id) {
				removalIndex = cnt;
				break;
			}
		}
		int charID = _currentCharData.id;
		if (charID > -1) {
			// The hero returns to Recruited, meaning hired but not in the party, and the Add and
			// Remove buttons swap.
			_currentCharData.charState = RecruitState.Recruited;
			if (charID == _currentCharData.id) {
				btnAddToParty.gameObject.SetActive(true);
				btnRemoveFromParty.gameObject.SetActive(false);
			}
			
			// Writing 0 marks the slot empty. The whole player data is then sent to the server.
			Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[removalIndex] = 0;
			PHPConnectManager.Instance.SendRequest_PutAllUserData(Singleton<GameManager>.Instance.playerData);
			
			int heroReelObjectIndex = heroMugshots.FindIndex(el => el.myCharacterData.id == charID);
			// The smoke effect spawns over the hero's mugshot. The mugshot's screen point on the
			// UI camera is converted into the image-effect camera's world space, so the particle
			// on that layer lines up with it.
			Vector3 screenPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(heroMugshots[heroReelObjectIndex].transform.position);
			Vector3 particlePos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(screenPos);
			Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_SmokePoofGreen", particlePos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
			Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Remove_Asset_1"), AudioPriority.Player);
		}
		
		UpdateMugshots();
	}
	
	public void BtnAction_AddToParty() {
		int[] memberIDs = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
		bool alreadyAdded = false;
		// If the id is already in a slot, only the button pair is corrected and a message is
		// shown; nothing is written.
		for (int cnt = 0; cnt < memberIDs.Length; ++cnt) {
			if (memberIDs[cnt] == _currentCharData.id) {
				alreadyAdded = true;
				break;
			}
		}
		if (alreadyAdded) {
			AlertText.Show("Already in Party!", 2.5f);
			btnAddToParty.gameObject.SetActive(false);
			btnRemoveFromParty.gameObject.SetActive(true);
			return;
		}
		
		// The first slot holding 0 takes the hero. For example, slots {7, 0, 0} put it at index 1.
		// With no 0 slot the party is full and only an alert is shown.
		int freeIndex = -1;
		memberIDs = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
		for (int cnt = 0; cnt < memberIDs.Length; ++cnt) {
			if (memberIDs[cnt] == 0) {
				freeIndex = cnt;
				break;
			}
		}
		
		if (freeIndex >= 0) {
			_currentCharData.charState = RecruitState.Recruited;
			Debug.LogError("State is recruited");
			btnAddToParty.gameObject.SetActive(false);
			btnRemoveFromParty.gameObject.SetActive(true);
			
			Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[freeIndex] = _currentCharData.id;
			PHPConnectManager.Instance.SendRequest_PutAllUserData(Singleton<GameManager>.Instance.playerData);
			
			// One star burst plays at the party header image for the filled slot, since
			// partyMemberImages shares the slot index. A second plays at the hero's mugshot. Each
			// position is converted from UI-camera screen space into the image-effect camera's
			// world.
			Vector3 partyPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(partyHeader.partyMemberImages[freeIndex].transform.position);
			Vector3 particlePos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(partyPos);
			Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.StarExplosion_Medium, particlePos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
			
			int heroReelObjectIndex = heroMugshots.FindIndex(el => el.myCharacterData.id == _currentCharData.id);
			
			partyPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(heroMugshots[heroReelObjectIndex].transform.position);
			particlePos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(partyPos);
			Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionGreen", particlePos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
			Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Add_Asset_1"), AudioPriority.Player);
		} else {
			AlertText.Show("Party is already full!", 2.5f);
		}
		
		UpdateMugshots();
	}

	/// <summary>
	/// Builds a message naming the level returned for the hero's unlockLvl, then opens the confirm
	/// window with the hard-cash cost. Confirming calls OnEventUnlockSelectedModel.
	/// </summary>
	public void BtnAction_UnlockSelectedModel() {
		if (!_isExiting && !_isLoadingHero) {
			int levelToReclaim = _currentCharData.unlockLvl;
			string levelToReclaimName = Singleton<GameManager>.Instance.GetLevelDetails(levelToReclaim).levelName;
			string locMsg = "You must reclaim\n<color=#FACC2E>" + levelToReclaimName + "</color>\nto unlock this Hero!";
			Singleton<MenuManager>.Instance.DisplayUnlockConfirmWindow(locMsg, _unlockModelCashCostType, GameManager.HERO_UNLOCK_HARD_COST, OnEventUnlockSelectedModel);
		}
	}

	/// <summary>
	/// Opens the purchase window for the selected hero. The result is handled outside this panel.
	/// </summary>
	public void BtnAction_InstantRecruit() {
		if (!_isExiting && !_isLoadingHero) {
			Singleton<MenuManager>.Instance.DisplayIAPWin_InstantRecruit(_currentCharData);
		}
	}
	
	public void BtnAction_InstantRecovery() {
		if (!_isExiting && !_isLoadingHero) {
			Singleton<MenuManager>.Instance.DisplayIAPWin_InstantRecovery(_currentCharData);
		}
	}

	/// <summary>
	/// Tweens on the preview model are killed even when exiting is blocked. The screen is popped
	/// only when no load is running.
	/// </summary>
	public void BtnAction_Done() {
		if (_curHero != null) {
			_curHero.transform.DOKill();
		}
		if (!_isExiting && !_isLoadingHero) {
			PopScreen();
		}
	}
	
	public void BtnAction_OpenUpgradeMenu(float[] pParams) {
	}

	/// <summary>
	/// Selects the reel entry whose id equals the id stored in party slot pIndex; pIndex must be a
	/// valid slot index.
	/// </summary>
	public void BtnAction_PartyMugshot(int pIndex) {
		for (int cnt = 0; cnt < heroMugshots.Count; cnt++) {
			if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[pIndex] == heroMugshots[cnt].myCharacterData.id) {
				BtnAction_SelectHero(heroMugshots[cnt]);
			}
		}
	}

	/// <summary>
	/// Needs a loaded preview model, because the model is cast to PlayerCharacter and handed to the
	/// inventory panel.
	/// </summary>
	public void BtnAction_Inventory() {
		if (!_isExiting && !_isLoadingHero && _curHero != null) {
			StartCoroutine(__OpenInventory());
		}
	}

	private IEnumerator __OpenInventory() {
		// This panel's disappear sequence finishes first. Panel_Inventory is then presented
		// modally, and its load callback initializes it with the current hero and moves the
		// preview model to the inventory spot.
		yield return StartCoroutine(ScreenWillDisappear());
		yield return Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_Inventory", (loadedPanel) => {
			InventoryInterface iMenu = (InventoryInterface)loadedPanel;
			iMenu.Initialize((PlayerCharacter)_curHero);
			Singleton<MenuManager>.Instance.heroPreviewStage.MoveHeroToInventory();
		});
	}

	/// <summary>
	/// Hides the buttons and the recovery bar that SetActiveButtons only shows for specific recruit
	/// states.
	/// </summary>
	public void PreInitialize() {
		btnAddToParty.gameObject.SetActive(false);
		btnInstantRecovery.gameObject.SetActive(false);
		btnInstantRecoveryLock.gameObject.SetActive(false);
		btnInstantRecruit.gameObject.SetActive(false);
		progRecoveryBar.gameObject.SetActive(false);
	}
	
	public override void Initialize() {
		base.Initialize();
		_curDisplayListIndex = 0;
		_currentCharData = null;
		_isExiting = false;
		// Resets the selection, the display index and the reel list before the reel is rebuilt
		// from character data.
		heroMugshots = new List<HeroReelObject>();

		List<CharacterData> characterDataList = new List<CharacterData>(0);
		for (int cnt = 0; cnt < CHARS_TO_SHOW.Length; cnt++) {
			CharacterData data = Singleton<GameManager>.Instance.PlayerCharDataList.Find(el => el.id == CHARS_TO_SHOW[cnt]);
			if (data != null) {
				characterDataList.Add(data);
			}
		}
		// Outside the tutorial the reel is ordered by SortCharacterList. During the tutorial the
		// CHARS_TO_SHOW order stays.
		if (!Singleton<GameManager>.Instance.isTutorialActive) {
			characterDataList = SortCharacterList(characterDataList);
		}

		// Recruit states are refreshed before reel entries are built from the data, so sorting
		// here uses the states as they were before this refresh.
		Singleton<GameManager>.Instance.UpdateHeroRecruitStates();
		for (int cnt = 0; cnt < characterDataList.Count; cnt++) {
			// Each entry is a prefab loaded from Resources and parented with worldPositionStays
			// false, so it follows the parent's layout. The click lambda captures this iteration's
			// heroReelScript, so each button selects its own hero.
			GameObject obj = (GameObject)(GameObject.Instantiate(Resources.Load("InterfaceObjects_New/HeroReelObject"), Vector3.zero, Quaternion.identity));
			obj.transform.SetParent(heroMugshotsParent, false);
			HeroReelObject heroReelScript = obj.GetComponent<HeroReelObject>();
			heroReelScript.Initialize(characterDataList[cnt]);
			heroMugshots.Add(heroReelScript);
			heroReelScript.GetComponent<Button>().onClick.AddListener(() => BtnAction_SelectHero(heroReelScript));
		}
	}

	public void SelectHero(HeroReelObject pHeroReelObject) {
		// Clicks during a load or an unload are dropped, so only one preview model is requested at
		// a time.
		if (_isUnloadingHero || _isLoadingHero) {
			return;
		}
		CharacterData pCharData = pHeroReelObject.myCharacterData;
		int curDisplayLIstIndex = 0;
		// The chosen entry grows and every other entry shrinks; the chosen entry's index drives
		// the scroll.
		for (int cnt = 0; cnt < heroMugshots.Count; cnt++) {
			if (heroMugshots[cnt] == pHeroReelObject) {
				curDisplayLIstIndex = cnt;
				heroMugshots[cnt].Grow();
			} else {
				heroMugshots[cnt].Shrink();
			}
		}
		// The scroll target is index / max(1, count - 1), tweened over 0.6 s. With 7 entries,
		// index 3 scrolls to 3/6 = 0.5. A single entry gives divisor 1 and target 0.
		DOTween.To(() => scrollRect.horizontalNormalizedPosition, x => scrollRect.horizontalNormalizedPosition = x , curDisplayLIstIndex / (Mathf.Max(1, heroMugshots.Count - 1) * 1.0f), 0.6f);
		_curDisplayListIndex = curDisplayLIstIndex;
		UpdateMugshots();
		DisplayHero(pCharData);
		
	}

	/// <summary>
	/// Returns a new list in four groups. First come hired heroes that have been played, with the
	/// most recent curLastPlayTime first. Next come hired heroes never played, then Unlocked
	/// heroes, both with the highest unlockLvl first. Locked heroes come last, with the lowest
	/// unlockLvl first. Here "hired" means any state other than Locked and Unlocked.
	/// </summary>
	public List<CharacterData> SortCharacterList(List<CharacterData> pCharList) {
		
		// A default DateTime in curLastPlayTime counts as never played. Sorting ascending and then
		// reversing puts the newest first.
		List<CharacterData> playedHiredChars = pCharList.FindAll(element => element.charState != RecruitState.Locked && element.charState != RecruitState.Unlocked && element.curLastPlayTime != default(DateTime));
		playedHiredChars.Sort(delegate(CharacterData p1, CharacterData p2) { return p1.curLastPlayTime.CompareTo(p2.curLastPlayTime); });
		playedHiredChars.Reverse();
		
		List<CharacterData> unPlayedHiredChars = pCharList.FindAll(element => element.charState != RecruitState.Locked && element.charState != RecruitState.Unlocked && element.curLastPlayTime == default(DateTime) && !playedHiredChars.Contains(element));
		unPlayedHiredChars.Sort(delegate(CharacterData p1, CharacterData p2) { return p1.unlockLvl.CompareTo(p2.unlockLvl); });
		unPlayedHiredChars.Reverse();
		
		// Because && binds tighter than ||, this takes every Unlocked hero, plus UnDelivered
		// heroes that are not already in the first two groups.
		List<CharacterData> unlockedChars = pCharList.FindAll(element => element.charState == RecruitState.Unlocked || element.charState == RecruitState.UnDelivered && !unPlayedHiredChars.Contains(element) && !playedHiredChars.Contains(element));
		unlockedChars.Sort(delegate(CharacterData p1, CharacterData p2) { return p1.unlockLvl.CompareTo(p2.unlockLvl); });
		unlockedChars.Reverse();
		
		// Sorted ascending with no reverse, unlike the groups above.
		List<CharacterData> lockedChars = pCharList.FindAll(element => element.charState == RecruitState.Locked && !unlockedChars.Contains(element) && !unPlayedHiredChars.Contains(element) && !playedHiredChars.Contains(element));
		lockedChars.Sort(delegate(CharacterData p1, CharacterData p2) { return p1.unlockLvl.CompareTo(p2.unlockLvl); });
		
		List<CharacterData> sortedChars = new List<CharacterData>(0);
		sortedChars.AddRange(playedHiredChars);
		sortedChars.AddRange(unPlayedHiredChars);
		sortedChars.AddRange(unlockedChars);
		sortedChars.AddRange(lockedChars);
		return sortedChars;
	}

	public void LoadHero(CharacterData pCharData) {
		// The flag is set before the unload starts, so SelectHero and the button handlers stay
		// blocked until __SetHero clears it.
		_isLoadingHero = true;
		if (Singleton<TutorialManager>.Instance.HasCompletedTutorial(TutorialType.Inventory)) {
			AlertText.Show("Retrieving Hero...", 1.5f);
		}
		UnloadCurrentHero();
		// __LoadHero waits each frame until the old model's unload finishes. It then asks
		// MenuManager to spawn the preview at MODEL_MAIN_SCALE, with SetHero as the callback.
		StartCoroutine(__LoadHero(pCharData));
	}

	private IEnumerator __LoadHero(CharacterData pCharData) {
		while (_isUnloadingHero) {
			yield return new WaitForEndOfFrame();
		}
		Singleton<MenuManager>.Instance.LoadPreviewCharacter(Singleton<GameManager>.Instance.playerData, pCharData, Quaternion.identity, Vector3.one * GameManager.MODEL_MAIN_SCALE, SetHero);
	}
	
	/// <summary>
	/// this != null uses Unity's overloaded comparison, which is false once this component has been
	/// destroyed. In that case the newly spawned model is destroyed instead of being kept.
	/// </summary>
	public void SetHero(BaseCharacter pChar) {
		if (this != null) {
			StartCoroutine(__SetHero(pChar));
		} else {
			if (pChar != null) {
				Destroy(pChar.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Stores the model and fills the stat labels. Health and damage are shown as whole numbers,
	/// the rest with at most one decimal. It then clears _isLoadingHero.
	/// </summary>
	private IEnumerator __SetHero(BaseCharacter pChar) {
		_curHero = pChar;
		_isHeroShowing = true;
		healthStatValue.text = _curHero.totalHealth.ToString("0");
		damageStatValue.text = _curHero.totalAttackDamage.ToString("0");
		rangeStatValue.text = _curHero.totalAttackRange.ToString("0.#");
		reloadSpeedStatValue.text = _curHero.totalAttackSpeed.ToString("0.#");
		aoeDurationStatValue.text = _curHero.totalAOEDOTLength.ToString("0.#");
		aoeRadiusStatValue.text = _curHero.totalAOERadius.ToString("0.#");

		_isLoadingHero = false;
		yield return new WaitForEndOfFrame();
	}
	/// <summary>
	/// Acts only when a model exists, using Unity's bool conversion on the component.
	/// _isUnloadingHero stays set until the old object is actually gone.
	/// </summary>
	public void UnloadCurrentHero() {
		if (_curHero) {
			_isUnloadingHero = true;
			StartCoroutine(__UnloadCurrentHero());
		}
	}
	private IEnumerator __UnloadCurrentHero() {
		// _curHero is cleared at once, so other code sees no model while the old one shrinks to
		// 0.001 scale over 0.15 s through HOTween, waits 0.2 s and is destroyed.
		GameObject oldHero = _curHero.gameObject;
		_curHero = null;
		yield return StartCoroutine(HOTween.To(oldHero.transform, 0.15f, new TweenParms().Prop("localScale", Vector3.one *0.001f)).WaitForCompletion());
		yield return new WaitForSeconds(0.2f);
		Destroy(oldHero);
		// Destroy takes effect later in the frame. The loop waits until Unity's null check reports
		// the object gone before clearing the flag that __LoadHero waits on.
		while(oldHero != null) {
			yield return new WaitForEndOfFrame();
		}
		_isUnloadingHero = false;
	}

	public void DisplayHero(CharacterData pCharData) {
		// Countdowns for the previous hero are stopped first, since both coroutines read
		// _currentCharData.
		StopDeliveryCountdown();
		StopRecoveryCountdown();
		_currentCharData = pCharData;
		
		// A new model is loaded unless the preview stage is showing and already holds a hero with
		// this id.
		if (Singleton<MenuManager>.Instance.IsCharPreviewStageShowing) {
			if (_curHero != null) {
				if (_curHero.myCharacterData.id != pCharData.id) {
					LoadHero(pCharData);
				}
			} else {
				LoadHero(pCharData);
			}
		} else {
			LoadHero(pCharData);
		}

		// The enum name is the default label; the listed classes get spaced names.
		lblClassType.text = pCharData.classType.ToString();
		switch (pCharData.classType) {
			case ClassType.DragonRider: 
				lblClassType.text = "Dragon Rider"; 
				break;
			
			case ClassType.FireMage: 
				lblClassType.text = "Fire Mage"; 
				break;
			
			case ClassType.IceMage: 
				lblClassType.text = "Ice Mage"; 
				break;
			
			case ClassType.MusicMage: 
				lblClassType.text = "Music Mage"; 
				break;
			
			case ClassType.ShadowMage: 
				lblClassType.text = "Shadow Mage"; 
				break;
		}

		// Spaces in the display name become line breaks, so each word sits on its own line.
		lblCharName.text = pCharData.displayName.Replace(" ", "\n");
		// If LoadHero just started a load, the stats show "-" and __SetHero fills them in later.
		// Otherwise they are read from the model already on stage.
		if (_isLoadingHero) {
			healthStatValue.text = "-";
			damageStatValue.text = "-";
			rangeStatValue.text = "-";
			reloadSpeedStatValue.text = "-";
			aoeDurationStatValue.text = "-";
			aoeRadiusStatValue.text = "-";
		} else {
			healthStatValue.text = _curHero.totalHealth.ToString("0");
			damageStatValue.text = _curHero.totalAttackDamage.ToString("0");
			rangeStatValue.text = _curHero.totalAttackRange.ToString("0.#");
			reloadSpeedStatValue.text = _curHero.totalAttackSpeed.ToString("0.#");
			aoeDurationStatValue.text = _curHero.totalAOEDOTLength.ToString("0");
			aoeRadiusStatValue.text = _curHero.totalAOERadius.ToString("0");
		}

		// The hard-cash cost is shown when it is above 0, otherwise the soft-cash cost.
		// SetActiveButtons may then overwrite the label with "--".
		if (_currentCharData.costHC > 0) {
			costValue = _currentCharData.costHC.ToString();
		} else {
			costValue = _currentCharData.costSC.ToString();
		}
		SetActiveButtons(pCharData);
	}

	public void SetActiveButtons(CharacterData pCharData) {
		// Locked applies only while PlayerLevel is below unlockLvl. A Locked hero at or above that
		// level matches none of the branches, so only the party check at the end runs.
		if (pCharData.charState == RecruitState.Locked && Singleton<GameManager>.Instance.playerData.PlayerLevel < pCharData.unlockLvl) {//Locked
			btnExLockedModel.gameObject.SetActive(true);
			btnRecruit.gameObject.SetActive(true);
			btnRecruit.interactable = false;
			btnInstantRecovery.gameObject.SetActive(false);
			btnInstantRecoveryLock.gameObject.SetActive(false);
			btnAddToParty.gameObject.SetActive(false);
			btnRemoveFromParty.gameObject.SetActive(false);
			btnInstantRecruit.gameObject.SetActive(false);
			progRecoveryBar.gameObject.SetActive(false);
			btnInventory.interactable = false;
		} else if (pCharData.charState == RecruitState.Recruited || pCharData.charState == RecruitState.UnDelivered) {//Recruited
			DateTime deliverTime = pCharData.curDeliveryTime;
			if (deliverTime > Singleton<GameManager>.Instance.netSyncClock.NowTime) {//Still on delivery
				costValue = "--";
				// The label is first set to the delivery cost as currency. The countdown started
				// below overwrites it with the remaining time.
				lblDeliveryTime = ((int)pCharData.deliverCost).ToCurrencyString();
				btnExLockedModel.gameObject.SetActive(false);
				btnRecruit.gameObject.SetActive(false);
				btnInstantRecovery.gameObject.SetActive(false);
				btnInstantRecoveryLock.gameObject.SetActive(false);
				btnInventory.interactable = false;
				btnAddToParty.gameObject.SetActive(false);
				btnRemoveFromParty.gameObject.SetActive(false);
				btnInstantRecruit.gameObject.SetActive(true);
				progRecoveryBar.gameObject.SetActive(false);
				ContinueDeliveryCountdown();
			} else {
				costValue = "--";
				btnExLockedModel.gameObject.SetActive(false);
				btnRecruit.gameObject.SetActive(false);
				btnInstantRecovery.gameObject.SetActive(false);
				btnInstantRecoveryLock.gameObject.SetActive(false);
				btnAddToParty.gameObject.SetActive(true);
				btnRemoveFromParty.gameObject.SetActive(false);
				btnInventory.interactable = true;
				btnInstantRecruit.gameObject.SetActive(false);
				progRecoveryBar.gameObject.SetActive(false);
				// A delivered hero still marked UnDelivered is switched to Recruited here in the
				// local data only.
				_currentCharData.charState = RecruitState.Recruited;
			}
		} else if (pCharData.charState == RecruitState.Unlocked) {
			btnExLockedModel.gameObject.SetActive(false);
			btnRecruit.gameObject.SetActive(true);
			btnRecruit.interactable = true;
			btnInstantRecovery.gameObject.SetActive(false);
			btnInstantRecoveryLock.gameObject.SetActive(false);
			btnAddToParty.gameObject.SetActive(false);
			btnRemoveFromParty.gameObject.SetActive(false);
			btnInventory.interactable = false;
			btnInstantRecruit.gameObject.SetActive(false);
			progRecoveryBar.gameObject.SetActive(false);
		} else if (pCharData.charState == RecruitState.Recovering) {
			DateTime recoverTime = pCharData.curRecoveryTime;
			if (recoverTime > Singleton<GameManager>.Instance.netSyncClock.NowTime) {//Still recovering
				costValue = "--";
				lblRecoveryTime = ((int)_currentCharData.recoveryCost).ToCurrencyString();
				btnExLockedModel.gameObject.SetActive(false);
				btnRecruit.gameObject.SetActive(false);
				btnInstantRecovery.gameObject.SetActive(true);
				btnInstantRecoveryLock.gameObject.SetActive(true);
				btnAddToParty.gameObject.SetActive(false);
				btnRemoveFromParty.gameObject.SetActive(false);
				btnInstantRecruit.gameObject.SetActive(false);
				progRecoveryBar.gameObject.SetActive(true);
				ContinueRecoveryCountdown();
			} else {
				costValue = "--";
				btnExLockedModel.gameObject.SetActive(false);
				btnRecruit.gameObject.SetActive(false);
				btnInstantRecovery.gameObject.SetActive(false);
				btnInstantRecoveryLock.gameObject.SetActive(false);
				btnAddToParty.gameObject.SetActive(true);
				btnRemoveFromParty.gameObject.SetActive(false);
				btnInstantRecruit.gameObject.SetActive(false);
				progRecoveryBar.gameObject.SetActive(false);
				_currentCharData.charState = RecruitState.Recruited;
				PHPConnectManager.Instance.SendRequest_PutCharacterData(Singleton<GameManager>.Instance.playerData.PlayerID, _currentCharData);
			}
			// Inventory stays usable in both recovery cases.
			btnInventory.interactable = true;
		}

		// In every state, a hero whose id is in a party slot ends with Remove shown and Add
		// hidden.
		int[] memberIDs = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
		bool alreadyAdded = false;
		for (int cnt = 0; cnt < memberIDs.Length; ++cnt) {
			if (memberIDs[cnt] == pCharData.id) {
				alreadyAdded = true;
				break;
			}
		}
		if (alreadyAdded) {
			btnAddToParty.gameObject.SetActive(false);
			btnRemoveFromParty.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Sets Unlocked and equips the starting gear, updates the preview model's data if it shows
	/// this hero, sends a new-character request to the server, unlocks the mugshot and refreshes
	/// the buttons.
	/// </summary>
	public void UnlockSelectedModel() {
		btnExLockedModel.gameObject.SetActive(false);
		btnRecruit.gameObject.SetActive(true);
		_currentCharData.charState = RecruitState.Unlocked;
		_currentCharData.EquipStartingEquips();
		
		if (_curHero != null && _curHero.myCharacterData.id == _currentCharData.id) {
			_curHero.myCharacterData = _currentCharData.ReturnCopy();
		}
		
		PHPConnectManager.Instance.SendRequest_NewCharacterCreation(Singleton<GameManager>.Instance.playerData.PlayerID, _currentCharData);
		
		int heroReelObjectIndex = heroMugshots.FindIndex(element => element.myCharacterData.id == _currentCharData.id);
		if (heroReelObjectIndex > -1) {
			heroMugshots[heroReelObjectIndex].Unlock();
		}
			SetActiveButtons(_currentCharData);
	}

	public void BugRecovery_UnlockSelectedModel(CharacterData pCharData) {
		StartCoroutine(__BugRecovery(pCharData));
	}

	/// <summary>
	/// Unlocks pCharData, then waits each frame until the server's new-character request is no
	/// longer active. After that the reel entry is unlocked, and the buttons change only if this
	/// hero is the one on display.
	/// </summary>
	public IEnumerator __BugRecovery(CharacterData pCharData) {
		CharacterData charData = pCharData;
		charData.charState = RecruitState.Unlocked;
		charData.EquipStartingEquips();
		PHPRequest request = PHPConnectManager.Instance.SendRequest_NewCharacterCreation(Singleton<GameManager>.Instance.playerData.PlayerID, charData);
		while (PHPConnectManager.Instance.IsRequestActive(request)) {
			yield return new WaitForEndOfFrame();
		}
		bool isDisplayed = _currentCharData != null && _currentCharData.id == pCharData.id;
		if (isDisplayed) {
			btnExLockedModel.gameObject.SetActive(false);
			btnRecruit.gameObject.SetActive(true);
		}
		
		int charIndex = heroMugshots.FindIndex(element => element.myCharacterData.id == pCharData.id);
		if (charIndex > -1) {
			heroMugshots[charIndex].Unlock();
		}
		if (isDisplayed) {
			SetActiveButtons(pCharData);
		}
	}

	/// <summary>
	/// Unlike __BugRecovery, this sets Recruited rather than Unlocked, equips starting gear only
	/// when charEquips is null or empty, and sends no server request.
	/// </summary>
	public void BugRecovery_UnlockSelectedModel_OLD() {
		Log.Instance.Error("ATTEMPTING TO RECOVER FROM BUG");
		btnExLockedModel.gameObject.SetActive(false);
		btnRecruit.gameObject.SetActive(true);

		_currentCharData.charState = RecruitState.Recruited;
		if (_currentCharData.charEquips == null || _currentCharData.charEquips.Length == 0) {
			_currentCharData.EquipStartingEquips();
		}
		
		if (_curHero != null && _curHero.myCharacterData.id == _currentCharData.id) {
			_curHero.myCharacterData = _currentCharData.ReturnCopy();
		}
		
		int charIndex = heroMugshots.FindIndex(element => element.myCharacterData.id == _currentCharData.id);
		if (charIndex > -1) {
			heroMugshots[charIndex].Unlock();
		}
		SetActiveButtons(_currentCharData);
	}

	/// <summary>
	/// Loop flags for the two countdown coroutines. Clearing one lets its coroutine run its
	/// completion steps; the Stop methods end the coroutine without them.
	/// </summary>
	private bool _isCountingDownDeliveryTime = false;
	private bool _isCountingDownRecoveryTime = false;
	/// <summary>
	/// Started by name so that StopDeliveryCountdown can stop it with the same string.
	/// </summary>
	public void ContinueDeliveryCountdown() {
		_isCountingDownDeliveryTime = true;
		StartCoroutine("__DeliveryCountdown");
	}
	public void StopDeliveryCountdown() {
		StopCoroutine("__DeliveryCountdown");
		_isCountingDownDeliveryTime = false;
	}
	private IEnumerator __DeliveryCountdown() {
		// The delivery time is read once at the start, so later changes to curDeliveryTime are not
		// seen, except through the tutorial branch below.
		DateTime modelDeliverTime = _currentCharData.curDeliveryTime;
		while (_isCountingDownDeliveryTime) {
			// During the inventory tutorial the delivery time is pushed one minute ahead every
			// frame, so the countdown cannot end by itself while that tutorial is active.
			if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.Inventory)) {
				_currentCharData.curDeliveryTime = Singleton<GameManager>.Instance.netSyncClock.NowTime.AddMinutes(1);
				modelDeliverTime = _currentCharData.curDeliveryTime;
			}
			// While time remains, the label shows it and the loop yields to the end of the frame.
			// Once the time has passed, the flag clears and the loop exits without yielding.
			if (modelDeliverTime > Singleton<GameManager>.Instance.netSyncClock.NowTime) {
				string arriveTime = GameManager.TimeSpanToString(modelDeliverTime - Singleton<GameManager>.Instance.netSyncClock.NowTime);
				lblDeliveryTime = arriveTime;
				yield return new WaitForEndOfFrame();
			} else {
				_isCountingDownDeliveryTime = false;
			}
		}
		
		// Completion steps: an arrival effect at the model and the recruited button set, then the
		// hero joins the party if a slot is free, and OnRecruitComplete saves. _curHero must be
		// loaded at this point.
		btnInstantRecruit.gameObject.SetActive(false);
		
		Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_AssetBuy", _curHero.transform.position, LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU));
		costValue = "--";
		btnExLockedModel.gameObject.SetActive(false);
		btnRecruit.gameObject.SetActive(false);
		btnAddToParty.gameObject.SetActive(true);
		btnInventory.interactable = true;
		btnInstantRecruit.gameObject.SetActive(false);
		
		// The same first-empty-slot search as in BtnAction_AddToParty, used to decide whether to
		// call it.
		int freeIndex = -1;
		for (int cnt = 0; cnt < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; ++cnt) {
			if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[cnt] == 0) {
				freeIndex = cnt;
				break;
			}
		}
		if (freeIndex > -1) {
			BtnAction_AddToParty();
		}
		
		OnRecruitComplete();
	}

	public void ContinueRecoveryCountdown() {
		_isCountingDownRecoveryTime = true;
		StartCoroutine("__RecoveryCountdown");
	}
	public void StopRecoveryCountdown() {
		StopCoroutine("__RecoveryCountdown");
		_isCountingDownRecoveryTime = false;
	}
	private IEnumerator __RecoveryCountdown() {
		DateTime charRecoveryTime = _currentCharData.curRecoveryTime;
		while (_isCountingDownRecoveryTime) {
			if (charRecoveryTime > Singleton<GameManager>.Instance.netSyncClock.NowTime) {
				TimeSpan remainingTime = charRecoveryTime - Singleton<GameManager>.Instance.netSyncClock.NowTime;
				// The bar value is |remaining minutes / recoveryTime - 1|, with recoveryTime
				// treated as minutes. With recoveryTime 60 and 15 minutes left, 15/60 - 1 = -0.75,
				// shown as 0.75, so the bar fills as recovery proceeds.
				progRecoveryBar.value = Mathf.Abs(((float)remainingTime.TotalMinutes / _currentCharData.recoveryTime) - 1);
				lblRecoveryTime = GameManager.TimeSpanToString(remainingTime);
				yield return new WaitForEndOfFrame();
			} else {
				_isCountingDownRecoveryTime = false;
			}
		}
		
		// After recovery, the matching entry in GameManager.PlayerCharDataList is set to Recruited
		// and saved remotely, and the preview model receives its ReturnCopy.
		int charID = _currentCharData.id;
		int charDataIndex = Singleton<GameManager>.Instance.PlayerCharDataList.FindIndex(element => element.id == charID);
		Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex].charState = RecruitState.Recruited;
		Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely(Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex]);
		_curHero.myCharacterData = Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex].ReturnCopy();
		Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_InstantRecover", CurrentHero.transform.position, LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU));
		
		costValue = "--";
		btnExLockedModel.gameObject.SetActive(false);
		btnRecruit.gameObject.SetActive(false);
		btnInstantRecovery.gameObject.SetActive(false);
		btnInstantRecoveryLock.gameObject.SetActive(false);
		btnAddToParty.gameObject.SetActive(true);
		btnInstantRecruit.gameObject.SetActive(false);
		progRecoveryBar.gameObject.SetActive(false);
		_currentCharData.charState = RecruitState.Recruited;
		
		OnRecruitComplete();
	}

	/// <summary>
	/// Marks the selection Recruited, saves it remotely and replaces the preview model's data with
	/// ReturnCopy. Both countdowns call this last, so a model must be loaded.
	/// </summary>
	public void OnRecruitComplete() {
		_currentCharData.charState = RecruitState.Recruited;
		Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely(_currentCharData);
		_curHero.myCharacterData = _currentCharData.ReturnCopy();
	}
	
	/// <summary>
	/// Each entry is first cleared of its party mark. A Locked entry is then shown locked; any
	/// other entry is unlocked and marked as a party member if its id is in the party.
	/// </summary>
	public void UpdateMugshots() {
		for (int loopCount = 0; loopCount < heroMugshots.Count; loopCount++) {
			heroMugshots[loopCount].RemoveFromParty();
			
			if (heroMugshots[loopCount].myCharacterData.charState != RecruitState.Locked) {
				heroMugshots[loopCount].Unlock();
				
				if(Singleton<GameManager>.Instance.playerData.IsPartyMember(heroMugshots[loopCount].myCharacterData.id)) {
					heroMugshots[loopCount].SetAsPartyMember();
				}
			} else {
				heroMugshots[loopCount].Lock();	
			}
		}
	}
	
	/// <summary>
	/// A Locked hero whose unlockLvl the player has reached, and that has a reel entry, is logged
	/// as an error and unlocked through BugRecovery_UnlockSelectedModel.
	/// </summary>
	public void DoUnlockCheck(CharacterData pCharData) {
		if (pCharData.charState == RecruitState.Locked && Singleton<GameManager>.Instance.playerData.PlayerLevel >= pCharData.unlockLvl) {
			int charIndex = heroMugshots.FindIndex(element => element.myCharacterData.id == pCharData.id);
			if (charIndex > -1) {
				Log.Instance.Error("ERROR DISPLAYING: " + pCharData.displayName);
				BugRecovery_UnlockSelectedModel(pCharData);
			}
		}
	}
}

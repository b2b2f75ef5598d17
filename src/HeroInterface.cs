/*
 * Runs the hero management screen. It builds a reel of hero mugshots, picks one hero to select,
 * loads that hero's 3D preview, and fills equipment lists filtered to the selected hero's class.
 * Selection happens in two phases: __SelectHero updates the character data, labels and mugshots at
 * once and blocks input, then OnHeroLoaded stores the loaded model, restores input and repopulates
 * the inventory. __UpdateHeroActionButton turns the hero's recruit state into the action button's
 * label, listener and countdown, and a per-frame timer coroutine moves delivering or recovering
 * heroes to Recruited once their time passes. Party changes write hero ids into the player's party
 * array, where 0 marks an empty slot, and then push all user data to the server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeroInterface : Panel
{
    /// <summary>
    /// Read only by __SwitchToState, which maps each value to one of two animator states.
    /// </summary>
    private enum HeroInterfaceState { HeroSelect, Inventory };

    /// <summary>
    /// Id of the hero to preselect when the reel is built. The default of -1, and 0, are ignored
    /// because only values above 0 are looked up, and the tutorial rules in __PopulateHeroReel take
    /// precedence over it.
    /// </summary>
    [HideInInspector]
    public int initialCharacterIDToSelect = -1;

    public GameObject heroSelectReel;

    public HeroInfo heroInfoWindow;

    public InventoryStore inventoryStore;

    public Button buttonHeroAction;

    public TMPro.TextMeshProUGUI buttonHeroActionTitle;

    public Button buttonInventory;

    public Button buttonLock;

    public Button buttonRecovery;

    public Button buttonDone;

    public WeaponStats weaponStats;

    public TMPro.TextMeshProUGUI heroTitle;

    public Slider progRecoveryBar;

    /// <summary>
    /// Category tabs for the inventory store. __SwitchToInventoryStore turns exactly one of these
    /// on and asks each one to rescale.
    /// </summary>
    public Toggle toggleButtonHead;
    public Toggle toggleButtonArmor;
    public Toggle toggleButtonPants;
    public Toggle toggleButtonWeapon;
    public Toggle toggleButtonPet;

    /// <summary>
    /// Skill icons, filled in __PopulateInventory: head shows SkillData3, armor shows SkillData2
    /// and pants shows SkillData1, the same mapping __OpenSkillInfo uses.
    /// </summary>
    public Image imageHeadSkill;
    public Image imageArmorSkill;
    public Image imagePantsSkill;

    public Image recruitGoldIcon;

    /// <summary>
    /// Mugshots in reel order. Next/previous navigation and the fallback selection both depend on
    /// this order.
    /// </summary>
    private List<HeroReelObject> __heroMugshots = new List<HeroReelObject>();
    /// <summary>
    /// The same mugshots keyed by character id. It is filled with Dictionary.Add, so two characters
    /// with the same id would throw while the reel is being built.
    /// </summary>
    private Dictionary<int, HeroReelObject> __heroMugshotsById = new Dictionary<int, HeroReelObject>();
    /// <summary>
    /// Category whose items the store shows. It starts at Head.
    /// </summary>
    private EquipableItemType __selectedInventoryStore = EquipableItemType.Head;
    /// <summary>
    /// Stays false until the first store switch. This keeps the first call to
    /// __SwitchToInventoryStore from being skipped by its same-store early return, even though Head
    /// is already the default.
    /// </summary>
    private bool __hasSelectedInventoryStore;
    /// <summary>
    /// Item ids for each equipment category. __PopulateStoreWithItems rebuilds these to hold only
    /// items for the current hero's class.
    /// </summary>
    private List<int> __weaponIDs = new List<int>();
    private List<int> __headArmourIDs = new List<int>();
    private List<int> __topArmourIDs = new List<int>();
    private List<int> __bottomArmourIDs = new List<int>();
    private List<int> __petIDs = new List<int>();
    /// <summary>
    /// Data of the chosen hero, set as soon as a mugshot is picked. The preview model in
    /// __selectedHero only catches up in OnHeroLoaded, so for a while the two can refer to
    /// different heroes.
    /// </summary>
    private CharacterData __currentCharacterData;
    private PlayerCharacter __selectedHero;
    /// <summary>
    /// Handle of the running countdown, kept so it can be stopped when the hero changes or the
    /// action button is rebuilt.
    /// </summary>
    private System.Collections.IEnumerator __runningTimerCoroutine;

    /// <summary>
    /// The loaded preview model. It is null until the first OnHeroLoaded.
    /// </summary>
    public PlayerCharacter SelectedHero
    {
        get { return __selectedHero; }
    }

    //-------------------------------------------------------------
    public override void Initialize()
    {
        // Subscribes to level-up and tutorial-ended events. OnDestroy removes both, so any
        // subscription added here needs a matching removal there.
        base.Initialize();

        buttonDone.onClick.AddListener(BtnAction_Done);

        Singleton<GameEventManager>.Instance.Subscribe(GameEventType.PlayerLevelUp, OnPlayerLevelUp);

        // Update the recruit states of the heroes
        Singleton<GameManager>.Instance.UpdateHeroRecruitStates();

        AssetBundleManager.Instance.shouldClearCachedAssetBundles = false;
        HeaderView view = GameManager.FindObjectTypeRecursively<HeaderView>(this.gameObject);
        if (view != null)
        {
            view.Initialize(HeaderView.PartyButtonType.HeroInterface, null);
        }
        Singleton<GameEventManager>.Instance.Subscribe(GameEventType.TutorialEnded, OnTutorialEnded);
	}

    //-------------------------------------------------------------
    public override IEnumerator ScreenWillAppear()
	{
		// If it's not already loaded, load the gamescene and wait until it's loaded.
		// Waiting accomplishes two things:
		// 1) Aynchronously loads the game scene when the Sanctum is initialized, so no loading required later on.
		// 2) We can easily unload the gamescene from this scene when we need to reload it again.
		if (!Singleton<MenuManager>.Instance.IsCurrentSceneIdentifier("HeroInterface"))
		{
			// When the scene identifier is not yet set, the Main scene is loaded and the coroutine
			// waits frame by frame until loading and the ambience fade have both finished. Setting
			// the identifier afterwards makes later appearances skip the reload.
			Application.LoadLevel("Main");
			while (Application.isLoadingLevel || Singleton<AudioManager>.Instance.isAmbienceFading)
				yield return new WaitForEndOfFrame();

            Singleton<MenuManager>.Instance.SetSceneIdentifier("HeroInterface");
        }

        // StartCoroutine runs each coroutine synchronously up to its first yield. So
        // __PopulateHeroReel has already selected a hero and set __currentCharacterData before
        // __PopulateInventory filters items by that hero's class. With the two calls swapped, the
        // filter would read class data before any hero was chosen.
        StartCoroutine(__PopulateHeroReel());
        StartCoroutine(__PopulateInventory());

        // After the store acts on an item, the stats panel and hero info are refreshed for the
        // current category and the loaded hero.
        inventoryStore.OnItemAction = () => 
        {
            weaponStats.UpdateStats(__selectedInventoryStore, __selectedHero);
            heroInfoWindow.SetCharacterStats(__selectedHero);
        };
        Singleton<TutorialManager>.Instance.StartTutorial(TutorialType.Inventory);
        yield return base.ScreenWillAppear();
    }

    //-------------------------------------------------------------
    public override IEnumerator ScreenDidAppear()
	{
		// The background animation finishes first. Then the hero state plays while UI raycasts are
		// switched off, so clicks are ignored during the transition.
		yield return StartCoroutine(Singleton<MenuManager>.Instance.AnimateBackground("CharacterSelectState"));

		Utilities.CameraManager.Instance.SetGameCameraMode(Utilities.GameCameraMode.Default);
	   	_animatorComponent.Play( "Hero State" );
        graphicRaycaster.enabled = false;

        // Waiting one frame lets the animator report the clips of the state just played. The
        // longest clip is then waited out: for clips of 0.5 s and 1.2 s, input stays blocked for
        // 1.2 s.
        yield return new WaitForEndOfFrame();
        AnimatorClipInfo[] clips = _animatorComponent.GetCurrentAnimatorClipInfo(0);

        float length = 0;
        for (int i = 0; i < clips.Length; ++i)
        {
            length = Mathf.Max(length, clips[i].clip.length);
        }
        yield return new WaitForSeconds(length);
        graphicRaycaster.enabled = true;

        // Moves the hero to the reel position with an argument of 0, the same call OnHeroLoaded
        // makes.
        if (Singleton<MenuManager>.Instance.heroPreviewStage != null)
			Singleton<MenuManager>.Instance.heroPreviewStage.MoveHeroToCharacterSelect(0);	
	}
	
	//-------------------------------------------------------------
	public override IEnumerator ScreenWillDisappear()
	{
		yield return null;
	}
	
	//-------------------------------------------------------------
	public override IEnumerator ScreenDidDisappear()
	{
		// The base disappearance is started without being awaited. This coroutine waits only for
		// the background to reach its default state.
		StartCoroutine(base.ScreenDidDisappear());
		yield return StartCoroutine(Singleton<MenuManager>.Instance.AnimateBackground("DefaultState"));
	}

    //-------------------------------------
    void OnDestroy()
    {
        // Each manager is null-checked before use, so any step whose singleton is gone is skipped.
        // The preview stage is unloaded, reloaded with false, and its pillar canvas is hidden.
        if (Singleton<GameEventManager>.Instance != null)
        {
            Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.PlayerLevelUp, OnPlayerLevelUp);
        }

        if (Singleton<MenuManager>.Instance != null)
        {
            Singleton<MenuManager>.Instance.UnloadHeroPreviewStage();
            Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
            Singleton<MenuManager>.Instance.heroPreviewStage.pillarCanvas.gameObject.SetActive(false);
        }

        if (Singleton<GameEventManager>.Instance != null)
            Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.TutorialEnded, OnTutorialEnded);
    }

    /// <summary>
    /// Any tutorial-ended event restarts the inventory tutorial, the same call ScreenWillAppear
    /// makes. The event data is not inspected.
    /// </summary>
    public void OnTutorialEnded(GameEventData gameEventData)
    {
        Singleton<TutorialManager>.Instance.StartTutorial(TutorialType.Inventory);
    }

    //-------------------------------------------------------------
    private IEnumerator __PopulateHeroReel()
    {
        // One mugshot prefab is instantiated per character, in the order
        // GetCharacterListSortedForReel returns. Each mugshot's button is wired to select its own
        // character.
        List<CharacterData> characters = Singleton<DataManager>.Instance.GetCharacterListSortedForReel();
        GameObject heroReelPrefab = Resources.Load("InterfaceObjects_New/HeroReelObject") as GameObject;
        for (int c = 0; c < characters.Count; ++c)
        {
            CharacterData character = characters[c];
            GameObject mugshot = Instantiate(heroReelPrefab, Vector3.zero, Quaternion.identity) as GameObject;

            HeroReelObject heroReelObject = mugshot.GetComponent<HeroReelObject>();
            Button buttonObject = mugshot.GetComponent<Button>();

            // Passing false keeps the prefab's local position, rotation and scale under the reel
            // instead of preserving its world placement.
            mugshot.transform.SetParent(heroSelectReel.transform, false);

            heroReelObject.Initialize(character);

            __SetClickListener(buttonObject, character);

            __heroMugshots.Add(heroReelObject);
            __heroMugshotsById.Add(heroReelObject.myCharacterData.id, heroReelObject);
        }

        // Selection priority: if the inventory tutorial is unfinished or active, the tutorial's
        // character. Otherwise, during a healing tooltip tutorial, the first Recovering hero.
        // Otherwise the preset id, then the first party member found in the reel. Failing all of
        // these, the first mugshot.
        HeroReelObject heroToShow = null;

        if (!Singleton<TutorialManager>.Instance.HasCompletedTutorial(TutorialType.Inventory) || Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.Inventory))
        {
            // Find returns null when no mugshot matches, and that case falls through to the
            // first-mugshot fallback below.
            heroToShow = __heroMugshots.Find(el => el.myCharacterData.id == TutorialManager.INVENTORY_CHARACTER_ID);
        }
        else if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.HealingMapEditorToolTip) || Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.HealingMetaMapToolTip))
        {
            heroToShow = __heroMugshots.Find(el => el.myCharacterData.charState == RecruitState.Recovering);
        }
        else
        {
            if (heroToShow == null && initialCharacterIDToSelect > 0)
            {
                heroToShow = __heroMugshots.Find(el => el.myCharacterData.id == initialCharacterIDToSelect);
            }

            // Party slots are walked in order, and the loop stops at the first slot whose id has a
            // mugshot in the reel.
            for (int pIndex = 0; pIndex < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length && heroToShow == null; ++pIndex)
            {
                heroToShow = __heroMugshots.Find(el => el.myCharacterData.id == Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[pIndex]);
            }
        }

        if (heroToShow == null)
        {
            // Fallback to the first reel entry. With an empty character list, this index throws
            // ArgumentOutOfRangeException.
            heroToShow = __heroMugshots[0];
        }
        __SelectHero(heroToShow.myCharacterData);

        yield return null;
    }

    //-------------------------------------
    private IEnumerator __PopulateInventory()
    {
        // Each category is rebuilt from owned or level-1 items. ConvertAll upcasts each typed list
        // to BaseEquipmentData, so one filter serves every category.
        __PopulateStoreWithItems(__headArmourIDs, InventoryManager.Instance.GetAllOwnedOrLvl1HeadArmour().ConvertAll<BaseEquipmentData>(x => x));
        __PopulateStoreWithItems(__topArmourIDs, InventoryManager.Instance.GetAllOwnedOrLvl1TopArmour().ConvertAll<BaseEquipmentData>(x => x));
		__PopulateStoreWithItems(__weaponIDs, InventoryManager.Instance.GetAllOwnedOrLvl1Weapons().ConvertAll<BaseEquipmentData>(x => x));
        __PopulateStoreWithItems(__bottomArmourIDs, InventoryManager.Instance.GetAllOwnedOrLvl1BottomArmour().ConvertAll<BaseEquipmentData>(x => x));
        __PopulateStoreWithItems(__petIDs, InventoryManager.Instance.GetAllOwnedOrLvl1Pets().ConvertAll<BaseEquipmentData>(x => x));

        // After each repopulate the store shows head items, independent of
        // __selectedInventoryStore.
        inventoryStore.DisplayStoreItems(__headArmourIDs, EquipableItemType.Head);

        // Skill icons and stats are set only once a model exists. When called from
        // ScreenWillAppear before loading finishes, this block is skipped; the later call from
        // OnHeroLoaded fills it in.
        if (__selectedHero != null)
        {
            weaponStats.UpdateStats(__selectedInventoryStore, __selectedHero);
            imageHeadSkill.sprite = Singleton<SpriteUtils>.Instance.GetSkillSprite(__selectedHero.SkillData3.fileName);
            imageArmorSkill.sprite = Singleton<SpriteUtils>.Instance.GetSkillSprite(__selectedHero.SkillData2.fileName);
            imagePantsSkill.sprite = Singleton<SpriteUtils>.Instance.GetSkillSprite(__selectedHero.SkillData1.fileName);
        }
        yield return null;
    }

    //-------------------------------------------------------------
    private void __PopulateStoreWithItems(List<int> listToPopulate, List<BaseEquipmentData> source)
    {
        // Clearing first makes repeated calls replace the list instead of appending to it. An item
        // is kept only when its classRequired equals the current hero's classType, so an owned
        // item for another class is dropped. This requires __currentCharacterData to be set.
        listToPopulate.Clear();
        for (int d = 0; d < source.Count; ++d)
        {
            BaseEquipmentData data = source[d];
            if (data.classRequired == __currentCharacterData.classType)
            {
                listToPopulate.Add(data.id);
            }
        }
    }

    //-------------------------------------------------------------
    private void __SetClickListener(Button button, CharacterData characterData)
    {
        // The lambda captures this mugshot's own characterData, so each button selects its own
        // hero.
        button.onClick.AddListener(() => { __SelectHero(characterData); });
    }

    //-------------------------------------------------------------
    private void __SelectHero(CharacterData heroData)
    {
        // Selecting the hero that is already current returns at once, so clicking it again does
        // not reload the preview.
        if (__currentCharacterData == heroData)
            return;

        // The loading message appears only after the inventory tutorial has been completed.
        if (Singleton<TutorialManager>.Instance.HasCompletedTutorial(TutorialType.Inventory))
        {
            AlertText.Show("Retrieving Hero...", 0f);
        }

        // reset the update ongoing timer, cause we change our character to update.
        if (__runningTimerCoroutine != null)
        {
            StopCoroutine(__runningTimerCoroutine);
        }

        __currentCharacterData = heroData;
        inventoryStore.storeCharacter = __currentCharacterData;
        // At this point __selectedHero is still the previous model. OnHeroLoaded assigns storeHero
        // again once the new model arrives.
        inventoryStore.storeHero = __selectedHero;
        heroTitle.text = __currentCharacterData.displayName;
        heroInfoWindow.SetClassTitle(__currentCharacterData.ClassName);

        // Raycasts stay off until OnHeroLoaded turns them back on, so the UI ignores clicks while
        // the model loads.
        graphicRaycaster.enabled = false;

        // The chosen mugshot grows and every other one shrinks.
        for (int i = 0; i < __heroMugshots.Count; ++i)
        {
            if( __heroMugshots[i].myCharacterData == __currentCharacterData )
                __heroMugshots[i].Grow();
            else
                __heroMugshots[i].Shrink();
        }

        __UpdateMugshots();
        __UpdateHeroActionButton();

        // since we are loading a new character, remove the preview character
        if (Singleton<MenuManager>.Instance.IsCharPreviewStageShowing)
        {
            BaseCharacter preview = Singleton<MenuManager>.Instance.heroPreviewStage.GetPreviewHero();

            Singleton<MenuManager>.Instance.heroPreviewStage.pillarCanvas.gameObject.SetActive(true);

            if (preview)
            {
                // Passing null stops stat updates from reading the preview that is destroyed on
                // the next line.
                heroInfoWindow.SetCharacterStats(null); // block any stat updates.
                Destroy(preview.gameObject);
            }
        }

        // Requests the preview model at MODEL_MAIN_SCALE. OnHeroLoaded is the callback that
        // finishes the selection.
        Singleton<MenuManager>.Instance.LoadPreviewCharacter(Singleton<GameManager>.Instance.playerData, __currentCharacterData, Quaternion.identity, Vector3.one * GameManager.MODEL_MAIN_SCALE, OnHeroLoaded);
    }

    //-------------------------------------
    public void OnHeroLoaded(BaseCharacter loadedCharacter)
    {
        // Completes the selection started in __SelectHero. It hides the loading text, stores and
        // shares the model, resets the store to Head, sets the animation and stats, restores
        // input, and then repopulates the inventory now that skill data is available.
        AlertText.Hide();

        __selectedHero = (PlayerCharacter)loadedCharacter;
        inventoryStore.storeCharacter = __currentCharacterData;
        inventoryStore.storeHero = __selectedHero;
        __SwitchToInventoryStore(EquipableItemType.Head);
        UpdateHeroAnimation();
        Singleton<MenuManager>.Instance.heroPreviewStage.MoveHeroToCharacterSelect(0);
        weaponStats.UpdateStats(__selectedInventoryStore, __selectedHero);
        heroInfoWindow.SetCharacterStats(__selectedHero);
        graphicRaycaster.enabled = true;

        StartCoroutine(__PopulateInventory());
    }

    //-------------------------------------
    private void UpdateHeroAnimation()
    {
        // Recovering heroes play HitCooldown and cannot be turned through RotateThrow; all other
        // heroes idle and can be turned. The model must carry a RotateThrow component.
        if (__selectedHero == null) return;

        if (__currentCharacterData.charState == RecruitState.Recovering)
        {
            __selectedHero.animControl.PlayCrossfadeAnim("HitCooldown");
            __selectedHero.gameObject.GetComponent<RotateThrow>().IsInteractable = false;
        }
        else
        {
            __selectedHero.animControl.PlayCrossfadeAnim("MenuIdle");
            __selectedHero.gameObject.GetComponent<RotateThrow>().IsInteractable = true;
        }
    }

    //-------------------------------------
    public void OnUnlockSelectedHero(System.Object Object)
    {
        // spend hard cash
        if (Singleton<GameManager>.Instance.SpendHardCash(GameManager.HERO_UNLOCK_HARD_COST, false, "unlock " + __currentCharacterData.internalName, true))
        {
            // Reached only when SpendHardCash succeeds; otherwise nothing changes. The hero then
            // becomes Unlocked with its starting equipment, the preview model receives the result
            // of ReturnCopy, and a creation request goes to the server before the UI refreshes.
            buttonLock.gameObject.SetActive(false);

            // change state to unlocked
            __currentCharacterData.charState = RecruitState.Unlocked;

            // equip starting gear
            __currentCharacterData.EquipStartingEquips();

            // update the preview character
            if (__selectedHero)
                __selectedHero.myCharacterData = __currentCharacterData.ReturnCopy();

            // update on server
            PHPConnectManager.Instance.SendRequest_NewCharacterCreation(Singleton<GameManager>.Instance.playerData.PlayerID, __currentCharacterData);

            // do update sequence
            __UpdateMugshots();
            __UpdateHeroActionButton();

            //flurry tracking model unlock
            FlurryManager.Instance.LogEvent(FlurryManager.EVENT_UNLOCK_MODEL + "_" + __currentCharacterData.internalName, false);
        }
    }

    //-------------------------------------
    private void __UpdateHeroActionButton()
    {
        // Everything is reset to defaults first: no listeners, buttons interactable, lock and
        // recovery hidden, gold icon off. Each case then enables only what its state needs.
        // Stopping the old timer keeps two countdowns from writing the title at once.
        buttonHeroAction.onClick.RemoveAllListeners();
        buttonHeroAction.interactable = true;
        buttonInventory.interactable = true;
        buttonLock.gameObject.SetActive(false);
        buttonRecovery.gameObject.SetActive(false);
        recruitGoldIcon.enabled = false;

        if (__runningTimerCoroutine != null)
        {
            StopCoroutine(__runningTimerCoroutine);
        }

        switch (__currentCharacterData.charState)
        {
            // Locked heroes show the recruit cost but cannot act or open the inventory. The lock
            // button is the only way forward.
            case RecruitState.Locked:
                buttonHeroAction.interactable = false;
                buttonInventory.interactable = false;
                buttonHeroActionTitle.text = "Recruit Hero\n" + __currentCharacterData.RecruitHeroCost;
                recruitGoldIcon.enabled = true;
                buttonLock.gameObject.SetActive(true);
                break;

            // Recruited heroes get an add or remove party action, depending on whether their id is
            // in the party array.
            case RecruitState.Recruited:
                if (__CharacterIsInParty())
                {
                    buttonHeroActionTitle.text = "Remove from Party";
                    buttonHeroAction.onClick.AddListener(() => { BtnAction_RemoveFromParty(); });
                }
                else
                {
                    buttonHeroActionTitle.text = "Add to Party";
                    buttonHeroAction.onClick.AddListener(() => { BtnAction_AddToParty(); });
                }
                break;

            // For UnDelivered heroes, the timer coroutine writes the travel time into the title
            // each frame, and the button offers instant recruitment.
            case RecruitState.UnDelivered:
                buttonInventory.interactable = false;

                System.DateTime curDeliverTime = __currentCharacterData.curDeliveryTime;

                __runningTimerCoroutine = __HeroTimerCoroutine();
                StartCoroutine(__runningTimerCoroutine);

                // change button
                buttonHeroAction.onClick.AddListener(() => { BtnAction_InstantRecruit(); });		
                break;

            // Unlocked heroes can be recruited for RecruitHeroCost but have no inventory yet.
            case RecruitState.Unlocked:
                buttonInventory.interactable = false;
                buttonHeroActionTitle.text = "Recruit Hero\n" + __currentCharacterData.RecruitHeroCost;
                recruitGoldIcon.enabled = true;
                buttonHeroAction.onClick.AddListener(() => { BtnAction_RecruitSelectedChar(); });
                buttonLock.gameObject.SetActive(false);
                break;

            // Recovering heroes show the recovery button, and the timer fills in the heal time and
            // the progress bar.
            case RecruitState.Recovering:
                buttonInventory.interactable = false;
                buttonRecovery.gameObject.SetActive(true);
                buttonRecovery.interactable = true;

                __runningTimerCoroutine = __HeroTimerCoroutine();
                StartCoroutine(__runningTimerCoroutine);

                buttonHeroActionTitle.text = "Recovering";
                buttonHeroAction.onClick.AddListener(() => { BtnAction_Recover(); });
                break;

            // Any other state keeps the defaults set above.
            default:
                break;
        }
    }

    //-------------------------------------
    private IEnumerator __HeroTimerCoroutine()
    {
        // The deadline is the delivery time unless the hero is recovering, in which case it is the
        // recovery time.
        System.DateTime timer = __currentCharacterData.curDeliveryTime;

        if (__currentCharacterData.charState == RecruitState.Recovering)
        {
            timer = __currentCharacterData.curRecoveryTime;
        }

        bool timerActive = true;
        while (timerActive)
        {
            // Checked once per frame against the network-synced clock. Once the deadline passes,
            // the hero becomes Recruited, is saved remotely, and the preview model receives a copy
            // of the data.
            if (timer < Singleton<GameManager>.Instance.netSyncClock.NowTime)
            {
                timerActive = false;

                // change state
                __currentCharacterData.charState = RecruitState.Recruited;

                // save all changes
                Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely(__currentCharacterData);

                // update the preview character
                if (__selectedHero)
                    __selectedHero.myCharacterData = __currentCharacterData.ReturnCopy();
            }
            else
            {
                // The remaining span is formatted each frame, and the label is chosen by state.
                string timeString = GameManager.TimeSpanToString(timer - Singleton<GameManager>.Instance.netSyncClock.NowTime);

                if (__currentCharacterData.charState == RecruitState.Recovering)
                {
                    buttonHeroActionTitle.text = "Heal Time\n" + timeString;
                }
                else if (__currentCharacterData.charState == RecruitState.UnDelivered)
                {
                    buttonHeroActionTitle.text = "Travel Time\n" + timeString;
                }

                if (__currentCharacterData.charState == RecruitState.Recovering)
                {
                    System.TimeSpan remainingTime = timer - Singleton<GameManager>.Instance.netSyncClock.NowTime;
                    // recoveryTime times 60 is treated as the full span in seconds. With
                    // recoveryTime 10 and 150 s left: 1 - 150 / 600 = 0.75.
                    float percentDone = 1f - (float)(remainingTime.TotalSeconds / (__currentCharacterData.recoveryTime * 60f));
                    progRecoveryBar.value = percentDone;
                }

                // Yields one frame between checks.
                yield return new WaitForEndOfFrame();
            }
        }

        ////////////////////////////////////////////
        // End of HeroTimerLoop
        yield return new WaitForEndOfFrame();

        // After one extra frame, the button, mugshots and animation are rebuilt to reflect the
        // Recruited state.
        __UpdateHeroActionButton();
        __UpdateMugshots();
        UpdateHeroAnimation();
    }

    //-------------------------------------
    private bool __CharacterIsInParty()
    {
        // Linear search of the party ids for the current hero's id.
        int[] party = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;

        for (int pIndex = 0; pIndex < party.Length; ++pIndex)
        {
            if (party[pIndex] == __currentCharacterData.id)
            {
                // find this characterdata in the player data party array 
                return true;
            }
        }

        return false;
    }

    //-------------------------------------------------------------
    private void __UpdateHeroActionUndeliveredButton()
    {
    }

	//-------------------------------------
	public void OnPlayerLevelUp(GameEventData gameEventData)
	{
        // A level-up only refreshes every mugshot's state.
        __UpdateMugshots();
	}
		
    //-------------------------------------
    public void OnInstantRecover()
	{
		// Rebuilds the button and mugshots, plays the effect and sound, and returns the preview
		// model to an idle, rotatable pose like the non-recovering branch of UpdateHeroAnimation.
		// It assumes a model is loaded.
		__UpdateHeroActionButton();
		__UpdateMugshots();
		__PlayParticleEffectAtHero("Particles_InstantRecover");
		Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Asset_Upgrade_1"), AudioPriority.Player);

		// update the preview character
		__selectedHero.animControl.PlayCrossfadeAnim( "MenuIdle" );
		__selectedHero.gameObject.GetComponent<RotateThrow>().IsInteractable = true;
    }
		
	//-------------------------------------------------------------
	public void OnInstantRecruit()
	{
		// Only the action button is rebuilt, and a sound plays.
		__UpdateHeroActionButton();
		Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Asset_Upgrade_1"), AudioPriority.Player);
	}

	//-------------------------------------------------------------
	private void __UpdateMugshots()
	{
		for (int i = 0; i < __heroMugshots.Count; ++i)
		{
			// Each mugshot refreshes its own displayed state.
			__heroMugshots[i].UpdateState();
		}
	}

	//-------------------------------------------------------------
	private void __PlaceHeroInFrontOfCamera()
	{
		// Only turns on the floating ember effect on the preview stage.
		Singleton<MenuManager>.Instance.heroPreviewStage.ActivateFloatingEmber( true );
	}

	//-------------------------------------------------------------
	public void BtnAction_SwitchToHeroSelect()
	{
		// Clears item previews, animates the background, moves the hero back to the reel position
		// and plays the hero animator state.
		inventoryStore.RemovePreviewItems();
		StartCoroutine(Singleton<MenuManager>.Instance.AnimateBackground("CharacterSelectState"));
		Singleton<MenuManager>.Instance.heroPreviewStage.MoveHeroToCharacterSelect(1f);
		__SwitchToState(HeroInterfaceState.HeroSelect);
	}

	//-------------------------------------------------------------
	public void BtnAction_SwitchToInventory()
	{
		// Resets the store scroll, animates the background, moves the hero to the inventory
		// position and plays the inventory animator state.
		inventoryStore.ResetScrollPosition();
		StartCoroutine(Singleton<MenuManager>.Instance.AnimateBackground("InventoryState"));
		Singleton<MenuManager>.Instance.heroPreviewStage.MoveHeroToInventory(1f);
		__SwitchToState(HeroInterfaceState.Inventory);
	}

	//-------------------------------------------------------------
	public void BtnAction_SwitchToHeadInventoryStore()
	{
		__SwitchToInventoryStore(EquipableItemType.Head);
	}

	//-------------------------------------------------------------
	public void BtnAction_SwitchToArmorInventoryStore()
	{
		__SwitchToInventoryStore(EquipableItemType.Top);
	}

	//-------------------------------------------------------------
	public void BtnAction_SwitchToWeaponInventoryStore()
	{
		__SwitchToInventoryStore(EquipableItemType.Weapon);
	}

	//-------------------------------------------------------------
	public void BtnAction_SwitchToPantsInventoryStore()
	{
		__SwitchToInventoryStore(EquipableItemType.Bottom);
	}

    public void BtnAction_SwitchToPetInventoryStore()
    {
        __SwitchToInventoryStore(EquipableItemType.Pet);
    }

    //-------------------------------------------------------------
    public void BtnAction_PartyMugshot(int pIndex)
    {
        // pIndex is a party slot index, and the mugshot whose id matches that slot is selected. An
        // index past the end of the party array throws.
        for (int i = 0; i < __heroMugshots.Count; ++i)
        {
            if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[pIndex] == __heroMugshots[i].myCharacterData.id)
            {
                __SelectHero( __heroMugshots[i].myCharacterData );
            }
        }
    }
	
	//-------------------------------------------------------------
	public void BtnAction_InstantRecruit()
	{
		// Opens the instant-recruit purchase window for the current hero.
		Singleton<MenuManager>.Instance.DisplayIAPWin_InstantRecruit(__currentCharacterData);
	}

	//-------------------------------------------------------------
	public void BtnAction_Recover()
	{	
		// Opens the instant-recovery purchase window for the current hero.
		Singleton<MenuManager>.Instance.DisplayIAPWin_InstantRecovery(__currentCharacterData);
	}

	//-------------------------------------------------------------
	public void BtnAction_AddToParty()
	{
        // AddToParty returns false only when no slot holds 0.
        if( !AddToParty( __currentCharacterData ) ) {
            AlertText.Show( "Party is already full!", 2.5f );
        }
    }

    //-------------------------------------------------------------
    public void BtnAction_RemoveFromParty()
	{
		// find the index first
		int pIndex = 0;
		// Finds the slot that holds the current hero's id.
		int[] party = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
		for (int i = 0; i < party.Length; ++i)
		{
			if (party[i] == __currentCharacterData.id)
			{
				pIndex = i;
				break;
			}
		}
	
		// save to local
		if (__currentCharacterData.id > -1)
		{
			// change the crecruit statae to recruited..
			__currentCharacterData.charState = RecruitState.Recruited;

			// save to php
			Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[pIndex] = 0;
			// Writing 0 marks the slot empty, which is the marker AddToParty looks for. The whole
			// user data is then pushed.
			PHPConnectManager.Instance.SendRequest_PutAllUserData(Singleton<GameManager>.Instance.playerData);

			// remove effects
			int mugshotIndex = __heroMugshots.FindIndex(el => el.myCharacterData.id == __currentCharacterData.id);
			// The mugshot's position goes through the UI camera to screen space, then into the
			// image-effect camera's world space, so the smoke appears over the mugshot on the
			// image-effect layer.
			Vector3 screenPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(__heroMugshots[mugshotIndex].transform.position);
			Vector3 imageEffectPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(screenPos);
			Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_SmokePoofGreen", imageEffectPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
			Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Remove_Asset_1"), AudioPriority.Player);
		}

		// The UI is refreshed whether or not the id check above passed.
		__UpdateMugshots();
		__UpdateHeroActionButton();
	}

	//-------------------------------------------------------------
	public void BtnAction_RecruitSelectedChar()
	{
		// Heroes with deliverTime of 0 or less are added to the party straight away. Others are
		// not added here.
		bool recruited = Singleton<GameManager>.Instance.RecruitCharacter(__currentCharacterData, true);
		if (recruited)
		{
			if (__currentCharacterData.deliverTime <= 0)
			{
                BtnAction_AddToParty();
			}	


			__PlayParticleEffectAtHero("Particles_HeroRecruit");
			Singleton<AchievementManager>.Instance.TrackAction(AchievementActionType.HireHero, __currentCharacterData.id);
		}

        // The inventory and UI refresh whether or not recruiting succeeded.
        StartCoroutine(__PopulateInventory());
		__UpdateMugshots();
		__UpdateHeroActionButton();
	}

	//-------------------------------------------------------------
	public void BtnAction_UnlockSelectedModel()
	{
		// The level name for unlockLvl is inserted into the message. On confirm, the window calls
		// OnUnlockSelectedHero, which spends the same HERO_UNLOCK_HARD_COST.
		int levelNum = __currentCharacterData.unlockLvl;
		var reachedLevel = Singleton<GameManager>.Instance.GetLevelDetails(levelNum).levelName;
		string confirmationMessage = "You must reclaim\n<color=#FACC2E>"+ reachedLevel +"</color>\nto unlock this Hero!";
		Singleton<MenuManager>.Instance.DisplayUnlockConfirmWindow(confirmationMessage, 
			"HardCash", GameManager.HERO_UNLOCK_HARD_COST, OnUnlockSelectedHero);
	}

	//-------------------------------------------------------------
	public void BtnAction_HeroInfo()
	{
        // The popup receives the next and previous selectors so it can step through the reel.
        Singleton<MenuManager>.Instance.DisplayHeroInfoPopUp(__currentCharacterData, true, __SelectNextHero, __SelectPreviousHero);
	}

	//-------------------------------------------------------------
	public void BtnAction_OpenHeadSkillInfo()
	{
		__OpenSkillInfo(EquipableItemType.Head);
	}

	//-------------------------------------------------------------
	public void BtnAction_OpenArmorSkillInfo()
	{
		__OpenSkillInfo(EquipableItemType.Top);
	}

	//-------------------------------------------------------------
	public void BtnAction_OpenPantsSkillInfo()
	{
		__OpenSkillInfo(EquipableItemType.Bottom);
	}

    //-------------------------------------
    public void BtnAction_OpenCurrentSkillInfo()
    {
        // In the weapon or pet store, __OpenSkillInfo has no matching skill and logs an error.
        __OpenSkillInfo(__selectedInventoryStore);
    }

    //-------------------------------------------------------------
    public void BtnAction_Done()
	{
		// Closes this screen.
		PopScreen();
	}

	//-------------------------------------------------------------
	private void __OpenSkillInfo(EquipableItemType storeType)
	{
		// Head, top and bottom map to SkillData3, SkillData2 and SkillData1, matching the skill
		// icons. Any other type only logs an error.
		switch (storeType)
		{
		case EquipableItemType.Head:
			Singleton<MenuManager>.Instance.DisplaySkillInfoWindow(__selectedHero.SkillData3);
			break;
		case EquipableItemType.Top:
			Singleton<MenuManager>.Instance.DisplaySkillInfoWindow(__selectedHero.SkillData2);
			break;
		case EquipableItemType.Bottom:
			Singleton<MenuManager>.Instance.DisplaySkillInfoWindow(__selectedHero.SkillData1);
			break;
		default:
			Debug.LogError("No such skill type to show the info for");
			break;
		}
	}

    /// <summary>
    /// Locates the current hero in reel order by comparing data with ==. It returns null on the
    /// last entry; otherwise it selects the following hero and returns its data. With five mugshots
    /// and the current one at index 4, it returns null.
    /// </summary>
    private CharacterData __SelectNextHero()
	{
		int curHeroIndex = 0;
		for (int i = 0; i < __heroMugshots.Count; i++)
		{
			HeroReelObject mugshot = __heroMugshots[i];
			if (mugshot.myCharacterData == __currentCharacterData)
			{
				curHeroIndex = i;
				break;
			}
		}

        if (curHeroIndex == __heroMugshots.Count - 1) return null;

        CharacterData nextHero = __heroMugshots[curHeroIndex + 1].myCharacterData;
        __SelectHero(nextHero);
        return nextHero;
	}

	//-------------------------------------------------------------
	private CharacterData __SelectPreviousHero()
	{
		// Mirrors __SelectNextHero: it returns null at index 0; otherwise it selects the preceding
		// hero and returns its data.
		int curHeroIndex = 0;
		for (int i = 0; i < __heroMugshots.Count; i++)
		{
			HeroReelObject mugshot = __heroMugshots[i];
			if (mugshot.myCharacterData == __currentCharacterData)
			{
				curHeroIndex = i;
				break;
			}
		}

        if (curHeroIndex == 0) return null;

        CharacterData nextHero = __heroMugshots[curHeroIndex - 1].myCharacterData;
        __SelectHero(nextHero);
        return nextHero;
	}

	//-------------------------------------------------------------
	private void __PlayParticleEffectAtHero(string particleEffect)
	{
		// lets do a effect around this char point...
		if ( !__selectedHero ) return;
		// Spawns the effect at the preview model's position on the player-menu layer and plays a
		// sound. Nothing happens when no model is loaded.
		Singleton<ParticleManager>.Instance.LoadParticleFromResources(particleEffect, __selectedHero.transform.position, UnityEngine.LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU));
		Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("SFX_UpradeAdded"), AudioPriority.Player);
	}

	//-------------------------------------------------------------
	private void __SwitchToState(HeroInterfaceState stateToSwitchTo)
	{
		switch (stateToSwitchTo)
		{
			case HeroInterfaceState.HeroSelect:
                _animatorComponent.Play( "Hero State" );
				break;
			case HeroInterfaceState.Inventory:
				_animatorComponent.Play( "Inventory State" );
				break;
			default:
				break;
		}
	}

	//-------------------------------------------------------------
	private void __SwitchToInventoryStore(EquipableItemType storeToSwitchTo)
	{
        // The tabs are collected so the loop below can turn on exactly one of them.
        Toggle[] toggles = new Toggle[] { toggleButtonHead, toggleButtonArmor, toggleButtonWeapon, toggleButtonPants, toggleButtonPet };

		// Choosing the category already shown only resets the scroll.
		if (__selectedInventoryStore == storeToSwitchTo && __hasSelectedInventoryStore)
        {
            inventoryStore.ResetScrollPosition();
            return;
        }

        __hasSelectedInventoryStore = true;

        Toggle newToggle = null;
		switch (storeToSwitchTo)
		{
			case EquipableItemType.Head:
				inventoryStore.DisplayStoreItems(__headArmourIDs, storeToSwitchTo);
                newToggle = toggleButtonHead;
                toggleButtonHead.isOn = true;
                break;
			case EquipableItemType.Top:
				inventoryStore.DisplayStoreItems(__topArmourIDs, storeToSwitchTo);
                newToggle = toggleButtonArmor;
                break;
			case EquipableItemType.Bottom:
				inventoryStore.DisplayStoreItems(__bottomArmourIDs, storeToSwitchTo);
                newToggle = toggleButtonPants;
                break;
			case EquipableItemType.Weapon:
				inventoryStore.DisplayStoreItems(__weaponIDs, storeToSwitchTo);
                newToggle = toggleButtonWeapon;
                break;
            case EquipableItemType.Pet:
                inventoryStore.DisplayStoreItems(__petIDs, storeToSwitchTo);
                newToggle = toggleButtonPet;
                break;
		}

        // Only the tab that matches the new category stays on. Every tab is notified so its scale
        // follows the change.
        foreach (Toggle toggle in toggles)
        {
            toggle.isOn = toggle == newToggle;
            toggle.GetComponent<ScalableToggleComponent>().OnFocusChanged();
        }

        // Set before the stats update so the stats read the new category.
        __selectedInventoryStore = storeToSwitchTo;

		weaponStats.UpdateStats(__selectedInventoryStore, __selectedHero);
	}

	//-------------------------------------
	public bool AddToParty(CharacterData characterData)
	{
		// find first
		int pIndex = -1;
		// Finds the first empty slot, marked by 0. For party {12, 0, 0}, pIndex becomes 1.
		int[] party = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
		for (int i = 0; i < party.Length; ++i)
		{
			if ( party[i] == 0 )
			{
				pIndex = i;
				break;
			}
		}

        if (pIndex >= 0)
        {
            // Marks the hero Recruited, writes its id into the slot and pushes the data. The
            // effect is then placed over the hero's mugshot; if no mugshot has that id, FindIndex
            // gives -1 and the indexer throws.
            characterData.charState = RecruitState.Recruited;
            Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[pIndex] = characterData.id;
            PHPConnectManager.Instance.SendRequest_PutAllUserData(Singleton<GameManager>.Instance.playerData);

            int mugshotIndex = __heroMugshots.FindIndex(el => el.myCharacterData.id == characterData.id);
            Vector3 screenPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(__heroMugshots[mugshotIndex].transform.position);
            Vector3 imageEffectPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(screenPos);
            Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionGreen", imageEffectPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
            Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Add_Asset_1"), AudioPriority.Player);
            __UpdateMugshots();
            __UpdateHeroActionButton();
            return true;
        }
        return false;
    }
}

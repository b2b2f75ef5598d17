/*
 * Drives the two-dimensional meta map screen. It loads one map zone prefab at a time from an asset
 * bundle, matches each city's locked state to the player's level, places the level marker and
 * scrolls the map to a focal point. It also gates the castle builder, PvP battle and casino
 * entries by level or tutorial progress. On its first appearance, ScreenWillAppear runs
 * __InitializeZone and then __InitializeCities; later appearances rerun only the city pass.
 * ChangeZones swaps zones between the screen swipper's close and open sequences, using the same
 * two coroutines in the same order, because the city pass reads the cityContainers list that the
 * zone load fills.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;
using System;
using TMPro;

public class MetaMap2dInterface : Panel
{
    /// <summary>
    /// Moved by __InitializeCities onto the player's current city or onto a transport boat, and
    /// hidden when neither applies.
    /// </summary>
    public GameObject levelMarker;
    public GameObject levelMarkerFire;
    public GameObject playerCastle;
    public Airship airship;
    public ScrollRect scrollRect;
    public RectTransform scrollContentRectTransform;
    public Animator zoomAnimator;
    public Animator universalNavAnimator;
    public GameObject zoneParent;
    public TextMeshProUGUI starCountText;
    public Button battleButton;
    public TextMeshProUGUI battleCostText;
    public Button castleButton;
    public Button hudCastleButton;
    public Button battleBtnLock;
    public TextMeshProUGUI battleBtnLockText;
    public Button castleBtnLock;
    public TextMeshProUGUI castleBtnLockText;
    public Button hudCastleBtnLock;
    public TextMeshProUGUI hudCastleBtnLockText;
    public GameObject hudGO;
    public GameObject blockingGO;
    /// <summary>
    /// Level whose city the map centers on. A value below 1 is replaced with the player level on
    /// the next city pass, and that replacement stays in the field.
    /// </summary>
    public int focalLevelID;
    /// <summary>
    /// Every active MetaMap2dCity under this panel, rebuilt by __InitializeZone after each zone is
    /// instantiated; __InitializeCities walks it in order.
    /// </summary>
    private List<MetaMap2dCity> cityContainers;
    /// <summary>
    /// Captured once in Initialize and switched off there, then switched back on in
    /// ScreenWillAppear; renderers that arrive later with a zone prefab are not in this array.
    /// </summary>
    private MeshRenderer[] disabledMeshRenderers;
    private MetaMap2dCastle metaMap2dCastle;
    private MetaMap2dZone currentZone = null;
    /// <summary>
    /// Set once a zone finishes loading; ScreenWillAppear uses it to choose between a full zone
    /// load and a city refresh. A failed load leaves it unchanged.
    /// </summary>
    private bool _isZoneLoaded;
    /// <summary>
    /// True for the span of __InitializeZone, and cleared on its early exit after a failed load as
    /// well.
    /// </summary>
    private bool _isZoneLoading;
    private bool isShowingNavMenu = false;
    public static int MAX_ZONES = 6;
    /// <summary>
    /// Added to the marker's local position after it is moved onto a transport boat; by default
    /// this lifts it 145 on y.
    /// </summary>
    public Vector3 shipSwordOffset = new Vector3(0, 145, 0);

    public override void Initialize()
    {
        // Cleared so that the first ScreenWillAppear loads a zone.
        _isZoneLoaded = false;
        // Each object carrying a mesh renderer stays off until the screen appears, when
        // ScreenWillAppear turns the same objects back on.
        disabledMeshRenderers       = GetComponentsInChildren<MeshRenderer>();
        for(int i = 0; i < disabledMeshRenderers.Length ; i++){
            disabledMeshRenderers[i].gameObject.SetActive(false);
        }

        base.Initialize();

        //Set the HeaderView to show the party button only, since we're not in battle
        HeaderView hView = GameManager.FindObjectTypeRecursively<HeaderView>(gameObject);
        if(hView != null)
            hView.Initialize(HeaderView.PartyButtonType.SingleButton,null);

        // Paired with the Unsubscribe in OnDestroy; OnTutorialEnded re-enables scrolling and
        // reruns the castle and PvP lock checks.
        Singleton<GameEventManager>.Instance.Subscribe(GameEventType.TutorialEnded, OnTutorialEnded);

        // block input during level transition
        if (Singleton<GameManager>.Instance.isLoadingNextLevel)
            enableDisableInput(false);
    }

    /// <summary>
    /// Matches each city to the player level, saves newly unlocked cities, sets each city's lock
    /// visuals, places the level marker and centers the map on focalLevelID. It reads
    /// cityContainers, so a zone must be loaded first; if a load is still flagged as running, it
    /// yields a single frame before going on. Example: with player level 12 and cities 10 to 15 in
    /// the zone, cities 10 to 12 are marked unlocked and saved if they were not already, the marker
    /// sits on city 12 with its fire on, and the map centers there when focalLevelID was below 1.
    /// </summary>
    private IEnumerator __InitializeCities(bool playUnlockEffect = false, float waitTime = 0) {
        if (_isZoneLoading) {
            yield return new WaitForEndOfFrame();
        }

        metaMap2dCastle = GetComponentInChildren<MetaMap2dCastle>();
        if (metaMap2dCastle != null)
        {
            metaMap2dCastle.Initialize();
        }

        // The delay comes after the castle initialization, so only the city pass and the marker
        // placement are postponed.
        if (waitTime > 0)
        {
            yield return new WaitForSeconds(waitTime);
        }

        // While the single-player tutorial runs, the unlock animation is suppressed whatever the
        // caller asked.
        if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.SinglePlayer))
        {
            playUnlockEffect = false;
        }

        bool enableLevelMarker = false;
        // Both flags start true and each city clears one of them. With no cities both stay true,
        // and the boat branch below then picks TransportBoat_Next.
        bool allCitiesUnlocked = true;
        bool allCitiesLocked = true;

        int cityID = 0;

        CityStarLevel cityStarLevel = null;

        // Fallback scroll target when no city matches focalLevelID: the panel's own transform.
        RectTransform focalPosition = transform as RectTransform;
        if (focalLevelID < 1)
        {
            focalLevelID = Singleton<GameManager>.Instance.playerData.PlayerLevel;
        }

        for (int i = 0; i < cityContainers.Count; i++) {
            cityID = cityContainers[i].cityID;

            cityStarLevel = Singleton<GameManager>.Instance.playerData.GetCityStarLevel (cityID);
            // Any city whose ID is at or below the player level is unlocked and written back
            // through SetCityMasteryLevel, so the saved state follows the level.
            if (Singleton<GameManager>.Instance.playerData.PlayerLevel >= cityID && !cityStarLevel.unlocked) {
                cityStarLevel.unlocked = true;
                Singleton<GameManager>.Instance.playerData.SetCityMasteryLevel(cityID, cityStarLevel);
            }

            if (cityStarLevel.unlocked) {
                allCitiesLocked = false;
            } else {
                allCitiesUnlocked = false;
            }

            cityContainers[i].SetLockedState(cityStarLevel.unlocked, playUnlockEffect);

            // The marker goes only to the city whose ID equals the player level exactly.
            if (cityID == Singleton<GameManager>.Instance.playerData.PlayerLevel) {
                levelMarker.transform.position = cityContainers[i].swordSpawnPoint.position;
                enableLevelMarker = true;
            }

            if (cityID == focalLevelID)
            {
                focalPosition = cityContainers[i].swordSpawnPoint.transform as RectTransform;
            }

        }

        // No city in this zone matches the player level. If every city is unlocked, the marker
        // goes to the TransportBoat_Next object; if every city is locked, it goes to
        // TransportBoat_Prev. A zone with mixed states, or a boat object that is not found, leaves
        // the marker hidden.
        if (!enableLevelMarker) {
            GameObject boatNextGO = null;
            if (allCitiesUnlocked) {
                boatNextGO = GameManager.FindRecursively(zoneParent, "TransportBoat_Next");
            } else if (allCitiesLocked) {
                boatNextGO = GameManager.FindRecursively(zoneParent, "TransportBoat_Prev");
            }

            if (boatNextGO != null) {
                levelMarker.transform.position = boatNextGO.transform.position;
                // The world position is copied first and the offset is then added in local space,
                // so the lift follows the marker parent's scale and rotation.
                levelMarker.transform.localPosition += shipSwordOffset;
                enableLevelMarker = true;

                // disable the fire
                levelMarkerFire.SetActive(false);
            }
        } else {
            levelMarkerFire.SetActive(true);
        }

        levelMarker.SetActive(enableLevelMarker);
        // Centering happens only when the marker is shown; with a hidden marker the scroll stays
        // where __InitializeZone or the user left it.
        if (enableLevelMarker) {
            //Find current Level position and set scroll position to it
            CenterMapOnPosition(focalPosition, playUnlockEffect, false);
        }
    }

	/// <summary>
	/// Scrolls so that a world-space point sits at the vertical middle of the viewport, using
	/// GetVerticallyCenterNormalizedPosition. The work runs as a coroutine so the particle burst
	/// can wait for the tween.
	/// </summary>
	public void CenterMapOnPosition(Vector3 pPosition, bool pTween = true, bool pShowParticles = false)
	{
		StartCoroutine(__CenterMapOnPosition (pPosition, pTween, pShowParticles));
	}

	private IEnumerator __CenterMapOnPosition(Vector3 pPosition, bool pTween, bool pShowParticles)
	{
		float newNormalizedPosition = GetVerticallyCenterNormalizedPosition(scrollRect, pPosition);
		if (pTween)
		{
			const float mapTweenTime = 1;
			// Killing by id first means a new centering request replaces any scroll still in
			// progress instead of running alongside it.
			DOTween.Kill ("MetaMapAutoScroll");
			DOTween.To(() => scrollRect.verticalNormalizedPosition, x => scrollRect.verticalNormalizedPosition = x, newNormalizedPosition, mapTweenTime).SetId("MetaMapAutoScroll");
			if (pShowParticles)
			{
				// The burst is placed only after the one-second tween, once the target has reached
				// its centered screen position.
				yield return new WaitForSeconds (mapTweenTime);
				// worldPos holds the target's screen point under the UI camera; the image-effect
				// camera turns it back into a world point on the image-effect layer, so the
				// particle lines up with the UI element on screen.
				Vector3 worldPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(pPosition);
				Vector3 screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
				BaseParticleEffect particleEffect = Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionWhite", 
					screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), mapTweenTime);
			}
		}
		else
		{
			// Without a tween the scroll jumps at once, and the burst gets a duration of 0.
			scrollRect.verticalNormalizedPosition = newNormalizedPosition;
			if (pShowParticles)
			{
				Vector3 worldPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(pPosition);
				Vector3 screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
				Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionWhite", 
					screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), 0);
			}
		}
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Works like the Vector3 overload, but takes the target rect and uses the ScrollRect's
	/// CalculateVerticalNormalizedPosition; pTransform.position is read after the tween, so the
	/// burst uses the target's position at that moment.
	/// </summary>
	public void CenterMapOnPosition(RectTransform pTransform, bool pTween = true, bool pShowParticles = false)
	{
		StartCoroutine(__CenterMapOnPosition(pTransform, pTween, pShowParticles));
	}
	
	private IEnumerator __CenterMapOnPosition(RectTransform pTransform, bool pTween, bool pShowParticles)
	{
        float newNormalizedPosition = scrollRect.CalculateVerticalNormalizedPosition(pTransform);
        
		if (pTween)
		{
			const float mapTweenTime = 1;
			DOTween.Kill ("MetaMapAutoScroll");
			DOTween.To(() => scrollRect.verticalNormalizedPosition, x => scrollRect.verticalNormalizedPosition = x, newNormalizedPosition, mapTweenTime).SetId("MetaMapAutoScroll");
			if (pShowParticles)
			{
				yield return new WaitForSeconds (mapTweenTime);
				Vector3 worldPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(pTransform.position);
				Vector3 screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
				BaseParticleEffect particleEffect = Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionWhite", 
					screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), mapTweenTime);
			}
		}
		else
		{
			scrollRect.verticalNormalizedPosition = newNormalizedPosition;
			if (pShowParticles)
			{
				Vector3 worldPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(pTransform.position);
				Vector3 screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
				Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionWhite", 
					screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), 0);
			}
		}
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Prepares the map each time it is shown: it resets the nav menu, blocks input during a level
	/// transition, turns renderers back on, loads the zone on the first show or refreshes cities
	/// afterwards, and refreshes lock states and counters.
	/// </summary>
	public override IEnumerator ScreenWillAppear()
    {
        //reset the nave menu's visible state
        universalNavAnimator.Play("Hide", -1, 1f);
        // Matches the Hide state above, which is played at normalized time 1 so it snaps to its
        // end without animating.
        isShowingNavMenu = false;

        yield return StartCoroutine(base.ScreenWillAppear());

        // block input during level transition
        if (Singleton<GameManager>.Instance.isLoadingNextLevel)
            enableDisableInput(false);
        
        if(Singleton<TutorialManager>.Instance.CanStartHealingToolTip())
            Singleton<TutorialManager>.Instance.StartTutorial(TutorialType.HealingMetaMapToolTip);

        //Enable renderers
        for(int i = 0; i < disabledMeshRenderers.Length ; i++){
            // Undoes the deactivation done in Initialize.
            disabledMeshRenderers[i].gameObject.SetActive(true);
        }

        Canvas mainCanvas = GetComponent<Canvas>();
        // Particle renderers under the level marker are sorted one above the panel canvas so they
        // draw over the map UI.
        ParticleSystem[] particleSystems = levelMarker.GetComponentsInChildren<ParticleSystem>();
        
        for(int i = 0; i < particleSystems.Length ; i++){
            particleSystems[i].GetComponent<Renderer>().sortingOrder = mainCanvas.sortingOrder + 1;
        }

        // On the first appearance, pick the zone of the player's current level, then step back one
        // zone at a time while the candidate is absent from the list or locked, never going below
        // zone 1. Example: a level in zone 3, with zone 3 locked and zone 2 open, loads zone 2; if
        // no level record matches, zone 1 is used.
        if (!_isZoneLoaded) {
            int zoneToLoad = 1;
            LevelDetails curLevelDetails = Singleton<DataManager>.Instance._levelDetailsList.Find(x => x.levelID == Singleton<GameManager>.Instance.playerData.PlayerLevel);
            if (curLevelDetails != null) {
                zoneToLoad = curLevelDetails.zoneID;
            }
            
            ZoneDetails curZoneDetails = Singleton<DataManager>.Instance._zoneDetailsList.Find(x => x.zoneID == zoneToLoad);
            while (zoneToLoad > 1 && (curZoneDetails == null || curZoneDetails.IsLocked)) {
                zoneToLoad--;
                curZoneDetails = Singleton<DataManager>.Instance._zoneDetailsList.Find(x => x.zoneID == zoneToLoad);
            }

            yield return StartCoroutine (__InitializeZone (zoneToLoad));
            // Awaited after the zone load because the city pass reads the cityContainers list that
            // __InitializeZone fills.
            yield return StartCoroutine(__InitializeCities());
        } else {
            // Later appearances keep the loaded zone and rerun the city pass with unlock effects
            // after a one-second delay; it is not awaited, so the checks below run before it
            // finishes.
            StartCoroutine(__InitializeCities(true, 1f));
        }

        if (!Singleton<TutorialManager>.Instance.IsTutorialActive())
        {
            // The castle check goes first because UnlockCastleBuilder also enables the battle
            // button; PvPBattleLockCheck then sets the battle button's final state.
            CastleBuilderLockCheck();
            PvPBattleLockCheck();
        }

        // The casino state is refreshed even while a tutorial is active.
        CasinoLockCheck();

        // Both labels are rebuilt on every appearance.
        starCountText.text = "" + Singleton<GameManager>.Instance.playerData.GetTotalStarCount();

        battleCostText.text = "" + Singleton<GameManager>.Instance.GetBattleCost();
    }

    public override IEnumerator ScreenDidAppear()
    {
        yield return StartCoroutine(base.ScreenDidAppear());
        zoomAnimator.Play("ZoomIn", -1, 0f);

        if (Singleton<TutorialManager>.Instance.IsTutorialActive())
        {
            // During a tutorial the map is pinned to the bottom, since 0 is the bottom for a
            // vertical normalized position, and scrolling stays off until OnTutorialEnded turns it
            // back on.
            scrollRect.verticalNormalizedPosition = 0;
            scrollRect.enabled = false;
        }
        else
        {
            scrollRect.enabled = true;
        }

        Singleton<GameManager>.Instance.CheckAndPromptUserForRating(5);
        Singleton<GameManager>.Instance.CheckAndPromptUserForRating(8);
    }

    public override IEnumerator ScreenWillDisappear()
    {
        zoomAnimator.Play("ZoomOut", -1, 0f);
        yield return StartCoroutine(base.ScreenWillDisappear());
        
        // Runs after the base transition has completed.
        Resources.UnloadUnusedAssets();
    }

    private void OnDestroy() {


        // Checked for null first, so destroying this panel after the event manager is gone does
        // not dereference a null instance.
        if (Singleton<GameEventManager> .Instance != null)
        {
            Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.TutorialEnded, OnTutorialEnded);
        }
        
    }

    /// <summary>
    /// Reverses the tutorial-time scroll lock from ScreenDidAppear and reruns the lock checks that
    /// ScreenWillAppear skips during tutorials, in the same castle-then-PvP order.
    /// </summary>
    public void OnTutorialEnded(GameEventData gameEventData)
    {
        //Enable scrollView
        scrollRect.enabled = true;

        //Set the HeaderView to show the party button
        HeaderView hView = GameManager.FindObjectTypeRecursively<HeaderView>(gameObject);
        if(hView != null)
            hView.Initialize(HeaderView.PartyButtonType.SingleButton,null);

        CastleBuilderLockCheck();
        PvPBattleLockCheck();
    }

    #region Button Actions
    public void BtnAction_OpenCastleBuilderLockPopup()
    {
        Singleton<MenuManager>.Instance.DisplayCastleBuilderLockWindow();
    }
    /// <summary>
    /// With the developer level editor active this opens level selection; otherwise it pops this
    /// screen off the menu stack, as BtnAction_PlayerCastleClick does.
    /// </summary>
    public void BtnAction_OpenCastleBuilder()
    {
        if (Singleton<GameManager>.Instance.IsDevLevelEditorActive)
        {
            Singleton<MenuManager>.Instance.DisplayLevelEditorLevelSelectWindow();
        }
        else //normal castle builder button
        {
            Singleton<MenuManager>.Instance.PopScreen();
        }
    }

    public void BtnAction_OpenQuestsWindow()
    {
        Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_AchievementsWindow");
        LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_QUESTS_BUTTON_TAPPED);
    }
    
    public void BtnAction_PlayerCastleClick()
    {
        Singleton<MenuManager>.Instance.PopScreen();
        LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_HOME_CASTLE_TAPPED);
    }

    public void BtnAction_OpenWorldMap()
    {
        Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_WorldMapWindow");
        LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_BLIMP_TAPPED);
    }

    public void BtnAction_OpenOptions()
    {
        Singleton<MenuManager>.Instance.DisplayOptionsWindow();
    }

    public void BtnAction_OpenHeroMenu()
    {
        // Taps made while a screen swipe is running are ignored, so no second push starts
        // mid-transition.
        if (Singleton<MenuManager>.Instance.screenSwipper.IsInProgress)
        {
            return;
        }
        Singleton<MenuManager>.Instance.PushToScreenWithScreenName("Panel_HeroInterface", true);
    }

    /// <summary>
    /// isShowingNavMenu records which animation played last; ScreenWillAppear resets both to
    /// hidden.
    /// </summary>
    public void BtnAction_ToggleNavMenu()
    {
        if (isShowingNavMenu)
        {
            universalNavAnimator.Play("Hide");
        }
        else
        {
            universalNavAnimator.Play("Show");
        }

        isShowingNavMenu = !isShowingNavMenu;
    }
    
    /// <summary>
    /// Acts as a toggle: if the chat screen is already on top it is popped, otherwise it is
    /// presented modally.
    /// </summary>
    public void BtnAction_OpenChatWindow()
    {
        if (Singleton<MenuManager>.Instance.TopMostScreen is ChatClientInterface)
        {
            Singleton<MenuManager>.Instance.PopScreen();
        }
        else
        {
            Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_ChatWindow");
        }
    }
    #endregion



    /// <summary>
    /// Returns false without acting for the current zone or an unknown ID, and shows the zone info
    /// popup for a locked zone. It returns true as soon as the swap coroutine starts, before the
    /// new zone exists.
    /// </summary>
    public bool ChangeZones(int zoneID) {
        if (zoneID == currentZone.zoneID) {
            return false;
        }

        ZoneDetails zoneDetails = Singleton<DataManager>.Instance._zoneDetailsList.Find(x => x.zoneID == zoneID);
        if (zoneDetails == null) {
            return false;
        }

        if (zoneDetails.IsLocked) {
            Singleton<MenuManager>.Instance.DisplayZoneInfoPopup(zoneDetails);
            return false;
        }

        StartCoroutine(__ChangeZones(zoneID));

        return true;
    }

    private IEnumerator __ChangeZones(int zoneNumber) {
        zoomAnimator.Play("ZoomOut", -1, 0f);
        // The swipper covers the screen before the old zone is destroyed, and the open sequence
        // runs only after the new zone and its cities are set up.
        yield return Singleton<MenuManager>.Instance.screenSwipper.PlayCloseSequence();

        Destroy(currentZone.gameObject);
        // Destroy takes effect at the end of the frame, so waiting one frame removes the old
        // zone's cities before __InitializeZone collects MetaMap2dCity components again.
        yield return null;

        yield return StartCoroutine (__InitializeZone (zoneNumber));

        yield return StartCoroutine(__InitializeCities());

        zoomAnimator.Play("ZoomIn", -1, 0f);
        
        // The casino island is looked up among the children, so its state is applied again once
        // the new zone is in the hierarchy.
        CasinoLockCheck();

        yield return Singleton<MenuManager> .Instance.screenSwipper.PlayOpenSequence();

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Loads MapZone_N from the mapzones/ bundle path, polling each frame until the callback
    /// delivers the prefab or reports an error. It then parents the zone under zoneParent, sizes
    /// the scroll content to it and rebuilds cityContainers. Any existing zone is destroyed first.
    /// On failure it logs, clears _isZoneLoading and exits with currentZone null and _isZoneLoaded
    /// unchanged.
    /// </summary>
    private IEnumerator __InitializeZone (int zoneNumber) {
        _isZoneLoading = true;

        if (currentZone != null) {
            MetaMap2dZone oldZone = currentZone;
			currentZone = null;
            Destroy(oldZone.gameObject);

        }

        string assetName       = "MapZone_" + zoneNumber;
        int assetVersion    = (int) Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion("MapZones",assetName);
		string assetPath    = @"mapzones/";
		LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_ZONE_BOAT_TAPPED, new Dictionary<string, string>() {
			{ "zone_index", zoneNumber.ToString() },
			{ "zone_name", assetName }
		});
		GameObject zonePrefab = null;

        // Bundle names are lowercase with no spaces, so MapZone_3 becomes mapzone_3; the analytics
        // event above still reports the original casing.
        assetName = assetName.Replace (" ", string.Empty).ToLower ();
        Debug.Log(assetPath + assetName);
        bool loadFailed = false;
        AssetBundleManager.Instance.GetAssetBundle(assetName, assetPath, assetVersion, (string error, GameObject loadedObject) =>
        {
            zonePrefab         = loadedObject;
            if (!string.IsNullOrEmpty(error))
                loadFailed     = true;
        });

        while (zonePrefab == null && !loadFailed) {
            yield return new WaitForEndOfFrame();
        }

        // Only a null prefab counts as failure; an object delivered together with an error is
        // still used.
        if (zonePrefab == null) {
            Debug.LogError("Failed to load " + assetPath + assetName);
            _isZoneLoading = false;
            yield break;
        }

        var currentZoneGO       = (GameObject) Instantiate(zonePrefab, Vector3.zero, Quaternion.identity);
        currentZoneGO.transform.parent          = zoneParent.transform;
        currentZoneGO.transform.localPosition   = Vector3.zero;
        currentZoneGO.transform.localScale      = Vector3.one;
        var rt = ((RectTransform)currentZoneGO.transform);
        // Zero offsets make the zone's rect match its anchors exactly inside zoneParent.
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        currentZone = currentZoneGO.GetComponent<MetaMap2dZone>();
        currentZone.zoneID = zoneNumber;
        currentZone.metaMap2dInterface = this;
        
        // For zones that hide the player castle, the airship sticks to the bottom instead.
        playerCastle.SetActive(currentZone.showPlayerCastle);
        airship.alwaysStickToBottom = !currentZone.showPlayerCastle;

        // The scroll content height comes from the zone, and the view resets to the bottom.
        scrollContentRectTransform.sizeDelta = new Vector2(scrollContentRectTransform.sizeDelta.x, currentZone.scrollHeight);
        scrollRect.verticalNormalizedPosition = 0;

        // Collected from the whole panel rather than just the zone, so a MetaMap2dCity outside
        // zoneParent is included too; by default GetComponentsInChildren skips inactive objects.
        cityContainers = new List<MetaMap2dCity>(GetComponentsInChildren<MetaMap2dCity>());
        yield return new WaitForEndOfFrame();

        _isZoneLoaded = true;
        _isZoneLoading = false;
    }

    #region Multiplayer

    /// <summary>
    /// Charges the battle cost up front and disables the battle button. Each path that ends without
    /// a battle refunds the cost: the shield popup closed without continuing, or no opponent found
    /// in DisplayNextPlayerForMultiplayer.
    /// </summary>
    public void BtnAction_StartPVPBattle()
    {
        if (!Singleton<GameManager>.Instance.playerData.IsCastleValidated)
        {
            AlertText.Show("Your castle must be activated.", 2);
            return;
        }
        
        if (!Singleton<GameManager>.Instance.SpendSoftCash(Singleton<GameManager>.Instance.GetBattleCost()))
        {
            return;
        }
		
		battleButton.interactable = false;
		
        // With shield time left, the player confirms in a popup first; starting a battle later
        // sets the shield end time to DateTime.MinValue in DisplayNextPlayerForMultiplayer.
        if (Singleton<GameManager>.Instance.playerData.ShieldTimeLeft.Ticks > 0)
        {
            ShieldWarningPopup shieldPopup = Singleton<MenuManager>.Instance.DisplayShieldWarningPopup();
            shieldPopup.Continued += () =>
            {
                Singleton<GameManager>.Instance.GetRandomPlayerForMultiplayer(this.DisplayNextPlayerForMultiplayer);
            };
            // Closed runs whether or not the player continued; the refund applies only when the
            // popup closed without continuing, while the button is re-enabled in both cases.
            shieldPopup.Closed += () =>
            {
                if (!shieldPopup.WasContinued)
                    Singleton<GameManager>.Instance.AwardSoftCash(Singleton<GameManager>.Instance.GetBattleCost());
                battleButton.interactable = true;
            };
        }
        else
        {
            Singleton<GameManager>.Instance.GetRandomPlayerForMultiplayer(this.DisplayNextPlayerForMultiplayer);
        }
    }

    #endregion

    #region Casino

    public void BtnAction_GemStore()
    {
        Singleton<MenuManager>.Instance.DisplayCurrencyShopWindow(ResourceType.Gem);
    }

    #endregion

    #region Next Level

    /// <summary>
    /// When the next level is the first of its zone, the map switches to that zone if it is
    /// unlocked and then shows the start window, or shows the zone info popup if the zone is
    /// locked. Any other level opens the start window directly, and an unknown zone shows nothing.
    /// In every case input is re-enabled and isLoadingNextLevel is cleared, undoing the blocking
    /// applied in Initialize and ScreenWillAppear.
    /// </summary>
    public void DisplayNextPVELevel(int pNextLevelID)
    {
        LevelDetails nextLevel = Singleton<GameManager> .Instance.GetLevelDetails(pNextLevelID);

        ZoneDetails zoneDetails = Singleton<DataManager> .Instance._zoneDetailsList.Find(el => el.zoneID == nextLevel.zoneID);
        if (zoneDetails != null)
        {
            if (zoneDetails.FirstLevelID == nextLevel.levelID)
            {
                if (!zoneDetails.IsLocked)
                {
                    // ChangeZones only starts the swap, so the start window opens while the zone
                    // transition is still running.
                    ChangeZones(zoneDetails.zoneID);
                    Singleton<MenuManager>.Instance.DisplayLevelStartWindow(nextLevel);
                    Singleton<GameManager>.Instance.gameRoundData.curLevelDetails = nextLevel;
                }
                else
                {
                    Singleton<MenuManager>.Instance.DisplayZoneInfoPopup(zoneDetails);
                }
            }
            else
            {
                Singleton<MenuManager>.Instance.DisplayLevelStartWindow(nextLevel);
                Singleton<GameManager>.Instance.gameRoundData.curLevelDetails = nextLevel;
            }
        }
        enableDisableInput(true);
        Singleton<GameManager>.Instance.isLoadingNextLevel = false;
    }

    /// <summary>
    /// Callback for GetRandomPlayerForMultiplayer. A null result refunds the battle cost and
    /// re-enables the button; otherwise the shield end time is set to DateTime.MinValue and the
    /// battle start interface opens, told whether more than one opponent was matched.
    /// </summary>
    void DisplayNextPlayerForMultiplayer(PlayerData pPlayerData)
    {
        if (pPlayerData == null)
        {
            AlertText.Show("There are no warriors around to battle you, Brave one.", 2);
            Singleton<GameManager>.Instance.AwardSoftCash(Singleton<GameManager>.Instance.GetBattleCost());
			battleButton.interactable = true;
        }
        else
        {
            Singleton<GameManager>.Instance.playerData._shieldEndTime = DateTime.MinValue;
            Singleton<MenuManager>.Instance.DisplayBattleStartInterface(pPlayerData, null, Singleton<DataManager>.Instance.numMatchedOpponents > 1);
        }
    }

    #endregion

    #region Utility Functions
    //Find where to set content to so object is in middle
    public float GetVerticallyCenterNormalizedPosition(ScrollRect scrollRect, Vector3 targetWorldPosition)
    {
    	float contentHeight		= scrollRect.content.transform.GetComponent<RectTransform>().sizeDelta.y;
    	float scrollRectHeight	= scrollRect.transform.GetComponent<RectTransform>().rect.height;
    	float itemPosition		= scrollRect.content.transform.InverseTransformPoint(targetWorldPosition).y;
    	// Maps the item's y in content space to the scrollable range. Example: content 3000 high,
    	// viewport 1000 and item at y 1500 give (1500 - 500) / 2000 = 0.5; an item at y 200 gives
    	// -0.15, which the next line clamps to 0.
    	float nPosition			= (itemPosition - scrollRectHeight / 2) / (contentHeight - scrollRectHeight);
        return Mathf.Clamp01(nPosition);
	}
    #endregion

    /// <summary>
    /// Searches the panel's children for the casino island and does nothing when there is none;
    /// otherwise the casino unlocks at or above GameManager.CASINO_UNLOCK_LEVEL and locks below it.
    /// </summary>
    public void CasinoLockCheck() {
		MetaMap2dBonusSpinIsland casinoIsland = GetComponentInChildren<MetaMap2dBonusSpinIsland> ();

		if (casinoIsland != null) {
			if(Singleton<GameManager>.Instance.playerData.PlayerLevel >= GameManager.CASINO_UNLOCK_LEVEL){
				casinoIsland.UnlockCasino();
			}
			else{
				casinoIsland.LockCasino();
			}
		}
        
    }
	
	public void CastleBuilderLockCheck(){
        if (metaMap2dCastle != null)
        {
            // castleButton is replaced with the active castle's Button, or null when there is no
            // active castle; the lock and unlock methods then skip the castle button and handle
            // only the HUD one.
            castleButton = metaMap2dCastle.ActiveCastle != null ? metaMap2dCastle.ActiveCastle.GetComponent<Button>() : null;
        }

		if(Singleton<GameManager>.Instance.playerData.PlayerLevel >= GameManager.CASTLE_EDITOR_UNLOCK_LEVEL){
			UnlockCastleBuilder();
		}
		else{
			LockCastleBuilder();
		}
	}

    public void PvPBattleLockCheck()
    {
        // The battle stays locked until the MapEditor tutorial is completed, regardless of the
        // player's level.
        if (!Singleton<TutorialManager>.Instance.HasCompletedTutorial(TutorialType.MapEditor))
        {
            LockPvPBattle(true);
        }else{
            LockPvPBattle(false);
        }
    }

    /// <summary>
    /// The lock overlay on the map castle is shown only when there is a castle button to cover; the
    /// HUD lock is always shown. The battle button is not touched here.
    /// </summary>
    public void LockCastleBuilder(){
        if (castleButton != null)
        {
            castleBtnLock.gameObject.SetActive(true);
            castleButton.interactable = false;
            castleBtnLock.enabled = true;
            castleBtnLockText.text = "Unlocks At\nLevel " + GameManager.CASTLE_EDITOR_UNLOCK_LEVEL;
        }
        else
        {
            castleBtnLock.enabled = false;
            castleBtnLock.gameObject.SetActive(false);
        }
        hudCastleBtnLock.gameObject.SetActive(true);
        hudCastleButton.interactable = false;
        hudCastleBtnLock.enabled = true;
        hudCastleBtnLockText.text = "Unlocks\nAt\nLevel " + GameManager.CASTLE_EDITOR_UNLOCK_LEVEL;
    }

    public void LockPvPBattle(bool pIsLocked){
        battleButton.interactable = !pIsLocked;
        battleBtnLock.gameObject.SetActive(pIsLocked);
        battleBtnLock.enabled = pIsLocked;
    }

    /// <summary>
    /// Besides the castle and HUD castle buttons, this also enables the battle button and hides its
    /// lock, so a later PvPBattleLockCheck decides the battle state.
    /// </summary>
    public void UnlockCastleBuilder(){
        if (castleButton != null)
        {
            castleButton.interactable = true;
            castleButton.enabled = true;
        }
        castleBtnLock.enabled = false;
        castleBtnLock.gameObject.SetActive(false);

        hudCastleButton.interactable = true;
        battleButton.interactable = true;
        hudCastleButton.enabled = true;
        battleButton.enabled = true;
        hudCastleBtnLock.enabled = false;
        battleBtnLock.enabled = false;
        hudCastleBtnLock.gameObject.SetActive(false);
        battleBtnLock.gameObject.SetActive(false);
    }

    /// <summary>
    /// Input is blocked by showing blockingGO on a canvas sorted three above this panel's
    /// canvasComponent; the sorting order is set on both calls, and enabling input only hides the
    /// overlay.
    /// </summary>
    public void enableDisableInput(bool isEnable){
        blockingGO.SetActive(!isEnable);
        blockingGO.GetComponent<Canvas>().sortingOrder = canvasComponent.sortingOrder + 3;
    }
}

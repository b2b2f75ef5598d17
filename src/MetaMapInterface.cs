/*
 * Runs the map screen shown between levels. Showing the panel starts a one-frame-deferred setup
 * that clears old characters, lifts the camera to maxZoom, loads the zone of the last city played
 * and fills the party mugshots. Update reads the pointer every frame: dragging pans the camera
 * through CamMovementUtils, releasing a drag hands off to inertia panning, and a plain tap
 * raycasts for a city or a zone-change object. Selecting a city tweens the camera onto it and
 * opens the level start window. Changing zone waits for the screen swiper's intro before unloading
 * heroes, and _curHeroes is filled by _SetHero and emptied by UnloadZone.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Holoville.HOTween;
using DG.Tweening;

public class MetaMapInterface : Panel {
    /// <summary>
    /// Duration in seconds of the DOTween move that CenterOnPosition starts. It is static, so every
    /// instance shares it.
    /// </summary>
    public static float CENTERIZE_TWEEN_TIME = 0.75f;
    public Camera metaMapCam;
    public Transform metaMapSpawnPoint;
    public UnityEngine.UI.Button btnBattleLog;
    public UnityEngine.UI.Image[] icoPartyMembers;
    public UnityEngine.UI.Text lblAchievementsToPassIn;
    public GameObject icoNotificationCircle;
    public List<MetaMapCity> cityContainers;
    /// <summary>
    /// minZoom and maxZoom are camera heights on the y axis. __Initialize sets y to maxZoom, and
    /// CenterOnPosition uses minZoom when asked to zoom onto a city.
    /// </summary>
    public float minZoom = 500;
    public float maxZoom = 1000;
    public ButtonGlitter cityGlitterParticles;
    public LayerMask uiLayers;

    GameObject _tutorialPanel;
    UITexture _tutorialArrowTexture;
    List<PlayerCharacter> _curHeroes = new List<PlayerCharacter>();
    BoxCollider _boundsCollider;
    GameObject _zoneEnvironObj;
    /// <summary>
    /// _isAutoPanning is true while a centering tween runs. _isTapDownOverGameObj records a press
    /// that began over UI, so its release is not treated as a map tap. _isAllHeroesLoaded is set
    /// once _curHeroes reaches _partyMemberCount.
    /// </summary>
    bool _isInited, _isLoadingZone, _isDragging, _isAutoPanning, _isTutorialShowing, _isAllHeroesLoaded, _isCityPopupShowing, _isTapDownOverGameObj;
    float _originAngle;
    int _partyMemberCount;

    public bool IsMetaMapLoaded {
        get { return _isInited; }
    }

    /// <summary>
    /// Stores the city's level details as the current round's level before opening the window, so
    /// the window and anything reading gameRoundData see the same details.
    /// </summary>
    public void ShowLevelStart(int pCityID) {
        Singleton<GameManager>.Instance.gameRoundData.curLevelDetails = Singleton<GameManager>.Instance.GetLevelDetails(pCityID);
        LevelDetails ld = Singleton<GameManager>.Instance.gameRoundData.curLevelDetails;

        Singleton<MenuManager>.Instance.DisplayLevelStartWindow(ld);
    }

    public void BtnAction_OpenAchievements(float[] pParams) {
        Singleton<MenuManager>.Instance.DisplayAchievementsWindow();
    }

    public void BtnAction_CloseInfoPopup(float[] pParams) {
    }

    public void BtnAction_PlayLevel(float[] pParams) {
        // The city id arrives as a float and the cast truncates it, for example 3.0 becomes 3.
        int cityID = (int)pParams[0];
        Singleton<GameManager>.Instance.gameRoundData.curLevelDetails = Singleton<GameManager>.Instance.GetLevelDetails(cityID);
        LevelDetails ld = Singleton<GameManager>.Instance.gameRoundData.curLevelDetails;

        Singleton<MenuManager>.Instance.DisplayLevelStartWindow(ld);
    }

    public void BtnAction_CharMenu() {
        // Ignored while a screen transition is running, so the hero menu cannot open mid-swipe.
        if(!Singleton<MenuManager>.Instance.screenSwipper.IsInProgress) {
            Singleton<MenuManager>.Instance.DisplayHeroMenu();
        }
    }

    public void BtnAction_GameTitle() {
        GameTitleInterface sw = GameObject.FindObjectOfType<GameTitleInterface>();
    }

    public void BtnAction_ChatToggle() {
    }

    public void BtnAction_MultiplayerMetaMap() {
    }

    public void BtnAction_Options() {
        Singleton<MenuManager>.Instance.DisplayOptionsWindow();
    }

    public void BtnAction_Quests() {
        Singleton<MenuManager>.Instance.DisplayAchievementsWindow();
    }

    public override void Show(bool pImmediate, int pLayer) {

        // Clears the swiper's outro permission. __ChangeZone is where it is set back to true after
        // a zone swap.
        Singleton<MenuManager>.Instance.screenSwipper.IsOutroAllowed = false;

        base.Show(pImmediate, pLayer);

        // Setup runs as a coroutine so its work happens after Show returns.
        StartCoroutine(__Initialize());

        Singleton<MenuManager>.Instance.UnloadHeroPreviewStage();

        Singleton<MenuManager>.Instance.curUIHUD.GetComponent<CharacterMainHUDInterface>().ShowResources(true);
    }


    IEnumerator __Initialize() {
        // Waits one frame before any scene work.
        yield return 0;

        // Destroys every BaseCharacter still in the scene, so characters from earlier screens do
        // not remain on the map.
        BaseCharacter[] oldCharacters = GameObject.FindObjectsOfType<BaseCharacter>();
        for(int i = 0; i < oldCharacters.Length; i++) {
            Destroy(oldCharacters[i].gameObject);
        }

        // Only the height changes, while x and z keep their current values.
        metaMapCam.transform.position = new Vector3(metaMapCam.transform.position.x, maxZoom, metaMapCam.transform.position.z);

        int zoneID = Singleton<GameManager>.Instance.GetLevelDetails(Singleton<GameManager>.Instance.playerData.LoadLastCityPlayed()).zoneID;
        LoadZone(zoneID, Singleton<GameManager>.Instance.playerData.LoadLastCityPlayed());

        // ids is indexed by icon slot, so it needs at least as many entries as icoPartyMembers. An
        // id of zero or less, or an id with no character data, shows the unknown mugshot.
        // Otherwise the sprite name is the internal name with spaces removed, for example "Fire
        // Mage" becomes "Mugshot_FireMage".
        int[] ids = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
        for(int i=0; i<icoPartyMembers.Length; i++) {
            if(ids[i] > 0) {
                CharacterData cData = Singleton<GameManager>.Instance.GetPlayerCharacterData(ids[i]);
                if(cData != null) {
                    icoPartyMembers[i].sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_" + cData.internalName.Replace(" ", string.Empty));
                } else {
                    icoPartyMembers[i].sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_Unknown");
                }
            } else {
                icoPartyMembers[i].sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_Unknown");
            }
        }

        if(!Singleton<GameManager>.Instance.playerData.IsMetaMapTutorialStepComplete) {
        } else {
            _isTutorialShowing = false;
        }

        Singleton<AdManager>.Instance.HideBanner();
        // Resetting this flag lets taps select cities again.
        _isCityPopupShowing = false;
    }

    public override void Hide(bool pImmediate) {
        // The zone environment is destroyed before the base hide. UnloadUnusedAssets runs
        // afterwards so that assets it referenced can be released.
        if (_zoneEnvironObj) Destroy(_zoneEnvironObj);

        base.Hide(pImmediate);
        Resources.UnloadUnusedAssets();
    }

    public void OnDisable() {
    }

    public void LoadZone(int pZoneID, int pCityID = -1) {
    }

    public void UnloadZone() {
        // Destroy is deferred to the end of the frame, so children stay in the hierarchy during
        // the loop and GetChild(i) still walks all of them.
        for(int i=0; i<_curHeroes.Count; i++) {
            Destroy(_curHeroes[i].gameObject);
        }
        _curHeroes.Clear();

        for(int i=0; i<metaMapSpawnPoint.transform.childCount; i++) {
            Destroy(metaMapSpawnPoint.transform.GetChild(i).gameObject);
        }

        Resources.UnloadUnusedAssets();
    }

    public void Update() {

        // Inertia runs before pinch zoom and before pointer handling, so a new press in the same
        // frame cancels inertia only from the next frame on.
        if(CamMovementUtils.IsInertiaPanning) {
            CamMovementUtils.DoInertiaPanning(metaMapCam, _boundsCollider);
        } 
        
        CamMovementUtils.PinchZoomProc(metaMapCam.gameObject, _boundsCollider);

        // Computed once and shared by the press, hold and release phases, so all three agree about
        // UI for this frame.
        bool isOverUI = InputUtils.IsPointerOverUIObject();

        if (Input.GetMouseButtonDown(0)) {
            // Remembers a press that began over UI so the matching release is not handled as a map
            // tap.
            if (isOverUI) _isTapDownOverGameObj = true;

            CamMovementUtils.MouseDownPosition = Input.mousePosition;
            CamMovementUtils.IsInertiaPanning = false;
        }

        if (Input.GetMouseButton(0)) {
            // A pan starts only after the pointer has moved past the drag threshold away from UI,
            // and starting one kills any centering tween.
            if (!CamMovementUtils.IsPanningCamera && CamMovementUtils.DidMouseMoveEnoughForDrag() && !isOverUI) {
                if (_isAutoPanning) {
                    metaMapCam.transform.DOKill();
                    _isAutoPanning = false;
                }

                RaycastHit hitInfo = new RaycastHit();
                
                Ray mouseRay = metaMapCam.ScreenPointToRay(Input.mousePosition);
                
                // Hits any layer within 400 units. The pan begins only on a hit, anchored at the
                // hit point.
                if (Physics.Raycast(mouseRay, out hitInfo,  400f)) {
                    GameObject hitObj = null;

                    if (hitInfo.collider.transform.parent != null) {
                        hitObj = hitInfo.collider.transform.parent.gameObject;
                    } else {
                        hitObj = hitInfo.collider.gameObject;
                    }

                    if (_isAutoPanning) {
                        metaMapCam.transform.DOKill();
                        _isAutoPanning = false;
                    }

                    CamMovementUtils.StartCameraPan(mouseRay, hitInfo.point);
                }
            } else if (CamMovementUtils.IsPanningCamera) {
                
                CamMovementUtils.DoCameraPanning(metaMapCam, _boundsCollider);
            }
        }

        if (Input.GetMouseButtonUp(0)) {
            if (!_isTapDownOverGameObj) {
                // A release with no pan and no UI under it counts as a tap, and the raycast
                // considers only the city and new-zone layers. A release that ends a pan switches
                // to inertia instead.
                if (!CamMovementUtils.IsPanningCamera && !isOverUI) {
                    RaycastHit hitInfo = new RaycastHit();
                    Ray mouseRay = metaMapCam.ScreenPointToRay(Input.mousePosition);
                    if(Physics.Raycast(mouseRay, out hitInfo, 400f, (1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP_CITY)) | (1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP_NEWZONE)))) {

                        // Checks run in a fixed order: city first, then zone change, then the
                        // multiplayer button. City and zone actions also require the matching
                        // layer and no city popup showing.
                        MetaMapCity cityClicked = hitInfo.collider.gameObject.GetComponent<MetaMapCity>();
                        ZoneChangeAsset zoneChange = null;
                        UIButtonMessageEx multiplayerButton = null;
                        if(cityClicked != null) {
                            if(hitInfo.collider.gameObject.layer == LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP_CITY) && !_isCityPopupShowing) {
                                SelectCity(cityClicked);
                            }
                        } else {
                            if((zoneChange = hitInfo.collider.GetComponent<ZoneChangeAsset>()) != null) {
                                if(hitInfo.collider.gameObject.layer == LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP_NEWZONE) && !_isCityPopupShowing) {
                                    ChangeZone(zoneChange.targetZoneID);
                                }

                            } else if((multiplayerButton = hitInfo.collider.GetComponent<UIButtonMessageEx>()) != null) {
                                BtnAction_MultiplayerMetaMap();
                            }
                        }
                    }
                } else if (CamMovementUtils.IsPanningCamera) {
                    CamMovementUtils.IsInertiaPanning = true;
                }
            }
            // Cleared on every release so the next press starts from a clean state.
            CamMovementUtils.IsPanningCamera = false;

            _isTapDownOverGameObj = false;
        }
    }

    void _SetHero(BaseCharacter pCharacter) {
        // Unity's overloaded equality makes this true once the panel has been destroyed, so a
        // late-arriving character is destroyed instead of being kept.
        if(this == null) {
            Destroy(pCharacter.gameObject);
            return;
        }

        HOTween.Kill(pCharacter.gameObject.transform);
        // Colliders are disabled so heroes cannot block the map raycasts used for taps and pans.
        Collider[] chars_c = pCharacter.gameObject.GetComponentsInChildren<Collider>();
        for (int i=0; i<chars_c.Length; i++) {
            chars_c[i].enabled = false;
        }

        UISprite[] chars_sp = pCharacter.gameObject.GetComponentsInChildren<UISprite>();
        for (int i=0; i<chars_sp.Length; i++) {
            chars_sp[i].enabled = false;
        }

        // Each hero is placed at its parent's origin with a fixed tilt and scale 2000, then left
        // inactive until a city shows it.
        pCharacter.transform.localPosition = Vector3.zero;
        pCharacter.transform.localEulerAngles = new Vector3(20,50,20);
        pCharacter.transform.localScale = (Vector3.one * 2000); //char scale
        pCharacter.gameObject.SetActive(false);

        // Applied recursively so every child is on the map layer.
        GameManager.SetLayerRecursively(pCharacter.gameObject, LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));

        _curHeroes.Add(pCharacter as PlayerCharacter);

        if(_curHeroes.Count == _partyMemberCount) {
            _isAllHeroesLoaded = true;
        }
    }

    public void ShowTutorialStep() {
        // The prefab comes from Resources and is parented under the UI spawn root. GameObject.Find
        // only finds the arrow while it is active in the scene.
        GameObject obj = Instantiate(Resources.Load("TutorialObjects/Tutorial_Part3_Step0")) as GameObject;
        obj.transform.parent = Singleton<MenuManager>.Instance.uiPanelSpawnRoot.transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        
        GameObject objCity = GameObject.Find("MetaMapTutorialArrow");
        UITexture cityTexture = objCity.GetComponent<UITexture>();
        cityTexture.enabled = true;
        
        _tutorialArrowTexture = cityTexture;
        _tutorialPanel = obj;
        _isTutorialShowing = true;
    }

    /// <summary>
    /// Relies on ShowTutorialStep having stored _tutorialArrowTexture first, and also records the
    /// tutorial as finished in player data.
    /// </summary>
    public void HideTutorialStep() {
        GameObject obj = _tutorialPanel;
        Destroy(obj);
        _tutorialPanel = null;
        _tutorialArrowTexture.enabled = false;
        Singleton<GameManager>.Instance.playerData.SetMetapMapTutorialAsFinished();

        _isTutorialShowing = false;
    }

    public void SelectCity(MetaMapCity pCity) {
        // Does nothing for a null city or while the swiper is mid-transition.
        if (pCity == null || Singleton<MenuManager>.Instance.screenSwipper.IsInProgress) {
            return;
        } else {
            Singleton<MenuManager>.Instance.BloopObject(pCity.gameObject, 1.15f);

            int cityID = pCity.cityID;
            CityStarLevel cityStarLevel = Singleton<GameManager>.Instance.playerData.GetCityStarLevel(cityID);

            int cityAttackLevel = pCity.MyCityData.isUnderAttack;
            bool isLocked = false;

            if(!cityStarLevel.unlocked) {
                isLocked = true;
            }

            // Both branches center and zoom onto the city. Only an unlocked city that differs from
            // the saved one is saved as the last city and has the heroes shown at it. The level
            // start window opens in either case.
            if(!isLocked) {
                CenterOnPosition(pCity.transform.position, true);
                int lastCityPlayed = Singleton<GameManager>.Instance.playerData.LoadLastCityPlayed();

                if(lastCityPlayed != cityID) {
                    Singleton<GameManager>.Instance.playerData.SaveLastCityPlayed(cityID);

                    // If the id is not found, GetMetaMapCity returns the first container instead.
                    MetaMapCity city = GetMetaMapCity(cityID);
                    city.ShowHeroes(_curHeroes);
                }

            } else {
                CenterOnPosition(pCity.transform.position, true);
            }

            ShowLevelStart(pCity.cityID);
        }
    }

    public void CenterOnPosition(Vector3 pPosition, bool pZoomOnCity = false) {
        Vector3 camOrigPos = metaMapCam.transform.position;
        if(pZoomOnCity) {
            camOrigPos.y = minZoom; 
        }

        Vector3 cityPos = pPosition;
        Vector3 camDir = -metaMapCam.transform.forward;
        Vector3 cityPosOnGround = Vector3.zero;
        // The ray from the camera (at minZoom height when zooming) meets the target's horizontal
        // plane after distance enter. Walking the same distance back from the target along
        // -forward gives a camera spot with the same angle and height centered on the target. For
        // example, looking 45° down from y=500 at a target at y=0 gives enter ≈ 707, and stepping
        // back 707 units puts the camera at y=500 above the target's offset.
        Plane p = new Plane(Vector3.up, pPosition);
        Ray ray = new Ray(camOrigPos, metaMapCam.transform.forward);
        float enter = 0.0f;
        p.Raycast(ray, out enter);
        ray = new Ray(cityPos, camDir);
        cityPosOnGround = ray.GetPoint(enter);

        // The completion callback clears _isAutoPanning. Update's DOKill does not complete the
        // tween, so on a drag the flag is cleared there instead.
        metaMapCam.transform.DOMove(cityPosOnGround, CENTERIZE_TWEEN_TIME).OnComplete(delegate() {
            _isAutoPanning = false;
        });
        _isAutoPanning = true;
    }

    public MetaMapCity GetMetaMapCity(int pLevelID) {
        MetaMapCity mmc = null;
        // Find returns the first container whose cityID matches.
        mmc = cityContainers.Find(delegate(MetaMapCity element) {
                return element.cityID == pLevelID;
            });

        if (mmc == null) {
            // Needs cityContainers to be non-empty.
            mmc = cityContainers[0];
        }

        return mmc;
    }

    public void ChangeZone(int pTargetZoneID) {
        StartCoroutine(__ChangeZone(pTargetZoneID));
    }


    IEnumerator __ChangeZone(int pTargetZoneID) {
        // Reports the map as not loaded and stops drag and auto-pan state while the swap runs.
        _isInited = false;
        _isDragging = false;
        _isAutoPanning = false;
        
        Singleton<MenuManager>.Instance.screenSwipper.IsOutroAllowed = false;
        Singleton<MenuManager>.Instance.screenSwipper.IntroSequence();
        // Saves the target zone's first level as the last city, which is the value __Initialize
        // reads to choose the zone.
        Singleton<GameManager>.Instance.playerData.SaveLastCityPlayed(Singleton<GameManager>.Instance.GetFirstLevelInZone(pTargetZoneID).levelID);

        // Unloading waits for the intro to finish, then there is a two-second pause before the
        // outro is allowed.
        while(!Singleton<MenuManager>.Instance.screenSwipper.IsIntroFinished) {
            yield return new WaitForEndOfFrame();
        }

        UnloadZone();
        yield return new WaitForSeconds(2f);

        Singleton<MenuManager>.Instance.screenSwipper.IsOutroAllowed = true;
        yield return new WaitForEndOfFrame();
    }
}

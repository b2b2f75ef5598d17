/*
 * Builds and runs the multiplayer meta map panel: showing or initializing it starts a coroutine
 * that removes leftover characters, clamps the camera and loads the zone of the last city played.
 * Loading the zone sends the opponent-matching request first, builds the zone environment under
 * metaMapSpawnPoint, and waits for the request before placing the castles. It then places the
 * player's castle and the opponents' castles at the city spawn points and pans the camera to the
 * player's castle. The screen swiper outro is blocked from Show until the cities exist, and
 * _isInited (IsMetaMapLoaded) turns true only after the request has finished. Selecting a city
 * opens its info window and pans and zooms the camera onto it.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Utilities;
using DG.Tweening;
using Holoville.HOTween;

public class MultiplayerMapInterface : Panel
{
    #region Properties

    /// <summary>
    /// Parent of the zone environment while it loads; UnloadZone destroys every child under it.
    /// </summary>
    public Transform metaMapSpawnPoint;
    public UnityEngine.UI.Button btnBattleLog;
    public UnityEngine.UI.Image[] icoPartyMembers;
    public LayerMask uiLayers;
    /// <summary>
    /// Camera height that CenterOnPosition uses when it zooms onto a city.
    /// </summary>
    public float minZoom = 500;
    public float maxZoom = 1000;
    /// <summary>
    /// Replaced in SpawnCities by the scene object named "CitiesSpawnPoints"; its position is the
    /// point that spawn slots are sorted by distance from.
    /// </summary>
    public Transform citiesSpawnPoint;
    /// <summary>
    /// Duration in seconds of the camera move tween in CenterOnPosition.
    /// </summary>
    public static float CENTERIZE_TWEEN_TIME = 0.75f;
    public UnityEngine.UI.Text lblAchievementsToPassIn;
    public GameObject icoNotificationCircle;

    GameObject _tutorialPanel;
    UITexture _tutorialArrowTexture;

    /// <summary>
    /// Filled by _SetHero and destroyed by UnloadZone.
    /// </summary>
    List<PlayerCharacter> _curHeroes;
    BoxCollider _boundsCollider;
    /// <summary>
    /// Zone prefab instance created in __LoadZone and destroyed in Hide.
    /// </summary>
    GameObject _zoneEnvironObj;
    /// <summary>
    /// Created by SpawnCities; the end of __LoadZone pans the camera to its position.
    /// </summary>
    GameObject _playerCastleObj;

    /// <summary>
    /// Set true in __LoadZone once the opponent request is done, just before SpawnCities.
    /// </summary>
    bool _isInited = false;
    bool _isLoadingZone = false;
    bool _isDragging = false;
    /// <summary>
    /// True while a CenterOnPosition tween runs, cleared by the tween's completion callback.
    /// </summary>
    bool _isAutoPanning = false;
    bool _isAllHeroesLoaded = false;
    bool _isCityPopupShowing = false;
    bool _isTapDownOverGameObj = false;

    float _originAngle;

    /// <summary>
    /// Target hero count; _SetHero marks all heroes loaded when _curHeroes reaches it.
    /// </summary>
    int _partyMemberCount;

    #endregion

    #region Properties - Accessors

    public bool IsMetaMapLoaded { get { return _isInited; } }

    #endregion

    #region Panel methods

    /// <summary>
    /// The coroutine runs only up to its first yield here, so the camera is switched to RTS mode
    /// before the rest of the setup runs on the next frame.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        StartCoroutine(__Initialize());

        CameraManager.Instance.SetGameCameraMode(GameCameraMode.RTS);
    }

    IEnumerator __Initialize()
    {
        // Waits one frame so the rest of the setup runs after the caller has finished.
        yield return 0;

        Camera cam = CameraManager.Instance.gameCamera;

        // - If we have any previous players loaded, destroy
        foreach (var thisPlayer in GameObject.FindObjectsOfType<BaseCharacter>())
            GameObject.Destroy(thisPlayer.gameObject);

        // The current position is passed both as the new and the old position, so the camera is
        // only clamped into _boundsCollider.
        cam.transform.position = CamMovementUtils.RestrictCameraToBounds(cam.transform.position, cam.transform.position, _boundsCollider, false);

        // The zone comes from the level details of the last city played, and that city ID also
        // goes to LoadZone.
        int zoneID = Singleton<GameManager>.Instance.GetLevelDetails(Singleton<GameManager>.Instance.playerData.LoadLastCityPlayed()).zoneID;

        LoadZone(zoneID, Singleton<GameManager>.Instance.playerData.LoadLastCityPlayed());

        Singleton<AdManager>.Instance.HideBanner();

        _isCityPopupShowing = false;
    }

    /// <summary>
    /// Does the same as BtnAction_PlayLevel but takes the city ID directly: it stores the level in
    /// the round data and opens the level start window for it.
    /// </summary>
    public void OnPlayLevelCallback(int pCityID)
    {
        Singleton<GameManager>.Instance.gameRoundData.curLevelDetails = Singleton<GameManager>.Instance.GetLevelDetails(pCityID);
        LevelDetails curLevel = Singleton<GameManager>.Instance.gameRoundData.curLevelDetails;

        Singleton<MenuManager>.Instance.DisplayLevelStartWindow(curLevel);
    }

    public void BtnAction_PlayLevel(float[] pParams)
    {
        // The city ID arrives as the first float parameter and is truncated to an int.
        int cityId = (int) pParams[0];
        Singleton<GameManager>.Instance.gameRoundData.curLevelDetails = Singleton<GameManager>.Instance.GetLevelDetails(cityId);
        LevelDetails curLevel = Singleton<GameManager>.Instance.gameRoundData.curLevelDetails;

        Singleton<MenuManager>.Instance.DisplayLevelStartWindow(curLevel);
    }

    public void BtnAction_CharMenu()
    {
        // Ignored while a screen swipe transition is in progress.
        if (!Singleton<MenuManager>.Instance.screenSwipper.IsInProgress) {
            Singleton<MenuManager>.Instance.DisplayHeroMenu(-1);
        }
    }

    public void BtnAction_Map()
    {
        if (!Singleton<MenuManager>.Instance.screenSwipper.IsInProgress) {
        }
    }

    public void BtnAction_Castle()
    {
        // With the dev level editor active, the castle button opens the editor's level select
        // window instead.
        if (Singleton<GameManager>.Instance.IsDevLevelEditorActive == true) {
            Singleton<MenuManager>.Instance.DisplayLevelEditorLevelSelectWindow();
        } else if (!Singleton<MenuManager>.Instance.screenSwipper.IsInProgress) {
        }
    }

    public void BtnAction_Leaderboard()
    {
        Singleton<MenuManager>.Instance.DisplayPVPBoardsWindow(PVPBoardsWindow.SelectedPanel.LeaderboardOverall);
    }

    public void BtnAction_Quests()
    {
        Singleton<MenuManager>.Instance.DisplayAchievementsWindow();
    }

    public override void Show(bool pImmediate, int pLayer = 0)
    {
        // Blocks the screen swiper outro until __LoadZone allows it again after the cities are
        // spawned.
        Singleton<MenuManager>.Instance.screenSwipper.IsOutroAllowed = false;

        base.Show(pImmediate, pLayer);

        // Reruns the full setup, including the zone load, each time the panel is shown.
        StartCoroutine(__Initialize());

        Singleton<MenuManager>.Instance.UnloadHeroPreviewStage();

        Singleton<MenuManager>.Instance.curUIHUD.GetComponent<CharacterMainHUDInterface>().ShowResources(true);
    }

    public override void Hide(bool pImmediate)
    {
        // Destroys the environment object, so the next Show rebuilds it from scratch.
        if (_zoneEnvironObj)
            GameObject.Destroy(_zoneEnvironObj);

        base.Hide(pImmediate);
    }

    #endregion

    #region Methods - Zone Building

    public void LoadZone(int pZoneID, int pCityID = -1)
    {
        StartCoroutine(__LoadZone(pZoneID, pCityID));
    }

    /// <summary>
    /// The opponent request is sent first and only awaited after the zone is built, so the network
    /// wait overlaps the asset load.
    /// </summary>
    IEnumerator __LoadZone(int pZoneID, int pCityID)
    {
        var battleLog = Singleton<GameManager>.Instance.AllBattleLogs.ToArray();
        var intAttackerIDList = new List<int>();

        // Collects each attacker ID once; logs with attackers 5, 7, 5 give [5, 7] and a count of
        // 2.
        for (int i = 0; i < battleLog.Length; i++)
        {
            if(!intAttackerIDList.Contains (battleLog[i].attackerID))
                intAttackerIDList.Add (battleLog[i].attackerID);
        }

        // The IDs are joined with the request's array delimiter, or sent as an empty string when
        // there are no battle logs.
        string strAttackerIDList = intAttackerIDList.Count > 0 ? GameManager.ImplodeArray(intAttackerIDList.ToArray(), PHPConnectManager.ARRAY_VALUE_DELIMITER)
                                                               : string.Empty;

        PHPRequest request = PHPConnectManager.Instance.SendRequest_GetMatchingOpponentData(Singleton<GameManager>.Instance.playerData, strAttackerIDList, intAttackerIDList.Count);

        // - Build the name of this zone's environment object
        string baseRemoteURL = NetworkUpdateManager.AssetBundlesURI;
        string assetName     = "Zone_Multiplayer";
        int assetVersion     = Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(assetName);
        string assetPath     = "ZoneEnvironment/"; // DEBUG : placeholder for testing

        AssetBundleLoader zoneLoader = null;
        GameObject zonePrefab = null;

        bool loadFromResources = true;

        // With loadFromResources set to true, the prefab is loaded by name from Resources under
        // MetaMap/Zones.
        if (loadFromResources)
        {
            zonePrefab = Resources.Load("MetaMap/Zones/" + assetName) as GameObject;
        }
        else
        {
            assetPath = baseRemoteURL + "zone_environment/";
            zoneLoader = new AssetBundleLoader();
            StartCoroutine(zoneLoader.__DownloadAndCacheAsync<GameObject>(assetName, assetPath, assetVersion));

            // Polls once per frame until the downloaded bundle asset is ready.
            while (!zoneLoader.IsAssetObjectReady)
                yield return new WaitForEndOfFrame();

            zonePrefab = zoneLoader.asset as GameObject;
        }

        yield return new WaitForEndOfFrame();

        // - Load and build the environment
        _zoneEnvironObj = GameObject.Instantiate(zonePrefab, Vector3.zero, Quaternion.identity) as GameObject;
        // The environment is scaled to a tenth of the prefab's size.
        _zoneEnvironObj.transform.localScale = Vector3.one * 0.1f;

        // The world pose is kept while reparenting, and the local pose is reset to the spawn point
        // one frame later.
        _zoneEnvironObj.transform.SetParent(metaMapSpawnPoint, true);

        yield return new WaitForEndOfFrame();

        // - Re-align environment with our world origin
        _zoneEnvironObj.transform.localRotation = Quaternion.identity;
        _zoneEnvironObj.transform.localPosition = Vector3.zero;

        // zoneLoader is set only on the asset bundle path.
        if(zoneLoader != null)
            zoneLoader.UnloadAssets(false);

        //Retrieving Airship & Connecting to callBack
        var airship = GameObject.Find("AirShipContainer");
        // When the airship object has a UIButtonMessageEx, its button messages go to this panel.
        if(airship != null) {
            var airshipBtn = airship.GetComponent<UIButtonMessageEx>();
            if(airshipBtn != null) {
                airshipBtn.target = gameObject;
            }
        }

        // SpawnCities does not run until this request is no longer active.
        while (PHPConnectManager.Instance.IsRequestActive(request))
            yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();
        
        _isInited = true;

        SpawnCities();       
        // Allows the screen swiper outro again, which Show blocked.
        Singleton<MenuManager>.Instance.screenSwipper.IsOutroAllowed = true;

        yield return new WaitForEndOfFrame();

        // Detaches the environment to the scene root and keeps its world pose.
        _zoneEnvironObj.transform.SetParent(null, true);

        /*---------------------------------------------------------------------------
        After this point of the function no forceful yielding should wait.
        This helps the camera panning go smoothly without being interrupted in the
        process of loading the map.
        ---------------------------------------------------------------------------*/

        CenterOnPosition(_playerCastleObj.transform.position);
    }

    public void UnloadZone()
    {
        for (int i = 0; i < _curHeroes.Count; i++)
            GameObject.Destroy(_curHeroes[i].gameObject);

        // Unity defers Destroy to the end of the frame, so childCount stays the same during this
        // loop and every child is visited.
        for (int i = 0; i < metaMapSpawnPoint.transform.childCount; i++)
            GameObject.Destroy(metaMapSpawnPoint.transform.GetChild(i).gameObject);

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// If no "CitiesSpawnPoints" object exists in the scene, nothing is spawned and
    /// _playerCastleObj is not assigned.
    /// </summary>
    public void SpawnCities()
    {
        var citySpawnPointsHolder = GameObject.Find("CitiesSpawnPoints");

        if(citySpawnPointsHolder) {
            citiesSpawnPoint = citySpawnPointsHolder.transform;
            List<Transform> cities = new List<Transform>();

            foreach (var s in citiesSpawnPoint.GetComponentsInChildren<Transform>() ) {
                // Only transforms named exactly "CitySpawn" count as slots.
                if(s.name == "CitySpawn")
                    cities.Add(s);
            }

            // The nearest slot gets the player's castle, and the farther slots take the opponents
            // in list order.
            cities = cities.OrderBy(t => Vector3.Distance(citiesSpawnPoint.position, t.position)).ToList();

            // The castle level is the heart level, or 1 when it is zero or less; level 3 loads
            // "MultiplayerCity_03".
            int cityLevel = Singleton<GameManager>.Instance.playerData._castleHeartLevel > 0
                ? Singleton<GameManager>.Instance.playerData._castleHeartLevel
                : 1;

            _playerCastleObj = GameObject.Instantiate(Resources.Load("MetaMap/Cities/Multiplayer/MultiplayerCity_0" + cityLevel), Vector3.zero, Quaternion.identity) as GameObject;
            _playerCastleObj.transform.SetParent(cities[0], true);
            // Turned 180 degrees around z, pushed 0.66 along its own up axis, and scaled up by
            // 1.2, unlike the opponent castles.
            _playerCastleObj.transform.localEulerAngles = new Vector3(0, 0, 180);
            _playerCastleObj.transform.localPosition = _playerCastleObj.transform.up * -0.66f;
            _playerCastleObj.transform.localScale *= 1.2f;
            _playerCastleObj.GetComponent<MultiplayerCity>().Initialize(Singleton<GameManager>.Instance.playerData);

            GameManager.SetLayerRecursively(_playerCastleObj, LayerMask.NameToLayer("MetaMapCity"));

            GameObject opponentCastleObj = null;

            // Opponent i goes to slot i+1, so with 5 slots only the first 4 opponents are placed;
            // indexes past the opponent list and null entries are skipped.
            for (int i = 0; i < cities.Count - 1; i++)
            {
                if( i >= Singleton<GameManager>.Instance.OtherPlayerData.Count )
                    continue;

                if( Singleton<GameManager>.Instance.OtherPlayerData[i] == null)
                    continue;

                if(cities[i+1] == null)
                    continue;

                cityLevel = Singleton<GameManager>.Instance.OtherPlayerData[i].CastleHeartLevel > 0
                            ? Singleton<GameManager>.Instance.OtherPlayerData[i].CastleHeartLevel
                            : 1;

                opponentCastleObj = GameObject.Instantiate(Resources.Load("MetaMap/Cities/Multiplayer/MultiplayerCity_0" + cityLevel), Vector3.zero, Quaternion.identity) as GameObject;
                opponentCastleObj.transform.SetParent(cities[i+1], true);
                opponentCastleObj.transform.localEulerAngles = new Vector3(0, 0, 180);
                opponentCastleObj.transform.localPosition = Vector3.zero;
                opponentCastleObj.GetComponent<MultiplayerCity>().Initialize(Singleton<GameManager>.Instance.OtherPlayerData[i]);

                GameManager.SetLayerRecursively(opponentCastleObj, LayerMask.NameToLayer("MetaMapCity"));
            }
        }
    }

    void _SetHero(BaseCharacter pCharacter)
    {
        // Unity's overloaded equality makes this true once the panel has been destroyed, and the
        // incoming character is then discarded.
        if (this == null) {
            Destroy(pCharacter.gameObject);
            return;
        }

        // Stops any HOTween tweens on the hero's transform before it is reposed.
        HOTween.Kill(pCharacter.gameObject.transform);

        // Hide all other hero graphics
        Collider[] colliders = pCharacter.gameObject.GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++)
            colliders[i].enabled = false;

        UISprite[] sprites = pCharacter.gameObject.GetComponentsInChildren<UISprite>();
        for (int i = 0; i < sprites.Length; i++)
            sprites[i].enabled = false;

        ParticleSystem[] particleSystems = pCharacter.gameObject.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particleSystems.Length; i++)
            particleSystems[i].gameObject.SetActive(false);

        pCharacter.transform.localPosition = Vector3.zero;
        pCharacter.transform.localEulerAngles = new Vector3(20, 50, 20);
        // Fixed pose for the map view: tilted, at the parent origin, and scaled by 2000.
        pCharacter.transform.localScale = Vector3.one * 2000;

        pCharacter.gameObject.SetActive(false);

        GameManager.SetLayerRecursively(pCharacter.gameObject, LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));

        _curHeroes.Add(pCharacter as PlayerCharacter);

        // Uses an exact equality check, so the flag is set when the count reaches
        // _partyMemberCount.
        if (_curHeroes.Count == _partyMemberCount) {
            _isAllHeroesLoaded = true;
        }
    }

    #endregion

    #region Methods - Camera Manipulation

    public void SelectCity(MultiplayerCity pCity)
    {
        // Ignored for a null city or while a screen swipe is in progress.
        if (pCity == null || Singleton<MenuManager>.Instance.screenSwipper.IsInProgress)
        {
            return;
        }

        Singleton<MenuManager>.Instance.BloopObject(pCity.gameObject, 1.15f);
        // Opens the city info window as a modal screen and initializes it with the city's owner
        // once it has loaded.
        Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_MultiplayerCityInfoWindow", (Panel loadedPanel) =>
        {
            MultiplayerCityInfoWindow cityInfoWindow = (MultiplayerCityInfoWindow)loadedPanel;
            cityInfoWindow.Initialize(pCity.thisCityOwner);
        });

        CenterOnPosition(pCity.transform.position, true);
    }

    public void CenterOnPosition(Vector3 pPosition, bool pZoomOnCity = false)
    {
        Camera cam = CameraManager.Instance.gameCamera;

        // I update this height based on my own camera offset
        Vector3 camAtHeight = cam.transform.position;
        // When zooming, the camera height is set to minZoom before the distance is measured.
        if(pZoomOnCity == true)
            camAtHeight.y = minZoom;

        Vector3 desiredCameraPos = pPosition;
        Vector3 camDir = -cam.transform.forward; // We need to pab against the cameras current direction
        Vector3 fixedCamPos = Vector3.zero;

        // Ray Cast an imaginary vector at our desiredCameraForward to the given height
        Plane heightPlane = new Plane(Vector3.up, pPosition);
        Ray ray = new Ray(camAtHeight, cam.transform.forward);
        float hitDistance = 0.0f;
        // Measures along the camera's forward ray how far the current (or zoomed) camera position
        // is from the horizontal plane through the target.
        heightPlane.Raycast(ray, out hitDistance);
        ray = new Ray(desiredCameraPos, camDir);
        // The camera is placed that same distance back along -forward from the target, so the
        // target sits in the view center at the old height; at a 45 degree pitch and 500 units
        // above the plane, the distance is about 707 and the new position is 500 units above the
        // target.
        fixedCamPos = ray.GetPoint(hitDistance);

        // we tween camera to that position and reset our auto pan state, kind of
        cam.transform.DOMove( fixedCamPos, CENTERIZE_TWEEN_TIME ).OnComplete( () =>
        {
            _isAutoPanning = false;
        } );

        // Set after the tween starts; the completion callback clears it CENTERIZE_TWEEN_TIME
        // seconds later.
        _isAutoPanning = true;
    }

    #endregion
}

/*
 * Runs the world screen, which shows either a battle zone or a map zone. Screen lifecycle
 * coroutines and the public LoadMapZone/LoadBattleZone calls all go through _LoadZone. _LoadZone
 * tears down the previous zone, records the current zone in shared fields and builds the new one.
 * For the battle zone, an opponent request and the environment prefab load together, and cities
 * are spawned once both are done. Every frame, Update refreshes the badge that counts achievements
 * ready to hand in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Holoville.HOTween;
using Random = UnityEngine.Random;

public class WorldControlInterface : Panel
{
    public enum WorldZones
    {
        Battle,
        Map
    }

    [Header("Control references")]
    public Button mapButton;
    public Button battleButton;
    public Text questNotificationText;
    public GameObject questNotificationIcon;
    public Transform zoneSpawnPoint;
    public ButtonGlitter cityGlitterParticles;

    #region Instance Variables

    private GameObject _zoneEnvironObj;
    private GameObject _playerCastleObj;
    
    /// <summary>
    /// The zone and map zone id are kept so that ScreenWillAppear can rebuild the same zone when
    /// the screen returns.
    /// </summary>
    private WorldZones __currentZone = WorldZones.Map;
    private int __currentMetaMapZoneId = 1;

    private List<PlayerCharacter> _curHeroes = new List<PlayerCharacter>();
    private int _partyMemberCount;
    private bool _isAllHeroesLoaded = false;

    [HideInInspector]
    public List<MetaMapCity> cityContainers;
    [HideInInspector]
    public Transform citiesSpawnPoint;

    #endregion
    
    #region Initialization & Setup
    
    public override void Initialize()
    {
        base.Initialize();

        // Any BaseCharacter still in the scene is destroyed so that no character survives into the
        // world screen.
        Camera mainCamera = Utilities.CameraManager.Instance.gameCamera;
        BaseCharacter[] excessCharacters = FindObjectsOfType<BaseCharacter>();
        for (int i = 0; i < excessCharacters.Length; i++)
        {
            Destroy(excessCharacters[i].gameObject);
        }
        
        AdManager.Instance.HideBanner();
    }

    public override IEnumerator ScreenWillAppear()
    {
        // The game camera is enabled and switched to RTS mode before the base appear logic and the
        // zone load run.
        Utilities.CameraManager.Instance.gameCamera.gameObject.SetActive(true);
        Utilities.CameraManager.Instance.cameraManagerInputBlocked = false;
        Utilities.CameraManager.Instance.SetGameCameraMode(Utilities.GameCameraMode.RTS);

        yield return StartCoroutine(base.ScreenWillAppear());

        // Only the map zone refreshes the saved last city, using the first level of the current
        // map zone; reloading the battle zone keeps the stored value.
        if (__currentZone == WorldZones.Map)
            GameManager.Instance.playerData.SaveLastCityPlayed(GameManager.Instance.GetFirstLevelInZone(__currentMetaMapZoneId).levelID);

        // This reload is not animated, so no swipe transition plays when the screen first appears.
        yield return StartCoroutine(_LoadZone(false, __currentZone, __currentMetaMapZoneId));
    }
    
    public override IEnumerator ScreenDidAppear()
    {
        yield return StartCoroutine(base.ScreenDidAppear());
        if (TutorialManager.Instance.lastGameLoss && GameManager.Instance.playerData.IsPartyEmpty)
        {
            TutorialManager.Instance.lastGameLoss = false;
        }
    }
    
    public override IEnumerator ScreenDidDisappear()
    {
        // The zone is torn down before the base disappear logic, so no zone objects stay alive
        // while the screen is hidden.
        UnloadZone();
        yield return StartCoroutine(base.ScreenDidDisappear());
    }

    public void LoadMapZone()
    {
        // The last city is saved before loading, because _LoadZone reads it back to pick the zone
        // and city.
        GameManager.Instance.playerData.SaveLastCityPlayed(GameManager.Instance.GetFirstLevelInZone(__currentMetaMapZoneId).levelID);
        StartCoroutine(_LoadZone(true, WorldZones.Map, __currentMetaMapZoneId));
    }
    
    public void LoadMapZone(int metaMapZoneId)
    {
        GameManager.Instance.playerData.SaveLastCityPlayed(GameManager.Instance.GetFirstLevelInZone(metaMapZoneId).levelID);
        StartCoroutine(_LoadZone(true, WorldZones.Map, metaMapZoneId));
    }

    public void LoadBattleZone()
    {
        StartCoroutine(_LoadZone(true, WorldZones.Battle));
    }
    
    /// <summary>
    /// Runs an optional close swipe, unloads the old zone, loads the requested zone, swaps which
    /// zone button is visible, then runs the open swipe. metaMapZoneId is only used for the Map
    /// case.
    /// </summary>
    private IEnumerator _LoadZone(bool animated, WorldZones zoneType, int metaMapZoneId = 1)
    {
        if (animated)
        {
            var screenSwiper = MenuManager.Instance.screenSwipper;
            screenSwiper.Initialize();
            yield return screenSwiper.PlayCloseSequence();
        }

        // Destroy is deferred to the end of the frame, so two frames pass before
        // UnloadUnusedAssets. That way the destroyed objects no longer hold their assets.
        UnloadZone();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();

        // The battle zone gets the zone id of the saved last city; the map zone only gets the city
        // id.
        int lastCityPlayedZoneId = GameManager.Instance.GetLevelDetails(GameManager.Instance.playerData.LoadLastCityPlayed()).zoneID;
        int lastCityPlayed = GameManager.Instance.playerData.LoadLastCityPlayed();

        __currentZone = zoneType;
        switch (zoneType)
        {
            case WorldZones.Battle:
                yield return StartCoroutine(_LoadBattleZone(lastCityPlayedZoneId, lastCityPlayed));
                break;
            case WorldZones.Map:
                __currentMetaMapZoneId = metaMapZoneId;
                yield return StartCoroutine(_LoadMapZone(metaMapZoneId, lastCityPlayed));
                break;
        }

        // The button for the zone now shown is hidden. In the Battle case, only the map button
        // stays visible.
        battleButton.gameObject.SetActive(zoneType != WorldZones.Battle);
        mapButton.gameObject.SetActive(zoneType != WorldZones.Map);

        if (animated)
        {
            var screenSwiper = MenuManager.Instance.screenSwipper;
            yield return screenSwiper.PlayOpenSequence();
        }
    }

    /// <summary>
    /// Builds the list of opponents from the battle log and sends the opponent request. While the
    /// request is in flight, it loads and places the zone environment. It waits for the request to
    /// finish, then spawns the cities and centres the camera on the player's castle.
    /// </summary>
    private IEnumerator _LoadBattleZone(int pZoneID, int pCityID)
    {
        // make a list of unique attacker IDs based off our battle log
        BattleLogEntry[] battleLog = GameManager.Instance.AllBattleLogs.ToArray();

        List<int> intAttackerIDList = new List<int>();
        // Duplicate attackers are dropped in log order. Attackers 7, 3, 7 give the list [7, 3] and
        // a count of 2.
        for (int i = 0; i < battleLog.Length; i++)
        {
            if (!intAttackerIDList.Contains(battleLog[i].attackerID))
                intAttackerIDList.Add(battleLog[i].attackerID);
        }

        // join the unique IDs into a delimited string
        string strAttackerIDList = intAttackerIDList.Count > 0 ? GameManager.ImplodeArray(intAttackerIDList.ToArray(), PHPConnectManager.ARRAY_VALUE_DELIMITER) : string.Empty;
        PHPRequest request = PHPConnectManager.Instance.SendRequest_GetMatchingOpponentData(GameManager.Instance.playerData, strAttackerIDList, intAttackerIDList.Count);

        string baseRemoteURL = NetworkUpdateManager.AssetBundlesURI;
        string assetName = "Zone_Multiplayer";
        int assetVersion = NetworkUpdateManager.Instance.GetAssetBundleVersion(assetName);
        string assetPath = "ZoneEnvironment/";

        AssetBundleLoader zoneLoader = null;
        GameObject zonePrefab = null;

        bool loadFromResources = true;
        // The prefab comes from Resources when the flag is set. Otherwise it is streamed from an
        // asset bundle at the remote URL, and the code polls each frame until the asset is ready.
        if (loadFromResources)
        {
            zonePrefab = Resources.Load("MetaMap/Zones/" + assetName) as GameObject;
        }
        else
        {
            assetPath = baseRemoteURL + "zone_environment/";

            zoneLoader = new AssetBundleLoader();
            StartCoroutine(zoneLoader.__LoadFromCacheAsync<GameObject>(assetName, assetPath, assetVersion));

            while (!zoneLoader.IsAssetObjectReady)
                yield return new WaitForEndOfFrame();

            zonePrefab = zoneLoader.asset as GameObject;
        }

        yield return new WaitForEndOfFrame();

        _zoneEnvironObj = Instantiate(zonePrefab, Vector3.zero, Quaternion.identity) as GameObject;
        // The environment is spawned at one tenth scale and attached with its world transform
        // kept. A frame later its local rotation and position are reset, so it sits exactly on the
        // spawn point.
        _zoneEnvironObj.transform.localScale = Vector3.one * 0.1f;
        _zoneEnvironObj.transform.SetParent(zoneSpawnPoint, true);

        yield return new WaitForEndOfFrame();

        _zoneEnvironObj.transform.localRotation = Quaternion.identity;
        _zoneEnvironObj.transform.localPosition = Vector3.zero;

        if (zoneLoader != null)
            zoneLoader.UnloadAssets(false);

        // City spawning waits until the opponent request is no longer active; SpawnCities then
        // reads OtherPlayerData.
        while (PHPConnectManager.Instance.IsRequestActive(request))
            yield return new WaitForEndOfFrame();
        
        yield return new WaitForEndOfFrame();

        SpawnCities();

        MenuManager.Instance.screenSwipper.IsOutroAllowed = true;

        yield return new WaitForEndOfFrame();

        // The environment is detached from the spawn point with its world pose kept. For that
        // reason UnloadZone destroys it through _zoneEnvironObj as well as destroying the spawn
        // point's children.
        _zoneEnvironObj.transform.SetParent(null, true);

        // If the environment has a ZoneBounds child, its BoxCollider is handed to the camera
        // manager as the zone bounds.
        GameObject boundsObj = GameManager.FindRecursively(_zoneEnvironObj, "ZoneBounds");
        if (boundsObj)
            Utilities.CameraManager.Instance.zoneBoundsCollider = boundsObj.GetComponent<BoxCollider>();

        // This relies on SpawnCities having set _playerCastleObj, which only happens when a
        // CitiesSpawnPoints object exists.
        Utilities.CameraManager.Instance.CenterOnPosition(_playerCastleObj.transform.position, true);
    }

    private IEnumerator _LoadMapZone(int pZoneID, int pCityID)
    {
        yield return new WaitForEndOfFrame();
    }

    public MetaMapCity GetMetaMapCity(int pLevelID)
    {
        MetaMapCity returnValue = null;

        // Matches a city's cityID against a level id. The result is null when no container
        // matches.
        returnValue = cityContainers.Find((MetaMapCity element) => { return element.cityID == pLevelID; });

        return returnValue;
    }
    #endregion

    // Chat Window
    public void OpenChatWindow()
    {
        // Acts as a toggle: if the chat screen is already on top it is popped, otherwise it is
        // presented as a modal.
        if (MenuManager.Instance.TopMostScreen is ChatClientInterface)
        {
            MenuManager.Instance.PopScreen(true);
        }
        else
        {
            MenuManager.Instance.PresentModalScreenWithScreenName("Panel_ChatWindow", null);
        }
    }

    #region Unloading Cities/Zone Enviromment

    /// <summary>
    /// Clears the zone state so that a new zone can be loaded: spawned children, the environment,
    /// the castle reference and the city list. Asset unloading is left to a coroutine that runs
    /// after the frame ends.
    /// </summary>
    public void UnloadZone()
    {
        // destroy everything under the spawn point
        for (int i = 0; i < zoneSpawnPoint.transform.childCount; i++)
            Destroy(zoneSpawnPoint.transform.GetChild(i).gameObject);
        
        GameObject temp = _zoneEnvironObj;
        Destroy(temp);
        _playerCastleObj = null;
        _zoneEnvironObj = null;
        
        // clear the city list
        if(cityContainers != null)
        {
            cityContainers.Clear();
        }

        StartCoroutine(__UnloadZone());
    }

    public IEnumerator __UnloadZone()
    {
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
    }
    #endregion

    #region Spawn Cities
    /// <summary>
    /// Places the player's castle and the opponents' castles on children named CitySpawn under the
    /// CitiesSpawnPoints object. Nothing is spawned if that object is missing.
    /// </summary>
    public void SpawnCities()
    {
        GameObject spawnPointsHolder = GameObject.Find("CitiesSpawnPoints");
        if (spawnPointsHolder)
        {
            // Collect the city spawn points
            citiesSpawnPoint = spawnPointsHolder.transform;
            List<Transform> spawnPoints = new List<Transform>();
            Transform[] spawnTransforms = citiesSpawnPoint.GetComponentsInChildren<Transform>();
            for (int i = 0; i < spawnTransforms.Length; i++)
            {
                if (spawnTransforms[i].name == "CitySpawn")
                    spawnPoints.Add(spawnTransforms[i]);
            }

            // Sort the spawn points by distance from the center
            spawnPoints = spawnPoints.OrderBy((t) => Vector3.Distance(citiesSpawnPoint.position, t.position)).ToList();

            // Spawn the player's castle, then the other players' castles
            int heartLevel = GameManager.Instance.playerData._castleHeartLevel > 0 ? GameManager.Instance.playerData._castleHeartLevel : 1;
            _playerCastleObj = Instantiate(Resources.Load("MetaMap/Cities/Multiplayer/MultiplayerCity_0" + heartLevel), Vector3.zero, Quaternion.identity) as GameObject;
            _playerCastleObj.transform.SetParent(spawnPoints[0], true);
            _playerCastleObj.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            // The player's castle is offset along its own up axis and scaled by 1.2, unlike
            // opponent castles, which sit at the point's origin.
            _playerCastleObj.transform.localPosition = _playerCastleObj.transform.up * -0.66f;
            _playerCastleObj.transform.localScale *= 1.2f;
            _playerCastleObj.GetComponent<MultiplayerCity>().Initialize(GameManager.Instance.playerData);
            GameManager.SetLayerRecursively(_playerCastleObj, LayerMask.NameToLayer("MetaMapCity"));

            GameObject go = null;
            // Opponent i uses spawn point i + 1. With 5 spawn points and 3 opponents, i runs from
            // 0 to 3, and i = 3 is skipped because there is no opponent at that index.
            for (int i = 0; i < spawnPoints.Count - 1; i++)
            {
                if (i >= GameManager.Instance.OtherPlayerData.Count)
                    continue;

                if (GameManager.Instance.OtherPlayerData[i] == null)
                    continue;

                if (spawnPoints[i + 1] == null)
                    continue;

                heartLevel = GameManager.Instance.OtherPlayerData[i].CastleHeartLevel > 0 ? GameManager.Instance.OtherPlayerData[i].CastleHeartLevel : 1;
                go = Instantiate(Resources.Load("MetaMap/Cities/Multiplayer/MultiplayerCity_0" + heartLevel), Vector3.zero, Quaternion.identity) as GameObject;
                go.transform.SetParent(spawnPoints[i + 1], true);
                go.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                go.transform.localPosition = Vector3.zero;
                go.GetComponent<MultiplayerCity>().Initialize(GameManager.Instance.OtherPlayerData[i]);
                GameManager.SetLayerRecursively(go, LayerMask.NameToLayer("MetaMapCity"));
            }
        }
    }
    #endregion
    
    /// <summary>
    /// Prepares a loaded character for the hero display: tweens stopped, colliders and UISprites
    /// disabled, fixed pose and scale, hidden, moved to the meta map layer. When the list size
    /// reaches _partyMemberCount, it marks all heroes as loaded.
    /// </summary>
    private void _SetHero(BaseCharacter pCharacter)
    {
        // Unity's overloaded equality treats a destroyed component as null. If this interface is
        // already destroyed, the incoming character is destroyed instead of being kept.
        if (this == null)
        {
            Destroy(pCharacter.gameObject);
            return;
        }

        HOTween.Kill(pCharacter.gameObject.transform);

        // Disable colliders.
        Collider[] colliders = pCharacter.gameObject.GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++)
            colliders[i].enabled = false;
        UISprite[] sprites = pCharacter.gameObject.GetComponentsInChildren<UISprite>();
        for (int i = 0; i < sprites.Length; i++)
            sprites[i].enabled = false;

        pCharacter.transform.localPosition = Vector3.zero;
        pCharacter.transform.localEulerAngles = new Vector3(20f, 50f, 20f);
        pCharacter.transform.localScale = Vector3.one * 2000f;
        pCharacter.gameObject.SetActive(false);

        GameManager.SetLayerRecursively(pCharacter.gameObject, LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));

        _curHeroes.Add(pCharacter as PlayerCharacter);

        if (_curHeroes.Count == _partyMemberCount)
        {
            _isAllHeroesLoaded = true;
        }
    }

    private void Update()
    {
        CalculateAchievementsReady();
    }

    /// <summary>
    /// Counts achievements whose required level is at or below the player's level and whose stored
    /// status, read by list index, is ReadyToPassIn. The badge is hidden when the count is 0.
    /// Counts over 99 are capped in the text, so 120 shows "99+" and 5 shows "5".
    /// </summary>
    public void CalculateAchievementsReady()
    {
        int readyAchievementCount = 0;
        for (int i = 0; i < GameManager.Instance.AchievementDataList.Count; i++)
        {
            int achievementID = GameManager.Instance.AchievementDataList[i].id;

            if ((GameManager.Instance.AchievementDataList[i].requiredLevel <= GameManager.Instance.playerData.PlayerLevel)
                 && (GameManager.Instance.playerData.LoadPlayerAchievementStatus(i) == AchievementStatus.ReadyToPassIn))
            {
                readyAchievementCount++;
            }
        }

        if (readyAchievementCount > 0)
        {
            questNotificationIcon.SetActive(true);
        
            if (readyAchievementCount > 99)
                questNotificationText.text = "99+";
            else
                questNotificationText.text = readyAchievementCount.ToString();
        }
        else
        {
            questNotificationText.text = string.Empty;
            questNotificationIcon.SetActive(false);
        }
    }
}

/*
 * Runs one battle round: it loads the stage background, fits boundary walls to the camera view,
 * pools enemies and resource drops, spawns the hero party, and runs a coroutine state machine that
 * goes from an opening countdown through timed enemy waves to a win or loss. Initialize starts
 * __Init, which ends by calling RestartGameRound; that coroutine spawns the heroes and waits for
 * them, then StartGameRound launches __GameRoundLoop. Tap or drag input selects heroes, moves them
 * or sets attack targets, and LateUpdate keeps the camera centred on the living heroes. Deaths
 * reported through EnemyDied and PlayerDied update the score, the pools and the saved party data,
 * and can end the round through EndGameRound, which fills the battle log in PVP and calls RoundWin
 * or RoundLose. Timed boosts run as coroutines started by name, so StopGameRound can halt them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GameRoundControl : MonoBehaviour
{
    public delegate void OnActionCallback( int pValue );
    public delegate void OnRoundOverCallback( LevelDetails pLevelDetails, bool pDidWin, bool pFlawlessVictory, BattleLogEntry pBattleLog );

    public CameraContainer gameWorldCamContainer;
    public Transform worldDecorSpawnAnchor;
    public Transform actorsParent;

    protected AssetBundleLoader _stageBKGAssetLoader;

    /// <summary>
    /// Boundary markers placed in __Init by casting rays from the screen edges onto the Walkable
    /// ground. Their positions limit where units spawn, drive IsObjectInsideGameBounds, and set the
    /// left-edge clamp applied to heroes before each wave.
    /// </summary>
    public GameObject leftWall;
    public GameObject rightWall;
    public GameObject topWall;
    public GameObject bottomWall;
    /// <summary>
    /// The two center walls sit just right of the point where the screen center meets the ground,
    /// 1.5 and 0.5 units over. Enemies spawn between enemyCenterWall and rightWall, and heroes
    /// without a spawn point are placed left of playerCenterWall.
    /// </summary>
    public GameObject enemyCenterWall;
    public GameObject playerCenterWall;
    public GameObject enemyNearWall;

    public GameObject trajectoryPointPanel;

    /// <summary>
    /// Drag feedback used only by DragToTargetInputProc: a two-point line from the selected hero to
    /// the pointer, with a marker at its end. Both are red over an enemy, green over another hero
    /// and gold over open ground.
    /// </summary>
    public LineRenderer dragLineRenderer;
    public UITexture dragTargetSprite;
    /// <summary>
    /// Markers that shrink at a tapped ground point. Both start from _moveSpriteDefaultScale, which
    /// __SpawnPlayers sets relative to the first hero's size.
    /// </summary>
    public UITexture moveTargetSprite;
    public UITexture groupMoveTargetSprite;

    public Transform groundPlane;

    /// <summary>
    /// __SpawnPlayers indexes this by party slot, not by spawn order. Slots past the end of the
    /// array get a random position instead. SetHeroSpawnPoints can replace the whole array.
    /// </summary>
    public Transform[] playerSpawnPoints;

    public SFXContainer sfxContainer;

    protected float DRAG_START_DELAY = 0.4f;
    protected Vector3 _moveSpriteDefaultScale = Vector3.one;

    /// <summary>
    /// Chance that a dying enemy leaves a resource drop, tested as Random.Range(0, 1) &lt;= rate.
    /// At 1 every death drops; at 0.25 about one in four does.
    /// </summary>
    public static float DRAGON_DROP_RATE = 1f;
    /// <summary>
    /// Uniform scale given to every spawned hero and enemy character. It is also reapplied to
    /// heroes that spawn on the enemy side in PVP.
    /// </summary>
    public static float HERO_SPAWN_SIZE = 0.006f;
    public static Vector3 PLAYER_START_ROTATION = new Vector3(0f, 125f, 0f);
    /// <summary>
    /// Seconds spent in the StartingMark state before actors are unpaused. It is measured with
    /// scaled deltaTime, so paused time does not count.
    /// </summary>
    public static float STARTING_MARK_TIME = 2;
    /// <summary>
    /// Distance from the tapped point at which each hero stands after a double-tap group move.
    /// </summary>
    public static float GROUPING_DISTANCE = 1;
    /// <summary>
    /// Clamp range for the x coordinate returned by GetCameraTargetPoint. Following never changes
    /// the camera's y or z.
    /// </summary>
    public static float CAMERA_MIN_X_POS = 2;
    public static float CAMERA_MAX_X_POS = 35;

    protected DateTime timeStarted;
    public TimeSpan timeSinceStart { get; protected set; }

    protected DateTime timeEnd;
    public TimeSpan timeLeft { get; protected set; }

    /// <summary>
    /// Drives the switch in __GameRoundLoop. It is Initializing during setup and restart,
    /// StartingMark during the opening countdown, RunningIdle while waves run, and RoundOver once
    /// StopGameRound is called.
    /// </summary>
    protected GameRoundState _gameRoundState;

    protected BattleLogEntry _battleLog;
    protected GameRoundHUD _gameRoundHUD;

    protected GameObject _curGameWorld;

    protected PlayerCharacter _selectedPlayerActor;
    /// <summary>
    /// _allPlayers holds every hero spawned this round, in arrival order. Dead heroes stay in it,
    /// because PlayerDied only deactivates their GameObject. The list is rebuilt on each restart.
    /// </summary>
    protected List<PlayerCharacter> _allPlayers;
    protected List<PlayerCharacter> _activePlayers;

    public virtual PlayerCharacter[] AllPlayers { get { return _allPlayers.ToArray(); } }

    /// <summary>
    /// Enemies currently in play. Each one is an entry taken from _enemyPool, so objects are reused
    /// rather than destroyed. EnemyDied removes an entry before deactivating it.
    /// </summary>
    protected List<Actor> _enemies;
    public virtual Actor[] Enemies { get { return _enemies.ToArray(); } }

    /// <summary>
    /// _enemyPrefabs holds one inactive template per character type, filled through SetEnemyPrefab.
    /// _enemyPool holds the instances cloned from those templates; an instance is reused whenever
    /// one with the right ID is inactive.
    /// </summary>
    protected List<Actor> _enemyPrefabs;
    protected List<Actor> _enemyPool;

    /// <summary>
    /// One pool per resource type. InitLootPools seeds each with five inactive drops, and
    /// SpawnItemDrop grows a pool when needed.
    /// </summary>
    protected List<ItemDrop> _goldItemDropPool;
    protected List<ItemDrop> _gemItemDropPool;
    protected List<ItemDrop> _woodItemDropPool;
    protected List<ItemDrop> _ironItemDropPool;
    protected List<ItemDrop> _elixirItemDropPool;

    protected LevelDetails _curLevelDetails;

    protected OnRoundOverCallback _onActionRoundOverCallback;
    protected OnActionCallback _onScoreUpdateCallback;

    protected Action _onRoundActionStartCallback;

    protected int _roundScore;

    protected int _currentLevel;
    /// <summary>
    /// Index of the next wave in _curLevelDetails.waves. Once it reaches waveTotal, __SpawnNextWave
    /// sets _isWavesComplete.
    /// </summary>
    protected int _curWaveIndex;

    protected int _startPlayerAmount;

    /// <summary>
    /// _tmrWaveCountdown counts down in RunningIdle and calls SpawnNextWave when it reaches zero.
    /// _tmrSpawnCountdown only cycles back to 15 seconds.
    /// </summary>
    protected float _tmrWaveCountdown;
    protected float _tmrSpawnCountdown;

    /// <summary>
    /// _startingPlayerIDs is a copy of the party slots taken before any hero can die; it restores
    /// the party on continue and is reported as the attacking characters. _charactersLoaded has one
    /// flag per nonzero slot, set in arrival order by SetPlayer.
    /// </summary>
    protected int[] _startingPlayerIDs;
    protected int[] _enemyIDsInLevel;
    protected bool[] _charactersLoaded;

    /// <summary>
    /// Set at the very end of __Init. __GameRoundLoop waits on it before handling any state.
    /// </summary>
    protected bool _isStageReady;
    protected bool _isGameLoopRunning;
    protected bool _isPaused;
    protected bool _isTimerPaused;
    protected bool _isPlayerWinning;
    protected bool _isPlayerSelected;
    /// <summary>
    /// Becomes true once the last wave has been spawned. After that, EnemyDied ends the round as
    /// won when the enemy list empties, instead of calling the next wave.
    /// </summary>
    protected bool _isWavesComplete;
    /// <summary>
    /// Handshake with SetPlayer: __SpawnPlayers waits for this flag after each spawn request and
    /// then clears it, so heroes load one at a time. _isEnemyPrefabsLoaded is raised by
    /// SetEnemyPrefab once a template exists for every level ID.
    /// </summary>
    protected bool _isCurPlayerLoaded;
    protected bool _isEnemyPrefabsLoaded;
    protected bool _isVibrateEnabled;
    protected bool _isTweening;

    protected bool _isAutoFireActive;
    protected bool _isShieldActive;
    protected bool _isRageActive;
    protected bool _isRainFireActive;
    /// <summary>
    /// Read by __SpawnNextWave. While true, enemies already on the field are not unpaused when a
    /// new wave arrives.
    /// </summary>
    public bool _isRallyActive;

    /// <summary>
    /// Remaining seconds of each timed boost. Each activation adds to its timer, so using a boost
    /// again extends one that is running. Each coroutine resets its timer to zero when it ends.
    /// </summary>
    protected float _tmrAutoFireLength;
    protected float _tmrShieldLength;
    protected float _tmrRageLength;
    protected float _tmrRainFireLength;
    protected float _tmrRallyLength;

    protected int _goldLoot;
    protected int _woodLoot;
    protected int _ironLoot;
    protected int _elixirLoot;

    protected bool _isDragToTargetActive;
    /// <summary>
    /// _isDraggingToTarget is true from a press on a hero until release. _curDragTarget is the
    /// actor under the pointer during the drag, or null over ground or over the dragged hero
    /// itself.
    /// </summary>
    protected bool _isDraggingToTarget;
    protected float _tmrDragStart;
    protected Actor _curDragTarget;

    /// <summary>
    /// True only when every flag in _charactersLoaded is set. Each flag is copied into the result
    /// and the loop stops at the first false, so {true, false} gives false and an empty array also
    /// gives false. Camera following and the restart sequence both wait on this.
    /// </summary>
    public virtual bool AllPlayersLoaded
    {
        get
        {
            bool toReturn = false;
            for ( int i = 0; i < _charactersLoaded.Length; ++i )
            {
                if ( !( toReturn = _charactersLoaded[i] ) )
                {
                    break;
                }
            }
            return toReturn;
        }
    }

    public int RoundScore { get { return _roundScore; } }

    public LevelDetails CurrentLevelDetails { get { return _curLevelDetails; } }

    public GameRoundState CurrentGameRoundState { get { return _gameRoundState; } }

    public bool IsPaused { get { return _isPaused; } }

    public int EnemyCount { get { return _enemies.Count; } }

    public int PlayerCount { get { return _allPlayers.Count; } }

    public bool IsGameLoopRunning { get { return _isGameLoopRunning; } }

    public bool IsStageReady { get { return _isStageReady; } }

    public int StartingPlayerCount { get { return _startPlayerAmount; } }

    public bool IsVibrateEnabled { get { return _isVibrateEnabled; } }

    public BattleLogEntry GameRoundBattleLog { get { return _battleLog; } }
    /// <summary>
    /// A battle log is supplied only for player-versus-player rounds. It also decides whether enemy
    /// character data comes from the player list or the monster list.
    /// </summary>
    public bool IsPVP { get { return _battleLog != null; } }

    public GameRoundHUD GameRoundHUD {  get { return _gameRoundHUD; } }

    public int GoldLoot { get { return _goldLoot; } }
    public int WoodLoot { get { return _woodLoot; } }
    public int IronLoot { get { return _ironLoot; } }
    public int ElixirLoot { get { return _elixirLoot; } }

    public PlayerCharacter CurrentSelectedCharacter { get { return _selectedPlayerActor; } }

    public bool _isAutoPlaying;
    public bool IsAutoPlaying
    {
        get { return _isAutoPlaying; }
        set { _isAutoPlaying = value; }
    }

    public void SetOnRoundStartCallback( Action pCallback )
    {
        _onRoundActionStartCallback = pCallback;
    }

    public void SetOnRoundOverCallback( OnRoundOverCallback pCallback )
    {
        _onActionRoundOverCallback = pCallback;
    }

    public void SetOnScoreUpdateCallback( OnActionCallback pCallback )
    {
        _onScoreUpdateCallback = pCallback;
    }

    // Use this for initialization
    public void Awake()
    {
        // Resets round state before Initialize runs. The lists are created here so that
        // EnemyCount, PlayerCount and the camera checks work before setup finishes.
        _isCurPlayerLoaded = false;
        _isPaused = false;
        _isPlayerWinning = true;
        _isGameLoopRunning = false;
        _isTweening = false;
        _isPlayerSelected = false;
        _selectedPlayerActor = null;

        _gameRoundState = GameRoundState.Initializing;

        _roundScore = 0;
        _isWavesComplete = false;
        _isStageReady = false;
        _tmrWaveCountdown = 0f;
        _tmrSpawnCountdown = 0f;
        _startPlayerAmount = 0;

        _goldLoot = 0;
        _woodLoot = 0;
        _ironLoot = 0;
        _elixirLoot = 0;

        _allPlayers = new List<PlayerCharacter>( 0 );
        _activePlayers = new List<PlayerCharacter>( 0 );
        _enemies = new List<Actor>( 0 );
        _enemyPrefabs = new List<Actor>( 0 );
    }

    /// <summary>
    /// Returns at once; setup runs in the __Init coroutine over several frames. IsStageReady
    /// reports when it has finished.
    /// </summary>
    public virtual void Initialize( LevelDetails pLevelDetails, BattleLogEntry pBattleLog, GameRoundHUD pGameRoundHUD, CastleLayout pCastleLayout, bool pValidationRound )
    {
        StartCoroutine( __Init( pLevelDetails, pBattleLog, pGameRoundHUD, pCastleLayout, pValidationRound ) );
    }

    public CastleLayout currentCastleLayout;

    /// <summary>
    /// The order of steps matters. The background must exist before the walls can be placed by
    /// raycasting onto its Walkable ground, and every enemy template must be loaded before the pool
    /// is filled and RestartGameRound spawns the party. The casts to Gameplay require this
    /// component to be a Gameplay at runtime.
    /// </summary>
    private IEnumerator __Init( LevelDetails pLevelDetails, BattleLogEntry pBattleLog, GameRoundHUD pGameRoundHUD, CastleLayout pCastleLayout, bool pValidationRound )
    {
        // The screen-swipe outro stays disabled until __RestartGameRound has loaded the heroes.
        Singleton<MenuManager>.Instance.screenSwipper.IsOutroAllowed = false;

        _gameRoundHUD = pGameRoundHUD;

        _curLevelDetails = pLevelDetails;

        _battleLog = pBattleLog;

        _isVibrateEnabled = Singleton<GameManager>.Instance.playerData.IsVibrateEnabled;

        currentCastleLayout = pCastleLayout;

        // Sets timeScale to 0. The waits in this coroutine use WaitForEndOfFrame, which still
        // advances while time is frozen; WaitForSeconds would not.
        PauseGameRound();

        // Counts filled party slots. IDs {12, 0, 7} give 2, so two load flags are created and
        // AllPlayersLoaded needs both of them.
        for ( int i = 0; i < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; ++i )
        {
            if ( Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i] > 0 )
            {
                _startPlayerAmount++;
            }
        }

        _charactersLoaded = new bool[_startPlayerAmount];

        //Level Background
        int levelID = 0;
        string assetName = string.Empty;
        string assetPath = string.Empty;
        string platform = "iOS";
        int assetVersion = 0;

        // The battlefield ID selects the background asset; for example, battlefield 4 loads
        // "WorldBkg_Stage4". Its bundle version is looked up by that name.
        levelID = pLevelDetails.battlefieldID;
        assetName = "WorldBkg_Stage" + levelID;

        assetVersion = Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion( assetName );
        assetPath = "stagebkgs/";

        GameObject bkgPrefab = null;
        _stageBKGAssetLoader = null;

        // Battlefields listed in GameManager.BINARY_INCLUDED_BATTLEFIELD_IDS load from Resources.
        // All others come from an asset bundle through AssetBundleManager.
        bool loadFromResources = GameManager.BINARY_INCLUDED_BATTLEFIELD_IDS.Contains( levelID ) || GameManager.BINARY_INCLUDED_BATTLEFIELD_IDS.Contains( levelID );

        if ( loadFromResources )
        {
            assetPath = Application.streamingAssetsPath + "/AssetBundles/" + platform + "/Battlefields/";
            bkgPrefab = Resources.Load( "Battlefields/" + assetName ) as GameObject;

            // Waits five frames after the Resources load before the background is instantiated.
            for ( int i = 0; i < 5; ++i )
            {
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            assetPath = "stagebkgs/";
            bool loadFailed = false;
            // The bundle callback can arrive on a later frame. It stores the loaded object, and it
            // flags failure on an error message or a null object. The loop below polls each frame
            // until one of those is set.
            AssetBundleManager.Instance.GetAssetBundle( assetName, assetPath, assetVersion, ( string error, GameObject loadedObject ) =>
            {
                //Note: at this point we already have our item's Game Object and can easily retrieve our componenets from within
                bkgPrefab = loadedObject;
                loadFailed = !string.IsNullOrEmpty( error ) || loadedObject == null;
            } );

            while ( bkgPrefab == null && !loadFailed )
            {
                yield return new WaitForEndOfFrame();
            }

            // On failure the coroutine ends here. IsStageReady then stays false and the round
            // never starts.
            if ( bkgPrefab == null )
            {
                Debug.LogError( "Stage background could not be loaded: " + assetName );
                yield break;
            }
        }

        _curGameWorld = GameObject.Instantiate( bkgPrefab ) as GameObject;

        // Moves the whole background hierarchy to the BkgDecor layer and gives it its own UIPanel.
        // Disabling the spawn anchor's UIAnchor stops that anchor from repositioning the world
        // afterwards.
        GameManager.SetLayerRecursively( _curGameWorld, LayerMask.NameToLayer( "BkgDecor" ) );
        _curGameWorld.AddComponent<UIPanel>();
        worldDecorSpawnAnchor.GetComponent<UIAnchor>().enabled = false;

        if ( _stageBKGAssetLoader != null )
        {
            _stageBKGAssetLoader.UnloadAssets( false );
        }

        // Clone makes an independent int array. PlayerDied can zero slots in PlayerPartyMembersID
        // without changing this snapshot.
        _startingPlayerIDs = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Clone() as int[];

        // Resetting local position, rotation and scale after parenting puts the background exactly
        // on the anchor.
        _curGameWorld.transform.parent = worldDecorSpawnAnchor;
        _curGameWorld.transform.localPosition = Vector3.zero;
        _curGameWorld.transform.localRotation = Quaternion.identity;
        _curGameWorld.transform.localScale = Vector3.one;

        // Screen sample points at the near clip plane: left and right edges at half height, top at
        // 75% of the height, bottom edge, and center. On a 1920x1080 screen the top point is (960,
        // 810).
        Vector3 screenLeft = new Vector3( 0, Screen.height / 2f, gameWorldCamContainer.gameWorldCam.nearClipPlane );
        Vector3 screenRight = new Vector3( Screen.width, Screen.height / 2f, gameWorldCamContainer.gameWorldCam.nearClipPlane );
        Vector3 screenTop = new Vector3( Screen.width / 2f, Screen.height * .75f, gameWorldCamContainer.gameWorldCam.nearClipPlane );
        Vector3 screenBottom = new Vector3( Screen.width / 2f, 0, gameWorldCamContainer.gameWorldCam.nearClipPlane );
        Vector3 screenCenter = new Vector3( Screen.width / 2f, Screen.height / 2f, gameWorldCamContainer.gameWorldCam.nearClipPlane );

        // Bitmask for a single layer, so the raycasts hit only ground. A layer index of 8 gives 1
        // << 8 = 256.
        int groundLayer = ( 1 << LayerMask.NameToLayer( "Walkable" ) );

        Ray ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( screenLeft );
        RaycastHit hit;
        // Each wall moves to where its screen ray meets the ground. If a ray misses, that wall
        // keeps its position in the scene.
        if ( Physics.Raycast( ray, out hit, Mathf.Infinity, groundLayer ) )
        {
            leftWall.transform.position = hit.point;
        }
        ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( screenRight );
        if ( Physics.Raycast( ray, out hit, Mathf.Infinity, groundLayer ) )
        {
            rightWall.transform.position = hit.point;
        }
        ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( screenTop );
        if ( Physics.Raycast( ray, out hit, Mathf.Infinity, groundLayer ) )
        {
            topWall.transform.position = hit.point;
        }
        ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( screenBottom );
        if ( Physics.Raycast( ray, out hit, Mathf.Infinity, groundLayer ) )
        {
            bottomWall.transform.position = hit.point + ( new Vector3( 0, 0, 0 ) );
        }
        ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( screenCenter );
        if ( Physics.Raycast( ray, out hit, Mathf.Infinity, groundLayer ) )
        {
            enemyCenterWall.transform.position = hit.point + Vector3.right * 1.5f;
        }
        ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( screenCenter );
        if ( Physics.Raycast( ray, out hit, Mathf.Infinity, groundLayer ) )
        {
            playerCenterWall.transform.position = hit.point + Vector3.right * 0.5f;
        }
        // Aligns the walls with the camera container's yaw. Top and bottom get an extra 90 degrees
        // so they lie across the side walls.
        leftWall.transform.localEulerAngles = new Vector3( leftWall.transform.localEulerAngles.x, gameWorldCamContainer.transform.localEulerAngles.y, leftWall.transform.localEulerAngles.z );
        rightWall.transform.localEulerAngles = new Vector3( rightWall.transform.localEulerAngles.x, gameWorldCamContainer.transform.localEulerAngles.y, rightWall.transform.localEulerAngles.z );
        topWall.transform.localEulerAngles = new Vector3( topWall.transform.localEulerAngles.x, gameWorldCamContainer.transform.localEulerAngles.y + 90, topWall.transform.localEulerAngles.z );
        bottomWall.transform.localEulerAngles = new Vector3( bottomWall.transform.localEulerAngles.x, gameWorldCamContainer.transform.localEulerAngles.y + 90, bottomWall.transform.localEulerAngles.z );
        enemyCenterWall.transform.localEulerAngles = new Vector3( enemyCenterWall.transform.localEulerAngles.x, gameWorldCamContainer.transform.localEulerAngles.y, enemyCenterWall.transform.localEulerAngles.z );
        playerCenterWall.transform.localEulerAngles = new Vector3( playerCenterWall.transform.localEulerAngles.x, gameWorldCamContainer.transform.localEulerAngles.y, playerCenterWall.transform.localEulerAngles.z );

        // As triggers, the walls no longer block movement physically. The bounds checks in this
        // class compare positions only.
        leftWall.GetComponent<Collider>().isTrigger = true;
        rightWall.GetComponent<Collider>().isTrigger = true;
        topWall.GetComponent<Collider>().isTrigger = true;
        bottomWall.GetComponent<Collider>().isTrigger = true;
        enemyCenterWall.GetComponent<Collider>().isTrigger = true;
        playerCenterWall.GetComponent<Collider>().isTrigger = true;

        InitLootPools();

        // In PVP the defender's heroes are looked up in the player character list and spawned
        // facing 180 degrees, under the defender's player. Otherwise monsters are spawned under
        // the local player. Each spawn reports back through SetEnemyPrefab.
        _enemyIDsInLevel = _curLevelDetails.GetAllCharIDsInLevel();

        for ( int i = 0; i < _enemyIDsInLevel.Length; ++i )
        {
            if ( _battleLog != null )
            {
                CharacterData charData = Singleton<GameManager>.Instance.PlayerCharDataList.Find(
                    delegate ( CharacterData element )
                    {
                        return element.id == _enemyIDsInLevel[i];
                    }
                );

                Singleton<GameManager>.Instance.SpawnCharacterForBattle(
                    Singleton<GameManager>.Instance.GetPlayer( pBattleLog.defenderID ), charData.ReturnCopy(), (Gameplay)this,
                    Vector3.zero,
                    Quaternion.Euler( 0f, 180f, 0f ),
                    Vector3.one * HERO_SPAWN_SIZE,
                    SetEnemyPrefab );
            }
            else
            {
                CharacterData charData = Singleton<GameManager>.Instance.MonsterCharDataList.Find(
                    delegate ( CharacterData element )
                    {
                        return element.id == _enemyIDsInLevel[i];
                    }
                );

                Singleton<GameManager>.Instance.SpawnCharacterForBattle(
                    Singleton<GameManager>.Instance.playerData, charData.ReturnCopy(), (Gameplay)this,
                    Vector3.zero,
                    Quaternion.identity,
                    Vector3.one * HERO_SPAWN_SIZE,
                    SetEnemyPrefab );
            }
        }

        // SetEnemyPrefab raises this flag once the template count reaches the number of level IDs.
        while ( !_isEnemyPrefabsLoaded )
        {
            yield return new WaitForEndOfFrame();
        }

        // Creates five pooled instances per template; for example, three enemy types give fifteen.
        // Each instance gets its own copy of the template's data and stays deactivated until
        // __SpawnEnemy takes it.
        _enemyPool = new List<Actor>( 0 );

        for ( int i = 0; i < _enemyPrefabs.Count; ++i )
        {
            for ( int j = 0; j < 5; ++j )
            {
                UnityEngine.Object newObject = null;
                GameObject newGO = null;
                Actor newEnemy = null;
                BaseCharacter newBaseCharacter = null;

                newObject = GameObject.Instantiate( _enemyPrefabs[i].gameObject, Vector3.zero, Quaternion.identity );

                newGO = newObject as GameObject;
                newEnemy = newGO.GetComponent<Actor>();
                newBaseCharacter = newGO.GetComponent<BaseCharacter>();

                // Characters take a copy of the template's myCharacterData; other actors take a
                // copy of myActorData.
                if (( newBaseCharacter != null ))
                {
                    BaseCharacter prefab = _enemyPrefabs[i] as BaseCharacter;
                    newBaseCharacter.Initialize( (Gameplay)this, prefab.myCharacterData.ReturnCopy() );
                }
                else
                {
                    newEnemy.Initialize( (Gameplay)this, _enemyPrefabs[i].myActorData.ReturnCopy() );
                }
                newEnemy.Deactivate();
                _enemyPool.Add( newEnemy );
            }
        }

        // vectorsToRallyLeader gets two slots. castleHeart is the first CastleHeart found in the
        // scene, or null when there is none.
        vectorsToRallyLeader = new Vector3[2];

        castleHeart = FindObjectOfType<CastleHeart>();

        // The stage is marked ready before RestartGameRound(false), which spawns the party, resets
        // the waves and starts the round.
        _isStageReady = true;
        RestartGameRound( false );
    }

    /// <summary>
    /// Creates five inactive drops per resource type from Resources prefabs. SpawnItemDrop clones
    /// element 0 of a pool when no drop is free, so every pool must keep at least one entry. A
    /// sixth gold drop out at the same time grows the gold pool to six.
    /// </summary>
    public void InitLootPools()
    {
        _goldItemDropPool = new List<ItemDrop>( 0 );
        GameObject itemDropPrefab = Resources.Load( "ItemDrops/GoldCoin" ) as GameObject;
        for ( int i = 0; i < 5; ++i )
        {
            GameObject newItemDrop = GameObject.Instantiate( itemDropPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
            ItemDrop newItem = newItemDrop.GetComponent<ItemDrop>();
            newItem.Deactivate();
            _goldItemDropPool.Add( newItem );
        }

        _gemItemDropPool = new List<ItemDrop>( 0 );
        itemDropPrefab = Resources.Load( "ItemDrops/GemCoin" ) as GameObject;
        for ( int i = 0; i < 5; ++i )
        {
            GameObject newItemDrop = GameObject.Instantiate( itemDropPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
            ItemDrop newItem = newItemDrop.GetComponent<ItemDrop>();
            newItem.Deactivate();
            _gemItemDropPool.Add( newItem );
        }

        _woodItemDropPool = new List<ItemDrop>( 0 );
        itemDropPrefab = Resources.Load( "ItemDrops/WoodCoin" ) as GameObject;
        for ( int i = 0; i < 5; ++i )
        {
            GameObject newItemDrop = GameObject.Instantiate( itemDropPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
            ItemDrop newItem = newItemDrop.GetComponent<ItemDrop>();
            newItem.Deactivate();
            _woodItemDropPool.Add( newItem );
        }

        _ironItemDropPool = new List<ItemDrop>( 0 );
        itemDropPrefab = Resources.Load( "ItemDrops/IronCoin" ) as GameObject;
        for ( int i = 0; i < 5; ++i )
        {
            GameObject newItemDrop = GameObject.Instantiate( itemDropPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
            ItemDrop newItem = newItemDrop.GetComponent<ItemDrop>();
            newItem.Deactivate();
            _ironItemDropPool.Add( newItem );
        }

        _elixirItemDropPool = new List<ItemDrop>( 0 );
        itemDropPrefab = Resources.Load( "ItemDrops/ElixirCoin" ) as GameObject;
        for ( int i = 0; i < 5; ++i )
        {
            GameObject newItemDrop = GameObject.Instantiate( itemDropPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
            ItemDrop newItem = newItemDrop.GetComponent<ItemDrop>();
            newItem.Deactivate();
            _elixirItemDropPool.Add( newItem );
        }
    }

    /// <summary>
    /// Uses the container's direct children in sibling order. Child i becomes the spawn point for
    /// party slot i.
    /// </summary>
    public void SetHeroSpawnPoints( GameObject pSpawnPointsContainer )
    {
        Transform spawnPointsContainer = pSpawnPointsContainer.transform;
        Transform[] spawnPoints = new Transform[spawnPointsContainer.childCount];
        for ( int i = 0; i < spawnPointsContainer.childCount; ++i )
        {
            spawnPoints[i] = spawnPointsContainer.GetChild( i );
        }

        playerSpawnPoints = spawnPoints;
    }

    /// <summary>
    /// Destroys the actors in play but leaves the templates, pool and drops to CleanUp. timeScale
    /// is global, so it is set back to 1 here in case the round ended while paused.
    /// </summary>
    public void Exit()
    {
        for ( int i = 0; i < _enemies.Count; ++i )
        {
            _enemies[i].StopAllCoroutines();
            GameObject.Destroy( _enemies[i].gameObject );
        }
        for ( int i = 0; i < _allPlayers.Count; ++i )
        {
            _allPlayers[i].StopAllCoroutines();
            GameObject.Destroy( _allPlayers[i].gameObject );
        }

        Time.timeScale = 1f;
    }

    /// <summary>
    /// Runs after Update, so the camera reacts to this frame's movement. It only follows once all
    /// heroes are loaded and more than one unit separates it from the target. Each frame it covers
    /// the gap times deltaTime: camera x 10, target 14 and deltaTime 0.02 move it 0.08. With
    /// timeScale 0, deltaTime is 0 and the camera holds still.
    /// </summary>
    public void LateUpdate()
    {
        if ( _allPlayers != null && AllPlayersLoaded && gameWorldCamContainer.transform.position != GetCameraTargetPoint() )
        {
            Vector3 camPos = GetCameraTargetPoint();

            Vector3 pos = gameWorldCamContainer.transform.position;

            if ( pos.x < camPos.x - 1 )
            {
                gameWorldCamContainer.transform.position += new Vector3( ( camPos.x - pos.x ) * Time.deltaTime, 0, 0 );
            }
            else if ( pos.x > camPos.x + 1 )
            {
                gameWorldCamContainer.transform.position += new Vector3( ( camPos.x - pos.x ) * Time.deltaTime, 0, 0 );
            }
            if ( pos.z < camPos.z - 1 )
            {
                gameWorldCamContainer.transform.position += new Vector3( ( camPos.z - pos.z ) * Time.deltaTime, 0, 0 );
            }
            else if ( pos.z > camPos.z + 1 )
            {
                gameWorldCamContainer.transform.position += new Vector3( ( camPos.z - pos.z ) * Time.deltaTime, 0, 0 );
            }
        }
    }

    /// <summary>
    /// Handles press, hold and release in one call, so it must run every frame. A press on a hero
    /// selects it and starts a drag, and a press on ground moves the selected hero. Holding re-aims
    /// the line each frame, and releasing over an actor makes that actor the hero's target.
    /// </summary>
    public void DragToTargetInputProc()
    {
        if ( Input.GetMouseButtonDown( 0 ) )
        {
            if ( !_isDraggingToTarget )
            {
                Ray ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( Input.mousePosition );
                RaycastHit hitInfo;
                // Casts a 150-unit ray against hero handles and ground only; enemy handles are not
                // tested on the press.
                if ( Physics.Raycast( ray, out hitInfo, 150f, ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) ) | ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) ) ) )
                {
                    GameObject hitPart = hitInfo.collider.gameObject;

                    if ( hitPart.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) )
                    {

                        // Handle colliders are children; the character component lives on their
                        // parent.
                        PlayerCharacter hitPlayerController = hitInfo.collider.transform.parent.GetComponent<PlayerCharacter>();
                        PlayerCharacter oldActor = _selectedPlayerActor;

                        // Hides the previous hero's target marker and shows the new hero's, so
                        // only the selected hero's target is marked.
                        if ( oldActor != null )
                        {
                            oldActor.SetSelected( false );
                            if ( oldActor.CurrentTarget )
                            {
                                oldActor.CurrentTarget.ShowTarget( false );
                            }
                        }

                        _selectedPlayerActor = hitPlayerController;
                        _isPlayerSelected = true;

                        PlayerCharacter newActor = _selectedPlayerActor;

                        if ( newActor != null )
                        {
                            newActor.SetSelected( true );
                            if ( newActor.CurrentTarget )
                            {
                                newActor.CurrentTarget.ShowTarget( true );
                                newActor.CurrentTarget.ShowHighlight( false, Color.red );
                            }
                        }
                        _isDraggingToTarget = true;

                        // The line and marker are drawn at ground height under the hero, not at
                        // the hero's pivot.
                        Vector3 startPos = new Vector3( _selectedPlayerActor.transform.position.x, groundPlane.position.y, _selectedPlayerActor.transform.position.z );

                        dragLineRenderer.SetPosition( 0, startPos );
                        dragLineRenderer.SetPosition( 1, startPos );
                        dragLineRenderer.enabled = true;

                        dragTargetSprite.transform.position = startPos;
                        dragTargetSprite.enabled = true;
                        dragTargetSprite.color = Singleton<MenuManager>.Instance.projectGoldColor;
                    }
                    else if ( hitPart.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) )
                    {
                        if ( _isPlayerSelected && _selectedPlayerActor != null )
                        {
                            if ( _selectedPlayerActor.CurrentTarget != null )
                            {
                                _selectedPlayerActor.CurrentTarget.ShowTarget( false );
                            }

                            _selectedPlayerActor.MoveToPosition( hitInfo.point, true );

                            ShowMoveTargetAnim( new Vector3( hitInfo.point.x, groundPlane.position.y, hitInfo.point.z ) );
                        }
                    }
                }
            }

        }
        if ( Input.GetMouseButton( 0 ) )
        {
            if ( _isDraggingToTarget && _selectedPlayerActor != null )
            {

                Vector3 startPos = new Vector3( _selectedPlayerActor.transform.position.x, groundPlane.position.y, _selectedPlayerActor.transform.position.z );
                Vector3 endPos = new Vector3();

                Ray ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( Input.mousePosition );
                RaycastHit hitInfo;
                int mask = ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_ENEMY_HANDLE ) );
                mask |= ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) );
                mask |= ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) );
                // Enemy handles are included while dragging, so the pointer can land on an enemy,
                // another hero or ground.
                if ( Physics.Raycast( ray, out hitInfo, 150f, mask ) )
                {
                    GameObject hitPart = hitInfo.collider.gameObject;

                    // The previous frame's highlight is cleared before the new hit is examined, so
                    // at most one actor stays highlighted.
                    if ( _curDragTarget != null )
                    {
                        _curDragTarget.ShowHighlight( false, Color.red );
                    }
                    if ( hitPart.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_ENEMY_HANDLE ) )
                    {
                        _curDragTarget = hitPart.transform.parent.GetComponent<Actor>();

                        dragTargetSprite.color = Color.red;
                        dragLineRenderer.SetColors( Color.red, Color.red );

                        endPos = new Vector3( _curDragTarget.transform.position.x, groundPlane.position.y, _curDragTarget.transform.position.z );

                        _curDragTarget.ShowHighlight( true, Color.red );
                    }
                    else if ( hitPart.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) )
                    {
                        // Dragging back over the selected hero itself clears the target and leaves
                        // the line gold.
                        if ( hitPart.transform.parent.gameObject != _selectedPlayerActor.gameObject )
                        {
                            _curDragTarget = hitPart.transform.parent.GetComponent<Actor>();

                            dragTargetSprite.color = Color.green;
                            dragLineRenderer.SetColors( Color.green, Color.green );

                            endPos = new Vector3( _curDragTarget.transform.position.x, groundPlane.position.y, _curDragTarget.transform.position.z );

                            _curDragTarget.ShowHighlight( true, Color.green );
                        }
                        else
                        {
                            _curDragTarget = null;

                            dragTargetSprite.color = Singleton<MenuManager>.Instance.projectGoldColor;
                            dragLineRenderer.SetColors( Singleton<MenuManager>.Instance.projectGoldColor, Singleton<MenuManager>.Instance.projectGoldColor );

                            endPos = new Vector3( hitPart.transform.position.x, groundPlane.position.y, hitPart.transform.position.z );
                        }
                    }
                    else if ( hitPart.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) )
                    {
                        _curDragTarget = null;

                        dragTargetSprite.color = Singleton<MenuManager>.Instance.projectGoldColor;
                        dragLineRenderer.SetColors( Singleton<MenuManager>.Instance.projectGoldColor, Singleton<MenuManager>.Instance.projectGoldColor );

                        endPos = new Vector3( hitInfo.point.x, groundPlane.position.y, hitInfo.point.z );
                    }
                }

                dragLineRenderer.SetPosition( 0, startPos );
                dragLineRenderer.SetPosition( 1, endPos );
                dragTargetSprite.transform.position = endPos;
            }
            else
            {
                dragLineRenderer.SetPosition( 0, Vector3.zero );
                dragLineRenderer.SetPosition( 1, Vector3.zero );
            }
        }
        if ( Input.GetMouseButtonUp( 0 ) )
        {
            // Only a drag that ends over an actor changes the target. Releasing over ground or
            // over the dragged hero just closes the drag.
            if ( _isDraggingToTarget && _curDragTarget != null )
            {
                if ( _selectedPlayerActor.CurrentTarget )
                {
                    _selectedPlayerActor.CurrentTarget.ShowTarget( false );
                }

                _selectedPlayerActor.SetNewTarget( _curDragTarget );

                _selectedPlayerActor.CurrentTarget.ShowTarget( true );

                _selectedPlayerActor.CurrentTarget.ShowHighlight( false, Color.red );
            }
            // The visuals and drag state reset on every release, whether or not a target was set.
            dragLineRenderer.enabled = false;
            dragTargetSprite.enabled = false;
            _curDragTarget = null;
            _isDraggingToTarget = false;
            dragLineRenderer.SetPosition( 0, Vector3.zero );
            dragLineRenderer.SetPosition( 1, Vector3.zero );
        }
    }

    public Vector3[] vectorsToRallyLeader;

    public CastleHeart castleHeart;

    public NavMeshPath truePath;

    /// <summary>
    /// Acts only on the release of a single touch that is not over UI. If a hero is selected, enemy
    /// handles are tested first; anything else falls through to a hero-and-ground ray that selects
    /// heroes, opens the skill menu or issues moves.
    /// </summary>
    public void TapToTargetInputProc()
    {
        if ( Input.GetMouseButtonUp( 0 ) && !Singleton<InputUtils>.Instance.MultipleFingersOnScreen && !InputUtils.IsPointerOverUIObject() )
        {
            Ray ray;
            RaycastHit hit;
            bool movedHero = true;

            int heroAndFloorMask = ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) );
            heroAndFloorMask |= ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) );
            heroAndFloorMask |= ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_ENEMY_HANDLE ) );

            ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( Input.mousePosition );
            if ( _isPlayerSelected && _selectedPlayerActor != null )
            {
                // Enemy-only ray. A tap on an enemy makes it the target, for every living hero on
                // a double tap, and skips the move path below.
                if ( Physics.Raycast( ray, out hit, 150f, ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_ENEMY_HANDLE ) ) ) )
                {
                    GameObject hitPart = hit.collider.transform.parent.gameObject;
                    Actor opponent = hitPart.GetComponent<Actor>();
                    if ( InputUtils.DoubleClick() )
                    {
                        for ( int i = 0; i < AllPlayers.Length; ++i )
                        {
                            if ( AllPlayers[i].IsDead ) continue;

                            if ( AllPlayers[i].CurrentTarget != null )
                            {
                                AllPlayers[i].CurrentTarget.ShowTarget( false );
                            }

                            // ChaseTarget runs only when SetNewTarget returns true, so a hero that
                            // rejects the target is not sent after it.
                            if ( AllPlayers[i].SetNewTarget( opponent ) )
                            {
                                AllPlayers[i].ChaseTarget();
                            }
                        }
                    }
                    else
                    {
                        if ( _selectedPlayerActor.CurrentTarget != null )
                        {
                            _selectedPlayerActor.CurrentTarget.ShowTarget( false );
                        }

                        if ( _selectedPlayerActor.SetNewTarget( opponent ) )
                        {
                            _selectedPlayerActor.ChaseTarget();
                        }
                    }

                    hitPart.GetComponent<Actor>().ShowTarget( true );
                    movedHero = false;

                }

            }

            if ( movedHero )
            {
                if ( Physics.Raycast( ray, out hit, 150f, heroAndFloorMask ) )
                {
                    GameObject hitPart = hit.collider.gameObject;

                    // A tap on a different hero selects it. A tap on the hero already selected
                    // opens the radial skill menu, but only when its mana ratio is at least 0.33
                    // and the menu is not already showing.
                    if ( hitPart.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) )
                    {
                        PlayerCharacter hitPlayerController = hit.collider.transform.parent.gameObject.GetComponent<PlayerCharacter>();

                        bool doubleClickHeroID = false;

                        if ( InputUtils.DoubleClick() )
                        {
                            doubleClickHeroID = Singleton<RadialMenu>.Instance != null;
                        }

                        if ( _selectedPlayerActor != hitPlayerController)
                        {
                            SelectHero( hitPlayerController );
                        }
                        else if(_selectedPlayerActor == hitPlayerController && _selectedPlayerActor.ManaPerc.value >= 0.33f && !Singleton<RadialMenu>.Instance.IsActive )
                        {
                            // Three skill buttons, unlocked at mana ratios 0.33, 0.66 and 1.00. At
                            // a ratio of 0.5 only the first is usable.
                            RadialMenu.RadialMenuData data = new RadialMenu.RadialMenuData();
                            data.radialMenuButtonsList.Add( new RadialMenu.RadialMenuData.RadialMenuButtonData( _selectedPlayerActor.StartSkill1, Singleton<SpriteUtils>.Instance.GetSkillSprite( _selectedPlayerActor.SkillData1.fileName ), hitPlayerController.ManaPerc, 0.33f ) );
                            data.radialMenuButtonsList.Add( new RadialMenu.RadialMenuData.RadialMenuButtonData( _selectedPlayerActor.StartSkill2, Singleton<SpriteUtils>.Instance.GetSkillSprite( _selectedPlayerActor.SkillData2.fileName ), hitPlayerController.ManaPerc, 0.66f ) );
                            data.radialMenuButtonsList.Add( new RadialMenu.RadialMenuData.RadialMenuButtonData( _selectedPlayerActor.StartSkill3, Singleton<SpriteUtils>.Instance.GetSkillSprite( _selectedPlayerActor.SkillData3.fileName ), hitPlayerController.ManaPerc, 1.00f ) );
                            Singleton<RadialMenu>.Instance.Hide();
                            Singleton<RadialMenu>.Instance.Show( hitPlayerController.transform, gameWorldCamContainer.uiWorldCam, data );
                        }


                    }
                    else if ( hitPart.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) )
                    {
                        if ( _isPlayerSelected && _selectedPlayerActor != null )
                        {  
                            // A double tap on ground with more than one hero moves the group,
                            // keeping the layout of the first two heroes.
                            if ( InputUtils.DoubleClick() && _allPlayers.Count > 1 )
                            {
                                // Offsets from the pair's midpoint are normalised and scaled by
                                // GROUPING_DISTANCE. Heroes at (0,0,0) and (2,0,0) give midpoint
                                // (1,0,0), distance 1 and offsets (-1,0,0) and (1,0,0), so a tap
                                // at P sends them to P-(1,0,0) and P+(1,0,0). Height is not
                                // offset.
                                Vector3 pos1 = AllPlayers[0].transform.position;
                                Vector3 pos2 = AllPlayers[1] != null ? AllPlayers[1].transform.position : AllPlayers[0].transform.position;
                                Vector3 groupPos = new Vector3( ( pos1.x + pos2.x ) / 2, ( pos1.y + pos2.y ) / 2, ( pos1.z + pos2.z ) / 2 );
                                float dist = Vector3.Distance( pos1, groupPos );
                                Vector3[] posArr = new Vector3[2];
                                posArr[0] = hit.point + ( new Vector3( ( pos1.x - groupPos.x ) / dist * GROUPING_DISTANCE, 0f, ( pos1.z - groupPos.z ) / dist * GROUPING_DISTANCE ) );
                                posArr[1] = hit.point + ( new Vector3( ( pos2.x - groupPos.x ) / dist * GROUPING_DISTANCE, 0f, ( pos2.z - groupPos.z ) / dist * GROUPING_DISTANCE ) );
                                for ( int i = 0; i < AllPlayers.Length; ++i )
                                {
                                    if ( AllPlayers[i].IsDead ) continue;

                                    if ( AllPlayers[i].CurrentTarget != null )
                                    {
                                        AllPlayers[i].CurrentTarget.ShowTarget( false );
                                    }

                                    AllPlayers[i].MoveToPosition( posArr[i], true );
                                }

                                ShowGroupMoveTargetAnim( new Vector3( hit.point.x, groundPlane.position.y, hit.point.z ) );
                            }
                            else
                            {
                                // On a single tap only the selected hero moves, and its current
                                // target's marker is hidden.
                                if ( _selectedPlayerActor.CurrentTarget != null )
                                {
                                    _selectedPlayerActor.CurrentTarget.ShowTarget( false );
                                }

                                _selectedPlayerActor.MoveToPosition( hit.point, true );

                                ShowMoveTargetAnim( new Vector3( hit.point.x, groundPlane.position.y, hit.point.z ) );
                            }

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when this hero is already selected. The hero passed in must not be null,
    /// because it is marked selected without a check.
    /// </summary>
    public virtual void SelectHero( PlayerCharacter pHeroToSelect )
    { 
        if ( _selectedPlayerActor != pHeroToSelect )
        {
            PlayerCharacter oldActor = _selectedPlayerActor;

            if ( oldActor != null )
            {
                oldActor.SetSelected( false );
                if ( oldActor.CurrentTarget )
                {
                    oldActor.CurrentTarget.ShowTarget( false );
                }
            }

            _selectedPlayerActor = pHeroToSelect;
            _isPlayerSelected = true;

            PlayerCharacter newActor = _selectedPlayerActor;

            newActor.SetSelected( true );
            if ( newActor.CurrentTarget )
            {
                newActor.CurrentTarget.ShowTarget( true );
            }
        }
    }

    /// <summary>
    /// Restarting mid-animation: the running coroutine is stopped by name, which works because it
    /// was started by name. Its tween is killed without completing, and scale and position are
    /// reset before it starts again.
    /// </summary>
    public void ShowMoveTargetAnim( Vector3 pPosition )
    {
        StopCoroutine( "__ShowMoveTargetAnim" );

        moveTargetSprite.enabled = false;
        DOTween.Kill( moveTargetSprite.transform, false );

        moveTargetSprite.transform.localScale = _moveSpriteDefaultScale;
        moveTargetSprite.transform.position = pPosition;

        StartCoroutine( "__ShowMoveTargetAnim" );
    }

    private IEnumerator __ShowMoveTargetAnim()
    {
        moveTargetSprite.enabled = true;
        // SetUpdate(true) runs the tween on unscaled time, so the marker still shrinks to 0.1 over
        // 1.25 seconds while timeScale is 0.
        yield return moveTargetSprite.transform.DOScale( Vector3.one * .1f, 1.25f ).SetUpdate(true).WaitForCompletion();
        moveTargetSprite.enabled = false;
        yield return new WaitForEndOfFrame();
    }

    public void ShowGroupMoveTargetAnim( Vector3 pPosition )
    {
        StopCoroutine( "__ShowGroupMoveTargetAnim" );

        groupMoveTargetSprite.enabled = false;
        DOTween.Kill( groupMoveTargetSprite.transform, false );

        // Uses the same default scale as the single-hero marker.
        groupMoveTargetSprite.transform.localScale = _moveSpriteDefaultScale;
        groupMoveTargetSprite.transform.position = pPosition;

        StartCoroutine( "__ShowGroupMoveTargetAnim" );
    }

    private IEnumerator __ShowGroupMoveTargetAnim()
    {
        groupMoveTargetSprite.enabled = true;
        yield return groupMoveTargetSprite.transform.DOScale( Vector3.one * .1f, 1.25f ).SetUpdate( true ).WaitForCompletion();
        groupMoveTargetSprite.enabled = false;
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Averages the x of living active heroes and keeps the camera's own y and z. Heroes at x 4 and
    /// 10 give 7; heroes at 40 and 44 give 42, which is clamped to 35. Before the heroes load it
    /// returns the camera's current position, so LateUpdate sees no gap.
    /// </summary>
    public Vector3 GetCameraTargetPoint()
    {
        Vector3 center = gameWorldCamContainer.transform.position;

        if ( _activePlayers != null && AllPlayersLoaded )
        {
            int numHeroes = 0;
            int numDecoys = 0;

            center = Vector3.zero;

            for ( int i = 0; i < _activePlayers.Count; ++i )
            {
                if ( !_activePlayers[i].IsDead )
                {
                    center += new Vector3( _activePlayers[i].transform.position.x, 0f, 0f );
                    numHeroes++;
                }
            }

            center = new Vector3( center.x / ( numHeroes + numDecoys ), gameWorldCamContainer.transform.position.y, gameWorldCamContainer.transform.position.z );

            if ( center.x > CAMERA_MAX_X_POS ) center.x = CAMERA_MAX_X_POS;
            if ( center.x < CAMERA_MIN_X_POS ) center.x = CAMERA_MIN_X_POS;
        }

        return center;
    }

    /// <summary>
    /// Every pool is null-checked because CleanUp can run before __Init creates them. Enemies in
    /// play are entries of _enemyPool, so they are destroyed here too.
    /// </summary>
    public void CleanUp()
    {
        if ( _enemyPrefabs != null )
        {
            for ( int i = 0; i < _enemyPrefabs.Count; ++i )
            {
                GameObject.Destroy( _enemyPrefabs[i].gameObject );
            }
            _enemyPrefabs.Clear();
        }
        if ( _enemyPool != null )
        {
            for ( int i = 0; i < _enemyPool.Count; ++i )
            {
                GameObject.Destroy( _enemyPool[i].gameObject );
            }
            _enemyPool.Clear();
        }

        if ( _goldItemDropPool != null )
        {
            for ( int i = 0; i < _goldItemDropPool.Count; ++i )
            {
                GameObject.Destroy( _goldItemDropPool[i].gameObject );
            }
            _goldItemDropPool.Clear();
        }
        if ( _gemItemDropPool != null )
        {
            for ( int i = 0; i < _gemItemDropPool.Count; ++i )
            {
                GameObject.Destroy( _gemItemDropPool[i].gameObject );
            }
            _gemItemDropPool.Clear();
        }
        if ( _woodItemDropPool != null )
        {
            for ( int i = 0; i < _woodItemDropPool.Count; ++i )
            {
                GameObject.Destroy( _woodItemDropPool[i].gameObject );
            }
            _woodItemDropPool.Clear();
        }
        if ( _ironItemDropPool != null )
        {
            for ( int i = 0; i < _ironItemDropPool.Count; ++i )
            {
                GameObject.Destroy( _ironItemDropPool[i].gameObject );
            }
            _ironItemDropPool.Clear();
        }
        if ( _elixirItemDropPool != null )
        {
            for ( int i = 0; i < _elixirItemDropPool.Count; ++i )
            {
                GameObject.Destroy( _elixirItemDropPool[i].gameObject );
            }
            _elixirItemDropPool.Clear();
        }

        if ( _stageBKGAssetLoader != null )
        {
            _stageBKGAssetLoader.UnloadAssets( true );
        }
    }

    /// <summary>
    /// Checks bounds on x and z only, with strict comparisons; y is ignored, and a point exactly on
    /// a wall counts as outside. With walls at x -10 and 10, x 10 returns false.
    /// </summary>
    public bool IsObjectInsideGameBounds( Transform pTrans )
    {
        if ( pTrans.position.x > leftWall.transform.position.x && pTrans.position.x < rightWall.transform.position.x )
        {
            if ( pTrans.position.z > bottomWall.transform.position.z && pTrans.position.z < topWall.transform.position.z )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns a new list on each call. A team other than Player or Enemy gets null.
    /// </summary>
    public virtual List<Actor> GetOpposingTeamList( Actor pActor )
    {
        List<Actor> opposingTeam = null;

        if ( pActor.team == Team.Player )
        {
            opposingTeam = GameManager.CastListTo<Actor>( _enemies.ToArray() );
        }
        else if (pActor.team == Team.Enemy)
        {
            opposingTeam = GameManager.CastListTo<Actor>( _allPlayers.ToArray() );
        }

        return opposingTeam;
    }

    /// <summary>
    /// The work runs in a coroutine because returning the actor to the pool waits on timed effects.
    /// </summary>
    public virtual void EnemyDied( Actor pEnemy )
    {
        StartCoroutine( __EnemyDied( pEnemy ) );
    }

    private IEnumerator __EnemyDied( Actor pEnemy )
    {
        // Monsters play one death sound; the Defense, RevGen and CastleHeart types play another.
        if ( pEnemy.myActorData.actorType == ActorType.Monster )
        {
            AudioClip clip = sfxContainer.GetClip( "Dragon_Die_1" );
            if ( clip != null )
            {
                Singleton<AudioManager>.Instance.PlaySFXClip( clip, AudioPriority.Player, 0.15f );
            }
        }
        else if ( pEnemy.myActorData.actorType == ActorType.Defense
            || pEnemy.myActorData.actorType == ActorType.RevGen
            || pEnemy.myActorData.actorType == ActorType.CastleHeart
            )
        {
            AudioClip clip = sfxContainer.GetClip( "AssetDestroyed" );
            if ( clip != null )
            {
                Singleton<AudioManager>.Instance.PlaySFXClip( clip, AudioPriority.Player, 0.15f );
            }
        }
        
        // The score and list removal happen immediately, so the checks below already see the
        // smaller enemy count.
        _roundScore += _curLevelDetails.enemyKillPoints;

        _enemies.Remove( pEnemy );

        // Clears the dead enemy from every hero's attack and detection sets, and drops it as any
        // hero's current target.
        for ( int i = 0; i < AllPlayers.Length; ++i )
        {
            AllPlayers[i].actorsInAttackRadius.Remove( pEnemy );
            AllPlayers[i].CheckDetectionRadius();
            AllPlayers[i].actorsInDetectRadius.Remove( pEnemy );

            if ( AllPlayers[i].CurrentTarget == pEnemy )
            {
                AllPlayers[i].CurrentTarget = null;
            }
        }

        if ( UnityEngine.Random.Range( 0f, 1f ) <= GameRoundControl.DRAGON_DROP_RATE )
        {
            int itemAmount = pEnemy.myActorData.destroyReward;
            SpawnItemDrop( pEnemy.myActorData.destroyRewardType, itemAmount, pEnemy.transform.position );
        }

        // When the last enemy is gone, the round either finishes or calls the next wave early,
        // ahead of the wave timer.
        if ( _enemies.Count <= 0 && !_isTweening )
        {
            if ( _isWavesComplete )
            {
                // FindObjectOfType returns only active objects, so the three-second wait before
                // the win happens only while an active ItemDrop is in the scene.
                ItemDrop drop = FindObjectOfType<ItemDrop>();

                if ( drop != null )
                {
                    yield return new WaitForSeconds( 3f );
                }

                EndGameRound( true );
            }
            else
            {
                SpawnNextWave();
            }
        }

        // These are scaled waits: the smoke starts one second after death and the actor is
        // deactivated 0.5 seconds later. __SpawnEnemy reuses only pool entries that report
        // inactive. The kill achievement is counted for every enemy type.
        yield return new WaitForSeconds( 1.0f );

        Singleton<ParticleManager>.Instance.StartParticleEffect( ParticleEffectType.DragonDeathSmoke, pEnemy.transform );
        Singleton<AchievementManager>.Instance.TrackAction( AchievementActionType.KillDragon, 1 );
        yield return new WaitForSeconds( 0.5f );
        pEnemy.Deactivate();
    }

    /// <summary>
    /// Removes the hero from enemy targeting, starts its recovery, frees its party slot and saves.
    /// It ends the round as lost once no hero is alive.
    /// </summary>
    public virtual void PlayerDied( PlayerCharacter pPlayer )
    {
        Debug.Log( "Player died" );

        if ( pPlayer.transform == Singleton<RadialMenu>.Instance.CurrentObjectToFollow )
        {
            Singleton<RadialMenu>.Instance.Hide();
        }

        AudioClip clip = sfxContainer.GetClip( "Hero_Death_1" );
        if ( clip != null )
        {
            Singleton<AudioManager>.Instance.PlaySFXClip( clip, AudioPriority.Player, 0.075f );
        }
        
        _roundScore += _curLevelDetails.playerKillPoints;

        for ( int i = 0; i < Enemies.Length; ++i )
        {
            Enemies[i].actorsInAttackRadius.Remove( pPlayer );
            Enemies[i].CheckDetectionRadius();
            Enemies[i].actorsInDetectRadius.Remove( pPlayer );

            if ( Enemies[i].CurrentTarget == pPlayer )
            {
                Enemies[i].CurrentTarget = null;
            }
        }

        int charID = pPlayer.myActorData.id;
        // An ID below zero skips the party and recovery bookkeeping, but that hero still counts in
        // the defeat check.
        if ( charID > -1 )
        {
            int partyCharDataIndex = -1;
            for ( int i = 0; i < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; ++i )
            {
                if ( Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i] == charID )
                {
                    partyCharDataIndex = i;
                    break;
                }
            }

            if ( _selectedPlayerActor != null && _selectedPlayerActor.myActorData == pPlayer.myActorData )
            {
                // With two party slots, (index + 1) % 2 picks the other one: slot 0 gives 1 and
                // slot 1 gives 0. Selection moves only if that hero exists.
                if ( AllPlayers.Length > ( partyCharDataIndex + 1 ) % 2 && AllPlayers[( partyCharDataIndex + 1 ) % 2] != null )
                {
                    SelectHero( AllPlayers[( partyCharDataIndex + 1 ) % 2] );
                }
            }

            int charDataIndex = Singleton<GameManager>.Instance.PlayerCharDataList.FindIndex(
                delegate ( CharacterData element )
                {
                    return element.id == charID;
                }
            );

            // recoveryTime is multiplied by 60 to give seconds; for example, 2.5 gives 150 seconds
            // added to netSyncClock.NowTime.
            int numSec = (int)( Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex].recoveryTime * 60f );
            DateTime newRecoveryTime = Singleton<GameManager>.Instance.netSyncClock.NowTime + new TimeSpan( hours: 0, minutes: 0, seconds: numSec );

            Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex].curRecoveryTime = newRecoveryTime;
            Singleton<GameManager>.Instance.playerData.SaveCharRecoveryTime( charID, newRecoveryTime );
            Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex].charState = RecruitState.Recovering;
            // Zeroing the slot removes the hero from the party, so a later SpawnPlayers skips it
            // unless a continue restores the snapshot.
            Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[partyCharDataIndex] = 0;

            Singleton<ParticleManager>.Instance.StartParticleEffect( ParticleEffectType.PlayerDeathSmoke, pPlayer.transform );

            pPlayer.gameObject.SetActive( false );

            Singleton<GameManager>.Instance.playerData.SavePlayerDataRemotely();
            Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely( Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex] );
        }

        // Dead heroes stay in _allPlayers, so this checks the whole spawned party.
        bool defeatedAllPlayers = true;

        foreach ( PlayerCharacter actor in _allPlayers )
        {
            if ( !actor.IsDead )
            {
                defeatedAllPlayers = false;
            }
        }

        if ( defeatedAllPlayers )
        {
            EndGameRound( false );
        }
    }

    public virtual void StartGameRound()
    {
        StartGameRound( false );
    }

    /// <summary>
    /// Resumes time and enters StartingMark. The loop is started only if it is not already running,
    /// and the first hero becomes selected.
    /// </summary>
    public virtual void StartGameRound( bool pForceStart )
    {
        ResumeGameRound();
        if ( !Singleton<AudioManager>.Instance.IsAmbiencePlaying )
        {
            Singleton<AudioManager>.Instance.PlayAmbience();
        }

        _gameRoundState = GameRoundState.StartingMark;

        if ( !_isGameLoopRunning )
        {
            StartCoroutine( "__GameRoundLoop" );
        }

        if ( pForceStart )
        {
            _isPaused = false;
        }

        if ( _allPlayers.Count > 0 && _allPlayers[0] != null )
        {
            SelectHero( _allPlayers[0] );
        }
    }

    /// <summary>
    /// Stops the loop and every boost coroutine by the names they were started with. Because the
    /// loop is stopped from outside, _isGameLoopRunning keeps its value; __RestartGameRound clears
    /// it so that the next StartGameRound launches a new loop.
    /// </summary>
    public virtual void StopGameRound()
    {
        _gameRoundState = GameRoundState.RoundOver;
        StopCoroutine( "__GameRoundLoop" );

        StopCoroutine( "__ActivateAutoFire" );
        StopCoroutine( "__ActivateShield" );
        StopCoroutine( "__ActivateRage" );
        StopCoroutine( "__ActivateRainOfFire" );
        StopCoroutine( "__ActivateRally" );

        if ( _battleLog != null )
        {
            // A revenge battle still open at this point is closed and its log sent.
            if ( _battleLog.isRevengeBattle && _battleLog.canRevenge )
            {
                _battleLog.canRevenge = false;
                PHPConnectManager.Instance.SendRequest_NewBattleLogEntry( _battleLog );
            }
        }

        _isRainFireActive = false;
        _isRageActive = false;
        _isRallyActive = false;
    }

    /// <summary>
    /// Fills the battle log in PVP, decides whether a win was flawless, and updates the PVP
    /// tallies. It then resets hero selection and skills, calls RoundWin or RoundLose, and finally
    /// stops the round.
    /// </summary>
    public virtual void EndGameRound( bool pRoundWon )
    {
        dragLineRenderer.enabled = false;
        dragTargetSprite.enabled = false;

        Singleton<RadialMenu>.Instance.Hide();

        if ( _battleLog != null )
        {
            _battleLog.cityID = _curLevelDetails.levelID;
            _battleLog.attackerID = Singleton<GameManager>.Instance.playerData.PlayerID;
            _battleLog.attackerName = Singleton<GameManager>.Instance.playerData.PlayerName;
            _battleLog.attackingChars = _startingPlayerIDs;
            _battleLog.timeStamp = GameManager.DateTimeToString( Singleton<GameManager>.Instance.netSyncClock.NowTime );
        }

        bool flawlessBattle = true;

        if ( pRoundWon )
        {
            // A flawless win needs every spawned starting hero present and at full health. One
            // hero at 99 of 100 health makes it false.
            if ( _allPlayers.Count == _startPlayerAmount )
            {
                for ( int i = 0; i < _allPlayers.Count; ++i )
                {
                    if ( _allPlayers[i].Health < _allPlayers[i].HealthMax )
                    {
                        flawlessBattle = false;
                        break;
                    }
                }

                if ( flawlessBattle )
                {
                    Singleton<AchievementManager>.Instance.TrackAction( AchievementActionType.FlawlessBattle, _curLevelDetails.levelID, 1 );
                }
            }
            else
            {
                flawlessBattle = false;
            }

            if ( _battleLog != null )
            {
                _battleLog.softCashWon = _curLevelDetails.softCashReward;
                _battleLog.winnerID = _battleLog.attackerID;

                ++Singleton<GameManager>.Instance.playerData.TotalPVPBattleWins;

                Singleton<AchievementManager>.Instance.TrackAction( AchievementActionType.WinPVPBattle, 1 );

                Singleton<GameManager>.Instance.playerData.SavePlayerDataRemotely();
            }
        }
        else
        {
            flawlessBattle = false;
            Singleton<AudioManager>.Instance.FadeOutAmbience( 0.3f );
            sfxContainer.PlayClip("Lost_QuickMusic");
            
            if ( _battleLog != null )
            {
                _battleLog.softCashWon = 0;
                _battleLog.winnerID = _battleLog.defenderID;
                _battleLog.canAvenge = false;

                ++Singleton<GameManager>.Instance.playerData.TotalPVPBattleLoses;

                Singleton<GameManager>.Instance.playerData.SavePlayerDataRemotely();
            }
        }

        // canRevenge is cleared here before StopGameRound runs. StopGameRound then skips its own
        // revenge send, so the log goes out once.
        if ( _battleLog != null )
        {
            if ( _battleLog.isRevengeBattle )
            {
                _battleLog.canRevenge = false;
            }
            if ( _battleLog.isAvengeBattle )
            {
                _battleLog.canAvenge = false;
            }
            PHPConnectManager.Instance.SendRequest_NewBattleLogEntry( _battleLog );
        }

        for ( int i = 0; i < _allPlayers.Count; ++i )
        {
            _allPlayers[i].SetSelected( false );
            if ( _allPlayers[i].CurrentTarget )
            {
                _allPlayers[i].CurrentTarget.ShowTarget( false );
            }

            _allPlayers[i].DeactivateAllSkillObjects();
        }

        if ( pRoundWon )
        {
            RoundWin();
        }
        else
        {
            RoundLose();
        }

        StopGameRound();
    }

    /// <summary>
    /// Empty hooks for subclasses. EndGameRound calls them before StopGameRound.
    /// </summary>
    public virtual void RoundWin()
    {
    }

    public virtual void RoundLose()
    {
    }

    public virtual void RestartGameRound( bool pUseContinue )
    {
        StartCoroutine( __RestartGameRound( pUseContinue ) );
    }

    /// <summary>
    /// Shared by the first start (from __Init) and by continue; both rebuild the heroes. A fresh
    /// start also resets score, enemies and waves. A continue instead restores the starting party
    /// and clears recovery, keeping the enemies and wave progress.
    /// </summary>
    public virtual IEnumerator __RestartGameRound( bool pUseContinue )
    {
        PauseGameRound();
        _isPlayerWinning = true;
        _isGameLoopRunning = false;
        _gameRoundState = GameRoundState.Initializing;

        _isPlayerSelected = false;

        PlayerCharacter[] tempPlayers = _allPlayers.ToArray();
        for ( int i = 0; i < tempPlayers.Length; ++i )
        {
            if ( tempPlayers[i] != null )
            {
                GameObject.Destroy( tempPlayers[i].gameObject );
            }
        }

        if ( pUseContinue )
        {
            // Restores the party slots from the snapshot, undoing the zeroing done by PlayerDied.
            Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID = _startingPlayerIDs.Clone() as int[];
            Singleton<GameManager>.Instance.playerData.SavePlayerDataRemotely();

            for ( int i = 0; i < _startingPlayerIDs.Length; ++i )
            {
                if ( _startingPlayerIDs[i] > 0 )
                {
                    int charDataIndex = Singleton<GameManager>.Instance.PlayerCharDataList.FindIndex(
                        delegate ( CharacterData element )
                        {
                            return element.id == _startingPlayerIDs[i];
                        }
                    );
                    // Recovery time is reset to now and the state to Recruited, so fallen heroes
                    // can spawn again.
                    Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex].curRecoveryTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
                    Singleton<GameManager>.Instance.playerData.SaveCharRecoveryTime( _startingPlayerIDs[i], Singleton<GameManager>.Instance.netSyncClock.NowTime );
                    Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex].charState = RecruitState.Recruited;
                    Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely( Singleton<GameManager>.Instance.PlayerCharDataList[charDataIndex] );
                }
            }

            // If the last wave was already spawned and no enemy is left, the round ends as won.
            if ( _enemies.Count <= 0 && _isWavesComplete )
            {
                EndGameRound( true );
            }

            for ( int i = 0; i < _enemies.Count; ++i )
            {
                // Each remaining character stops shooting and starts again after a random delay of
                // 2.4 to 3.6 seconds.
                BaseCharacter baseChar = _enemies[i] as BaseCharacter;

                if ( baseChar )
                {
                    baseChar.SetCanShoot( false, 0f );
                    baseChar.SetCanShoot( true, UnityEngine.Random.Range( 2.4f, 3.6f ) );
                }
            }
        }

        // Load flags are cleared before spawning, so AllPlayersLoaded waits for the new heroes.
        for ( int i = 0; i < _charactersLoaded.Length; ++i )
        {
            _charactersLoaded[i] = false;
        }

        foreach ( PlayerCharacter player in _allPlayers )
        {
            GameObject.Destroy( player.gameObject );
        }

        _allPlayers = new List<PlayerCharacter>( 0 );

        SpawnPlayers();

        while ( !AllPlayersLoaded )
        {
            yield return new WaitForEndOfFrame();
        }

        if ( !pUseContinue )
        {
            // Projectiles are set up only on a fresh start, from the enemy templates and the new
            // heroes.
            ProjectileManager.Instance.Initialize( GameManager.CastListTo<Actor>( _enemyPrefabs.ToArray() ), GameManager.CastListTo<Actor>( _allPlayers.ToArray() ) );
            for ( int i = 0; i < AllPlayers.Length; ++i )
            {
                AllPlayers[i].UpdateHealthBar();
            }
        }
        else
        {
            for ( int i = 0; i < AllPlayers.Length; ++i )
            {
                SpawnReviveEffect( AllPlayers[i].transform.position );
            }
        }

        Singleton<MenuManager>.Instance.screenSwipper.IsOutroAllowed = true;

        // The heroes were already confirmed loaded above, so this second wait normally passes at
        // once.
        while ( !AllPlayersLoaded )
        {
            yield return new WaitForSeconds( 0.5f );
        }

        _gameRoundHUD.Initialize( (Gameplay)this, false );
        // On a fresh start, enemies in play are deactivated back into the pool and the wave timer
        // is set to 0. The first RunningIdle frame then spawns wave one.
        if ( !pUseContinue )
        {
            _roundScore = 0;
            Actor[] tempEnemies = _enemies.ToArray();
            for ( int i = 0; i < tempEnemies.Length; ++i )
            {
                if ( tempEnemies[i] != null )
                {
                    tempEnemies[i].Deactivate();
                }

            }
            _enemies = new List<Actor>( 0 );
            _curWaveIndex = 0;
            _tmrWaveCountdown = 0f;
            _tmrSpawnCountdown = 0f;
        }
       
        // Counts one second of unscaled time, because timeScale is still 0 from PauseGameRound and
        // WaitForSeconds would never finish here.
        float time = 0f;
        while ( time < 1f )
        {
            time += Time.unscaledDeltaTime;
            yield return new WaitForEndOfFrame();
        }

        StartGameRound();
    }

    /// <summary>
    /// timeScale is global: at 0, deltaTime, physics and WaitForSeconds all stop for every object,
    /// not only this round.
    /// </summary>
    public void PauseGameRound()
    {
        Time.timeScale = 0f;
        _isPaused = true;
    }

    public void ResumeGameRound()
    {
        Time.timeScale = 1f;
        _isPaused = false;
    }

    /// <summary>
    /// Per-frame state machine. It does nothing until the stage is ready and skips all timing while
    /// paused.
    /// </summary>
    IEnumerator __GameRoundLoop()
    {
        _isGameLoopRunning = true;

        float delta = 0f;

        float tmrStartingMark = 0f;
        float tmrGameRoundTime = 0f;

        //Wait until stage has been initialized
        while ( !_isStageReady )
        {
            yield return new WaitForEndOfFrame();
        }

        while ( _isGameLoopRunning )
        {
            if ( !_isPaused )
            {
                delta = Time.deltaTime;

                switch ( _gameRoundState )
                {
                    // After STARTING_MARK_TIME seconds (declared as 2), heroes are unpaused and
                    // activated, enemies are unpaused, and the round-start callback fires.
                    case GameRoundState.StartingMark:
                        tmrStartingMark += delta;
                        if ( tmrStartingMark >= STARTING_MARK_TIME )
                        {
                            tmrStartingMark = 0f;

                            _gameRoundState = GameRoundState.RunningIdle;

                            for ( int i = 0; i < _allPlayers.Count; ++i )
                            {
                                if ( _allPlayers[i] != null )
                                {
                                    _allPlayers[i].UnpauseAction();
                                    _allPlayers[i].Activate();
                                }
                            }

                            for ( int i = 0; i < _enemies.Count; ++i )
                            {
                                if ( _enemies[i] != null )
                                {
                                    _enemies[i].UnpauseAction();
                                }
                            }

                            if ( _onRoundActionStartCallback != null )
                            {
                                _onRoundActionStartCallback();
                            }
                        }
                        break;

                    // When the countdown reaches zero a wave is requested and the countdown is set
                    // to waveInterval. While waves remain, __SpawnNextWave sets it again after its
                    // 3.8-second delay, so with an interval of 30 the next request comes about
                    // 33.8 seconds later.
                    case GameRoundState.RunningIdle:

                        tmrGameRoundTime += delta;
                        _tmrWaveCountdown -= delta;
                        _tmrSpawnCountdown -= delta;
                        if ( _tmrSpawnCountdown <= 0f )
                        {
                            _tmrSpawnCountdown = 15f;
                        }
                        if ( _tmrWaveCountdown <= 0f )
                        {
                            SpawnNextWave();

                            _tmrWaveCountdown = _curLevelDetails.waveInterval;
                        }
                        break;

                    // Ends the loop when it is still running and the state is RoundOver.
                    case GameRoundState.RoundOver:
                        _isGameLoopRunning = false;
                        break;
                }

                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }

        Log.Instance.Add( "Clean Up" );
        _isGameLoopRunning = false;
    }

    /// <summary>
    /// Spawn callback for heroes. The load flag is indexed by arrival order, which works because
    /// __SpawnPlayers requests heroes one at a time.
    /// </summary>
    public void SetPlayer( BaseCharacter pChar )
    {
        PlayerCharacter targController = pChar as PlayerCharacter;

        if ( targController != null )
        {
            _allPlayers.Add( targController );
            _charactersLoaded[_allPlayers.Count - 1] = true;
            targController.team = Team.Player;
        }

        pChar.gameObject.transform.SetParent( actorsParent, true );
        pChar.gameObject.layer = LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER );
        pChar.weapon.gameObject.layer = LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_PROJECTILE );
        pChar.transform.eulerAngles = PLAYER_START_ROTATION;

        // Heroes stay paused until the StartingMark countdown ends in __GameRoundLoop.
        pChar.PauseAction();
        pChar.navMeshAgent.enabled = true;

        // Without a castle layout, attack range and area radius grow by 30% (10 becomes 13), and
        // the weapon stats are recalculated from them.
        if ( currentCastleLayout == null )
        {
            pChar.totalAttackRange += pChar.totalAttackRange * 0.3f;
            pChar.totalAOERadius += pChar.totalAOERadius * 0.3f;
            pChar.weapon.weaponData.UpdateStatsWithActor( pChar );
        }

        _isCurPlayerLoaded = true;
    }

    /// <summary>
    /// Spawn callback for enemy templates. Each template is hidden, parented, given enemy layers
    /// and stored once. PVP heroes are accepted as templates too.
    /// </summary>
    public void SetEnemyPrefab( BaseCharacter pChar )
    {
        EnemyCharacter targController = pChar as EnemyCharacter;
        PlayerCharacter playerController = pChar as PlayerCharacter;

        pChar.transform.SetParent( actorsParent, true );

        if ( targController != null )
        {
            targController.gameObject.SetActive( false );
            if ( !_enemyPrefabs.Contains( targController ) )
            {
                _enemyPrefabs.Add( targController );
            }
        }
        if ( playerController != null )
        {
            playerController.gameObject.SetActive( false );
            if ( !_enemyPrefabs.Contains( playerController ) )
            {
                _enemyPrefabs.Add( playerController );
            }
        }

        pChar.gameObject.layer = LayerMask.NameToLayer( GlobalGUIValues.LAYER_ENEMY );
        pChar.weapon.gameObject.layer = LayerMask.NameToLayer( GlobalGUIValues.LAYER_ENEMY_PROJECTILE );
        pChar.navMeshAgent.enabled = true;

        if ( _enemyPrefabs.Count >= _enemyIDsInLevel.Length )
        {
            _isEnemyPrefabsLoaded = true;
        }
    }

    public void SpawnPlayers()
    {
        StartCoroutine( __SpawnPlayers() );
    }

    /// <summary>
    /// Spawns heroes in party-slot order, waiting for each SetPlayer callback before requesting the
    /// next. It then sizes the target markers from the first hero, so at least one hero must spawn.
    /// </summary>
    IEnumerator __SpawnPlayers()
    {
        CharacterData charData = null;
        GameObject prefab = null;
        GameObject tempObj = null;
        Vector3 spawnPos = Vector3.zero;

        int[] ids = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
        for ( int i = 0; i < ids.Length; ++i )
        {
            if ( ids[i] < 1 )
            {
                continue;
            }

            charData = Singleton<GameManager>.Instance.GetPlayerCharacterData( ids[i] );
            // The random fallback uses float ranges in the left part of the field, 2 units in from
            // the walls. Wall coordinates are first truncated toward zero, so a left wall at x
            // -8.7 gives a lower bound of -6.
            if ( i < playerSpawnPoints.Length )
            {
                spawnPos = playerSpawnPoints[i].position;
            }
            else
            {
                spawnPos.x = UnityEngine.Random.Range( (int)leftWall.transform.position.x + 2f, (int)playerCenterWall.transform.position.x - 2f );
                spawnPos.y = groundPlane.position.y;
                spawnPos.z = UnityEngine.Random.Range( (int)bottomWall.transform.position.z + 2f, (int)topWall.transform.position.z - 2f );
            }

            Singleton<GameManager>.Instance.SpawnCharacterForBattle( Singleton<GameManager>.Instance.playerData, charData, (Gameplay)this, spawnPos, Quaternion.identity, Vector3.one * GameRoundControl.HERO_SPAWN_SIZE, SetPlayer );

            while ( !_isCurPlayerLoaded )
            {
                yield return new WaitForEndOfFrame();
            }
            _isCurPlayerLoaded = false;
        }
        // Setting transform.parent keeps the world transform, so parenting to the first hero,
        // setting local scale 2 and parenting back leaves each marker at twice the hero's scale.
        // The move marker's resulting scale becomes the shared default.
        Transform oldParent = dragTargetSprite.transform.parent;
        dragTargetSprite.transform.parent = _allPlayers[0].transform;
        dragTargetSprite.transform.localScale = new Vector3( 2f, 2f, 2f );
        dragTargetSprite.transform.parent = oldParent;

        oldParent = moveTargetSprite.transform.parent;
        moveTargetSprite.transform.parent = _allPlayers[0].transform;
        moveTargetSprite.transform.localScale = new Vector3( 2f, 2f, 2f );
        moveTargetSprite.transform.parent = oldParent;

        _moveSpriteDefaultScale = moveTargetSprite.transform.localScale;

        yield return new WaitForEndOfFrame();
    }

    public void SpawnNextWave()
    {
        StartCoroutine( __SpawnNextWave() );
    }

    /// <summary>
    /// After a pause-aware delay of 2 s and then 1.8 s (both scaled), spawns the wave at
    /// _curWaveIndex and advances the index. _isWavesComplete is set once the index reaches
    /// waveTotal, including on calls made after the last wave.
    /// </summary>
    IEnumerator __SpawnNextWave()
    {
        if ( _curWaveIndex < _curLevelDetails.waveTotal )
        {
            yield return new WaitForSeconds( 2f );

            while ( _isPaused )
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds( 1.8f );

            while ( _isPaused )
            {
                yield return new WaitForEndOfFrame();
            }

            _isTweening = false;

            _tmrWaveCountdown = _curLevelDetails.waveInterval;

            WaveData curWave = _curLevelDetails.waves[_curWaveIndex];

            for ( int i = 0; i < _allPlayers.Count; ++i )
            {
                if ( _allPlayers[i].IsDead ) continue;

                // Living heroes left of the left wall are moved 0.4 units inside it before the
                // wave arrives.
                if ( _allPlayers[i].transform.position.x < leftWall.transform.position.x )
                {
                    _allPlayers[i].transform.position = new Vector3( leftWall.transform.position.x + 0.4f, _allPlayers[i].transform.position.y, _allPlayers[i].transform.position.z );
                }
            }

            for ( int i = 0; i < _enemies.Count; ++i )
            {
                if ( _enemies[i].IsDead ) continue;

                if ( !_isRallyActive )
                { 
                    _enemies[i].UnpauseAction();
                }
            }
            for ( int i = 0; i < curWave.waveCharacters.Length; ++i )
            {
                while ( _isPaused )
                {
                    yield return new WaitForEndOfFrame();
                }
                // Entries spawn one after another; each spawn coroutine is yielded, so the next
                // starts only when it finishes. In PVP the defender's upgrade row at the same
                // index is passed along.
                yield return StartCoroutine( __SpawnEnemy(
                    curWave.waveCharacters[i].charID,
                    curWave.waveCharacters[i].amount,
                    _battleLog != null ? _battleLog.defendingCharUpgrades[i] : null
                ) );

                while ( _isPaused )
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            _curWaveIndex++;
        }

        if ( _curWaveIndex >= _curLevelDetails.waveTotal )
        {
            _isWavesComplete = true;
        }
    }

    /// <summary>
    /// Spawns one unit of the given ID with no upgrades.
    /// </summary>
    public void SpawnEnemy( int pCharID )
    {
        StartCoroutine( __SpawnEnemy( pCharID, 1, null ) );
    }

    /// <summary>
    /// For each unit it picks a spawn point and takes an inactive pooled actor of this ID, or
    /// clones one from the template. It then reinitialises the actor with fresh character data,
    /// arms it and adds it to _enemies, waiting 0.15 seconds between units.
    /// </summary>
    IEnumerator __SpawnEnemy( int pCharID, int pAmount, int[] pCharUpgrades )
    {
        CharacterData charData = null;
        Actor unusedObj = null;
        GameObject tempObj = null;
        Vector3 spawnPos = Vector3.zero;
        Vector3 offScreenPos = Vector3.zero;

        float offset = 0f;

        for ( int i = 0; i < pAmount; ++i )
        {
            _isEnemyPrefabsLoaded = false;

            // Both arguments are ints, so the integer overload of Random.Range is used and its
            // upper bound is excluded. Walls at x 5.4 and 18.9 give a whole-number x from 5 to 17.
            spawnPos.x = UnityEngine.Random.Range( (int)enemyCenterWall.transform.position.x, (int)rightWall.transform.position.x );
            spawnPos.y = 0f;
            spawnPos.z = UnityEngine.Random.Range( (int)bottomWall.transform.position.z, (int)topWall.transform.position.z );

            // Each unit appears this far to the right of the sampled point: 7.5 units, or 4 in
            // PVP.
            float xOffset = 7.5f;
            if ( _battleLog != null )
            {
                xOffset = 4f;
            }

            offScreenPos.x = spawnPos.x + xOffset;
            offScreenPos.y = spawnPos.y;
            offScreenPos.z = spawnPos.z;
            offset = offScreenPos.x - spawnPos.x;

            unusedObj = _enemyPool.Find(
                delegate ( Actor element )
                {
                    return element.myActorData.id == pCharID && !element.IsActive;
                }
            );
            // When every pooled actor of this ID is in use, a new one is cloned from the template,
            // kept across scene loads with DontDestroyOnLoad, and added to the pool.
            if ( unusedObj == null )
            {
                Actor newPrefab = _enemyPrefabs.Find(
                    delegate ( Actor element )
                    {
                        return element.myActorData.id == pCharID;
                    }
                );

                UnityEngine.Object newEnemyObj = GameObject.Instantiate( newPrefab.gameObject, offScreenPos, Quaternion.identity );
                GameObject enemyGO = newEnemyObj as GameObject;

                Actor newEnemy = enemyGO.GetComponent<Actor>();

                GameObject.DontDestroyOnLoad( enemyGO );
                unusedObj = newEnemy;
                _enemyPool.Add( newEnemy );
            }

            // PVP defenders use player character data and other rounds use monster data. A copy is
            // passed to the unit.
            charData = ( _battleLog != null ? Singleton<GameManager>.Instance.GetPlayerCharacterData( pCharID ) : Singleton<GameManager>.Instance.GetMonsterCharacterData( pCharID ) ).ReturnCopy();
            unusedObj.transform.parent = null;
            unusedObj.transform.localPosition = offScreenPos;
            unusedObj.transform.localRotation = Quaternion.identity;
            unusedObj.team = Team.Enemy;
            unusedObj.gameObject.SetActive( true );
            unusedObj.transform.SetParent( actorsParent, true );

            BaseCharacter baseChar = unusedObj.GetComponent<BaseCharacter>();
            if ( baseChar )
            {
                baseChar.Initialize( (Gameplay)this, charData );
            }
            else
            {
                unusedObj.Initialize( (Gameplay)this, charData );
            }
            unusedObj.Activate();

            PlayerCharacter playerController = unusedObj as PlayerCharacter;
            // Heroes fighting on the defender's side are mirrored on z, turned 70 degrees, and
            // given a random move speed between 2 and 4.
            if ( playerController != null )
            {
                playerController.animControl.transform.localScale = new Vector3( playerController.animControl.transform.localScale.x, playerController.animControl.transform.localScale.y, -playerController.animControl.transform.localScale.z );
                playerController.animControl.transform.eulerAngles = new Vector3( playerController.animControl.transform.eulerAngles.x, playerController.animControl.transform.eulerAngles.y - 70f, playerController.animControl.transform.eulerAngles.z );
                playerController.transform.localScale = Vector3.one * GameRoundControl.HERO_SPAWN_SIZE;
                unusedObj.myActorData.moveSpeed = UnityEngine.Random.Range( 2f, 4f );
            }

            PlaceableObject placeableObject = unusedObj.GetComponent<PlaceableObject>();
            if ( placeableObject != null )
            {
                placeableObject.boxCollider.enabled = false;
            }

            // Each unit gets a new weapon built from its own character data.
            WeaponData weaponData = new WeaponData();
            weaponData.SetStatsWithCharData( charData );
            unusedObj.InitWeapon( weaponData );

            unusedObj.gameObject.layer = LayerMask.NameToLayer( "Enemy" );

            _enemies.Add( unusedObj );

            yield return new WaitForSeconds( 0.15f );

        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Ignored unless the round loop is running. Takes the first inactive drop from the matching
    /// pool and clones element 0 when all are in use. Unlisted types fall back to the gold pool
    /// during the lookup.
    /// </summary>
    public void SpawnItemDrop( ResourceType pDropType, int pDropAmount, Vector3 pWorldPosition )
    {
        if ( !_isGameLoopRunning )
        {
            return;
        }

        GameObject newItemDropGO = null;

        ItemDrop itemDrop = null;
        ItemDrop newItem = null;

        switch ( pDropType )
        {
            case ResourceType.Gold:
            default:
                itemDrop = _goldItemDropPool.Find(
                    delegate ( ItemDrop element )
                    {
                        return !element.IsActive;
                    }
                );
                break;
            case ResourceType.Gem:
                itemDrop = _gemItemDropPool.Find(
                    delegate ( ItemDrop element )
                    {
                        return !element.IsActive;
                    }
                );
                break;
            case ResourceType.Wood:
                itemDrop = _woodItemDropPool.Find(
                    delegate ( ItemDrop element )
                    {
                        return !element.IsActive;
                    }
                );
                break;
            case ResourceType.Iron:
                itemDrop = _ironItemDropPool.Find(
                    delegate ( ItemDrop element )
                    {
                        return !element.IsActive;
                    }
                );
                break;
            case ResourceType.Elixir:
                itemDrop = _elixirItemDropPool.Find(
                    delegate ( ItemDrop element )
                    {
                        return !element.IsActive;
                    }
                );
                break;
        }

        if ( itemDrop == null )
        {
            switch ( pDropType )
            {
                case ResourceType.Gold:
                    newItemDropGO = GameObject.Instantiate( _goldItemDropPool[0].gameObject, Vector3.zero, Quaternion.identity ) as GameObject;
                    newItem = newItemDropGO.GetComponent<ItemDrop>();
                    _goldItemDropPool.Add( newItem );
                    break;
                case ResourceType.Gem:
                    newItemDropGO = GameObject.Instantiate( _gemItemDropPool[0].gameObject, Vector3.zero, Quaternion.identity ) as GameObject;
                    newItem = newItemDropGO.GetComponent<ItemDrop>();
                    _gemItemDropPool.Add( newItem );
                    break;
                case ResourceType.Wood:
                    newItemDropGO = GameObject.Instantiate( _woodItemDropPool[0].gameObject, Vector3.zero, Quaternion.identity ) as GameObject;
                    newItem = newItemDropGO.GetComponent<ItemDrop>();
                    _woodItemDropPool.Add( newItem );
                    break;
                case ResourceType.Iron:
                    newItemDropGO = GameObject.Instantiate( _ironItemDropPool[0].gameObject, Vector3.zero, Quaternion.identity ) as GameObject;
                    newItem = newItemDropGO.GetComponent<ItemDrop>();
                    _ironItemDropPool.Add( newItem );
                    break;
                case ResourceType.Elixir:
                    newItemDropGO = GameObject.Instantiate( _elixirItemDropPool[0].gameObject, Vector3.zero, Quaternion.identity ) as GameObject;
                    newItem = newItemDropGO.GetComponent<ItemDrop>();
                    _elixirItemDropPool.Add( newItem );
                    break;
            }
            GameObject.DontDestroyOnLoad( newItemDropGO );
            itemDrop = newItem;
        }
        itemDrop.Initialize( pDropType, pDropAmount, pWorldPosition );

        itemDrop.Activate();
        // VelocityChange adds 2.5 units per second of upward speed regardless of mass; WakeUp
        // makes a sleeping body react.
        itemDrop.GetComponent<Rigidbody>().AddForce( Vector3.up * 2.5f, ForceMode.VelocityChange );

        itemDrop.GetComponent<Rigidbody>().WakeUp();
    }

    /// <summary>
    /// Fully heals every hero in _allPlayers.
    /// </summary>
    public void ActivateSabotage_Heal()
    {
        for ( int i = 0; i < _allPlayers.Count; ++i )
        {
            _allPlayers[i].HealHealthFully();
        }
    }

    /// <summary>
    /// Each activation adds 21 seconds. The coroutine starts only if the boost is not already
    /// active, so repeated activations extend the one that is running.
    /// </summary>
    public void ActivateSabotage_AutoFire( UILabel pTimerLabel )
    {
        _tmrAutoFireLength += 21f;

        if ( !_isAutoFireActive )
        {
            StartCoroutine( "__ActivateAutoFire", pTimerLabel );
        }
    }

    IEnumerator __ActivateAutoFire( UILabel pTimerLabel )
    {
        _isAutoFireActive = true;
        float deltaTime = 0f;

        float intervalDelay = 1f;
        float tmrInterval = intervalDelay;

        yield return new WaitForEndOfFrame();

        pTimerLabel.text = string.Empty;
        _isAutoFireActive = false;
        _tmrAutoFireLength = 0f;
    }

    /// <summary>
    /// Stacks the same way as the other 21-second boosts.
    /// </summary>
    public void ActivateSabotage_Shield( UILabel pTimerLabel )
    {
        _tmrShieldLength += 21f;

        if ( _isShieldActive == false )
        {
            StartCoroutine( "__ActivateShield", pTimerLabel );
        }
    }

    /// <summary>
    /// Raises each hero's four defences by 100 minus their current value (fire defence 35 gets +65)
    /// and shows a shield effect. It counts down only while unpaused, then subtracts the stored
    /// amounts so exactly what was added comes off.
    /// </summary>
    IEnumerator __ActivateShield( UILabel pTimerLabel )
    {
        _isShieldActive = true;

        float defBoost = 0f;

        float curDelta = 0f;

        float flickerStartTime = 5f;

        float flickerIntervalMin = 0.2f;
        float flickerIntervalMax = 0.5f;
        float flickerLengthMin = 0.15f;
        float flickerLengthMax = 0.05f;

        float tmrFlickerInterval = 0;
        float tmrFlickerLength = flickerLengthMin;

        bool isFlickering = false;

        float[][] defMatrix = new float[_allPlayers.Count][];
        GenericLoopingParticleEffect[] particleEffects = new GenericLoopingParticleEffect[_allPlayers.Count];

        for ( int i = 0; i < _allPlayers.Count; ++i )
        {
            defMatrix[i] = new float[4];
            defMatrix[i][0] = 100f - _allPlayers[i].myActorData.fireDefence;
            defMatrix[i][1] = 100f - _allPlayers[i].myActorData.iceDefence;
            defMatrix[i][2] = 100f - _allPlayers[i].myActorData.physicalDefence;
            defMatrix[i][3] = 100f - _allPlayers[i].myActorData.poisonDefence;
            _allPlayers[i].ApplyDefenceBoost( defMatrix[i][0], ElementType.Fire );
            _allPlayers[i].ApplyDefenceBoost( defMatrix[i][1], ElementType.Ice );
            _allPlayers[i].ApplyDefenceBoost( defMatrix[i][2], ElementType.Physical );
            _allPlayers[i].ApplyDefenceBoost( defMatrix[i][3], ElementType.Poison );
            particleEffects[i] = Singleton<ParticleManager>.Instance.StartLoopingParticleEffect( ParticleEffectType.Boost_ShieldEffect, _allPlayers[i].transform, true, UnityEngine.LayerMask.NameToLayer( "Player" ) ) as GenericLoopingParticleEffect;
        }

        while ( _tmrShieldLength >= 0f )
        {
            curDelta = Time.deltaTime;
            if ( !_isPaused )
            {
                _tmrShieldLength -= curDelta;
            }
            // Shows the remaining whole seconds: 21.6 shows "00:21" and 7.4 shows "00:07".
            pTimerLabel.text = "00:" + ( _tmrShieldLength >= 10f ? string.Empty : "0" ) + ( (int)_tmrShieldLength ).ToString();

            // In the last five seconds the shield effect flickers off and on at random intervals.
            // Leaving that window turns it back on.
            if ( _tmrShieldLength < flickerStartTime )
            {
                if ( !isFlickering )
                {
                    tmrFlickerInterval -= curDelta;

                    if ( tmrFlickerInterval <= 0f )
                    {
                        for ( int i = 0; i < particleEffects.Length; ++i )
                        {
                            particleEffects[i].primarySystem.GetComponent<Renderer>().enabled = false;
                        }
                        tmrFlickerInterval = UnityEngine.Random.Range( flickerIntervalMin, flickerIntervalMax );
                        isFlickering = true;
                    }
                }
                else
                {
                    tmrFlickerLength -= curDelta;

                    if ( tmrFlickerLength <= 0f )
                    {
                        for ( int i = 0; i < particleEffects.Length; ++i )
                        {
                            particleEffects[i].primarySystem.GetComponent<Renderer>().enabled = true;
                        }
                        tmrFlickerLength = UnityEngine.Random.Range( flickerLengthMin, flickerLengthMax );
                        isFlickering = false;
                    }
                }
            }
            else if ( isFlickering )
            {
                for ( int i = 0; i < particleEffects.Length; ++i )
                {
                    particleEffects[i].primarySystem.GetComponent<Renderer>().enabled = true;
                }
                tmrFlickerLength = UnityEngine.Random.Range( flickerLengthMin, flickerLengthMax );
                isFlickering = false;
            }
            yield return new WaitForEndOfFrame();
        }
        for ( int i = 0; i < _allPlayers.Count; ++i )
        {
            _allPlayers[i].ApplyDefenceBoost( -defMatrix[i][0], ElementType.Fire );
            _allPlayers[i].ApplyDefenceBoost( -defMatrix[i][1], ElementType.Ice );
            _allPlayers[i].ApplyDefenceBoost( -defMatrix[i][2], ElementType.Physical );
            _allPlayers[i].ApplyDefenceBoost( -defMatrix[i][3], ElementType.Poison );
        }

        pTimerLabel.text = string.Empty;

        for ( int i = 0; i < particleEffects.Length; ++i )
        {
            particleEffects[i].Stop();
        }
        _isShieldActive = false;
        _tmrShieldLength = 0f;
    }

    public void ActivateSabotage_Rage( UILabel pTimerLabel )
    {
        _tmrRageLength += 21f;

        if ( _isRageActive == false )
        {
            StartCoroutine( "__ActivateRage", pTimerLabel );
        }
    }

    /// <summary>
    /// Shows a rage effect on every hero for the duration and counts down only while unpaused.
    /// </summary>
    IEnumerator __ActivateRage( UILabel pTimerLabel )
    {
        _isRageActive = true;

        float rageBoost = 0f;

        BaseParticleEffect[] particleEffects = new BaseParticleEffect[_allPlayers.Count];

        for ( int i = 0; i < _allPlayers.Count; ++i )
        {
            particleEffects[i] = Singleton<ParticleManager>.Instance.StartLoopingParticleEffect( ParticleEffectType.Boost_RageEffect, _allPlayers[i].transform, true, UnityEngine.LayerMask.NameToLayer( "Player" ) );
        }

        while ( _tmrRageLength >= 0f )
        {
            if ( !_isPaused )
            {
                _tmrRageLength -= Time.deltaTime;
            }
            pTimerLabel.text = "00:" + ( _tmrRageLength >= 10f ? string.Empty : "0" ) + ( (int)_tmrRageLength ).ToString();

            yield return new WaitForEndOfFrame();
        }
        pTimerLabel.text = string.Empty;

        for ( int i = 0; i < particleEffects.Length; ++i )
        {
            particleEffects[i].Stop();
        }
        _isRageActive = false;
        _tmrRageLength = 0f;
    }

    /// <summary>
    /// Adds GameManager.RAIN_OF_FIRE_TIME to the timer and starts the effect if it is not running.
    /// </summary>
    public void ActivateSabotage_RainOfFire( Actor pCharacter )
    {
        _tmrRainFireLength += GameManager.RAIN_OF_FIRE_TIME;

        if ( !_isRainFireActive )
        {
            StartCoroutine( "__ActivateRainOfFire", pCharacter );
        }
    }

    /// <summary>
    /// Fireball damage is the heroes' combined attack damage, with a minimum of 15. Each unpaused
    /// second it drops a volley around the character's current target, or around the character
    /// itself; the target is read again for each volley.
    /// </summary>
    protected IEnumerator __ActivateRainOfFire( Actor pCharacter )
    {
        _isRainFireActive = true;

        float minBallDamage = 15f;

        int waves = 4;
        int ballsPerWave = 5;
        float deltaTime = 0f;
        float timeBetween = 1f;
        float tmrInterval = timeBetween;

        float fireballDamage = 0f;

        GameObject projPrefab = Resources.Load( "Props/Prop_FireballRegular" ) as GameObject;

        for ( int i = 0; i < _allPlayers.Count; ++i )
        {
            if ( _allPlayers[i] != null )
            {
                fireballDamage += _allPlayers[i].totalAttackDamage;
            }
        }

        if ( fireballDamage < minBallDamage )
        {
            fireballDamage = minBallDamage;
        }

        while ( _tmrRainFireLength >= 0f )
        {
            StartCoroutine( __SpawnRainOfFireFireballs( pCharacter.CurrentTarget != null ? pCharacter.CurrentTarget.transform.position : pCharacter.transform.position, projPrefab, fireballDamage, ballsPerWave ) );

            tmrInterval = timeBetween;

            while ( tmrInterval >= 0f )
            {
                if ( !_isPaused )
                {
                    deltaTime = Time.deltaTime;

                    _tmrRainFireLength -= deltaTime;
                    tmrInterval -= deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }
        }
        _isRainFireActive = false;
        _tmrRainFireLength = 0f;
    }

    /// <summary>
    /// Each ball spawns 10 units up, within 3 units of the point on x and z, faces down and is
    /// pushed at 15 to 40 units per second. Area damage is half the hit damage, so 40 gives 20 over
    /// radius 2. Balls are 0.3 unpaused seconds apart, so five take about 1.5 seconds and volleys
    /// overlap.
    /// </summary>
    protected IEnumerator __SpawnRainOfFireFireballs( Vector3 pPosition, GameObject pPrefab, float pFireballDamage, int pBallsPerWave )
    {
        GameObject projObj = null;
        Projectile_OLD proj = null;

        Vector3 pos = Vector3.zero;

        float delayTime = 0.3f;
        float tmrDelay = delayTime;

        WeaponData wData = new WeaponData();
        wData.elementType = ElementType.Fire;
        wData.attackDamageBonus = pFireballDamage;
        wData.aoeDamage = pFireballDamage / 2;
        wData.aoeRadius = 2;
        wData.aoeDotLength = 3;
        wData.aoeDotInterval = 1;

        for ( int i = 0; i < pBallsPerWave; ++i )
        {
            pos.x = UnityEngine.Random.Range( pPosition.x - 3f, pPosition.x + 3f );
            pos.z = UnityEngine.Random.Range( pPosition.z - 3f, pPosition.z + 3f );
            pos.y = 10;

            projObj = GameObject.Instantiate( pPrefab, pos, Quaternion.identity ) as GameObject;
            proj = projObj.GetComponent<Projectile_OLD>();
            proj.transform.forward = Vector3.down;
            proj.Initialize( null, wData, Team.Player );
            proj.ExplodeOnGroundImpact = true;
            proj.DestroyOnImpact = true;
            proj.Activate( 1f );

            GameManager.SetLayerRecursively( proj.gameObject, LayerMask.NameToLayer( "PlayerProjectile" ) );
            proj.myRigidbody.AddForce( proj.transform.forward * UnityEngine.Random.Range( 15f, 40f ), ForceMode.VelocityChange );

            while ( tmrDelay >= 0f )
            {
                if ( !_isPaused )
                {
                    tmrDelay -= Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            tmrDelay = delayTime;
        }
    }

    public void ActivateSabotage_Rally( UILabel pTimerLabel )
    {
        _tmrRallyLength += 21f;

        if ( _isRallyActive == false )
        {
            StartCoroutine( "__ActivateRally", pTimerLabel );
        }
    }

    /// <summary>
    /// While this runs, __SpawnNextWave leaves enemies already on the field paused. The label
    /// counts down unpaused time.
    /// </summary>
    IEnumerator __ActivateRally( UILabel pTimerLabel )
    {
        _isRallyActive = true;

        float intervalDelay = 1f;
        float tmrInterval = intervalDelay;

        while ( _tmrRallyLength >= 0f )
        {
            if ( !_isPaused )
            {
                _tmrRallyLength -= Time.deltaTime;
            }
            if ( !_isPaused )
            {
                tmrInterval -= Time.deltaTime;

                if ( tmrInterval <= 0f )
                {
                    tmrInterval = intervalDelay;
                }
            }

            pTimerLabel.text = "00:" + ( _tmrRallyLength >= 10f ? string.Empty : "0" ) + ( (int)_tmrRallyLength ).ToString();

            yield return new WaitForEndOfFrame();
        }

        pTimerLabel.text = string.Empty;

        _isRallyActive = false;
        _tmrRallyLength = 0f;
    }

    public void SpawnReviveEffect( Vector3 pPosition )
    {
        StartCoroutine( __SpawnReviveEffect( pPosition ) );
    }

    /// <summary>
    /// The revive particles are destroyed after one second of scaled time.
    /// </summary>
    IEnumerator __SpawnReviveEffect( Vector3 pPosition )
    {
        GameObject myGO = GameObject.Instantiate( Resources.Load( "Particles/Particles_Revive" ), Vector3.zero, Quaternion.identity ) as GameObject;
        myGO.transform.position = pPosition;

        yield return new WaitForSeconds( 1f );

        GameObject.Destroy( myGO );
    }

    /// <summary>
    /// A null drop adds nothing.
    /// </summary>
    public void AddLoot( ItemDrop pItemDrop )
    {
        if ( pItemDrop != null )
        {
            AddLoot( pItemDrop.dropType, pItemDrop.itemAmount );
        }
    }

    /// <summary>
    /// Adds the amount to the matching loot total. Gems have no total here, but the HUD is notified
    /// for every type.
    /// </summary>
    public void AddLoot( ResourceType pResourceType, int pAmount )
    {
        switch ( pResourceType )
        {
            case ResourceType.Gold:
                _goldLoot += pAmount;
                break;
            case ResourceType.Wood:
                _woodLoot += pAmount;
                break;
            case ResourceType.Iron:
                _ironLoot += pAmount;
                break;
            case ResourceType.Elixir:
                _elixirLoot += pAmount;
                break;
        }
        if ( GameRoundHUD != null )
        {
            GameRoundHUD.AddLoot( pResourceType );
        }
    }
}

/*
 * Runs a single battle round, from setup through per-frame input, pausing and deaths to the
 * end-of-round results. Initialize starts a coroutine that resets loot and timers. It spawns the
 * party heroes one at a time, each finishing through the SetPlayer callback, then registers the
 * scene's enemies and structures in _enemies and counts the defences that count toward the star.
 * Update sends touches to drag or tap targeting and counts down the clock in PVP and validation
 * rounds, and LateUpdate eases the camera toward the active heroes. PlayerDied and EnemyDied can
 * end the round through EndGameRound, which fills the battle log and hands off to a win or lose
 * handler for the round type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Gameplay script. Contains all code covering the gameplay aspect.
/// </summary>
public class Gameplay : GameRoundControl
{
    /// <summary>
    /// Actor data id that, together with ActorType.Defense, marks a wall. Outside validation rounds
    /// DefenseCountTowardsTotal leaves such walls out of the defences-star count.
    /// </summary>
    public const int WALL_ACTOR_ID = 2; //hard reference to the wall damageableID
    /// <summary>
    /// LateUpdate adds this to the averaged hero position to get the camera container's goal, so
    /// the view stays above the heroes and offset diagonally from them.
    /// </summary>
    public static Vector3 CAMERA_OFFSET = new Vector3(-6.5f, 10.0f, -6.5f);
	public static float HERO_SWAP_DISABLED_DELAY = 10.0f;
	/// <summary>
	/// Seconds __WaitToEndGameRound waits after the castle heart dies before it calls
	/// EndGameRound(true).
	/// </summary>
	public static float WAIT_TIME_AFTER_HEART_DESTROYED = 1.2f;
	/// <summary>
	/// Used twice in __EndGameRoundFromTimeout: as the duration of the "Time's Up" alert and as the
	/// wait before the timed-out round ends as a loss.
	/// </summary>
	public static float WAIT_TIME_PVP_TIMES_UP = 2.0f;
	/// <summary>
	/// When true, and the round is not a validation round, PlayerDied puts a dead hero into the
	/// Recovering state with a deadline and empties the hero's party slot, then saves both
	/// remotely.
	/// </summary>
	public static bool REQUIRE_HERO_RECOVERY = false;
	/// <summary>
	/// Window for a repeated tap on the same enemy. At positive infinity the elapsed-time test
	/// always passes, so the double-tap branch depends only on whether the tapped enemy matches the
	/// last one.
	/// </summary>
	public static float DOUBLE_TAP_TIME_LIMIT = float.PositiveInfinity;
	/// <summary>
	/// A held press turns into a hero drag once the pointer moves more than this many screen pixels
	/// from where it went down, or once DRAG_MINIMUM_TIME passes. Either condition alone is enough.
	/// </summary>
	public static float DRAG_MINIMUM_DISTANCE = 15.0f;
	public static float DRAG_MINIMUM_TIME = 0.25f;
	public static float MANA_PER_BAR = 10.0f;
	public static float ACTIVE_HERO_MUGSHOT_ALPHA = 0.75f;
	/// <summary>
	/// World Y given to the single-hero move marker. ShowMoveTargetAnim keeps only X and Z of the
	/// position passed in and uses this value for Y.
	/// </summary>
	public static float MOVE_TARGET_Y_ANCHOR_POSITION = 0.2f;
	/// <summary>
	/// Raised first thing in EndGameRound, before anything is paused or logged, with whether the
	/// round was won.
	/// </summary>
	public delegate void OnEndGameRound( bool pRoundWon );
	public event OnEndGameRound onEndGameRound;

	/// <summary>
	/// Raised when a tap's raycast lands on an enemy handle whose parent has an Actor, whether or
	/// not any hero accepted that enemy as a target.
	/// </summary>
	public delegate void OnEnemySelected( );
	public event OnEnemySelected onEnemySelected;

	/// <summary>
	/// Gets the all players.
	/// </summary>
	/// <value>The all players.</value>
	override public PlayerCharacter[] AllPlayers
	{ get { return _allPlayers.ToArray( ); } }

	/// <summary>
	/// Gets the active players.
	/// </summary>
	/// <value>The active players.</value>
	public PlayerCharacter[] ActivePlayers
	{ get { return _activePlayers.ToArray( ); } }
	
	/// <summary>
	/// Gets the enemies.
	/// </summary>
	/// <value>The enemies.</value>
	public Actor[] Enemies
	{ get { return _enemies.ToArray( ); } }
	
	/// <summary>
	/// Gets a value indicating whether this instance is game loop running.
	/// </summary>
	/// <value><c>true</c> if this instance is game loop running; otherwise, <c>false</c>.</value>
	public bool IsGameLoopRunning
	{ get { return _isGameLoopRunning; } }
	
	/// <summary>   
	/// The drag line renderer tile size.  By default the dragline plane tiling x value is 0.3
	/// </summary>
	public float dragLineRendererTileSize = 0.3f;

	public List<PlaceableData> _curCastleLayout;
	
	/// <summary>
	/// The single-hero and two-hero move markers. Each one shrinks to 0.1 scale over 1.25 seconds
	/// of unscaled time and is then hidden.
	/// </summary>
	public Image moveTargetImage;
	public Image groupMoveTargetImage;
	public Color ENEMY_DAMAGE_COLOR = new Color( 1f, 0.8f, 0f, 1f );
	public Color PLAYER_DAMAGE_COLOR = new Color( 0.96f, 0.14f, 0f, 1f );
	
	/// <summary>
	/// Set once __Initialize has registered actors, initialized the HUD and started the projectile
	/// manager.
	/// </summary>
	protected bool _isInited = false;
	public float switchTime = 2.0f;
	
	/// <summary>
	/// Changes many rules: which structures count for the defences star, whether the clock counts
	/// down, whether items drop, whether heroes need recovery, and which win or lose handler runs.
	/// </summary>
	public bool isValidationRound = false;
	/// <summary>
	/// True from the moment a held press crosses a drag threshold until release. While it is set,
	/// TapToTargetInputProc raycasts every frame instead of only on release, and it skips the enemy
	/// and hero raycasts.
	/// </summary>
	protected bool isDraggingPlayer = false;
	/// <summary>
	/// Position where the most recent hero with an id above -1 died. __ReviveHeroes spawns every
	/// revived hero at this point.
	/// </summary>
	protected Vector3 heroDeathPosition = new Vector3();
	/// <summary>
	/// Actor currently shown as the hover target. At the end of each TapToTargetInputProc call it
	/// is compared with that frame's hit target.
	/// </summary>
	protected Actor dragTarget = null;
	/// <summary>
	/// False while __SpawnPlayers or __ReviveHeroes is loading heroes. __Initialize and
	/// __RestartGameRound poll it through AllPlayersLoaded before they touch enemies.
	/// </summary>
	protected bool allHeroesLoaded = false;
	/// <summary>
	/// When set, taps skip the enemy raycast entirely, so a tap on an enemy falls through to the
	/// hero and ground checks.
	/// </summary>
	protected bool preventEnemyTargeting = false;
	/// <summary>
	/// While true, Update calls PauseAction on every hero each frame, so any action restarted
	/// elsewhere is paused again by the next frame.
	/// </summary>
	protected bool playersArePaused = false;
	/// <summary>
	/// Set and cleared by PauseEnemyActions. No method shown here reads it.
	/// </summary>
	protected bool enemiesArePaused = false;

    /// <summary>
    /// Number of _enemies entries that passed DefenseCountTowardsTotal when the round started. It
    /// is the baseline from which GetDefensesDestroyedStarProgress derives the destroyed count.
    /// </summary>
    protected int totalStartingDefencesForStar = 0;
	
    /// <summary>
    /// lastEnemyTapTime and lastEnemyTapped hold the unscaled time and target of the previous enemy
    /// tap, for the double-tap check in TapToTargetInputProc.
    /// </summary>
    private float lastEnemyTapTime = 0;
    private Actor lastEnemyTapped = null;
    /// <summary>
    /// mouseDownPosition and mouseDownTime hold the screen point and real time at press, so later
    /// frames can measure the drag distance and hold time.
    /// </summary>
    private Vector2 mouseDownPosition = Vector2.zero;
    private float mouseDownTime = 0.0f;

	/// <summary>
	/// Gets a value indicating whether all players loaded.
	/// </summary>
	/// <value><c>true</c> if all players loaded; otherwise, <c>false</c>.</value>
	override public bool AllPlayersLoaded
	{ get { return allHeroesLoaded; } }

	/// <summary>
	/// Gets/Sets the prevent enemy targeting flag.
	/// </summary>
	/// <value><c>true</c> if enemy targeting is prevented; otherwise, <c>false</c>.</value>
	public bool PreventEnemyTargeting
	{ 
		get { return preventEnemyTargeting; }
		set { preventEnemyTargeting = value; }
	}

	/// <summary>
	/// Heroes face every entry in _enemies, structures included, and enemies face every hero in
	/// _allPlayers, benched heroes included. A Neutral actor matches neither branch, so it gets
	/// null.
	/// </summary>
	override public List<Actor> GetOpposingTeamList( Actor pActor )
	{
		List< Actor > opposingTeamList = null;
		if ( pActor.team == Team.Player )
		{	// if it's a player's character, all enemies are in the opposing team
			opposingTeamList = GameManager.CastListTo< Actor >( _enemies.ToArray( ) );
		}
		else if ( pActor.team == Team.Enemy )
		{	// if it's a monster, all the players are in the opposing team
			opposingTeamList = GameManager.CastListTo< Actor >( _allPlayers.ToArray( ) );
		}
		
		return opposingTeamList;
	}

	/// <summary>
	/// Becomes true only after EnemyDied has removed every monster and structure, castle heart and
	/// decor included.
	/// </summary>
	public bool IsAllEnemiesDead()
	{
		return _enemies.Count == 0 ? true : false;
	}

    /// <summary>
    /// Counts the entries still in _enemies that pass DefenseCountTowardsTotal, then subtracts that
    /// from the starting baseline. Example: 12 counted at start and 3 still alive gives
    /// defencesDestroyed 9 and total 12, and the method returns false. It returns true only when no
    /// counting defence remains. Walls, heart and decor never affect the result outside validation.
    /// </summary>
    public bool GetDefensesDestroyedStarProgress( out int defencesDestroyed, out int total )
    {
        int remainingEnemies = 0;

        for ( int i = 0 ; i < _enemies.Count ; ++i )
        {
            if ( DefenseCountTowardsTotal( _enemies[i] ) )
            {
                remainingEnemies += 1;
            }
        }

        total = totalStartingDefencesForStar;

        defencesDestroyed = totalStartingDefencesForStar - remainingEnemies;

        return (remainingEnemies == 0);
    }

    /// <summary>
    /// In a validation round everything counts except passive structures, so walls, heart and decor
    /// all count. In any other round everything counts except walls (wall id with Defense type),
    /// the castle heart and decor.
    /// </summary>
    private bool DefenseCountTowardsTotal( Actor actor )
    {
        ActorData actorData = actor.myActorData;
        
        //if validation, don't count passives
        if ( isValidationRound )
        {
            if ( actor.unitType == UnitType.PassiveStructure )
            {
                return false;
            }

            return true;
        }
        else if ( (actorData.id == WALL_ACTOR_ID && actorData.actorType == ActorType.Defense) ||
                    (actorData.actorType == ActorType.CastleHeart) || (actorData.actorType == ActorType.Decor) )
        {
            return false;
        }

        return true;
    }

	/// <summary>
	/// Initialize this instance with the specified pLevelDetails, pBattleLog, pGameRoundHUD, pCastleLayout and pValidationRound.
	/// </summary>
	/// <param name="pLevelDetails">P level details.</param>
	/// <param name="pBattleLog">P battle log.</param>
	/// <param name="pGameRoundHUD">P game round HUD.</param>
	override public void Initialize( LevelDetails pLevelDetails, BattleLogEntry pBattleLog, GameRoundHUD pGameRoundHUD, CastleLayout pCastleLayout, bool pValidationRound )
	{
		// Returns at once. Setup finishes over later frames, and _isInited and _isStageReady
		// become true only when the coroutine reaches them.
		StartCoroutine( __Initialize( pLevelDetails, pBattleLog, pGameRoundHUD, pCastleLayout, pValidationRound ) );
	}
	
	protected IEnumerator __Initialize( LevelDetails pLevelDetails, BattleLogEntry pBattleLog, GameRoundHUD pGameRoundHUD, CastleLayout pCastleLayout, bool pValidationRound )
	{
		_curLevelDetails = pLevelDetails;
		_battleLog = pBattleLog;
        currentCastleLayout = pCastleLayout;
		isValidationRound = pValidationRound;

		// Must come before ResetTimers below, because ResetTimers reads the heart's
		// TimeLimitSeconds to set the round length.
		castleHeart = FindObjectOfType< CastleHeart >( );
		
		_goldLoot = 0;
		_woodLoot = 0;
		_ironLoot = 0;
		_elixirLoot = 0;
		
		InitLootPools( );
		
		ResetTimers( );
		
		// _activePlayers is not recreated here. SetPlayer adds the first loaded hero to whatever
		// list is already there.
		_allPlayers = new List< PlayerCharacter >( );
		_enemies = new List< Actor >( );
		
		// Cloned so that PlayerDied clearing a party slot during recovery does not change this
		// starting roster. Revive, continue and the flawless check all rely on it.
		_startingPlayerIDs = Singleton< GameManager >.Instance.playerData.PlayerPartyMembersID.Clone( ) as int[ ];

		heroDeathPosition = new Vector3();
		
		// SpawnPlayers runs its own coroutine. This loop waits until that coroutine sets
		// allHeroesLoaded.
		SpawnPlayers( );
		
		while ( !AllPlayersLoaded )
			yield return new WaitForEndOfFrame( );
		
		// Enemies are registered only after every hero exists. The defences baseline below is then
		// counted from the finished _enemies list.
		InitEnemies( );
		InitEnemyStructures( );

        int defencesForStarCount = 0;
        for ( int i = 0 ; i < _enemies.Count ; ++i )
        {
            if ( DefenseCountTowardsTotal( _enemies[i] ) )
            {
                defencesForStarCount += 1;
            }
        }
        totalStartingDefencesForStar = defencesForStarCount;

        _gameRoundHUD = pGameRoundHUD;
		_gameRoundHUD.Initialize( this, pValidationRound );
		
		_isGameLoopRunning = true;

        // The projectile manager receives array snapshots of both teams as they are at this
        // moment.
        ProjectileManager.Instance.Initialize( GameManager.CastListTo<Actor>( _enemies.ToArray( ) ), GameManager.CastListTo<Actor>( _allPlayers.ToArray( ) ) );

		_isInited = true;

		_isStageReady = true;

		// Waits one frame before zooming the camera to its maximum within the container's bounds.
		yield return new WaitForEndOfFrame( );
		
		CamMovementUtils.ZoomInToMax( gameWorldCamContainer.camerasParent.gameObject, gameWorldCamContainer.bounds, true );

        // The single-player tutorial starts only on level 1 and only when PlayerCount is 1.
        if (_curLevelDetails.levelID == 1 && PlayerCount == 1)
        {
            Singleton<TutorialManager>.Instance.StartTutorial( TutorialType.SinglePlayer );
        }
	}
	
	public void OnDisable( )
	{
		// ActivePlayers copies _activePlayers into a new array on every read, including each loop
		// test and index here.
		for ( int i = 0; i < ActivePlayers.Length; i++ )
		{
			ActivePlayers[ i ].Deactivate( );
		}
		
		if ( moveTargetImage != null )
		{
			Transform moveTargetImageTransform = moveTargetImage.transform;
			// Stops any DOTween scale tween on the move marker so it does not keep running after
			// this component is disabled.
			DOTween.Kill( moveTargetImageTransform, false );
		}
	}

    private IEnumerator __FindAndSetTruePath()
    {
        NavMeshPath retPath = new NavMeshPath();
        GameplayCastleLoader castleLoader = gameObject.GetComponent<GameplayCastleLoader>();
        // The heart object stays inactive from here, across the three frame waits, until the path
        // has been calculated.
        castleHeart.gameObject.SetActive(false);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Vector3 origin = castleLoader.DockRoom.transform.position;
        // Goal point is 1 unit behind the heart, opposite its forward direction. It is snapped
        // onto the NavMesh within 2 units using area mask 1 before CalculatePath runs from the
        // dock room.
        Vector3 destination = castleHeart.transform.position + (-castleHeart.transform.forward) * 1.0f;

        NavMeshHit hit;
        NavMesh.SamplePosition(destination, out hit, 2.0f, 1);

        NavMesh.CalculatePath(origin, hit.position, 1, retPath);
        truePath = retPath;

        Debug.DrawLine(origin, destination, Color.white, 999);

        Debug.Log("ORIGIN:::: " + origin + ",  DESTINATION::: " + destination);

        // Draws each path segment, raised 1 unit, for 999 seconds. A path with N corners gives N-1
        // lines.
        for (int i = 0; i < retPath.corners.Length - 1; ++i )
        {
            Debug.DrawLine(retPath.corners[i] + Vector3.up, retPath.corners[i + 1] + Vector3.up, Color.red, 999);
        }

        castleHeart.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
    }

	public virtual void SpawnPlayers( )
	{
		StartCoroutine( __SpawnPlayers( ) );
	}
	
	/// <summary>
	/// Party slots holding 0 or less are empty and skipped. Each hero spawns asynchronously at
	/// playerSpawnPoints[0], and the loop waits until SetPlayer raises _isCurPlayerLoaded, then
	/// lowers it again, so heroes load strictly one after another.
	/// </summary>
	private IEnumerator __SpawnPlayers( )
	{
		allHeroesLoaded = false;
		for ( int i = 0; i < Singleton< GameManager >.Instance.playerData.PlayerPartyMembersID.Length; i++ )
		{
			if ( Singleton< GameManager >.Instance.playerData.PlayerPartyMembersID[ i ] > 0 )
			{
				CharacterData myChar = Singleton< GameManager >.Instance.GetPlayerCharacterData( Singleton< GameManager >.Instance.playerData.PlayerPartyMembersID[ i ] );
				Singleton< GameManager >.Instance.SpawnCharacterForBattle( Singleton< GameManager >.Instance.playerData, myChar, this, playerSpawnPoints[ 0 ].position, Quaternion.identity, Vector3.one, SetPlayer );
				while ( !_isCurPlayerLoaded )
				{
					yield return new WaitForEndOfFrame( );
				}
				
				_isCurPlayerLoaded = false;
			}
		}
		
		allHeroesLoaded = true;
	}
	
	public virtual void SetPlayer( BaseCharacter pBaseCharacter )
	{
		// Callback passed to SpawnCharacterForBattle. Only the first hero to load becomes active;
		// the rest sit in _allPlayers as bench. Example: a party of [5, 0, 7] makes hero 5 active
		// and leaves hero 7 benched.
		PlayerCharacter playerCharacter = ( PlayerCharacter )pBaseCharacter;

		playerCharacter.InitActivate( true );
		
		if ( _allPlayers.Count == 0 )
		{
			_activePlayers.Add( playerCharacter );
			playerCharacter.Activate( );
		}
		
		_allPlayers.Add( playerCharacter );
		
		playerCharacter.transform.SetParent( actorsParent, true ); //Need to run again.  The main character's is not working or it's being reset after all the async loading.
		playerCharacter.transform.localScale = Vector3.one;
		// The model is set to 0.75 scale while the shadow's scale is multiplied by 0.75, so the
		// shadow shrinks again each time SetPlayer runs on the same object.
		playerCharacter.animControl.transform.localScale = Vector3.one * 0.75f;
		playerCharacter.shadowGO.transform.localScale *= 0.75f;
		
		PlaceableObject placeableObject = playerCharacter.GetComponent< PlaceableObject >( );
		if ( placeableObject != null )
		{
			// The hero's placement collider is turned off for battle. Enemy and structure
			// colliders are instead kept on as triggers.
			placeableObject.boxCollider.enabled = false;
		}

		// Every hero starts the round with full mana.
		playerCharacter.Mana = playerCharacter.ManaMax;
		playerCharacter.navMeshAgent.enabled = false;
		playerCharacter.navMeshAgent.enabled = true;
		
		// Releases the wait loop in __SpawnPlayers or __ReviveHeroes so the next hero can spawn.
		_isCurPlayerLoaded = true;
	}
	
	/// <summary>
	/// Initializes the enemies.
	/// </summary>
	public virtual void InitEnemies( )
	{
		// Only EnemyCharacter objects on Team.Enemy are initialized, with monster data looked up
		// by their actor data id. Others found in the scene are left untouched and stay out of
		// _enemies.
		EnemyCharacter[] enemies = FindObjectsOfType< EnemyCharacter >( );
		for ( int i = 0; i < enemies.Length; i++ )
		{
            if (enemies[i].team == Team.Enemy)
            {
                enemies[i].Initialize(this, Singleton<DataManager>.Instance.GetMonsterCharacterData( enemies[i].myActorData.id ) );
                enemies[ i ].transform.SetParent( actorsParent, true );
                // Prefer monsters stopping before reaching the heart
                enemies[ i ].navMeshAgent.stoppingDistance = 1.0f;
                PlaceableObject placeableObject = enemies[i].GetComponent<PlaceableObject>( );
                if ( placeableObject != null )
                {
                    // The placement collider stays enabled but becomes a trigger, so raycasts can
                    // still reach it without it blocking movement physics.
                    placeableObject.boxCollider.enabled = true;
                    placeableObject.boxCollider.isTrigger = true;
                    GameObject handleObj = null;
                    // A dedicated target handle is preferred. It is switched on and the placement
                    // handle switched off, and whichever handle is chosen has its BoxCollider made
                    // an enabled trigger.
                    if ( placeableObject.targetHandleObj != null )
                    {
                        handleObj = placeableObject.targetHandleObj;
                        placeableObject.placeableHandleObj.SetActive( false );
                        placeableObject.targetHandleObj.SetActive( true );
                    }
                    else
                    {
                        handleObj = placeableObject.placeableHandleObj;
                    }
                    BoxCollider boxCollider = handleObj.GetComponent< BoxCollider >( );
                    if ( boxCollider != null )
                    {
                        boxCollider.enabled = true;
                        boxCollider.isTrigger = true;
                    }
                }

                _enemies.Add( enemies[ i ] );
            }
		}
	}
	
	public virtual void InitEnemyStructures( )
	{
		// Neutral and Enemy structures are registered. Structures on any other team are skipped
		// and stay out of _enemies.
		Structure[] structures = FindObjectsOfType< Structure >( );
		for ( int i = 0; i < structures.Length; i++ )
		{
            // only count those that are not another team's
            if ( structures[i].team == Team.Neutral || structures[i].team == Team.Enemy)
            {
                ActorData actorDataToUse = null;
                // The data source is chosen from the type already on the structure's actor data.
                // Any type other than RevGen, CastleHeart or Decor is looked up as a defense by
                // placeable id and upgrade level.
                switch ( structures[i].myActorData.actorType )
                {
                    case ( ActorType.RevGen ):
                        {
                            actorDataToUse = Singleton<DataManager>.Instance.GetRevGenData( structures[i].placeableObjectID, structures[i].placeableObjectUpgradeLvl );
                            break;
                        }
                    case ( ActorType.CastleHeart ):
                        {
                            actorDataToUse = Singleton<DataManager>.Instance.GetCastleHeartData( structures[i].placeableObjectUpgradeLvl );
                            break;
                        }
                    case ( ActorType.Decor ):
                        {
                            actorDataToUse = Singleton<DataManager>.Instance.GetDecorData( structures[i].placeableObjectID );
                            break;
                        }
                    default:
                        {
                            actorDataToUse = Singleton<DataManager>.Instance.GetDefenseData( structures[i].placeableObjectID, structures[i].placeableObjectUpgradeLvl );
                            break;
                        }
                }

                structures[i].Initialize( this, actorDataToUse );
                structures[i].transform.SetParent( actorsParent, true );
                PlaceableObject placeableObject = structures[i].GetComponent<PlaceableObject>( );
                if ( placeableObject != null )
                {
                    placeableObject.boxCollider.enabled = true;
                    placeableObject.boxCollider.isTrigger = true;
                    // Unlike enemies, structures always use placeableHandleObj and never switch to
                    // a target handle.
                    BoxCollider boxCollider = placeableObject.placeableHandleObj.GetComponent<BoxCollider>( );
                    if ( boxCollider != null )
                    {
                        boxCollider.enabled = true;
                        boxCollider.isTrigger = true;
                    }
                }

                // Structures join the same list as monsters, so pausing, EnemyDied, the all-dead
                // check and the star count treat both alike.
                _enemies.Add( structures[ i ] );
            }
		}
	}

	public void Update( )
	{

		// Runs even while the round is paused.
		if ( playersArePaused )
		{
			for ( int p = 0; p < _allPlayers.Count; ++p )
			{
				if ( _allPlayers[p] != null )
				{
					_allPlayers[p].PauseAction();
				}
			}
		}
		
		// Input, pinch zoom and the clock run only when the round is not paused and the game loop
		// is running.
		if ( !_isPaused && _isGameLoopRunning )
		{
            if ( _isDragToTargetActive )
            {
                DragToTargetInputProc( );
            }
            else
		    {
		        TapToTargetInputProc( );
		    }
		    CamMovementUtils.PinchZoomProc( gameWorldCamContainer.camerasParent.gameObject, gameWorldCamContainer.bounds, true );
			
			// elapsedTime stays zero while the timer is paused, so timeSinceStart and timeLeft
			// both freeze. Frame time is truncated to whole milliseconds: a deltaTime of 0.0166 s
			// adds 16 ms.
			TimeSpan elapsedTime = new TimeSpan( );
			if ( !_isTimerPaused )
			{
				elapsedTime = new TimeSpan( 0, 0, 0, 0, ( int )( Time.deltaTime * 1000.0f ) );
			}
			timeSinceStart += elapsedTime;
			
			// Only PVP and validation rounds count down. Story rounds only accumulate
			// timeSinceStart.
			if ( IsPVP || isValidationRound )
			{
				timeLeft -= elapsedTime;
				// clamp so that the displayed time doesn't go negative
                if ( _gameRoundHUD != null )
				    _gameRoundHUD.textTimeLeft.text = new DateTime( Math.Max( 0, timeLeft.Ticks ) ).ToString( "mm':'ss" );
				
				// PauseGameRound sets _isPaused, so the block above stops running and this timeout
				// coroutine starts only once.
				if ( timeLeft.Ticks <= 0 )
				{
					PauseGameRound( );
					StartCoroutine( __EndGameRoundFromTimeout( ) );
				}
			}
		}
	}

	private IEnumerator __EndGameRoundFromTimeout( )
	{
		AlertText.Show( "Time's Up", WAIT_TIME_PVP_TIMES_UP );
		yield return new WaitForSeconds( WAIT_TIME_PVP_TIMES_UP );
		
		// Running out of time always ends the round as a loss.
		EndGameRound( false );
	}
	
	public void LateUpdate( )
	{
		if ( _allPlayers != null && AllPlayersLoaded )
		{
			if ( IsGameLoopRunning )
			{
				// Each frame the container moves 10% of the way from its current position toward
				// the hero midpoint plus CAMERA_OFFSET, so the camera eases rather than snaps.
				Vector3 mid = GetCameraTargetPoint( );
				Vector3 targetPosition = Vector3.Slerp( gameWorldCamContainer.transform.position, mid + CAMERA_OFFSET, 0.1f );
				if ( targetPosition != gameWorldCamContainer.transform.position )
				{
					gameWorldCamContainer.transform.position = targetPosition;
				}
			}
		}
	}

	public Vector3 GetCameraTargetPoint( )
	{
		// Falls back to the container's own position while the heroes are not yet loaded.
		Vector3 mid = gameWorldCamContainer.transform.position;
		if ( _activePlayers != null && AllPlayersLoaded )
		{
			int activeAndAliveCount = 0;
			int enemiesInRangeCount = 0;
			mid = Vector3.zero;
			
			// Averages the positions of active heroes that are alive. enemiesInRangeCount stays 0,
			// so only heroes count. Example: heroes at (0,0,0) and (4,0,2) give (2,0,1), and the
			// camera goal becomes (-4.5,10,-5.5).
			for ( int i = 0; i < _activePlayers.Count; i++ )
			{
				if ( !_activePlayers[ i ].IsDead && _activePlayers[ i ].gameObject != null )
				{
					mid += new Vector3( _activePlayers[ i ].transform.position.x, _activePlayers[ i ].transform.position.y, _activePlayers[ i ].transform.position.z );
					activeAndAliveCount++;
				}
			}
			
			mid = new Vector3( mid.x / ( float )( activeAndAliveCount + enemiesInRangeCount ), mid.y / ( float )( activeAndAliveCount + enemiesInRangeCount ), mid.z / ( float )( activeAndAliveCount + enemiesInRangeCount ) ); // put it in the middle of all the players in the battle
		}
		return mid;
	}

	/// <summary>
	/// Starts the game round.
	/// </summary>
	override public void StartGameRound( bool pForceStart )
	{
		// pForceStart is not read here; every call starts gameplay.
		StartGameplay( );
	}
	
	/// <summary>
	/// Starts the gameplay.
	/// </summary>
	public virtual void StartGameplay( )
	{
		StartCoroutine( __StartGameplay( ) );
		
		// Analytics always gets three hero names. Missing heroes are sent as empty strings, and
		// any hero past the third is left out.
		string[ ] heroNames = new string[]{ string.Empty, string.Empty, string.Empty }; 
		for ( int i = 0, j = _allPlayers.Count; i < j && i < heroNames.Length; i++ )
		{
			PlayerCharacter player = _allPlayers[ i ];
			heroNames[ i ] = player.myCharacterData.displayName;
		}
		LocalyticsManager.TrackEvent( LocalyticsManager.EVENT_LEVEL_STARTED, new Dictionary< string, string >
			{
				{ "level_index", _curLevelDetails.levelID.ToString( ) },
				{ "level_name", _curLevelDetails.levelName },
				{ "hero_1", heroNames[ 0 ] },
				{ "hero_2", heroNames[ 1 ] },
				{ "hero_3", heroNames[ 2 ] }
			}, true );
	}
	
	/// <summary>
	/// Gameplay Initial Routine
	/// </summary>
	protected virtual IEnumerator __StartGameplay( )
	{
		if (IsPVP)
			AlertText.Show( "Steal the Loot & Destroy the Castle Heart!", 2 );
		
		// One second after the optional PVP alert, the game loop starts and every active hero and
		// every enemy is activated.
		yield return new WaitForSeconds( 1.0f );
		_isGameLoopRunning = true;
		
		foreach ( Actor actor in _activePlayers )
		{
			actor.Activate( );
		}
		
		foreach ( Actor actor in _enemies )
		{
			actor.Activate( );
		}
		
		_isStageReady = true;
		// Resetting the timers again here makes the countdown start when gameplay starts rather
		// than when Initialize finished.
		ResetTimers( );
	}

    private void ResetTimers()
    {
        // The round window comes from the network-synced clock. timeLeft is the heart's
        // TimeLimitSeconds, less the small gap between the two clock reads.
        timeStarted = Singleton<GameManager>.Instance.netSyncClock.NowTime;
        timeEnd = Singleton<GameManager>.Instance.netSyncClock.NowTime.AddSeconds(castleHeart.TimeLimitSeconds);
        timeLeft = timeEnd - Singleton<GameManager>.Instance.netSyncClock.NowTime;

        if (IsPVP && isValidationRound && _gameRoundHUD != null)
        {
            // The countdown text is written here only when the round is both PVP and validation
            // and a HUD exists. Otherwise Update writes it on the next frame.
            _gameRoundHUD.textTimeLeft.text = new DateTime(Math.Max(0, timeLeft.Ticks)).ToString("mm':'ss");
        }
    }

    public void DragToTargetInputProc()
    {
        // Pressing on a hero handle selects that hero and starts a drag, with both line ends at
        // the hero's feet on the ground plane. Pressing on ground while a hero is selected sends
        // that hero there instead.
        if ( Input.GetMouseButtonDown( 0 ) && !_isDraggingToTarget )
        {
            Ray ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( Input.mousePosition );
            RaycastHit hit;
            // Casts up to 150 units against the hero handle and walkable layers only.
            if ( Physics.Raycast( ray, out hit, 150.0f, 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) | 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) ) )
            {
                if ( hit.collider.gameObject.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) )
                {
                    // The handle collider sits on a child object, so the hero component is read
                    // from its parent.
                    PlayerCharacter playerActor = hit.collider.transform.parent.GetComponent< PlayerCharacter >( );

                    // Deselects the previous hero and hides its target marker before the new hero
                    // is selected.
                    PlayerCharacter oldPlayerActor = _selectedPlayerActor;
                    if ( oldPlayerActor != null )
                    {
                        oldPlayerActor.SetSelected( false );
                        if ( oldPlayerActor.CurrentTarget )
                            oldPlayerActor.CurrentTarget.ShowTarget( false );
                    }


                    _selectedPlayerActor = playerActor;
                    _isPlayerSelected = true;

                    PlayerCharacter newPlayerActor = _selectedPlayerActor;
                    if ( newPlayerActor != null )
                    {
                        newPlayerActor.SetSelected( true );
                        if ( newPlayerActor.CurrentTarget )
                        {
                            newPlayerActor.CurrentTarget.ShowTarget( true );
                            newPlayerActor.CurrentTarget.ShowHighlight( false, Color.red );
                        }
                    }

                    _isDraggingToTarget = true;
                    Vector3 worldPoint = new Vector3( _selectedPlayerActor.transform.position.x, groundPlane.position.y, _selectedPlayerActor.transform.position.z );
                    dragLineRenderer.SetPosition( 0, worldPoint );
                    dragLineRenderer.SetPosition( 1, worldPoint );
                    dragLineRenderer.enabled = true;
                    dragTargetSprite.transform.position = worldPoint;
                    dragTargetSprite.enabled = true;
                    dragTargetSprite.color = MenuManager.Instance.projectGoldColor;
                }
                else if ( hit.collider.gameObject.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) && _isPlayerSelected && _selectedPlayerActor != null )
                {
                    if ( _selectedPlayerActor.CurrentTarget != null )
                    {
                        _selectedPlayerActor.CurrentTarget.ShowTarget( false );
                    }
                    _selectedPlayerActor.MoveToPosition( hit.point, true );
                    ShowMoveTargetAnim( new Vector3( hit.point.x, groundPlane.position.y + 0.5f, hit.point.z ) );
                }
            }
        }

        // While the button is held during a drag, the line end follows what is under the pointer:
        // red for an enemy, green for another hero, gold for ground or the dragged hero itself.
        if ( Input.GetMouseButton( 0 ) )
        {
            if ( _isDraggingToTarget && _selectedPlayerActor != null )
            {
                Vector3 linevStart = new Vector3( _selectedPlayerActor.transform.position.x, groundPlane.transform.position.y, _selectedPlayerActor.transform.position.z );
                Vector3 linevEnd = new Vector3();
                // Masking with 31 keeps each shift count between 0 and 31. A layer name that does
                // not exist gives -1, which becomes layer 31.
                int layerMask = ( 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_ENEMY_HANDLE ) ) | ( 1 << ( LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) & 31 ) ) | ( 1 << ( LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) & 31 ) );
                Ray ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( Input.mousePosition );
                RaycastHit hitInfo;
                if ( Physics.Raycast( ray, out hitInfo, 150.0f, layerMask ) )
                {
                    GameObject hitObject = hitInfo.collider.gameObject;

                    // Removes the previous frame's highlight before a new target is chosen, so at
                    // most one actor stays highlighted.
                    if ( _curDragTarget != null )
                    {
                        _curDragTarget.ShowHighlight( false, Color.red );
                    }


                    if ( hitObject.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_ENEMY_HANDLE ) )
                    {
                        _curDragTarget = hitObject.transform.parent.GetComponent< Actor >( );

                        dragTargetSprite.color = Color.red;
                        dragLineRenderer.SetColors( Color.red, Color.red );
                        linevEnd = new Vector3( _curDragTarget.transform.position.x, groundPlane.transform.position.y, _curDragTarget.transform.position.z );

                        _curDragTarget.ShowHighlight( true, Color.red );
                    }
                    else if ( hitObject.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) )
                    {
                        // A drag that ends back on the selected hero sets no target and returns
                        // the colours to gold.
                        if ( hitObject.transform.parent.gameObject != _selectedPlayerActor.gameObject )
                        {
                            _curDragTarget = hitObject.transform.parent.GetComponent< Actor >( );

                            dragTargetSprite.color = Color.green;
                            dragLineRenderer.SetColors( Color.green, Color.green );
                            linevEnd = new Vector3( _curDragTarget.transform.position.x, groundPlane.transform.position.y, _curDragTarget.transform.position.z );

                            _curDragTarget.ShowHighlight( true, Color.green );
                        }
                        else
                        {
                            _curDragTarget = null;
                            dragTargetSprite.color = MenuManager.Instance.projectGoldColor;
                            dragLineRenderer.SetColors( MenuManager.Instance.projectGoldColor, MenuManager.Instance.projectGoldColor );
                            linevEnd = new Vector3( hitObject.transform.position.x, groundPlane.transform.position.y, hitObject.transform.position.z );
                        }
                    }
                    else if ( hitObject.layer == LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) )
                    {
                        _curDragTarget = null;
                        dragTargetSprite.color = MenuManager.Instance.projectGoldColor;
                        dragLineRenderer.SetColors( MenuManager.Instance.projectGoldColor, MenuManager.Instance.projectGoldColor );
                        linevEnd = new Vector3( hitInfo.point.x, groundPlane.transform.position.y, hitInfo.point.z );
                    }
                }

                // If the ray hits nothing, linevEnd keeps its zero value, so the line runs to the
                // world origin.
                dragLineRenderer.SetPosition( 0, linevStart );
                dragLineRenderer.SetPosition( 1, linevEnd );
                dragTargetSprite.transform.position = linevEnd;
            }
            else
            {
                // While held without a drag in progress, the line is collapsed to the origin.
                dragLineRenderer.SetPosition( 0, Vector3.zero );
                dragLineRenderer.SetPosition( 1, Vector3.zero );
            }
        }

        if ( Input.GetMouseButtonUp( 0 ) )
        {
            // A target is assigned on release only if one was under the pointer. A release over
            // ground or over the dragged hero assigns nothing.
            if ( _isDraggingToTarget && ( _curDragTarget != null ) )
            {
                if ( _selectedPlayerActor.CurrentTarget )
                    _selectedPlayerActor.CurrentTarget.ShowTarget( false );

                _selectedPlayerActor.SetNewTarget( _curDragTarget, false );

                _selectedPlayerActor.CurrentTarget.ShowTarget( true );
                _selectedPlayerActor.CurrentTarget.ShowHighlight( false, Color.red );
            }

            // Every release resets the drag state and hides the line and marker, whatever the
            // outcome.
            dragLineRenderer.enabled = false;
            dragTargetSprite.enabled = false;
            _curDragTarget = null;
            _isDraggingToTarget = false;
            dragLineRenderer.SetPosition( 0, Vector3.zero );
            dragLineRenderer.SetPosition( 1, Vector3.zero );
        }
    }

    public void TapToTargetInputProc()
    {
        // Taps are checked against the enemy handle first, then the hero handle, then the ground.
        // A later check runs only while drawLine is still true, so the first hit wins.
        bool isPointerOverUI = InputUtils.IsPointerOverUIObject();

        Ray ray;
        RaycastHit hitInfo;
        bool drawLine = true;

        Actor hitTarget = null;
        // A touch with more than one finger on screen is ignored here, and a press over UI is
        // ignored unless a hero drag is already under way.
        if ( !Singleton<InputUtils>.Instance.MultipleFingersOnScreen )
        {
            if ( !isPointerOverUI || isDraggingPlayer )
            {
                if ( Input.GetMouseButtonDown( 0 ) )
                {
                    mouseDownPosition = Input.mousePosition;
                    mouseDownTime = Time.realtimeSinceStartup;
                }

                // Example: a press at (100,200) that is now at (110,212) has moved about 15.6
                // pixels, past the 15-pixel limit, so it becomes a drag even before 0.25 seconds.
                if ( Input.GetMouseButton( 0 )
                  && !Input.GetMouseButtonUp( 0 ) )
                {
                    //if we pass a time limit or distance limit, we are dragging (or moving our hero) instead of tapping
                    if ( ( Input.mousePosition - ( Vector3 )mouseDownPosition ).magnitude > DRAG_MINIMUM_DISTANCE
                        || Time.realtimeSinceStartup - mouseDownTime > DRAG_MINIMUM_TIME )
                    {
                        // A drag always selects the first active hero.
                        SelectHero( ActivePlayers[ 0 ] );
                        isDraggingPlayer = true;
                    }
                }

                // Runs on the release of a tap, and on every frame while dragging.
                if ( Input.GetMouseButtonUp( 0 ) || isDraggingPlayer )
                {
                    ray = gameWorldCamContainer.gameWorldCam.ScreenPointToRay( Input.mousePosition );
                    if ( !isDraggingPlayer && !preventEnemyTargeting && Physics.Raycast( ray, out hitInfo, 150.0f, 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_ENEMY_HANDLE ) ) )
                    {       // ray collided with an enemy in our layer
                        GameObject gObj = hitInfo.collider.transform.parent.gameObject;
                        Actor enemy = gObj.GetComponent< Actor >( );
                        if ( enemy != null )
                        {
                            if ( Input.GetMouseButtonUp( 0 ) || isDraggingPlayer )
                            {
                                // Every living active hero retargets to the tapped enemy. On a tap
                                // each hero that accepts the target also chases it; during a drag
                                // they only retarget.
                                for ( int i = 0; i < ActivePlayers.Length; i++ )
                                {
                                    if ( ActivePlayers[ i ].IsDead )
                                        continue;

                                    if ( ActivePlayers[ i ].CurrentTarget != null )
                                    {
                                        ActivePlayers[ i ].CurrentTarget.ShowTarget( false );
                                    }

                                    if ( ActivePlayers[ i ].SetNewTarget( enemy, false ) )
                                    {
                                        if ( !isDraggingPlayer )
                                        {
                                            ActivePlayers[ i ].ChaseTarget( );
                                        }
                                    }
                                }
                                enemy.ShowTarget( true );

                                // A repeat tap on the same enemy within the limit clears the
                                // record, so a third tap counts as a fresh first tap.
                                if ( isDraggingPlayer || ( Time.unscaledTime - lastEnemyTapTime < DOUBLE_TAP_TIME_LIMIT && enemy == lastEnemyTapped ) )
                                {
                                    lastEnemyTapped = null;
                                }
                                else
                                {
                                    lastEnemyTapTime = Time.unscaledTime;
                                    lastEnemyTapped = enemy;
                                }
                            }
                            // Stops the hero and ground checks for this tap, and tells listeners
                            // that an enemy was tapped.
                            drawLine = false;
                            if ( onEnemySelected != null )
                                onEnemySelected( );
                        }
                    }

                    if ( drawLine && !isDraggingPlayer && Physics.Raycast( ray, out hitInfo, 150.0f, 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_PLAYER_HANDLE ) ) )
                    {
                        GameObject gObj = hitInfo.collider.gameObject;
                        PlayerCharacter playerActor = hitInfo.collider.transform.parent.gameObject.GetComponent< PlayerCharacter >( );
                        if ( playerActor != null )
                        {
                            // Tapping the hero who is already selected does nothing, but it still
                            // blocks the ground move.
                            if ( _selectedPlayerActor == playerActor )
                            {
                                drawLine = false;
                            }
                            else
                            {
                                if ( Input.GetMouseButtonUp( 0 ) || isDraggingPlayer )
                                    SelectHero( playerActor );

                                drawLine = false;
                            }
                        }
                    }

                    if ( drawLine && Physics.Raycast( ray, out hitInfo, 150.0f, 1 << LayerMask.NameToLayer( GlobalGUIValues.LAYER_WALKABLE ) ) )
                    {
                        GameObject gObj = hitInfo.collider.gameObject;
                        if ( Input.GetMouseButtonUp( 0 ) || isDraggingPlayer )
                        {
                            // With two or more active heroes, each one is sent GROUPING_DISTANCE
                            // from the tapped point, in the direction it already stood from the
                            // pair's midpoint. Example: heroes at (0,0,0) and (4,0,0) have
                            // midpoint (2,0,0) and distance 2, giving offsets of -1 and +1 times
                            // GROUPING_DISTANCE along X.
                            if ( ActivePlayers != null && ActivePlayers.Length > 1 && !isDraggingPlayer )
                            {
                                // follow the midpoint between both players
                                Vector3 groupStartPoint = ActivePlayers[ 0 ].transform.position;
                                Vector3 otherStartPoint = ( ActivePlayers[ 1 ] != null ) ? ActivePlayers[ 1 ].transform.position : ActivePlayers[ 0 ].transform.position;
                                Vector3 groupMidPoint = new Vector3( ( groupStartPoint.x + otherStartPoint.x ) / 2, ( groupStartPoint.y + otherStartPoint.y ) / 2, ( groupStartPoint.z + otherStartPoint.z ) / 2 );
                                float distFromMidtoStart = Vector3.Distance( groupStartPoint, groupMidPoint );

                                Vector3[ ] offsetDests = new Vector3[ 2 ];
                                offsetDests[ 0 ] = hitInfo.point + new Vector3( ( ( groupStartPoint.x - groupMidPoint.x ) / distFromMidtoStart ) * GROUPING_DISTANCE, 0, ( ( groupStartPoint.z - groupMidPoint.z ) / distFromMidtoStart ) * GROUPING_DISTANCE );
                                offsetDests[ 1 ] = hitInfo.point + new Vector3( ( ( otherStartPoint.x - groupMidPoint.x ) / distFromMidtoStart ) * GROUPING_DISTANCE, 0, ( ( otherStartPoint.z - groupMidPoint.z ) / distFromMidtoStart ) * GROUPING_DISTANCE );

                                for ( int i = 0; i < ActivePlayers.Length; i++ )
                                {
                                    if ( ActivePlayers[ i ].IsDead )
                                        continue;
                                    if ( ActivePlayers[ i ].CurrentTarget != null )
                                    {
                                        ActivePlayers[ i ].CurrentTarget.ShowTarget( false );
                                    }
                                    ActivePlayers[ i ].MoveToPosition( offsetDests[ i ], true );
                                }
                                ShowGroupMoveTargetAnim( new Vector3( hitInfo.point.x, groundPlane.position.y + 0.1f, hitInfo.point.z ) );
                            }
                            else if ( !isDraggingPlayer && ActivePlayers.Length == 1 )
                            {
                                for ( int i = 0; i < ActivePlayers.Length; i++ )
                                {
                                    if ( ActivePlayers[ i ].IsDead )
                                        continue;
                                    if ( ActivePlayers[ i ].CurrentTarget != null )
                                    {
                                        ActivePlayers[ i ].CurrentTarget.ShowTarget( false );
                                    }
                                    ActivePlayers[ i ].MoveToPosition( hitInfo.point, true );
                                }
                                ShowMoveTargetAnim( new Vector3( hitInfo.point.x, groundPlane.position.y + 0.1f, hitInfo.point.z ) );
                            }
                            else if ( _isPlayerSelected && _selectedPlayerActor != null )
                            {
                                if ( _selectedPlayerActor.CurrentTarget != null )
                                {
                                    _selectedPlayerActor.CurrentTarget.ShowTarget( false );
                                }

                                _selectedPlayerActor.MoveToPosition( hitInfo.point, !isDraggingPlayer );
                                ShowMoveTargetAnim( new Vector3( hitInfo.point.x, groundPlane.position.y + 0.1f, hitInfo.point.z ) );
                            }
                        }
                    }
                }
            }
        }

        // Every release ends the drag and clears the hero selection, so a tap-selected hero stays
        // selected only until the button goes up.
        if ( Input.GetMouseButtonUp( 0 ) )
        {
            isDraggingPlayer = false;
            SelectHero( null );
        }

        // While dragging, a line is drawn from the first active hero to its target, 0.5 units
        // above the ground plane. Its texture repeats once per dragLineRendererTileSize of length:
        // a 3-unit line with tile 0.3 repeats 10 times. Red means the target is out of range,
        // green means in range.
        if ( isDraggingPlayer && ActivePlayers[ 0 ].CurrentTarget != null )
        {
            Vector3 linevStart = ActivePlayers[ 0 ].gameObject.transform.position;
            Vector3 linevEnd = ActivePlayers[ 0 ].CurrentTarget.transform.position;

            linevStart.y = groundPlane.position.y + 0.5f;
            linevEnd.y = groundPlane.position.y + 0.5f;

            dragLineRenderer.SetVertexCount( 2 );
            dragLineRenderer.SetPosition( 0, linevStart );
            dragLineRenderer.SetPosition( 1, linevEnd );

            float distanceBetween = Vector3.Magnitude( linevEnd - linevStart );

            dragLineRenderer.material.mainTextureScale = new Vector2( distanceBetween / dragLineRendererTileSize, dragLineRenderer.material.mainTextureScale.y );
            if ( !ActivePlayers[ 0 ].targetInRange )
            {
                dragLineRenderer.SetColors( Color.red, Color.red );
            }
            else
            {
                dragLineRenderer.SetColors( Color.green, Color.green );
            }
            dragLineRenderer.enabled = true;
        }
        else
        {
            dragLineRenderer.enabled = false;
        }

        // When the hover target changes, the old one hides its marker unless it is the selected
        // hero's current target, and the new one shows its marker.
        if ( hitTarget != dragTarget )
        {
            if ( dragTarget != null )
            {
                if (_selectedPlayerActor == null ||  dragTarget != _selectedPlayerActor.CurrentTarget )
                {
                    dragTarget.ShowTarget( false );
                }
            }
            dragTarget = hitTarget;
            if ( dragTarget != null )
            {
                dragTarget.ShowTarget( true );
            }
        }
    }

    public void ShowMoveTargetAnim( Vector3 pPosition )
    {
		// The coroutine is stopped and started by its string name, because StopCoroutine with a
		// string stops only coroutines started through the string overload.
		StopCoroutine( "__ShowMoveTargetAnim" );

		if ( moveTargetImage == null )
        {
			return;
		}
		
		moveTargetImage.color = Color.green;
		// The marker stays hidden until the restarted coroutine enables it. Killing the tween and
		// resetting the scale means a quick second tap replays the animation from full size.
		moveTargetImage.enabled = false;

		Transform moveTargetImageTransform = moveTargetImage.transform;
		DOTween.Kill( moveTargetImageTransform, false );
		
		moveTargetImageTransform.localScale = _moveSpriteDefaultScale;
        moveTargetImageTransform.position = new Vector3( pPosition.x, MOVE_TARGET_Y_ANCHOR_POSITION, pPosition.z );
		
		StartCoroutine( "__ShowMoveTargetAnim" );
	} 

	IEnumerator __ShowMoveTargetAnim( )
	{
		if ( moveTargetImage != null )
		{
			moveTargetImage.enabled = true;
			// SetUpdate(true) runs the shrink on unscaled time, so it still plays if
			// Time.timeScale is zero. The marker is hidden once the tween completes.
			yield return moveTargetImage.transform.DOScale( Vector3.one * 0.1f, 1.25f ).SetUpdate( true ).WaitForCompletion( );
			moveTargetImage.enabled = false;
		}
		
		yield return new WaitForEndOfFrame( );
	}

	public void ShowGroupMoveTargetAnim( Vector3 pPosition )
	{

		StopCoroutine( "__ShowMoveAllTargetAnim" );
		
		if ( groupMoveTargetImage == null )
        {
			return;
		}
		
		// Unlike the single marker, this one keeps its colour and current scale, and it uses the
		// given position unchanged, Y included.
		groupMoveTargetImage.enabled = false;

		Transform groupMoveTargetImageTransform = groupMoveTargetImage.transform;
		DOTween.Kill( groupMoveTargetImageTransform, false );
		
		groupMoveTargetImage.transform.position = pPosition;
		
		StartCoroutine( "__ShowMoveAllTargetAnim" );
	}

    IEnumerator __ShowMoveAllTargetAnim()
    {
		if ( groupMoveTargetImage != null )
        {          
			groupMoveTargetImage.enabled = true;
			yield return groupMoveTargetImage.transform.DOScale( Vector3.one * 0.1f, 1.25f ).SetUpdate( true ).WaitForCompletion( );
			groupMoveTargetImage.enabled = false;
		}
		
		yield return new WaitForEndOfFrame( );
	}

	public override void SelectHero( PlayerCharacter pHeroToSelect )
	{
		// Selecting the hero already selected does nothing. Otherwise the old hero is deselected
		// and its target hidden before the new one is shown. Passing null clears the selection and
		// _isPlayerSelected.
		if ( _selectedPlayerActor != pHeroToSelect )
		{
			PlayerCharacter oldPlayerActor = _selectedPlayerActor;
			if ( oldPlayerActor != null )
			{
				oldPlayerActor.SetSelected( false );
				if ( oldPlayerActor.CurrentTarget )
                    oldPlayerActor.CurrentTarget.ShowTarget( false );
			}
				
			_selectedPlayerActor = pHeroToSelect;
			if ( pHeroToSelect != null )
			{
				_isPlayerSelected = true;

				PlayerCharacter newPlayerActor = _selectedPlayerActor;
				newPlayerActor.SetSelected( true );
				if ( newPlayerActor.CurrentTarget )
                    newPlayerActor.CurrentTarget.ShowTarget( true );
			}
			else
			{
				_isPlayerSelected = false;
			}
		}
	}
	
	public void PauseRoundTimer( )
	{
		// These two only set the flag that makes Update add zero elapsed time. Actors keep acting.
		_isTimerPaused = true;
	}
	
	public void UnpauseRoundTimer( )
	{
		_isTimerPaused = false;
	}
	
	public void PauseGameRound( )
	{
		// Pauses every hero, benched ones included, and every enemy, skipping null entries.
		// Projectiles and the clock are paused too. _isPaused then shuts off input and the clock
		// in Update.
		for ( int i = 0; i < _allPlayers.Count; i++ )
		{
			if ( _allPlayers[ i ] != null )
			{
				_allPlayers[ i ].PauseAction( );
			}
		}
		
		for ( int i = 0; i < _enemies.Count; i++ )
		{
			if ( _enemies[ i ] != null )
			{
				_enemies[ i ].PauseAction( );
			}
		}
		
		ProjectileManager.Instance.PauseProjectiles( );
		
		PauseRoundTimer( );
		_isPaused = true;
	}
	
	public void ResumeGameRound( )
	{
		// Mirrors PauseGameRound. It does not clear playersArePaused, so if that flag is still
		// set, Update pauses the heroes again on the next frame.
		for ( int i = 0; i < _allPlayers.Count; i++ )
		{
			if ( _allPlayers[ i ] != null )
			{
				_allPlayers[ i ].UnpauseAction( );
			}
		}
		
		for ( int i = 0; i < _enemies.Count; i++ )
		{
			if ( _enemies[ i ] != null )
			{
				_enemies[ i ].UnpauseAction( );
			}
		}
		
		ProjectileManager.Instance.ResumeProjectiles( );

		UnpauseRoundTimer( );
		_isPaused = false;
	}
	
	public void PausePlayerActions( bool pauseActions )
	{
		if( pauseActions )
		{
			// Setting the flag makes Update keep pausing heroes every frame. Unpausing clears the
			// flag before resuming, so the resume is not undone on the next frame.
			playersArePaused = true;
			for ( int i = 0; i < _allPlayers.Count; i++ )
			{
				if ( _allPlayers[ i ] != null )
				{
					_allPlayers[ i ].PauseAction( );
				}
			}
		}
		else
		{
			playersArePaused = false;
			for ( int i = 0; i < _allPlayers.Count; i++ )
			{
				if ( _allPlayers[ i ] != null )
				{
					_allPlayers[ i ].UnpauseAction( );
				}
			}
		}
	}
	
	public void PauseEnemyActions( bool pauseActions )
	{
		if( pauseActions )
		{
			enemiesArePaused = true;
			// Checks _enemies for null first, so this can be called before Initialize creates the
			// list.
			if(_enemies != null)
			{
				for ( int i = 0; i < _enemies.Count; i++ )
				{
					if ( _enemies[ i ] != null )
					{
						_enemies[ i ].PauseAction( );
					}
				}
			}
		}
		else
		{
			enemiesArePaused = false;
			if(_enemies != null)
			{
				for ( int i = 0; i < _enemies.Count; i++ )
				{
					if ( _enemies[ i ] != null )
					{
						_enemies[ i ].UnpauseAction( );
					}
				}
			}
		}
	}
	
	public void DisablePlayerMana( bool disableMana )
	{
		if ( disableMana )
		{
			foreach ( PlayerCharacter playerActor in _allPlayers  )
			{
				if ( playerActor != null )
				{
					// While keepZeroMana is set, heroes are meant to stay at zero mana. Clearing
					// it refills each hero to totalMana, not to ManaMax.
					playerActor.keepZeroMana = true;
				}
			}
		}
		else 
		{
			foreach ( PlayerCharacter playerActor in _allPlayers  )
			{
				if ( playerActor != null )
				{
					playerActor.keepZeroMana = false;
					playerActor.Mana = playerActor.totalMana;
				}
			}
		}
	}
	
	/// <summary>
	/// Detects which actor is about to die. A castle gets revived when all players die. A player gets revived when the castle dies.
	/// </summary>
	/// <param name="pActor">P actor.</param>
	public void ActorWillDie( Actor pActor )
	{
		// When a hero is about to die, the heart becomes invincible. When the heart is about to
		// die, the first active hero becomes invincible. SwitchToNextPlayer and __ReviveHeroes
		// clear the heart's flag again.
		if ( pActor is PlayerCharacter )
		{
			castleHeart.myActor.isInvincible = true;
		}
		else if ( ( pActor is Structure ) && ( pActor.GetComponent< CastleHeart >( ) != null ) )
		{
			ActivePlayers[ 0 ].isInvincible = true;
		}
	}
	
	/// <summary>
	/// Respond to a player dying
	/// </summary>
	/// <param name="pPlayer">P player.</param>
	override public void PlayerDied( PlayerCharacter pPlayer )
	{
		// Plays the death sound at 0.075 volume, if the container has the clip, before any roster
		// changes.
		AudioClip stabClip = sfxContainer.GetClip( "Hero_Death_1" );
		if ( stabClip != null )
		{
			Singleton< AudioManager >.Instance.PlaySFXClip( stabClip, AudioPriority.Player, 0.075f );
		}
		
		int charID = pPlayer.myActorData.id;
		if ( charID > -1 )
		{
			// charSlotNum stays -1 if the hero is not in the party. Example of the swap below:
			// slot 0 selects AllPlayers[1], slot 1 selects AllPlayers[0], and slot -1 gives
			// (−1+1)%2 = 0, which selects AllPlayers[0].
			int charSlotNum = -1;
			for ( int i = 0; i < Singleton< GameManager >.Instance.playerData.PlayerPartyMembersID.Length; i++ )
			{
				if ( Singleton< GameManager >.Instance.playerData.PlayerPartyMembersID[ i ] == charID )
				{
					charSlotNum = i;
					break;
				}
			}
			
			heroDeathPosition = pPlayer.transform.position;
			
			if ( _selectedPlayerActor != null && _selectedPlayerActor.myActorData == pPlayer.myActorData
			 &&  AllPlayers.Length > 0 && AllPlayers.Length > ( charSlotNum + 1 ) % 2 && AllPlayers[ ( charSlotNum + 1 ) % 2 ] != null )
			{
				SelectHero( AllPlayers[ ( charSlotNum + 1 ) % 2 ] );
			}
			
			// Not applied in validation rounds. The deadline is recoveryTime scaled by
			// GameManager.SECONDS_PER_MINUTE and cut to whole seconds, added to the network clock.
			// Zeroing the party slot leaves _startingPlayerIDs untouched, which is why it was
			// cloned.
			if ( REQUIRE_HERO_RECOVERY && !isValidationRound )
			{
				int charDataIndex = Singleton< GameManager >.Instance.PlayerCharDataList.FindIndex( element => element.id == charID );			
				
				CharacterData charData = Singleton< GameManager >.Instance.PlayerCharDataList[ charDataIndex ];
				int recoverSeconds = ( int )( charData.recoveryTime * GameManager.SECONDS_PER_MINUTE );
				DateTime resurrectionDeadline = Singleton< GameManager >.Instance.netSyncClock.NowTime + new TimeSpan( 0, 0, recoverSeconds );
				charData.curRecoveryTime = resurrectionDeadline;
				Singleton< GameManager >.Instance.playerData.SaveCharRecoveryTime( charID, resurrectionDeadline );
				
				charData.charState = RecruitState.Recovering;
				Singleton< GameManager >.Instance.playerData.PlayerPartyMembersID[ charSlotNum ] = 0;
				
				Singleton< GameManager >.Instance.playerData.SavePlayerDataRemotely( );
				Singleton< GameManager >.Instance.playerData.SaveCharacterDataRemotely( charData );
			}
			
			Singleton< ParticleManager >.Instance.StartParticleEffect( ParticleEffectType.PlayerDeathSmoke, pPlayer.transform );
			// The dead hero's object is only deactivated. It stays in _allPlayers and is checked
			// through IsDead below.
			pPlayer.gameObject.SetActive( false );

		}
		
		if ( pPlayer.CurrentTarget != null )
		{
			pPlayer.CurrentTarget.ShowTarget( false );
		}

		bool allPlayersDead = true;
		
	    for ( int i = 0 ; i < _allPlayers.Count ; ++i)
	    {
		    PlayerCharacter playerActor = _allPlayers[ i ];
		    if ( !playerActor.IsDead )
		    {
			    allPlayersDead = false;
		    }
	    }
		
		if ( !allPlayersDead )
		{
			// If any hero is still alive, active slot 0 is handed to the first living hero who is
			// not already in it.
			SwitchToNextPlayer( 0 );
		}
			
		// With every hero dead, the last one is deactivated, listeners are told the active roster
		// changed, and the round ends as a loss.
		if ( allPlayersDead )
		{   // all our player actors are dead
			pPlayer.Deactivate();
            Singleton< GameEventManager >.Instance.Broadcast( GameEventType.ActivePlayersUpdate, null );
			EndGameRound( false );
		}
	}

    public void RecordDamage( Actor pDefenderActor, Actor pAttackerActor, float pDamage, float pDefenderHealth )
    {
        // Does nothing without a battle log that has details. Damage to the heart is logged as
        // heart health, and damage to a placeable as health by placeable id. Only the defender's
        // remaining health is recorded.
        if ( _battleLog != null && _battleLog.details != null )
        {
            if ( pDefenderActor.GetComponent< CastleHeart >( ) )
            {
                _battleLog.details.RecordCastleHeartHealth( pDefenderHealth );
            }
            else
            {
                PlaceableObject placeableObject = pDefenderActor.GetComponent< PlaceableObject >( );
                if ( placeableObject != null )
                {
                    _battleLog.details.RecordPlaceableHealth( placeableObject.PlaceableObjData.placeableID, pDefenderHealth );
                }
            }
        }
    }

	
	/// <summary>
	/// [STORY PVE][VALIDATIONS ROUND][PVP]
	/// </summary>
	/// <param name="pEnemy">P enemy.</param>
	override public void EnemyDied( Actor pEnemy )
	{
		// Removed from _enemies first, so later checks see the smaller count. Each hero then drops
		// the enemy from its attack set, rechecks detection, drops it from its detect set and
		// clears it as target.
		_enemies.Remove( pEnemy );
		
		for ( int i = 0; i < AllPlayers.Length; i++ )
		{
			AllPlayers[ i ].actorsInAttackRadius.Remove( pEnemy );
			AllPlayers[ i ].CheckDetectionRadius( );
			AllPlayers[ i ].actorsInDetectRadius.Remove( pEnemy );
			if ( AllPlayers[ i ].CurrentTarget == pEnemy )
			{
				AllPlayers[ i ].CurrentTarget = null;
			}
		}
		
		// The heart's death schedules the win and clears castleHeart. From then on,
		// SwitchToNextPlayer makes each incoming hero invincible instead of clearing the heart's
		// flag.
		if ( pEnemy.GetComponent< CastleHeart >( ) )
		{
			StartCoroutine( __WaitToEndGameRound( ) );
			castleHeart = null;
		}
		
		int rewardCount = 0;
		// The enemy's own destroyReward is added only when a roll between 0 and 1 falls at or
		// below DRAGON_DROP_RATE.
		if ( UnityEngine.Random.Range( 0.0f, 1.0f ) <= DRAGON_DROP_RATE
			&& pEnemy.myActorData.destroyReward > 0 )
		{
			rewardCount += pEnemy.myActorData.destroyReward;
		}
		
		// In PVP and validation rounds the level's reward for this actor type is added. Example:
		// destroyReward 5 with a passing roll plus a level reward of 3 drops 8 items of
		// destroyRewardType.
		if ( IsPVP || isValidationRound )
		{
			rewardCount += _curLevelDetails.getPVPDestroyReward( pEnemy.myActorData.actorType, pEnemy.myActorData.destroyRewardType );
		}
		
		// Validation rounds never spawn item drops.
		if ( rewardCount > 0 && !isValidationRound )
		{
			SpawnItemDrop( pEnemy.myActorData.destroyRewardType, rewardCount, pEnemy.transform.position );
		}
		
		if ( pEnemy.myActorData.actorType == ActorType.Monster && !isValidationRound )
		{
			Singleton< AchievementManager >.Instance.TrackAction( AchievementActionType.KillDragon, 1);
		}

        // The game object is destroyed only after every list has let go of it, and the EnemyDied
        // event is broadcast last.
        Destroy( pEnemy.gameObject );

        Singleton<GameEventManager>.Instance.Broadcast(GameEventType.EnemyDied, null);
	}
	
	IEnumerator __WaitToEndGameRound( )
	{

		yield return new WaitForSeconds( WAIT_TIME_AFTER_HEART_DESTROYED );

		Debug.Log("Win?");
		// After the delay the round ends as a win, then is stopped and cleaned up. EndGameRound
		// already calls StopGameRound itself.
		EndGameRound( true );
		StopGameRound( );
		CleanUp();
	}
	
	/// <summary>
	/// Ends the game round.
	/// </summary>
	/// <param name="pRoundWon">If set to <c>true</c> p round won.</param>
	override public void EndGameRound( bool pRoundWon )
	{				
		if ( onEndGameRound != null )
		{
			onEndGameRound( pRoundWon );
		}

        // Freezes all actors and the clock, hides live projectiles, deactivates skills and hides
        // the drag visuals before any results are computed.
        PauseGameRound( );
		foreach ( Projectile proj in FindObjectsOfType< Projectile >( ) )
		{
			proj.Hide( );
		}
		
		foreach ( BaseSkill skill in FindObjectsOfType< BaseSkill >( ) )
		{
			skill.Deactivate( true );
		}	

		if ( dragLineRenderer != null )
		{
			dragLineRenderer.enabled = false;
		}
		
		if ( dragTargetSprite != null )
		{
			dragTargetSprite. enabled = false;
		}
		
		// For PVP only, stamps the log with level, attacker, starting heroes and network time. Win
		// or loss fields are added below.
		if (IsPVP)
		{
		    _battleLog.cityID = _curLevelDetails.levelID;
		    _battleLog.attackerID = Singleton< GameManager >.Instance.playerData.PlayerID;
		    _battleLog.attackerName = Singleton< GameManager >.Instance.playerData.PlayerName;
		    _battleLog.attackingChars = _startingPlayerIDs;
		    _battleLog.timeStamp = GameManager.DateTimeToString( Singleton< GameManager >.Instance.netSyncClock.NowTime );
		}
		
		//Code to cover flawless battles
		bool flawless = true;
		if ( pRoundWon )
		{
			// Flawless needs a win, as many heroes in _allPlayers as nonzero starting ids, and
			// every one of them at HealthMax. The achievement is recorded per level id.
			if ( _allPlayers.Count == Array.FindAll( _startingPlayerIDs, id => id > 0 ).Length )
			{
				for ( int i = 0; i < _allPlayers.Count; i++ )
				{
					if ( _allPlayers[ i ].Health < _allPlayers[ i ].HealthMax )
					{
						flawless = false;
						break;
					}
				}
                
				if ( flawless && _curLevelDetails != null )
				{					
					Debug.Log("FLAWLESS!!");
					Singleton< AchievementManager >.Instance.TrackAction( AchievementActionType.FlawlessBattle, _curLevelDetails.levelID, 1 );
				}
			}
			else
			{
				flawless = false; // players died
			}

			// A PVP win logs the level reward plus collected loot. Example: softCashReward 200 and
			// GoldLoot 35 logs 235 soft cash.
			if ( IsPVP )
			{
				_battleLog.softCashWon = _curLevelDetails.softCashReward + GoldLoot;
				_battleLog.woodWon = _curLevelDetails.woodReward + WoodLoot;
				_battleLog.ironWon = _curLevelDetails.ironReward + IronLoot;
				_battleLog.elixirWon = _curLevelDetails.elixirReward + ElixirLoot;
				_battleLog.winnerID = _battleLog.attackerID;
				Singleton< GameManager >.Instance.playerData.TotalPVPBattleWins++;
				Singleton< AchievementManager >.Instance.TrackAction( AchievementActionType.WinPVPBattle, 1 );
				Singleton< GameManager >.Instance.playerData.SavePlayerDataRemotely( );
			}
		}
		else
		{
			// A loss fades the ambience and plays the lose music. In PVP it logs loot only,
			// credits the defender and blocks any avenge.
			flawless = false; // didn't win
			
			//Stop Battle Music
			Singleton< AudioManager >.Instance.FadeOutAmbience( 0.3f );
			this.sfxContainer.PlayClip( "Lost_QuickMusic" );

			if ( IsPVP )
			{
			    _battleLog.softCashWon = GoldLoot;
			    _battleLog.woodWon = WoodLoot;
			    _battleLog.ironWon = IronLoot;
			    _battleLog.elixirWon = ElixirLoot;
			    _battleLog.winnerID = _battleLog.defenderID;
			    _battleLog.canAvenge = false;
				Singleton< GameManager >.Instance.playerData.TotalPVPBattleLoses++;
                Singleton< GameManager >.Instance.playerData.SavePlayerDataRemotely( );
			}
		}

		// Revenge and avenge battles each use up their one chance here, whether won or lost.
		if ( IsPVP )
		{
			if ( _battleLog.isRevengeBattle )
			{
				_battleLog.canRevenge = false;
			}
			if ( _battleLog.isAvengeBattle )
			{
				_battleLog.canAvenge = false;
			}
			
			PlayerData enemyPlayer = Singleton< GameManager >.Instance.GetPlayer( _battleLog.defenderID );
			// levelDif is only logged. The rank change comes from GameManager, and the before and
			// after totals are stored on either side of applying it.
			int levelDif = enemyPlayer.CastleHeartLevel - Singleton< GameManager >.Instance.playerData.CastleHeartLevel;
			_battleLog.pvpPointsAdjustment = 0;
			_battleLog.pvpPointsTotalBefore = Singleton< GameManager >.Instance.playerData.MPRanking;
			
			//Calculate pvp rank points for attacker.
			_battleLog.pvpPointsAdjustment = Singleton< GameManager >.Instance.CalculatePVPAttackerRankPointAdjustment( pRoundWon );
			Debug.Log( "MP POINT ADJUSTMENT: " + _battleLog.pvpPointsAdjustment + ", LEVEL DIFFERENCE: " + levelDif );
			Singleton< GameManager >.Instance.playerData.AdjustMPRanking( _battleLog.pvpPointsAdjustment );
			
			_battleLog.pvpPointsTotalAfter = Singleton< GameManager >.Instance.playerData.MPRanking;
			_battleLog.timeTaken = timeSinceStart;
			
			// The log is sent only after every field, including timeTaken, has been set.
			PHPConnectManager.Instance.SendRequest_NewBattleLogEntry( _battleLog );
			
			if( pRoundWon )
			{
				enemyPlayer.IsPlayerLoggedIn = true;
			}
		}
		
		// Clears selection, target markers and skill objects on every hero, benched ones included.
		for ( int i = 0; i < _allPlayers.Count; i++ )
		{
			_allPlayers[ i ].SetSelected( false );
			if ( _allPlayers[ i ].CurrentTarget )
            {
				_allPlayers[ i ].CurrentTarget.ShowTarget( false ); 
            }
			
			_allPlayers[ i ].DeactivateAllSkillObjects( );
		}
		
		_gameRoundHUD.DisableSelectables( );
		// RoundWin and RoundLose run after the battle log is complete, so the PVP details they
		// read already hold this round's rank points.
		if ( pRoundWon )
		{
			RoundWin( );
		}
		else
		{
			 RoundLose( );
		}
		
		LocalyticsManager.TrackEvent( LocalyticsManager.EVENT_LEVEL_COMPLETED, new Dictionary< string, string >
			{
				{ "level_index", _curLevelDetails.levelID.ToString( ) },
				{ "level_type", IsPVP ? "pvp" : "pve" },
				{ "level_name", _curLevelDetails.levelName },
				{ "level_result", pRoundWon ? "win" : "defeat" }
			}, true );
		
		StopGameRound( );
	}
	
	/// <summary>
	/// Round win
	/// </summary>
	override public void RoundWin( )
	{
		// Validation is checked first, so a round that is both validation and PVP takes the
		// validation path.
		if (isValidationRound)
		{
			RoundWinValidation();
		}
		else if (IsPVP)
		{
		    RoundWinPVP();
		}
		else
		{
		    RoundWinStory();
		}
	}

    private void RoundWinValidation()
    {
        // A validation win always grants all four stars. Time values and defence counts are filled
        // in for the window.
        RoundOverDetails roundOverDetails = new RoundOverDetails();

        roundOverDetails.charactersInRound = AllPlayers;
        roundOverDetails.didWin = true;
        roundOverDetails.cityStarLevel = new CityStarLevel( true, true, true, true );
        roundOverDetails.totalTime = (float)timeSinceStart.TotalSeconds;
        roundOverDetails.timeLeft = (float)timeLeft.TotalSeconds;
        GetDefensesDestroyedStarProgress( out roundOverDetails.defensesDestroyed, out roundOverDetails.totalDefenses );
        
        Singleton<MenuManager>.Instance.DisplayValidationWinWindow( roundOverDetails );
        // Marks the heart room, dock room and every other room as validated.
        Singleton<GameManager>.Instance.playerData.MyCastleLayout.heartRoomLayout.roomData.isValidated = true; 
        Singleton<GameManager>.Instance.playerData.MyCastleLayout.dockRoomLayout.roomData.isValidated = true;

        for ( int i = 0; i < Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms.Count; ++i )
        {
            Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms[i].roomData.isValidated = true;
        }

        // Publishes the layout by copying each object's currentTileID into publishTileID, first
        // for heart room objects and then for objects in each other room.
        PlaceableData[] playerPlaceableData = Singleton<GameManager>.Instance.playerData.MyCastleLayout.heartRoomLayout.roomObjects.ToArray( );

        for ( int i = 0 ; i < playerPlaceableData.Length ; ++i )
        {
            playerPlaceableData[i].publishTileID = playerPlaceableData[i].currentTileID;
        }

        for ( int i = 0; i < Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms.Count; ++i )
        {
            playerPlaceableData = Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms[i].roomObjects.ToArray( );

            for ( int j = 0 ; j < playerPlaceableData.Length ; ++j )
            {
                playerPlaceableData[j].publishTileID = playerPlaceableData[j].currentTileID;
            }
        }
        // The whole round time becomes the stored validation time, and the game loop stops.
        Singleton<GameManager>.Instance.playerData.ValidationTime = TimeSpan.FromSeconds( roundOverDetails.totalTime );

        _isGameLoopRunning = false;
    }

    private void RoundWinPVP()
    {
        RoundOverDetails roundOverDetails = CalculateRoundOverDetails( _curLevelDetails, _battleLog, true );
        Singleton< MenuManager >.Instance.DisplayMultiplayerRoundWinLoseWindow( roundOverDetails, true );
    }

    private void RoundWinStory()
    {
        // Only story levels report the win to GameManager, but the game loop stops in every case.
        RoundOverDetails roundOverDetails = CalculateRoundOverDetails( _curLevelDetails, _battleLog, true );

        if ( _curLevelDetails.IsStoryLevel )
        {
            Singleton< GameManager >.Instance.OnLevelWin( roundOverDetails );
        }

        _isGameLoopRunning = false;
    }

    /// <summary>
    /// Round lose
    /// </summary>
    override public void RoundLose( )
    {
        // Dispatches in the same order as RoundWin, validation before PVP.
        if (isValidationRound)
        {
            RoundLoseValidation();
        }
        else if (IsPVP)
        {
            RoundLosePVP();
        }
        else
        {
            RoundLoseStory();
        }
    }

    private void RoundLoseValidation()
    {
        Singleton<MenuManager>.Instance.DisplayValidationLoseWindow(this);
    }

    private void RoundLosePVP()
    {
        RoundOverDetails roundOverDetails = CalculateRoundOverDetails( _curLevelDetails, _battleLog, false );

        Singleton<MenuManager>.Instance.DisplayMultiplayerRoundWinLoseWindow( roundOverDetails, false );
    }

    private void RoundLoseStory()
    {
        // Only heroes that are dead go into the lose window's list.
        List<CharacterData> deadCharacterDatasList = new List<CharacterData>();
        for ( int i = 0; i < _allPlayers.Count; ++i )
        {
            if ( _allPlayers[ i ].IsDead )
            {
                deadCharacterDatasList.Add( _allPlayers[ i ].myActorData as CharacterData );
            }
        }

        Singleton< MenuManager >.Instance.DisplayRoundLoseWindow( CurrentLevelDetails, deadCharacterDatasList.ToArray( ) );
    }
	
	override public void RestartGameRound( bool pUseContinue )
	{
		StartCoroutine( __RestartGameRound( pUseContinue ) );
	}
	
	/// <summary>
	/// Closes the swipe screen over a paused round, resets round state and loot, and on continue
	/// restores the party. It then destroys every actor and room, reloads the layout, and rebuilds
	/// heroes, enemies and the star baseline before resuming.
	/// </summary>
	override public IEnumerator __RestartGameRound( bool pUseContinue )
	{

		PauseGameRound( );
		yield return Singleton<MenuManager>.Instance.screenSwipper.PlayCloseSequence();	

		_isPlayerWinning = true;
		_isAutoPlaying = false;
		_isGameLoopRunning = false;
		_gameRoundState = GameRoundState.Initializing;
		_isPlayerSelected = false;
		
		_goldLoot = 0;
		_woodLoot = 0;
		_ironLoot = 0;
		_elixirLoot = 0;
		
		if ( pUseContinue )
		{
			// Restores the party from the starting roster and clears each hero's recovery, undoing
			// what PlayerDied applied when REQUIRE_HERO_RECOVERY is on.
			Singleton< GameManager >.Instance.playerData.PlayerPartyMembersID = _startingPlayerIDs.Clone( ) as int[ ];
			
			for ( int i = 0; i < _startingPlayerIDs.Length; i++ )
			{
				if ( _startingPlayerIDs[ i ] > 0 )
				{
					int charDataIndex = Singleton< GameManager >.Instance.PlayerCharDataList.FindIndex( element => element.id == _startingPlayerIDs[ i ] );			
					Singleton< GameManager >.Instance.PlayerCharDataList[ charDataIndex ].curRecoveryTime = Singleton< GameManager >.Instance.netSyncClock.NowTime;
					Singleton< GameManager >.Instance.playerData.SaveCharRecoveryTime( _startingPlayerIDs[ i ], Singleton< GameManager >.Instance.netSyncClock.NowTime );
					Singleton< GameManager >.Instance.PlayerCharDataList[ charDataIndex ].charState = RecruitState.Recruited;
					
					Singleton< GameManager >.Instance.playerData.SaveCharacterDataRemotely(Singleton< GameManager >.Instance.PlayerCharDataList[ charDataIndex ]);
				}
			}
		}
		
		PlayerCharacter[ ] tempPlayers = _allPlayers.ToArray( );
		for ( int i = 0; i < tempPlayers.Length; i++ )
		{
			if ( tempPlayers[ i ] != null )
			{
				Destroy( tempPlayers[ i ].gameObject );
			}
		}

		Actor[ ] tempEnemies = _enemies.ToArray( );
		for ( int i = 0; i < tempEnemies.Length; i++ )
		{
			if ( tempEnemies[ i ] != null )
			{
				Destroy( tempEnemies[ i ].gameObject );
			}
		}
		
		CastleLoader myCastleLoader = FindObjectOfType< CastleLoader >( );

		// Every room object is destroyed and TheOtherRooms cleared before the layout is loaded
		// again.
		for ( int i = 0; i < myCastleLoader.AllRooms.Count; ++i )
		{
			Destroy( myCastleLoader.AllRooms[ i ].gameObject );
		}
			
		myCastleLoader.TheOtherRooms.Clear();
		// Destroy takes effect at the end of the frame, so waiting two frames lets the old rooms
		// and actors go before the new layout loads.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
        myCastleLoader.LoadCastleLayout( currentCastleLayout, isValidationRound );

		// The lists are rebuilt empty, so SetPlayer again makes the first loaded hero the active
		// one.
		_allPlayers = new List< PlayerCharacter >( );
		_activePlayers = new List< PlayerCharacter >( );
		_enemies = new List< Actor >( );
		
		while ( !myCastleLoader.IsCastleLoaded )
		{
			yield return new WaitForEndOfFrame( );
		}
		
		yield return new WaitForEndOfFrame( );
		yield return new WaitForEndOfFrame( );
		
		SpawnPlayers( );
		
		while ( !AllPlayersLoaded )
		{
			yield return new WaitForEndOfFrame( );
		}

		// Must be found again because the old heart was destroyed with the rooms. ResetTimers
		// later reads it.
		castleHeart = FindObjectOfType< CastleHeart >( );
		InitEnemies( );
		InitEnemyStructures( );

        int defencesForStarCount = 0;
        for ( int i = 0 ; i < _enemies.Count ; ++i )
        {
            if ( DefenseCountTowardsTotal( _enemies[i] ) )
            {
                defencesForStarCount += 1;
            }
        }
        // The defences baseline is recounted for the rebuilt enemies.
        totalStartingDefencesForStar = defencesForStarCount;
		
		yield return new WaitForSeconds( 1.0f );
		
		_gameRoundHUD.Initialize( this, isValidationRound );
		
		if ( pUseContinue )
		{
			// On continue, the level's winnings are multiplied by 0.25 and a new battle track
			// plays.
			_curLevelDetails.MultiplyWinnings( 0.25f );
			Singleton< GameManager >.Instance.PlayRandomBattleTrack( );
		}
		
		// Resume clears the pause left by the first line of this coroutine before gameplay starts
		// again.
		ResumeGameRound( );
		StartGameRound( );
		StartGameplay( );

        yield return new WaitForSeconds( 1.0f );
		// The swipe screen opens one second after gameplay restarts.
		Singleton<MenuManager>.Instance.screenSwipper.PlayOpenSequence();
		yield return new WaitForEndOfFrame();
	}
	
	public void ReviveHeroes( )
	{
		// Every hero object is destroyed and both lists cleared, so __ReviveHeroes rebuilds the
		// roster and SetPlayer makes the first respawned hero active.
		for ( int i = 0; i < _allPlayers.Count; i++ )
		{
			PlayerCharacter playerActor = _allPlayers[ i ];
			Destroy( playerActor.gameObject );
		}
		
		_allPlayers.Clear( );
		_activePlayers.Clear( );
		
		StartCoroutine( __ReviveHeroes( ) );
		
		LocalyticsManager.TrackEvent( LocalyticsManager.EVENT_LEVEL_REVIVE, new Dictionary< string, string >
			{
				{ "level_index", _curLevelDetails.levelID.ToString( ) },
				{ "level_type", IsPVP ? "pvp" : "pve" },
				{ "level_name", _curLevelDetails.levelName }
			}, true );
	}
	
	public IEnumerator __ReviveHeroes( )
	{
		_isCurPlayerLoaded = false;
		allHeroesLoaded = false;
		
		// Restores the party and clears recovery exactly as a continue does. Each hero is then
		// spawned at heroDeathPosition with a revive effect, one at a time.
		Singleton< GameManager >.Instance.playerData.PlayerPartyMembersID = _startingPlayerIDs.Clone( ) as int[ ];
		
		for ( int i = 0; i < _startingPlayerIDs.Length; i++ )
		{
			if ( _startingPlayerIDs[ i ] > 0 )
			{
				int charDataIndex = Singleton< GameManager >.Instance.PlayerCharDataList.FindIndex( element => element.id == _startingPlayerIDs[ i ] );			
				Singleton< GameManager >.Instance.PlayerCharDataList[ charDataIndex ].curRecoveryTime = Singleton< GameManager >.Instance.netSyncClock.NowTime;
				Singleton< GameManager >.Instance.playerData.SaveCharRecoveryTime( _startingPlayerIDs[ i ], Singleton< GameManager >.Instance.netSyncClock.NowTime );
				Singleton< GameManager >.Instance.PlayerCharDataList[ charDataIndex ].charState = RecruitState.Recruited;
				
				Singleton< GameManager >.Instance.playerData.SaveCharacterDataRemotely(Singleton< GameManager >.Instance.PlayerCharDataList[ charDataIndex ]);
				
				CharacterData myChar = Singleton< GameManager >.Instance.GetPlayerCharacterData( _startingPlayerIDs[ i ] );
				Singleton< GameManager >.Instance.SpawnCharacterForBattle( Singleton< GameManager >.Instance.playerData, myChar, this, heroDeathPosition, Quaternion.identity, Vector3.one, SetPlayer );

				SpawnReviveEffect(heroDeathPosition);

				while ( !_isCurPlayerLoaded )
				{
					yield return new WaitForEndOfFrame( );
				}
				
				_isCurPlayerLoaded = false;
			}
		}
		
		allHeroesLoaded = true;

		// Each enemy is deactivated and reactivated with its current health carried over, so only
		// its action state restarts.
		foreach ( Actor enemy in _enemies )
		{
			float health = enemy.Health;
			
			enemy.Deactivate( );
			enemy.Activate( );
			
			enemy.Health = health;
		}
		
		_gameRoundHUD.Initialize( this, isValidationRound );

		// Makes the heart vulnerable again after ActorWillDie set it invincible when the last hero
		// fell, then resumes the round.
		castleHeart.myActor.isInvincible = false;
		
		ResumeGameRound( );
		Singleton< GameManager >.Instance.PlayRandomBattleTrack( );
	}
	
	public void SwitchToNextPlayer( int index = 0 )
	{
		// Does nothing if the active slot does not exist. Otherwise the first living hero in
		// AllPlayers who is not already in the slot takes it, and if there is none, nothing
		// changes.
		if ( _activePlayers.Count <= index )
			return;
		
		for ( int i = 0; i < AllPlayers.Length; i++ )
		{
			if ( !AllPlayers[ i ].IsDead && AllPlayers[ i ] != ActivePlayers[index] )
			{
				PlayerCharacter newPlayerActor = AllPlayers[ i ];
				PlayerCharacter oldPlayerActor = _activePlayers[ index ];
				
				// The incoming hero takes the outgoing hero's position, rotation, and target or
				// movement destination, so the swap does not break the action.
				newPlayerActor.gameObject.transform.position = oldPlayerActor.gameObject.transform.position;
				newPlayerActor.gameObject.transform.rotation = oldPlayerActor.gameObject.transform.rotation;
				
				Vector3 navMeshDestination = oldPlayerActor.navMeshAgent.destination;
				Actor target = oldPlayerActor.CurrentTarget;
				_activePlayers[ index ].Deactivate( );
				
				_activePlayers[ index ] = newPlayerActor;
				_activePlayers[ index ].Activate( );
                Singleton< GameEventManager >.Instance.Broadcast( GameEventType.ActivePlayersUpdate, null );

				//Set current target
				if ( target != null )
				{
					if ( newPlayerActor.SetNewTarget( target, false ) )
					{
						target.ShowTarget( true );
						newPlayerActor.ChaseTarget( );
					}
				}
				else
				{
					newPlayerActor.MoveToPosition( navMeshDestination, true );
				}
				
				// Lifts the heart's invincibility that ActorWillDie set. Once the heart is gone,
				// the incoming hero becomes invincible instead.
				if ( castleHeart != null )
				{
					castleHeart.myActor.isInvincible = false;
				}
				else
				{
					newPlayerActor.isInvincible = true;
				}
				break;
			}
		}
	}

	public void SwitchActivePlayer( PlayerCharacter playerCharacter, int index = 0 )
	{
		// Ignored if the slot is out of range or already holds this hero.
		if (_activePlayers.Count <= index)
			return;

		if ( playerCharacter == _activePlayers[ index ] )
			return;

		StartCoroutine(__SwitchActivePlayer(playerCharacter, index));
	}

	/// <summary>
	/// A request made while this flag is set is dropped rather than queued.
	/// </summary>
	bool isSwithcingPlayer = false; // the switch below yields, so guard against overlapping switches
    IEnumerator __SwitchActivePlayer( PlayerCharacter playerCharacter, int index = 0 )
    {

		// The switching branch never yields, so each switch completes within a single call.
		if (isSwithcingPlayer)
		{			
			yield return null;
		}
		else
		{
			isSwithcingPlayer = true;
			PlayerCharacter newPlayerActor = playerCharacter;
			PlayerCharacter oldPlayerActor = _activePlayers[ index ];
			
			newPlayerActor.gameObject.transform.position = oldPlayerActor.gameObject.transform.position;
			newPlayerActor.gameObject.transform.rotation = oldPlayerActor.gameObject.transform.rotation;
			
			Vector3 navMeshDestination = oldPlayerActor.navMeshAgent.destination;
			Actor target = oldPlayerActor.CurrentTarget;
			_activePlayers[ index ].Deactivate( );
			
			// RemoveAt followed by Insert keeps the new hero at the same index in _activePlayers.
			_activePlayers.RemoveAt( index );
			_activePlayers.Insert( index, newPlayerActor );
			_activePlayers[ index ].Activate( );
            Singleton< GameEventManager >.Instance.Broadcast( GameEventType.ActivePlayersUpdate, null );

			//Set current target
			if ( target != null )
			{
				if ( newPlayerActor.SetNewTarget( target, false ) )
				{
					target.ShowTarget( true );
					newPlayerActor.ChaseTarget( );
				}
			}
			else
			{
				newPlayerActor.MoveToPosition( navMeshDestination, true );
			}
			
			if ( castleHeart != null )
			{
				castleHeart.myActor.isInvincible = false;
			}
			else
			{
				newPlayerActor.isInvincible = true;
			}
			isSwithcingPlayer = false;
		}
    }
	
	/// <summary>
	/// Builds the data for the win or lose window from the level, this round's totals and the
	/// battle log. Rewards appear only on a win, pickups always appear, and in PVP the rank fields
	/// are copied from the log that EndGameRound filled.
	/// </summary>
	private RoundOverDetails CalculateRoundOverDetails( LevelDetails pLevelDetails, BattleLogEntry pBattleLog, bool pIsWin )
	{
		RoundOverDetails roundOverDetails = new RoundOverDetails( );
		
		roundOverDetails.levelID = pLevelDetails.levelID;
		// Score is the round score plus survival points for each surviving hero. Example:
		// RoundScore 500, 50 survival points and 2 heroes gives 600. Survival soft cash is filled
		// in only outside PVP.
		roundOverDetails.totalRoundScore = RoundScore + ( pLevelDetails.playerSurvivalPoints * PlayerCount );
		if ( !IsPVP )
		{
			roundOverDetails.survivalSoftCash = pLevelDetails.playerSurvivalPoints * PlayerCount;
		}
		roundOverDetails.totalTime = ( float ) timeSinceStart.TotalSeconds;
        // The time left is clamped so the window never shows a negative value.
        roundOverDetails.timeLeft = ( float )Math.Max( 0.0, timeLeft.TotalSeconds );
		if ( pIsWin )
		{
			roundOverDetails.rewardSoftCash = pLevelDetails.softCashReward;
			roundOverDetails.rewardWood = pLevelDetails.woodReward;
			roundOverDetails.rewardIron = pLevelDetails.ironReward;
			roundOverDetails.rewardElixir = pLevelDetails.elixirReward;
		}
		roundOverDetails.pickupGold = GoldLoot;
		roundOverDetails.pickupWood = WoodLoot;
		roundOverDetails.pickupIron = IronLoot;
		roundOverDetails.pickupElixir = ElixirLoot;
		
		// Replaying a story level below the player's current level scales each reward by
		// LEVEL_REPLAY_REWARD_MOD and cuts it to a whole number.
		if ( !IsPVP && pIsWin && pLevelDetails.IsStoryLevel && ( pLevelDetails.levelID < Singleton< GameManager >.Instance.playerData._playerLevel ) )
		{
			roundOverDetails.rewardSoftCash = ( int )( roundOverDetails.rewardSoftCash * GameManager.LEVEL_REPLAY_REWARD_MOD );
			roundOverDetails.rewardWood = ( int )( roundOverDetails.rewardWood * GameManager.LEVEL_REPLAY_REWARD_MOD );
			roundOverDetails.rewardIron = ( int )( roundOverDetails.rewardIron * GameManager.LEVEL_REPLAY_REWARD_MOD );
			roundOverDetails.rewardElixir = ( int )( roundOverDetails.rewardElixir * GameManager.LEVEL_REPLAY_REWARD_MOD );
			Debug.Log("REDUCED REWARD");
		}
		
        GetDefensesDestroyedStarProgress( out roundOverDetails.defensesDestroyed, out roundOverDetails.totalDefenses );
		
		roundOverDetails.charactersInRound = AllPlayers;
		if ( pIsWin )
		{
			roundOverDetails.didWin = true;
			int diedDuringBattle = ( StartingPlayerCount ) - ( PlayerCount ); // starting players count - player count
			
			// A win always grants the heart star. The defences star comes when _enemies is empty
			// or no counting defence remains.
			roundOverDetails.cityStarLevel.heartDestroyedStar = true;
			if ( _enemies.Count == 0 )
			{
				roundOverDetails.cityStarLevel.defensesDestroyedStar = true;
			}
			else
			{
				int totalDefesnsecsDestroyed;
				int totalStartingDefenses;
				roundOverDetails.cityStarLevel.defensesDestroyedStar = GetDefensesDestroyedStarProgress( out totalDefesnsecsDestroyed, out totalStartingDefenses );
			}
			// The time star needs the round finished within the goal. Example: 84 seconds against
			// a 90-second goal earns it.
			if ( ( roundOverDetails.totalTime ) <= ( pLevelDetails.goalTime.TotalSeconds ) )
			{
				roundOverDetails.cityStarLevel.goalTimeStar = true;
			}
		}
		
		if ( IsPVP )
		{
			roundOverDetails.defenderName = pBattleLog.defenderName;
			roundOverDetails.pvpPointsChanged = pBattleLog.pvpPointsAdjustment;
			roundOverDetails.pvpPointsTotalBefore = pBattleLog.pvpPointsTotalBefore;
			roundOverDetails.pvpPointsTotalAfter = pBattleLog.pvpPointsTotalAfter;
		}
		
		// The window treats only PVP rounds as challenges.
		roundOverDetails.isChallenge = IsPVP ? true : false;
		
		return roundOverDetails;	
	}
}

/*
 * Builds castle pieces and the grids they snap to. SpawnCastleHeart and SpawnPlaceable start
 * coroutines that load a prefab, usually from an asset bundle. Each coroutine then instantiates
 * the prefab, adds the heart or placeable script and the actor script named in its data, and wires
 * child objects found by name. Placeable spawns are tracked by spawn IDs that are issued when the
 * spawn starts and removed when it ends, whether it succeeds or fails. Other methods build a room
 * snap grid over the floor collider and find the nearest room or object tile. The room fields are
 * read but never assigned in this class, so they must be set before any lookup or grid method
 * runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CastleLoader : MonoBehaviour
{
	public Transform castleSpawnPoint;
	public GameObject gridTilePrefab;

	/// <summary>
	/// World size of one object-grid tile. It is passed to each room's CreateObjectSnapGrid and
	/// divides collider sizes into tile footprints.
	/// </summary>
	public float gridUnitSize = .5f;

	protected CastleHeart _castleHeart;
	protected CastleLayout _currentLayout;
	
	/// <summary>
	/// Lets Start create a default setup only when Initialize was not called before Start ran.
	/// </summary>
	protected bool _isInited = false;
	protected bool _isCastleLoaded = false;

	public BoxCollider floorCollider;
	public GameObject roomGridTilePrefab;
	/// <summary>
	/// Overwritten by the unit size passed to CreateRoomSnapGrid.
	/// </summary>
	public float roomGridUnitSize = 10;
	/// <summary>
	/// Holds the floor's minimum X/Z corner in world coordinates, taken from the floor transform's
	/// position, with Y fixed at 0.05.
	/// </summary>
	protected Vector3 bottomLeftGridLocalPos;

	protected PlaceableRoom heartRoom;
	protected PlaceableRoom dockRoom;
	protected List<PlaceableRoom> theOtherRooms;

	protected List<GridTile> roomGridTiles;
	protected int xRoomGridUnits; //number of snap grid units that span the X-size of the castle.
	protected int zRoomGridUnits; //number of snap grid units that span the Z-size of the castle.

	protected LevelDetails myLevelData;

	/// <summary>
	/// IDs issued by GetNewSpawnID whose placeable coroutine has not finished yet. A spawn counts
	/// as active while its ID is in this list.
	/// </summary>
	protected List<int> _spawnIDList;

	public CastleHeart Heart				{	get { return _castleHeart; } }
	public PlaceableRoom HeartRoom          {   get { return heartRoom; } }
	public PlaceableRoom DockRoom          {   get { return dockRoom; } }
	public List<PlaceableRoom> TheOtherRooms {   get { return theOtherRooms; } }
	public PlaceableRoom CurrentRoom        {   get { return heartRoom; } } //just point to heart room for now. Can be changed later with multiroom support
	/// <summary>
	/// Builds a new list on every call, in the order dock, heart, then the other rooms. Changing
	/// the returned list does not change the loader, and rooms that are still unset appear as
	/// nulls.
	/// </summary>
	public List<PlaceableRoom> AllRooms
	{   get 
		{
			List<PlaceableRoom> rooms = new List<PlaceableRoom>();
			rooms.Add(dockRoom);
			rooms.Add(heartRoom);
			rooms.AddRange(theOtherRooms);

			return rooms;
		}
	}

	public CastleLayout CurrentLayout		{	get { return _currentLayout; } }
	public List<GridTile> RoomGridTiles		{	get { return roomGridTiles; } }

	public bool IsCastleLoaded				{	get { return _isCastleLoaded; } }
	public LevelDetails MyLevelData			{	get { return myLevelData; } }
	
	// Returns the PlaceableRoom based upon playerRoomID, or null if it doesn't exist.
	public PlaceableRoom GetPlaceableRoom(int pPlayerRoomID)
	{
		PlaceableRoom foundObject = null;
		
		if (heartRoom.roomData.playerRoomID == pPlayerRoomID)
		{
			foundObject = heartRoom;	
		}
		else if (dockRoom.roomData.playerRoomID == pPlayerRoomID)
		{
			foundObject = dockRoom;	
		}
		else
		{	
			for(int i = 0; i < theOtherRooms.Count; ++i)
			{
				if (theOtherRooms[i].roomData.playerRoomID == pPlayerRoomID)
				{
					foundObject = theOtherRooms[i];
					break;
				}
			}
		}

		return foundObject;
	}


	/// <summary>
	/// If Initialize already ran, for example with real level data, this does nothing.
	/// </summary>
	public void Start()
	{
		if (!_isInited)//User is in newer client without castle, just setup the client w/e.
		{            //should have this with a default level data unless modified in editor
			LevelDetails tempLevelData = new LevelDetails();
			Initialize( tempLevelData );
		}
	}

	/// <summary>
	/// The level data is replaced on every call, but the room and spawn-ID lists are created only
	/// on the first call, so later calls keep the existing rooms and pending spawn IDs.
	/// </summary>
	public virtual void Initialize(LevelDetails pLevelData)
	{
		myLevelData = pLevelData;

		if (!_isInited)
		{
			theOtherRooms = new List<PlaceableRoom>(0);
			_spawnIDList = new List<int>(0);
			
			_isInited = true;
		}
	}

	/// <summary>
	/// The base version loads nothing and returns null.
	/// </summary>
	public virtual Coroutine LoadCastleLayout(CastleLayout pCastleLayout, bool pIsValidating)
	{	
		return null;
	}


	#region SPAWN STUFF
	
	/// <summary>
	/// Returns at once. The callback runs only after the prefab loads, and it never runs if loading
	/// fails.
	/// </summary>
	public virtual void SpawnCastleHeart(Transform pHeartSpawnPoint, int pCastleHeartLevel, string pUpgradeTime, bool pSpawnAsDragonNest,System.Action<CastleHeart> pOnSpawnComplete, CastleHeart pOldUpgradedObject = null)
	{
		StartCoroutine(__SpawnCastleHeart(pHeartSpawnPoint, pCastleHeartLevel, pUpgradeTime, pSpawnAsDragonNest,
		                                  pOnSpawnComplete, pOldUpgradedObject));
	}
	
	/// <summary>
	/// Passes "N/A" as the upgrade time and forwards its bool as the pSpawnAsDragonNest argument of
	/// the full overload.
	/// </summary>
	public void SpawnCastleHeart(Transform pHeartSpawnPoint, int pCastleHeartLevel, bool shouldValidate, System.Action<CastleHeart> pCallback) { SpawnCastleHeart(pHeartSpawnPoint, pCastleHeartLevel, "N/A", shouldValidate, pCallback); }

	/// <summary>
	/// Loads the heart prefab, waits for the asset bundle if needed, then builds and wires the
	/// instance in a single frame before calling back.
	/// </summary>
	public IEnumerator __SpawnCastleHeart(Transform pHeartSpawnPoint, int pCastleHeartLevel, string pUpgradeTime, bool pSpawnAsDragonNest,System.Action<CastleHeart> pOnSpawnComplete, CastleHeart pOldUpgradedObject = null)
	{
		int tempPlaceableObjectID = 2;
		ActorData tempActorData = Singleton<DataManager>.Instance.GetCastleHeartData(pCastleHeartLevel);
		
        // Fixed to false, so the Resources branch runs only for a dragon nest.
        bool isLoadFromResources = false;
		GameObject heartPrefab = null;
		bool heartLoadFailed = false;
		if (isLoadFromResources || pSpawnAsDragonNest)
        {
			string heartPath = "";
			
			if(pSpawnAsDragonNest)
			{
				heartPath = "CastleBuilder/DragonNest/DragonNest-01";
			}
			else
			{
				heartPath = "CastleBuilder/CastleHeart/" + tempActorData.internalName;
			}
			heartPrefab = Resources.Load<GameObject>(heartPath);
		}
		else
		{
			// Builds asset names as in the placeable spawn. For example, a Defense named "Arrow
			// Tower" gives type "Defenses", folder "defenses/" and name "ArrowTower".
			string assetType = tempActorData.actorType.ToString() + "s";
			string assetName = tempActorData.internalName.Replace(" ", string.Empty);
			string assetPath = assetType.ToLower() + "/";
			if(tempActorData.actorType == ActorType.Monster)
			{
				assetName = ActorType.Monster.ToString() + " " + assetName;
			}
			// For monsters the version is looked up with the spaced "Monster " name. The spaces
			// are removed only afterward, for the bundle request.
			int assetVersion = (int) Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(assetType, assetName);

			assetName = assetName.Replace(" ", string.Empty);

			// The callback writes into the captured locals, either the loaded prefab or the
			// failure flag, and the loop below watches them.
			AssetBundleManager.Instance.GetAssetBundle(assetName, assetPath, assetVersion, delegate(string error, GameObject loadedObject) 
			                                           {
															//On every loaded object
															if(error == null)
															{
																heartPrefab = loadedObject;
															}
															else
															{
																Debug.LogError(error);
																heartLoadFailed = true;
															}
												   }
												  );
			
			// Polls once per frame until the callback reports a prefab or an error. If the
			// callback already ran during GetAssetBundle, the loop is skipped.
			while (heartPrefab == null && !heartLoadFailed)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		// On failure no heart is created, the callback is not called, and any earlier heart stays
		// in _castleHeart.
		if (heartLoadFailed)
		{
			yield break;
		}

		GameObject tempGO = GameObject.Instantiate(heartPrefab) as GameObject;
		CastleHeart castleHeartScript = tempGO.AddComponent<CastleHeart>();
		
		tempGO.transform.parent = pHeartSpawnPoint;

		tempGO.transform.localPosition = Vector3.zero;
		tempGO.transform.localRotation = Quaternion.identity;
		
		// From here on the Heart property returns the new instance, replacing any previous heart.
		_castleHeart = castleHeartScript;
		
		//setup for the heart, has no build controller
		GameObject myPlaceableCollider = GameManager.FindRecursively(tempGO, "PlaceableCollider");
		if (myPlaceableCollider == null)
		{
			// Falls back to the root object when the prefab has no child named
			// "PlaceableCollider".
			myPlaceableCollider = tempGO.gameObject;
		}
		
		myPlaceableCollider.layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY);
		
		// This can be null if the collider object has no BoxCollider. That case is checked before
		// the collider is re-enabled below.
		castleHeartScript.boxCollider = myPlaceableCollider.GetComponent<BoxCollider>();
		castleHeartScript.placeableHandleObj	= GameManager.FindRecursively(tempGO, "Handle");
		castleHeartScript.targetHandleObj		= GameManager.FindRecursively(tempGO, "Handle_Target");
		if (castleHeartScript.targetHandleObj != null)
		{
			castleHeartScript.targetHandleObj.SetActive(false);
		}

		// SetUpActorClass adds the script class named in the heart's data, which must resolve to a
		// Structure for the rubble assignment to work.
		Structure tempStructure = SetUpActorClass(tempGO, tempActorData) as Structure;
		tempStructure.rubblePrefab = Resources.Load<GameObject>("CastleBuilder/Rubble/" + tempActorData.strRubblePrefab);
		
		if (tempStructure.animControl != null)
		{
			tempStructure.animControl.transform.eulerAngles = new Vector3(0, 180, 0);
		}
		
		tempStructure.placeableObjectID = tempPlaceableObjectID;	
		tempStructure.placeableObjectUpgradeLvl = tempActorData.upgradeLvl;	
		
		if (tempStructure.animControl != null)
		{
			tempStructure.animControl.transform.eulerAngles = new Vector3(0, 180, 0);
		}
		
		tempStructure.targetedSprite.gameObject.SetActive(false);
		
		//Creates the sprite that shows what element you are
		castleHeartScript.Initialize();
		
		castleHeartScript.ObjectData = tempActorData;            
		// Gives the heart fresh placeable data carrying its level, the given upgrade time and the
		// CastleHeart type.
		castleHeartScript.PlaceableObjData = new PlaceableData();
		castleHeartScript.PlaceableObjData.upgradeLvl = tempActorData.upgradeLvl;
		castleHeartScript.PlaceableObjData.lastUpgradeTime = pUpgradeTime;
		castleHeartScript.PlaceableObjData.objectType = ActorType.CastleHeart;
		castleHeartScript.oldUpgradedObject = pOldUpgradedObject;
		
		//Make sure everything is turned off by default	(plus one that wasnt so I could add it to other things easier)
		Collider[] castle1PieceColliders = tempGO.GetComponentsInChildren<Collider>();
		for (int i = 0; i < castle1PieceColliders.Length; i++)
		{
			castle1PieceColliders[i].enabled = false;
		}
		
		//Re-enable these as they need to be turned on
		if (castleHeartScript.boxCollider)
		{
			castleHeartScript.boxCollider.enabled = true;
			castleHeartScript.boxCollider.isTrigger = true;
		}
		
		// Requires a child named "Handle" that has a Collider. This runs after the loop that
		// disables all colliders, so the handle stays clickable.
		castleHeartScript.placeableHandleObj.GetComponent<Collider>().enabled = true;
		
		// The callback runs before the final yield, in the same frame the heart was built.
		if (pOnSpawnComplete != null)
		{
			pOnSpawnComplete(castleHeartScript);        
		}
		
		yield return castleHeartScript;
	}
	
	/// <summary>
	/// Builds and hides object snap grids for the heart room and every other room. The dock room
	/// gets no grid here.
	/// </summary>
	public void CreateObjectTileGrid()
	{    
		//HeartRoom
		heartRoom.CreateObjectSnapGrid(gridUnitSize, gridTilePrefab, true);
		heartRoom.HideTileGrid();
		
		//For other rooms..
		for (int i = 0; i < theOtherRooms.Count; ++i)
		{
			theOtherRooms[i].CreateObjectSnapGrid(gridUnitSize, gridTilePrefab, true);
			theOtherRooms[i].HideTileGrid();
		}
	}
	
	
	/// <summary>
	/// Requires CreateRoomSnapGrid to have run, because the tile list is created there.
	/// </summary>
	public void SetRoomTilesAsActive(bool pSetActive)
	{
		for (int i = 0; i < roomGridTiles.Count; i++)
		{
			roomGridTiles[i].gameObject.SetActive(pSetActive);
		}
	}
	
	/// <summary>
	/// Unlike CreateObjectTileGrid, this also toggles the dock room's tiles.
	/// </summary>
	public void SetObjectTilesAsActive(bool pSetActive)
	{
		for (int i = 0; i < heartRoom.gridTiles.Count; i++)
		{
			heartRoom.gridTiles[i].gameObject.SetActive(pSetActive);
		}
		for (int i = 0; i < dockRoom.gridTiles.Count; i++)
		{
			dockRoom.gridTiles[i].gameObject.SetActive(pSetActive);
		}
		for(int z = 0; z < theOtherRooms.Count; ++z)
		{
			for(int i = 0; i < theOtherRooms[z].gridTiles.Count; ++i)
			{
				theOtherRooms[z].gridTiles[i].gameObject.SetActive(pSetActive);
			}
		}
	}
	
	/// <summary>
	/// True from the moment SpawnPlaceable returns until its coroutine has either finished the
	/// callback or failed to load.
	/// </summary>
	public bool IsSpawnIDActive(int pSpawnID)
	{
		return _spawnIDList.Contains(pSpawnID);
	}

	/// <summary>
	/// Picks a random ID in [0, INT_MAX), since the int overload of Random.Range excludes its
	/// maximum. Repeats are not checked, so the list can hold the same ID twice.
	/// </summary>
	protected int GetNewSpawnID()
	{
		int spawnID = UnityEngine.Random.Range(0, PHPConnectManager.INT_MAX);
		_spawnIDList.Add(spawnID);
		return spawnID;
	}

	/// <summary>
	/// Removes only the first matching entry. It returns false and logs a message when the ID is
	/// not pending.
	/// </summary>
	protected bool UseSpawnID(int pSpawnID)
	{
		int foundIndex = _spawnIDList.FindIndex(element => element == pSpawnID);
		if (foundIndex > -1)
		{
			_spawnIDList.RemoveAt(foundIndex);
			return true;
		}
		else
		{
			Log.Instance.Add("Invalid SpawnID, Hacker Suspected!!");
			return false;
		}
	}

	//Setup the actual placeable and sets its location
	public virtual int SpawnPlaceable(ActorData pObjectData, System.Action<PlaceableObject> pOnCompleteCallback, PlaceableData pPlaceableData = null, PlaceableObject oldUpgradedObject =null)
	{
		// The ID is returned immediately, while the coroutine may finish frames later.
		int newSpawnID = GetNewSpawnID();

		StartCoroutine(__SpawnPlaceable(pObjectData, pOnCompleteCallback, newSpawnID, pPlaceableData,oldUpgradedObject));
		return newSpawnID;
	}
	
	//Setup the actual placeable and sets its location
	public IEnumerator __SpawnPlaceable(ActorData pObjectData, System.Action<PlaceableObject> pOnCompleteCallback, int pSpawnID, PlaceableData pPlaceableData = null, PlaceableObject oldUpgradedObject =null)
	{
		// Fixed to false, so the asset bundle branch always runs.
		bool loadFromResources = false;
		GameObject itemPrefab = null;
		bool itemLoadFailed = false;

		if(loadFromResources)
		{

			string resPath = string.Empty;
			if(pObjectData.actorType == ActorType.Monster)
			{
				// For example, a monster named "Goblin" gives
				// "Characters/Monster/Goblin/MonsterGoblin".
				resPath = @"Characters/Monster/" + pObjectData.internalName	+ @"/Monster" + pObjectData.internalName;
			}
			else
			{
				resPath = "CastleBuilder/"	+ pObjectData.actorType.ToString()	+ "/" + pObjectData.internalName;
			}

			itemPrefab = Resources.Load<GameObject>(resPath);
		}
		else
		{
			string assetType = pObjectData.actorType.ToString() + "s";
			string assetName = pObjectData.internalName.Replace(" ", string.Empty);
			string assetPath = assetType.ToLower() + "/";
			if(pObjectData.actorType == ActorType.Monster)
			{
				assetName = ActorType.Monster.ToString() + " " + assetName;
			}
			int assetVersion = (int) Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(assetType, assetName);
			
			assetName = assetName.Replace(" ", string.Empty);
			
			AssetBundleManager.Instance.GetAssetBundle(assetName, assetPath, assetVersion, delegate(string error, GameObject loadedObject) 
			                                           {
															//On every loaded object
															if(error == null)
															{
																itemPrefab = loadedObject;
															}
															else
															{
																Debug.LogError(error);
																itemLoadFailed = true;
															}
														}
													  );

			while (itemPrefab == null && !itemLoadFailed)
			{
				yield return new WaitForEndOfFrame();
			}	
	
		}//load from assetbundle

		// On failure the spawn ID is still consumed, so IsSpawnIDActive turns false even though
		// the callback never runs.
		if (itemLoadFailed)
		{
			UseSpawnID(pSpawnID);
			yield break;
		}

		GameObject placeItem = GameObject.Instantiate(itemPrefab) as GameObject;

		PlaceableObject placeScript;
		// RevGen actors get the RevGenObject script, and every other type gets the base
		// PlaceableObject.
		if(pObjectData.actorType == ActorType.RevGen)
		{
			placeScript = placeItem.AddComponent<RevGenObject>();
		}
		else
		{
			placeScript = placeItem.AddComponent<PlaceableObject>();
		}
		
		
		GameObject myPlaceableCollider = GameManager.FindRecursively(placeItem, "PlaceableCollider");
		if (myPlaceableCollider == null)
		{
			myPlaceableCollider = placeScript.gameObject;
		}
		
		myPlaceableCollider.layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY);
		
		placeScript.boxCollider = myPlaceableCollider.GetComponent<BoxCollider>();
		
		placeScript.placeableHandleObj = GameManager.FindRecursively(placeItem, "Handle");		
		placeScript.targetHandleObj		= GameManager.FindRecursively(placeItem, "Handle_Target");
		if (placeScript.targetHandleObj != null)
		{
			placeScript.targetHandleObj.SetActive(false);
		}
		
		placeScript.tileAnchor			= GameManager.FindRecursively(placeItem, "TileAnchor");
		
		//calculate tiles taken
		int xSize = (int) (placeScript.boxCollider.size.x / gridUnitSize);
		int zSize = (int) (placeScript.boxCollider.size.z / gridUnitSize);
		placeScript.tileFootprint = (xSize) * (zSize);    	
		//end tiles taken
		
		placeScript.ObjectData = pObjectData;
		placeScript.PlaceableObjData = pPlaceableData;
		placeScript.oldUpgradedObject = oldUpgradedObject;

		// Every type except CastleHeart becomes placeable and gets the placeable tag.
		if (placeScript.ObjectData.actorType != ActorType.CastleHeart)
		{
			placeScript.IsPlaceable = true;
			placeScript.gameObject.tag = GlobalGUIValues.TAG_PLACEABLE_ITEM;
		}
		
		
		// The root scale is reset to one. The model is set to 0.75 scale, while the shadow's
		// current scale is multiplied by 0.75, so a shadow at 2 becomes 1.5.
		if (pObjectData.actorType == ActorType.Monster)
		{
			placeItem.transform.localScale = Vector3.one;
			BaseCharacter tempChar = SetUpActorClass(placeItem, pObjectData) as BaseCharacter;
			tempChar.animControl.transform.localScale = (Vector3.one * .75f);
			tempChar.shadowGO.transform.localScale *= .75f;
		}
		else if (pObjectData.actorType == ActorType.Defense || pObjectData.actorType == ActorType.RevGen || pObjectData.actorType == ActorType.Decor)
		{
			Structure tempSt = SetUpActorClass(placeItem, pObjectData) as Structure;
			tempSt.rubblePrefab = Resources.Load<GameObject>("CastleBuilder/Rubble/" + pObjectData.strRubblePrefab);
			
			if (tempSt.animControl != null)
			{
				tempSt.animControl.transform.eulerAngles = new Vector3(0, 180, 0);
			}        
		}
		
		placeScript.Initialize();
		// Requires a child named "Handle", because its layer is set with no null check.
		placeScript.placeableHandleObj.layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY_HANDLE);
		
		placeScript.PlaceableObjData = pPlaceableData;
		
		if (pOnCompleteCallback != null)
		{
			pOnCompleteCallback(placeScript);        
		}
	
		// The ID is removed after the callback, so the spawn still reports active while the
		// callback runs.
		UseSpawnID(pSpawnID);
		yield return 0;
	}
	
	/// <summary>
	/// Adds the component whose type name is stored in the data, then wires child objects found by
	/// name. It requires a "HealthBar" child that has a parent. A "Weapon" child needs a
	/// "ProjectileSpawnPoint", and a Hero needs a "SelectSprite" with an Image.
	/// </summary>
	public static Actor SetUpActorClass(GameObject pObject, ActorData pActorData)
	{
		Type actorType = Type.GetType(pActorData.strScriptClass);
		Actor actorClass = pObject.AddComponent(actorType) as Actor;
		
		actorClass.myActorData = pActorData.ReturnCopy();
		
		actorClass.animControl =  GameManager.FindObjectTypeRecursively<ModelAnimationControl>(pObject);
		actorClass.shadowGO = GameManager.FindRecursively(pObject, "Shadow");
		actorClass.targetedSprite = GameManager.FindRecursively(pObject, "TargetSprite");
		actorClass.targetedHighlight = GameManager.FindRecursively(pObject, "Highlight");
		
		GameObject healthBarObj = GameManager.FindRecursively(pObject, "HealthBar");
		actorClass.healthBarSlider = GameManager.FindObjectTypeRecursively<UnityEngine.UI.Slider>(healthBarObj);
		// The CanvasGroup is searched from the health bar's parent, not from the health bar
		// itself.
		actorClass.healthBarObject = GameManager.FindObjectTypeRecursively<CanvasGroup>(healthBarObj.transform.parent.gameObject);
		
		BaseCharacter tempChar = actorClass as BaseCharacter;
		if (tempChar)
		{
			tempChar.navMeshAgent = pObject.GetComponent<UnityEngine.NavMeshAgent>();
		}
		
		GameObject weaponObj = GameManager.FindRecursively(pObject, "Weapon");
		if (weaponObj != null)
		{
			actorClass.weapon = weaponObj.AddComponent<BaseWeapon>();
			actorClass.weapon.owner = actorClass;
			actorClass.weapon.projectileSpawn = GameManager.FindRecursively(weaponObj, "ProjectileSpawnPoint").transform;
			
			// Skips loading a projectile when the name is empty or the "N/A" placeholder.
			if (actorClass.myActorData.strProjectilePrefab != string.Empty && actorClass.myActorData.strProjectilePrefab != "N/A")
			{
				actorClass.currentWeaponProjectilePrefab = Resources.Load<GameObject>("Projectiles/" + actorClass.myActorData.strProjectilePrefab);
			}       
		}
		
		if (pActorData.actorType == ActorType.Hero)
		{
			PlayerCharacter thePlayer = (PlayerCharacter) actorClass;
			GameObject selectObj = GameManager.FindRecursively(pObject, "SelectSprite");
			thePlayer.selectedSprite = selectObj.GetComponent<UnityEngine.UI.Image>();
		}
		
		return actorClass;
	}
	
	#endregion
	
	#region Room Grid Stuff
	
	/// <summary>
	/// Sizes the floor as collider size times local scale and rounds each axis to whole units. For
	/// example, size 10 x 8 at scale 10 x 10 is 100 x 80, and with unit 10 that gives 10 x 8 = 80
	/// tiles. The grid is centered on the floor transform's position, not on the collider's center.
	/// </summary>
	public void CreateRoomSnapGrid(float pGridUnitSize, GameObject pTilePrefab, bool pCreateColliders = true)
	{
		roomGridUnitSize = pGridUnitSize;
		
		float sizeX = floorCollider.size.x * floorCollider.transform.localScale.x;
		float sizeZ = floorCollider.size.z * floorCollider.transform.localScale.z;
		
		//number of X & Z unit tiles in the castle
		xRoomGridUnits = Mathf.RoundToInt(sizeX / roomGridUnitSize);
		zRoomGridUnits = Mathf.RoundToInt(sizeZ / roomGridUnitSize);
		
		
		bottomLeftGridLocalPos = floorCollider.transform.position;
		bottomLeftGridLocalPos.x = bottomLeftGridLocalPos.x - (sizeX / 2);
		bottomLeftGridLocalPos.z = bottomLeftGridLocalPos.z - (sizeZ / 2);
		bottomLeftGridLocalPos.y = 0.05f;
		
		// Each entry is a cell's minimum edge. Tile centers are placed half a unit further in
		// below.
		float[] zPosArray = new float[zRoomGridUnits];
		for (int i = 0; i < zRoomGridUnits; i++)
		{
			zPosArray[i] = (bottomLeftGridLocalPos.z + (roomGridUnitSize * i));
		}
		
		float[] xPosArray = new float[xRoomGridUnits];
		for (int i = 0; i < xRoomGridUnits; i++)
		{
			xPosArray[i] = (bottomLeftGridLocalPos.x + (roomGridUnitSize * i));
		}
		
		
		GameObject tileHolderGO = new GameObject("RoomTileHolder");
		
		tileHolderGO.transform.parent = castleSpawnPoint.transform;
		
		
		roomGridTiles = new List<GridTile>(0);
		// X is the outer loop, so a tile's index is x * zRoomGridUnits + z. With 8 Z units, cell
		// (2,3) gets index 19.
		for (int x = 0; x < xRoomGridUnits; x++)
		{
			for (int z = 0; z < zRoomGridUnits; z++)
			{
				Vector3 worldPosition = new Vector3(xPosArray[x] + (roomGridUnitSize / 2), bottomLeftGridLocalPos.y, zPosArray[z] + (roomGridUnitSize / 2));
				Collider[] hitColliders = Physics.OverlapSphere(worldPosition, 0.5f);
				bool isValid = true;
				if (isValid)
				{
					GameObject tempObjTile = GameObject.Instantiate(pTilePrefab) as GameObject;
					
					GridTile tempGridTile = tempObjTile.GetComponent<GridTile>();
					
					tempObjTile.layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_BACK_DECOR);
					tempObjTile.tag = GlobalGUIValues.TAG_ROOM_GRID_TILE;
					
					// Tiles are scaled by the unit size, so a unit-sized prefab covers one cell.
					tempGridTile.transform.localScale *= roomGridUnitSize;
					tempGridTile.Initialize(roomGridTiles.Count, 0, worldPosition, tileHolderGO.transform, Vector3.zero);
					roomGridTiles.Add(tempGridTile);
				}
			}
		}
	}
	
	/// <summary>
	/// Does a linear search, and the strict comparison keeps the earlier tile on ties. At least one
	/// tile must exist, or the final index access fails.
	/// </summary>
	public GridTile GetClosestRoomGridTile(Vector3 pCurrentPos)
	{
		int closestTileIndex = 0;
		
		for(int tileIndex = 0; tileIndex < roomGridTiles.Count; ++tileIndex)
		{
			if (Vector3.Distance(pCurrentPos, roomGridTiles[tileIndex].WorldPosition) < Vector3.Distance(pCurrentPos, roomGridTiles[closestTileIndex].WorldPosition))
			{
				closestTileIndex = tileIndex;
			}
		}
		
		return roomGridTiles[closestTileIndex];
	}
	public Vector3 GetClosestRoomGridPos(Vector3 pCurrentPos)
	{
		return GetClosestRoomGridTile(pCurrentPos).WorldPosition;
	}

	#endregion

	#region Object Grid Stuff

	/// <summary>
	/// Starts from the object's first touching tile, or null. It then takes grid tiles on the
	/// meta-map layer within 1 unit of the position and returns the nearest tile tagged as an
	/// object grid tile. If none is in range, the starting tile is returned.
	/// </summary>
	public GridTile GetClosestObjectGridTile(CastleObject pCastleObject, Vector3 pCurrentMousePos)
	{
		float shortestDistance = 1.0f;
		int shortindex = 0;

		Vector3 worldPosition = pCurrentMousePos;
		GridTile myTile = pCastleObject.GridTilesTouching.Count <= 0 ? null : pCastleObject.GridTilesTouching[0];
		
		int layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP);
		
		//multiplied by 0.5 to get X & Z positions of half the collider from its center, also by
		//GridTiles size and added 1 to account for inaccuracy due to near placement
		float distFromCenterX = pCastleObject.boxCollider.size.x * pCastleObject.transform.localScale.x / 2.0f + 1; 
		
		Collider[] hitColliders = Physics.OverlapSphere(worldPosition, 1.0f, 1 << layer);
		List<GridTile> tempTileList = new List<GridTile>(0);
		for (int i = 0; i < hitColliders.Length; i++)
		{
			tempTileList.Add(hitColliders[i].gameObject.GetComponent<GridTile>());
		}
		//need to go in a stable loop, due to size changing right now we cant use a for
		int countTester = 0;
		// Removes non-tiles and wrongly tagged tiles in place. The index advances only when
		// nothing was removed, so no entry is skipped.
		while (countTester < tempTileList.Count)
		{
			if (tempTileList[countTester] == null || tempTileList[countTester].gameObject.tag != GlobalGUIValues.TAG_OBJECT_GRID_TILE)
			{
				tempTileList.RemoveAt(countTester);
			}
			else
			{
				countTester++;
			}
		}
		//Finding closest tile	    	
		for (int i = 0; i < tempTileList.Count; i++)
		{
			if (Vector3.Distance(worldPosition, tempTileList[i].WorldPosition) < Vector3.Distance(worldPosition, tempTileList[shortindex].WorldPosition))
			{
				shortindex = i;
			}
		}
		// Fails only when the filtered list is empty, which leaves the default tile.
		if (tempTileList.Count > shortindex && shortindex > -1)
		{
			myTile = tempTileList[shortindex];
		}
		
		return myTile;
	}

	/// <summary>
	/// Picks the room whose transform is nearest, among the heart room and the other rooms but not
	/// the dock room. It then returns that room's nearest tile by transform position. The result is
	/// null when no room is within 99999 units or the room has no tiles.
	/// </summary>
	public GridTile GetClosestObjectGridTile(Vector3 pCurrentPosition)
	{
		GridTile closestTile 		= null;
		
		List<PlaceableRoom> rooms = new List<PlaceableRoom>();
		rooms.Add(heartRoom);
		rooms.AddRange(theOtherRooms);
		
		PlaceableRoom closestRoom = null;
		float closestDist = 99999;
		for (int g = 0; g < rooms.Count; g++)
		{
			if (Vector3.Distance((rooms[g].transform.position), pCurrentPosition) < closestDist)
			{
				closestDist 		= Vector3.Distance((rooms[g].transform.position), pCurrentPosition);
				closestRoom			= rooms[g];
			}
		}
		
		if(closestRoom != null)
		{
			GridTile closestRoomTile 	= null;
			closestDist 			= 999999;
			
			for(int i = 0; i < closestRoom.gridTiles.Count; ++i)
			{
				if (Vector3.Distance(pCurrentPosition, closestRoom.gridTiles[i].transform.position) < closestDist)
				{
					closestDist 		= Vector3.Distance(pCurrentPosition, closestRoom.gridTiles[i].transform.position);
					closestRoomTile		= closestRoom.gridTiles[i];
				}
			}
			
			closestTile = closestRoomTile;
		}
		
		return closestTile;
	}
	
	
	/// <summary>
	/// Returns the snapped tile position, or the desired position unchanged when no tile was found.
	/// </summary>
	public Vector3 GetClosestObjectGridPos(CastleObject pCastleObject, Vector3 pDesiredPos)
	{
		Vector3 closestPos = Vector3.zero;
		
		GridTile tileOfObject = GetClosestObjectGridTile(pCastleObject, pDesiredPos);
		if (tileOfObject != null)
		{
			closestPos = tileOfObject.WorldPosition;
		}
		else
		{
			closestPos = pDesiredPos;
		}
		
		return closestPos;
	}
	
	public Vector3 GetClosestObjectGridPos(Vector3 pDesiredPos)
	{
		Vector3 closestPos = Vector3.zero;
		
		GridTile tileOfObject = GetClosestObjectGridTile(pDesiredPos);
		if (tileOfObject != null)
		{
			closestPos = tileOfObject.WorldPosition;
		}
		else
		{
			closestPos = pDesiredPos;
		}
		
		return closestPos;
	}
	
	#endregion
	
	#region Debugging things
	/// <summary>
	/// Shows only unoccupied tiles and hides the occupied ones.
	/// </summary>
	public void ShowRoomTileGrid()
	{
		for (int z = 0; z < roomGridTiles.Count; z++)
		{
			roomGridTiles[z].IsShowing = !(roomGridTiles[z].IsOccupied);
		}
	}

	public void HideRoomTileGrid()
	{
		for (int z = 0; z < roomGridTiles.Count; z++)
		{
			roomGridTiles[z].IsShowing = false;
		}
	}
	
	#endregion
}

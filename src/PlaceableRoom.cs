/*
 * Defines a room that can be dragged and placed like any PlaceableObject and that also hosts a
 * snap grid for the objects inside it. Initialize resets the room's data and drag heights.
 * CreateObjectSnapGrid then lays GridTile objects over the floor collider, skipping spots blocked
 * by environment or castle-heart colliders. While the room is dragged, DoTileCheck judges the base
 * class's _gridTilesTouching to decide whether it can be placed. IncrementRotation turns the room
 * and its child objects a quarter step, re-resolves each child's tile ID and can push the results
 * through PHPConnectManager. UpdateSkin loads skin visuals from an asset bundle in a coroutine and
 * swaps them in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlaceableRoom : PlaceableObject
{
	/// <summary>
	/// Its size times its transform's local scale on X and Z sets the extent of the snap grid.
	/// </summary>
	public BoxCollider floorCollider;
	public Transform heartSpawnPoint;
	public Transform actorContainer;
	public Transform tileHolder;
	
	public GameObject doorsGroup;
	public GameObject obstaclesGroup;
	public GameObject floorObstacleGroup;

	/// <summary>
	/// Objects that turn with the room in IncrementRotation; null entries are skipped there.
	/// Initialize replaces this with an empty list.
	/// </summary>
	public List<PlaceableObject> allRoomObjects;

	/// <summary>
	/// Filled by CreateObjectSnapGrid; tile IDs are indices into this list.
	/// </summary>
	[HideInInspector]
	public List<GridTile> gridTiles;


	public RoomLayoutData roomData;
	
	/// <summary>
	/// Local-space corner the grid starts from, with Y forced to the tile height.
	/// </summary>
	Vector3 bottomLeftGridLocalPos;

	float gridUnitSize;
	int xGridUnits;
	int zGridUnits;

	/// <summary>
	/// The currently shown skin instance, destroyed once a newer one has been parented.
	/// </summary>
	GameObject geometry;
	
	public int XGridUnits
	{
		get { return xGridUnits; }
	}

	public int ZGridUnits
	{
		get { return zGridUnits; }
	}

	/// <summary>
	/// False while a skin load is pending or after a failed load; true only once new visuals are in
	/// place.
	/// </summary>
	bool _isSkinLoaded = false;

	public bool IsSkinLoaded
	{
		get { return _isSkinLoaded; }
	}

	/// <summary>
	/// Initialize creates a fresh RoomLayoutData, so SetRoomData must be called after it or the
	/// supplied data is overwritten.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		
		if(placeableHandleObj == null)
			placeableHandleObj = GameManager.FindRecursively(gameObject, "DragHandle");

		allRoomObjects = new List<PlaceableObject> (0);
		roomData = new RoomLayoutData();
		ObjectData = new ActorData();
		ObjectData.actorType = ActorType.Room;
		IsPlaceable = true;

		_isSkinLoaded = false;

		_gridTag = GlobalGUIValues.TAG_ROOM_GRID_TILE;
		_dragHeightOffset = DevCastleBuilder.ROOM_DRAG_HEIGHT_OFFSET;
		// Heights are taken from the current position, so this should run where the room rests.
		// Example: y = 0 and offset 2 give lowered 0 and raised 2.2.
		_loweredTileHeight = transform.position.y;
		_raisedTileHeight = transform.position.y + (_dragHeightOffset * 1.1f);
	}

	/// <summary>
	/// Maps each RotationIteration to a quarter turn about Y; any value outside the four cases
	/// leaves the rotation unchanged.
	/// </summary>
	public override void InitializeRotation()
	{
		switch(roomData.rotIteration)
		{
			case RotationIteration.None:
			SetRotation(Vector3.zero);
			break;
			case RotationIteration.Deg90:
			SetRotation(Vector3.up * 90f);
			break;
			case RotationIteration.Deg180:
			SetRotation(Vector3.up * 180f);
			break;
			case RotationIteration.Deg270:
			SetRotation(Vector3.up * 270f);
			break;
		}
	}

	public void SetRoomData(RoomLayoutData pRoomData)
	{
		roomData = pRoomData;
	}

	public void SetObjectTilesAsActive(bool pSetActive)
	{
		for(int i = 0; i < gridTiles.Count; i++)
		{
			gridTiles[i].gameObject.SetActive(pSetActive);
		}
	}

	/// <summary>
	/// Copies the room's playerRoomID into every tile, so tiles follow a room ID assigned after the
	/// grid was built.
	/// </summary>
	public void UpdateTileIDs()
	{
		for(int i = 0; i < gridTiles.Count; i++)
		{
			gridTiles[i].playerRoomID = roomData.playerRoomID;
		}
	}

	/// <summary>
	/// Example: a floor 10 wide with scale 1 and unit 2 gives 5 X units. The corner is the
	/// collider's local X minus 5, and tile centres sit half a unit in, at -4, -2, 0, 2 and 4 from
	/// the collider centre. RoundToInt means a width of 10.9 also yields 5 units.
	/// </summary>
	public void CreateObjectSnapGrid(float pGridUnitSize, GameObject pTilePrefab, bool pCreateColliders)
	{
		gridUnitSize = pGridUnitSize;
		
		//	1. Figure out width and height on the X/Z plane
		float width = (floorCollider.size.x * floorCollider.transform.localScale.x);
		float height = (floorCollider.size.z * floorCollider.transform.localScale.z);

		//	2. Calculate how many unit squares we'd have on the X/Z plane
		xGridUnits = Mathf.RoundToInt(width/gridUnitSize);
		zGridUnits = Mathf.RoundToInt(height/gridUnitSize);

		//	3. Figure out the left bottom most corner position of our snap grid
		bottomLeftGridLocalPos = floorCollider.transform.localPosition;
		bottomLeftGridLocalPos.x -= width/2f;
		bottomLeftGridLocalPos.z -= height/2f;
		// All tiles share this fixed local height of 0.05 in tileHolder space.
		bottomLeftGridLocalPos.y = 0.05f;

		//	4. Calculate positions for Z grid coordinates
		float[] gridZPositions = new float[zGridUnits];
		for(int i = 0; i < zGridUnits; i++)
		{
			gridZPositions[i] = bottomLeftGridLocalPos.z + (gridUnitSize * i);
		}

		//	5. Calculate positions for X grid coordinates
		float[] gridXPositions = new float[xGridUnits];
		for(int i = 0; i < xGridUnits; i++)
		{
			gridXPositions[i] = bottomLeftGridLocalPos.x + (gridUnitSize * i);
		}

		// The floor obstacle group and all its colliders are switched on before the overlap
		// probes, so any of them tagged environment or castle heart can block tiles.
		GameObject floorObstaclesGroup = GameManager.FindRecursively(gameObject, "FloorObstacles");
		if(floorObstaclesGroup != null)
		{
			floorObstaclesGroup.SetActive(true);
			Collider[] floorCols = floorObstaclesGroup.GetComponentsInChildren<Collider>(true);
			for(int i = 0; i < floorCols.Length; i++)
			{
				floorCols[i].enabled = true;
			}
		}

		// IDs restart at 0 for each rebuild.
		gridTiles = new List<GridTile>(0);

		
		//	6. Plant grid tiles at each unit square
		for(int x = 0; x < xGridUnits; x++)
		{
			for(int z = 0; z < zGridUnits; z++)
			{
				Vector3 gridLocalPos = new Vector3((gridXPositions[x] + (gridUnitSize/2)), bottomLeftGridLocalPos.y,
				                                   (gridZPositions[z] + (gridUnitSize/2)));
				Vector3 worldPos = tileHolder.transform.TransformPoint(gridLocalPos);

				// A 0.24-radius probe at each tile centre; one hit tagged environment or castle
				// heart is enough to drop that tile.
				Collider[] hitColliders = Physics.OverlapSphere(worldPos, 0.24f);
				
				bool isValid = true;
				for(int i = 0; i < hitColliders.Length; i++)
				{
					if(hitColliders[i].tag == GlobalGUIValues.TAG_ENVIRONMENT || 
					  hitColliders[i].tag == GlobalGUIValues.TAG_CASTLE_HEART)
					{
						isValid = false;
					}
				}

				if(isValid)
				{
					GameObject tilePrefab = Instantiate(pTilePrefab) as GameObject;
					GridTile tile = tilePrefab.GetComponent<GridTile>();
					
					tilePrefab.layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP);
					tilePrefab.tag = GlobalGUIValues.TAG_OBJECT_GRID_TILE;
					
					// Scales the prefab's own scale by the unit size; for example, a unit of 2
					// doubles it.
					tile.transform.localScale *= gridUnitSize;
					
					// The ID is the list count before adding, so only accepted tiles get IDs and
					// they run 0, 1, 2… without gaps. If 3 of 40 spots are blocked, the IDs are 0
					// to 36.
					tile.Initialize(gridTiles.Count, roomData.playerRoomID, gridLocalPos, tileHolder.transform, Vector3.zero);
					gridTiles.Add(tile);
				}
			}
		}
	}

	/// <summary>
	/// Only unoccupied tiles are shown; occupied ones stay hidden.
	/// </summary>
	public void ShowTileGrid()
	{
		for(int i = 0; i < gridTiles.Count; i++)
		{
			gridTiles[i].IsShowing = (!gridTiles[i].IsOccupied);
		}
	}

	public void HideTileGrid()
	{
		for(int i = 0; i < gridTiles.Count; i++)
		{
			gridTiles[i].IsShowing = false;
		}
	}

	/// <summary>
	/// Placement needs at least tileFootprint touching tiles with none occupied. With a footprint
	/// of 4, four free tiles pass and turn green, while three tiles or any occupied one fail and
	/// turn red. Highlighting and raising happen only while selected, but _canBePlaced is updated
	/// either way.
	/// </summary>
	public override void DoTileCheck()
	{
		bool anyOccupied = false;
		for(int i = 0; i < _gridTilesTouching.Count; i++)
		{
			if(_gridTilesTouching[i].IsOccupied)
			{
				anyOccupied = true;
				break;
			}
		}
		
		if(_gridTilesTouching.Count >= tileFootprint && !anyOccupied)
		{
			if(_isSelected)
			{
				HighlightCurrentTouchingTiles(Color.green, true);
				RaiseCurrentTouchingTiles();


			}
			
			_canBePlaced = true;
		}
		else
		{
			if(_isSelected)
			{
				HighlightCurrentTouchingTiles(Color.red, true);
				RaiseCurrentTouchingTiles();
			}
			
			_canBePlaced = false;
		}
	}

	public void RaiseCurrentTouchingTiles()
	{
		for(int i = 0; i < _gridTilesTouching.Count; i++)
		{
			_gridTilesTouching[i].SetSpriteHeight(_raisedTileHeight, true);
		}
	}

	/// <summary>
	/// The reverse of RaiseCurrentTouchingTiles: sprites return to height 0 with the flag off.
	/// </summary>
	public void LowerCurrentTouchingTiles()
	{
		for(int i = 0; i < _gridTilesTouching.Count; i++)
		{
			_gridTilesTouching[i].SetSpriteHeight(0f, false);
		}
	}

	/// <summary>
	/// Steps rotIteration and wraps to None once it reaches the number of enum members. That wrap
	/// assumes the members are numbered from 0 upward.
	/// </summary>
	public override void IncrementRotation(bool pUpdateDB = false)
	{
		roomData.rotIteration++;

		if(roomData.rotIteration >= (RotationIteration)RotationIteration.GetValues(typeof(RotationIteration)).Length)
		{
			roomData.rotIteration = RotationIteration.None;
		}
		
		
		switch(roomData.rotIteration)
		{
			case RotationIteration.None:
			SetRotation(Vector3.zero);
			break;
			case RotationIteration.Deg90:
			SetRotation(Vector3.up * 90f);
			break;
			case RotationIteration.Deg180:
			SetRotation(Vector3.up * 180f);
			break;
			case RotationIteration.Deg270:
			SetRotation(Vector3.up * 270f);
			break;
		}

		// Each child's local Y angle is stepped back 90 degrees, with 0 becoming 270 by exact
		// float match, before the child's own IncrementRotation runs.
		for(int i = 0; i < allRoomObjects.Count; i++)
		{
			if(allRoomObjects[i] == null){
				continue;
			}

			if(allRoomObjects[i].transform.localEulerAngles.y == 0f)
			{
				allRoomObjects[i].transform.localEulerAngles = new Vector3(0f, 270f, 0f);
			}
			else
			{
				allRoomObjects[i].transform.localEulerAngles -= Vector3.up * 90f;
			}

			allRoomObjects[i].IncrementRotation();

			// Finds the child's touching tile nearest its tileAnchor, starting from index 0. The
			// result is accepted only within 1.1 units; with no touching tiles the distance is
			// MaxValue and currentTileID is left as it was.
			List<GridTile> tilesTouching = allRoomObjects[i].GridTilesTouching;
			Vector3 tileAnchorPos = allRoomObjects[i].tileAnchor.transform.position;
			float closestTileSearchRadius = 1.1f;
			int indexClosestTile = 0;
			GridTile currentTileClosest = null;

			for(int j = 0; j < tilesTouching.Count; j++)
			{
				if(Vector3.Distance(tileAnchorPos, tilesTouching[j].WorldPosition) < 
				   Vector3.Distance(tileAnchorPos, tilesTouching[indexClosestTile].WorldPosition))
				{
					indexClosestTile = j;
				}
			}

			float tileDist = (tilesTouching.Count > indexClosestTile) ?
				Vector3.Distance(tileAnchorPos, tilesTouching[indexClosestTile].WorldPosition) : float.MaxValue;
			if(tilesTouching.Count > indexClosestTile &&
				indexClosestTile > -1 && tileDist <= closestTileSearchRadius)
			{
				currentTileClosest = tilesTouching[indexClosestTile];
			}
			
			if(currentTileClosest != null)
				allRoomObjects[i].PlaceableObjData.currentTileID = currentTileClosest.tileID;

			// Server writes happen only when pUpdateDB is set and the dev level editor is off.
			// Each child is sent inside the loop and the room once after it.
			if(pUpdateDB && !Singleton<GameManager>.Instance.IsDevLevelEditorActive)
				PHPConnectManager.Instance.SendRequest_PutPlaceableData(allRoomObjects[i].PlaceableObjData);
		}
		
		if(pUpdateDB && !Singleton<GameManager>.Instance.IsDevLevelEditorActive)
			PHPConnectManager.Instance.SendRequest_PutRoomData(roomData);
	}

	public void UpdateSkin(SkinData pNewSkinData)
	{
		StartCoroutine(__UpdateSkin(pNewSkinData));
	}
	
	/// <summary>
	/// _isSkinLoaded is cleared first, so callers can poll IsSkinLoaded until the new visuals are
	/// parented.
	/// </summary>
	public IEnumerator __UpdateSkin(SkinData pNewSkinData)
	{
		_isSkinLoaded = false;

		roomData.skinData = pNewSkinData;

		GameObject roomPrefab = null;
		GameObject roomVisuals = null;
		bool loadFailed = false;

		// The bundle name is built as the skin fileName, an underscore, then the room name. The
		// version lookup uses this name with spaces, and spaces are stripped only for the bundle
		// request.
		string assetName = roomData.skinData.fileName + "_" + roomData.roomName;
		int assetVersion = (int)Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion("CastleSkins", assetName);
		string assetPath = "castleskins/";
		assetName = assetName.Replace(" ", string.Empty);

		AssetBundleManager.Instance.GetAssetBundle(assetName, assetPath, assetVersion, delegate(string error, GameObject loadedObject)
		{
			if (error == null)
			{
				roomPrefab = loadedObject;
			}
			else
			{
				Debug.LogError(error);
				loadFailed = true;
			}
		});

		// Polls once per frame until the callback supplies a prefab or reports failure. On failure
		// the coroutine ends with _isSkinLoaded false and the old geometry kept.
		while(roomPrefab == null)
		{
			if(loadFailed)
				yield break;
			yield return new WaitForEndOfFrame();
		}
		
		// The angle is set before parenting, so it is a world angle; SetParent keeps that world
		// pose by default. The 0.995 scale shrinks the visuals slightly.
		roomVisuals = Instantiate(roomPrefab, transform.position, Quaternion.identity) as GameObject;
		roomVisuals.transform.localScale = Vector3.one * 0.995f;
		switch(roomData.rotIteration)
		{
			case RotationIteration.None:
			roomVisuals.transform.localEulerAngles = new Vector3(0, 0, 0);
			break;
			case RotationIteration.Deg90:
			roomVisuals.transform.localEulerAngles = new Vector3(0, 90, 0);
			break;
			case RotationIteration.Deg180:
			roomVisuals.transform.localEulerAngles = new Vector3(0, 180, 0);
			break;
			case RotationIteration.Deg270:
			roomVisuals.transform.localEulerAngles = new Vector3(0, 270, 0);
			break;
		}
		roomVisuals.transform.SetParent(transform);
		
		// The old visuals are destroyed only after the replacement exists, so the room is never
		// left without geometry.
		if(geometry != null)
			Destroy(geometry);

		geometry = roomVisuals;

		_isSkinLoaded = true;

		yield return new WaitForEndOfFrame();
	}
}

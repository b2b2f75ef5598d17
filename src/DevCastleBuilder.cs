/*
 * Runs an editor for a castle layout on top of CastleLoader. It loads a CastleLayout into spawned
 * rooms and placed objects. It lets the user place, move, cancel and remove rooms and objects on
 * grid tiles. After room changes and moves, it re-checks with NavMesh paths that the dock room and
 * every other room can reach the heart room. Placing and moving share one selection state
 * (_curPlaceItem, its saved position, tiles and handle scale, and the two flags), so each Start
 * call must come before its matching Confirm or Cancel call. Edits go both to scene objects and to
 * _currentLayout, and are handed to the virtual PHP* hooks, which are empty or return fixed values
 * here. The path result turns the editor's done, play, validate, battle and story controls on or
 * off and is passed to the player data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

/// <summary>
/// DevCastleBuilder is used in the Dev Editor ONLY!
/// </summary>
public class DevCastleBuilder : CastleLoader
{
    public Camera castleCam;
    public BoxCollider zonesBounds;
    /// <summary>
    /// True from StartPlaceObject until ConfirmPlaceObject, CancelPlaceObject or
    /// RemoveSelectedObject. The methods here never leave it true together with isMovingObject.
    /// </summary>
    public bool isPlacingObject = false;
    /// <summary>
    /// True from StartMoveObject until ConfirmMoveObject, RemoveSelectedObject or CancelMoveObject
    /// with unselect.
    /// </summary>
    public bool isMovingObject = false;
    /// <summary>
    /// Shown around the selected item while it is being placed or moved; hidden again by confirm,
    /// cancel and remove.
    /// </summary>
    public BuilderArrows builderArrows;
    /// <summary>
    /// Objects spawned from a saved layout are parented here first in SetPlaceable, then moved to
    /// their room's actorContainer once their tile is known.
    /// </summary>
    public Transform actorsParent;

    [Space(10)]
    public CastleEditModeType castleEditMode;

    /// <summary>
    /// The single item being placed or moved, or null when nothing is selected. ConfirmPlaceObject,
    /// ConfirmMoveObject and CancelMoveObject use it without checking, so a Start call must come
    /// first.
    /// </summary>
    protected CastleObject _curPlaceItem;
    /// <summary>
    /// World position saved by StartMoveObject; CancelMoveObject sends the item back here. It stays
    /// zero while placing a new item.
    /// </summary>
    protected Vector3 _curPlaceItemPos = Vector3.zero;
    /// <summary>
    /// Handle scale from before the Start call enlarged it by one unit per axis; confirm and
    /// cancel-move put it back.
    /// </summary>
    protected Vector3 _curPlaceItemHandleScale = Vector3.one;
    /// <summary>
    /// Tiles the item touched when selected; CancelMoveObject marks these occupied again when it
    /// unselects.
    /// </summary>
    protected GridTile[] _curPlaceItemTiles;
    protected bool _canPlaceObj = false;
    /// <summary>
    /// Set true by the path coroutine's first step and false at its end or by a restart.
    /// </summary>
    protected bool _isCalculatingPath;
    protected bool _isValidCastlePath;

    /// <summary>
    /// Assigned when a layout finishes loading; the path coroutine waits for it before updating
    /// controls.
    /// </summary>
    protected MapEditorInterface editorInterface;

    /// <summary>
    /// Cancel and remove recolour the item's touching tiles with TILE_COLOR_UNOCCUPIED.
    /// </summary>
    public static Color TILE_COLOR_OCCUPIED = Color.red;
    public static Color TILE_COLOR_UNOCCUPIED = Color.white;
    public static Color TILE_COLOR_AVAILABLE = Color.green;
    public static int HEART_ROOM_DEFAULT_TILE = 1;
    public static int DOCK_ROOM_DEFAULT_TILE = 2;
    public static int MAXIMUM_OBJECTS_PER_ROOM = 25;
    public static float ROOM_DRAG_HEIGHT_OFFSET = 2f;

    public CastleObject SelectedItem { get { return _curPlaceItem; } }
    public bool IsCalculatingPath { get { return _isCalculatingPath; } }
    public bool IsValidCastlePath { get { return _isValidCastlePath; } }

    /// <summary>
    /// Begins placing a new item. An unfinished placement is cancelled first, which destroys that
    /// earlier item. The item is detached, its touching tiles are cached, the arrows are shown, and
    /// its handle is enlarged.
    /// </summary>
    public void StartPlaceObject(PlaceableObject pPlaceItem)
    {
        if (isPlacingObject)
        {
            CancelPlaceObject();
        }

        // A new room gets a provisional playerRoomID one past the number of other rooms. For
        // example, 3 other rooms give 4. ConfirmPlaceObject replaces it.
        if(pPlaceItem.ObjectData.actorType == ActorType.Room)
        {
            ((PlaceableRoom)pPlaceItem).roomData.playerRoomID = _currentLayout.theOtherRooms.Count + 1;
        }

        isPlacingObject = true;
        isMovingObject = false;
        _curPlaceItem = pPlaceItem;
        // Detaching before zeroing localPosition puts the item at the world origin.
        _curPlaceItem.transform.parent = null;
        _curPlaceItem.transform.localPosition = Vector3.zero;

        _curPlaceItemTiles = _curPlaceItem.GridTilesTouching.ToArray();

        // Arrow sizing: rooms use scale 5 and collider width plus 2. A room 10 wide gets size 12
        // at scale 5. Other items use their width at scale 1.
        float scale = 1f;
        float size = pPlaceItem.boxCollider.size.x;

        if (pPlaceItem.ObjectData.actorType == ActorType.Room)
        {
            scale = 5f;
            size = size + 2f;
        }

        builderArrows.gameObject.SetActive(true);
        builderArrows.UpdateArrows(pPlaceItem.transform.position, size, scale);

        _curPlaceItemHandleScale = _curPlaceItem.placeableHandleObj.transform.localScale;
        _curPlaceItem.placeableHandleObj.transform.localScale = _curPlaceItem.placeableHandleObj.transform.localScale + new Vector3(1f, 1f, 1f);
    }

    /// <summary>
    /// Commits the current placement. It occupies the item's tiles and restores the handle. A room
    /// is snapped to the nearest room tile and gets a fresh RoomLayout, added to the layout. An
    /// object is snapped in data to the nearest object tile and recorded in that tile's room
    /// layout. Both then clear the selection, hide the grids and mark the castle as modified.
    /// </summary>
    public void ConfirmPlaceObject()
    {
        _curPlaceItem.SetTilesAsOccupied(true);
        _curPlaceItem.placeableHandleObj.transform.localScale = _curPlaceItemHandleScale;

        if (_curPlaceItem.ObjectData.actorType == ActorType.Room)
        {
            // The room's tileAnchor, not its pivot, picks the closest room grid tile.
            GridTile closestGridTile = GetClosestRoomGridTile(((PlaceableObject)_curPlaceItem).tileAnchor.transform.position);

            RoomLayout roomLayout = new RoomLayout();
            RoomLayoutData data = roomLayout.roomData;

            PlaceableRoom placeRoom = (PlaceableRoom)_curPlaceItem;

            data.roomName = placeRoom.roomData.roomName;
            data.roomTileID = closestGridTile.tileID;
            data.playerID = _currentLayout.playerID;
            data.roomID = placeRoom.roomData.roomID;
            data.roomName = DataManager.Instance.GetRoomName(roomLayout.roomData.roomID);
            data.skinData = DataManager.Instance.GetSkinData(GameManager.DEFAULT_CASTLE_SKIN_ID);
            data.rotIteration = placeRoom.roomData.rotIteration;

            // The room's ActorData is looked up by the name the placed room carried, and supplies
            // the upgrade level.
            ActorData roomData = DataManager.Instance.GetRoomData(placeRoom.roomData.roomName);
            data.upgradeLevel = roomData.upgradeLvl;

            // The placed room's data is replaced by the new record before its transform is snapped
            // to the chosen tile.
            placeRoom.roomData = data;
            placeRoom.ObjectData = roomData;
            placeRoom.SnapToPosition(closestGridTile.WorldPosition);

            // The hook's result becomes the room's playerRoomID. The base version returns the
            // other-room count plus one, taken before the layout is added below, so with 3 rooms
            // it returns 4.
            placeRoom.roomData.playerRoomID = PHPSendNewRoom(data);

            // The room gets its own object grid so objects can be placed on it. The grid starts
            // hidden with its tiles active.
            placeRoom.CreateObjectSnapGrid(gridUnitSize, gridTilePrefab, true);
            placeRoom.HideTileGrid();
            placeRoom.SetObjectTilesAsActive(true);

            //add room to layout
            _currentLayout.theOtherRooms.Add(roomLayout);

            if (!_currentLayout.theOtherRooms.Contains(roomLayout))
            {
                _currentLayout.theOtherRooms.Add(roomLayout);
            }

            // The room joins the scene-side room list and sits under castleSpawnPoint, as rooms
            // from SpawnRoom do.
            TheOtherRooms.Add(placeRoom);

            placeRoom.transform.parent = castleSpawnPoint;

        }
        else
        {
            //Send Server Request
            PlaceableData placeableObj = _curPlaceItem.PlaceableObjData;

            // The nearest object tile's playerRoomID decides which room the object belongs to.
            GridTile closestTile = GetClosestObjectGridTile(_curPlaceItem, ((PlaceableObject)_curPlaceItem).tileAnchor.transform.position);

            // The collect time is stamped from the network-synced clock, and publishTileID is
            // reset to -1.
            placeableObj.lastCollectTime = GameManager.DateTimeToString(Singleton<GameManager>.Instance.netSyncClock.NowTime);
            placeableObj.currentTileID = closestTile.tileID;
            placeableObj.playerRoomID = closestTile.playerRoomID;
            placeableObj.publishTileID = -1;

            // here's where we insert/update room objects
            RoomLayout roomLayout = _currentLayout.GetRoomLayout(closestTile.playerRoomID);
            // The data joins the room layout before the server hook runs. With the base hook,
            // placeableID ends up -1.
            roomLayout.roomObjects.Add(placeableObj);

            placeableObj.placeableID = PHPSendNewObject(placeableObj);

            _curPlaceItem.PlaceableObjData = placeableObj;

            PlaceableRoom parentRoom = GetPlaceableRoom(closestTile.playerRoomID);
            // The object is parented under the room's actorContainer; ConfirmMoveObject and
            // SetPlaceable do the same.
            _curPlaceItem.transform.parent = parentRoom.actorContainer;

            Actor actor = _curPlaceItem.GetComponent<Actor>();

            bool isAutoSave = actor.unitType == UnitType.PassiveStructure;

            _curPlaceItem.SetAsValidated();
        }

        // Objects are added to allRoomObjects of each room with a matching playerRoomID. The path
        // check and moves read that list.
        if (_curPlaceItem.ObjectData.actorType != ActorType.Room)
        {
            for (int i = 0; i < AllRooms.Count; ++i)
            {
                if (AllRooms[i].roomData.playerRoomID == _curPlaceItem.PlaceableObjData.playerRoomID)
                {
                    AllRooms[i].allRoomObjects.Add(_curPlaceItem as PlaceableObject);
                }
            }
        }

        builderArrows.gameObject.SetActive(false);
        HideObjectTileGrid();
        HideRoomTileGrid();

        // Only room placement reruns the path check; placing an object keeps the last result.
        if (_curPlaceItem.ObjectData.actorType == ActorType.Room)
        {
            CheckPathBetweenStartEnd();
        }

        isPlacingObject = false;
        isMovingObject = false;
        _curPlaceItem = null;

        if(editorInterface != null)
        {
          editorInterface.roomPlacementWarning.SetActive(false);
        }

        GameManager.Instance.playerData.ChangeCastleModified();
    }

    /// <summary>
    /// Does nothing unless a placement is underway. Unlike cancelling a move, it destroys the new
    /// item instead of returning it. Tile colours are reset, and for rooms the touching tiles are
    /// lowered.
    /// </summary>
    public void CancelPlaceObject()
    {
        if (!isPlacingObject)
        {
            return;
        }

        _curPlaceItem.HighlightCurrentTouchingTiles(TILE_COLOR_UNOCCUPIED, true);

        if (_curPlaceItem.ObjectData.actorType == ActorType.Room)
        {
            PlaceableRoom room = (PlaceableRoom)_curPlaceItem;
            room.LowerCurrentTouchingTiles();
        }

        Destroy(_curPlaceItem.gameObject);

        _curPlaceItem = null;
        _curPlaceItemPos = Vector3.zero;
        // An empty array rather than null, so later reads of the cached tiles don't fail.
        _curPlaceItemTiles = new GridTile[0];
        isPlacingObject = false;
        isMovingObject = false;

        Debug.LogWarning("Can't place object there!");
        builderArrows.gameObject.SetActive(false);

        if(editorInterface != null)
        {
          editorInterface.roomPlacementWarning.SetActive(false);
        }
    }

    /// <summary>
    /// Begins moving an existing item. It saves the item's position and touching tiles, then frees
    /// those tiles so the item does not block its own spot while dragged.
    /// </summary>
    public void StartMoveObject(CastleObject pPlaceItem)
    {
        _curPlaceItem = pPlaceItem;
        isMovingObject = true;
        isPlacingObject = false;
        _curPlaceItemPos = _curPlaceItem.transform.position;
        _curPlaceItemTiles = _curPlaceItem.GridTilesTouching.ToArray();

        _curPlaceItem.SetTilesAsOccupied(false);

        float scale = 1f;
        float size = pPlaceItem.boxCollider.size.x;

        if (pPlaceItem.ObjectData.actorType == ActorType.Room)
        {
            scale = 5f;
            size = size + 2f;
        }

        builderArrows.gameObject.SetActive(true);
        builderArrows.UpdateArrows(pPlaceItem.transform.position, size, scale);

        // Here the handle is optional, matching the checks in ConfirmMoveObject and
        // CancelMoveObject.
        if (_curPlaceItem.placeableHandleObj != null)
        {
            _curPlaceItemHandleScale = _curPlaceItem.placeableHandleObj.transform.localScale;
            _curPlaceItem.placeableHandleObj.transform.localScale = _curPlaceItem.placeableHandleObj.transform.localScale + new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Commits a move. Rooms snap to the nearest room tile, and PHPSendRoomData runs only if the
    /// tile ID changed. Objects are moved between room layouts and room object lists, their tile
    /// and room IDs are updated, and PHPPutPlaceableData runs if the tile changed. The path check
    /// always reruns afterwards, for objects too.
    /// </summary>
    public virtual void ConfirmMoveObject()
    {
        bool sendRequest = false;
        _curPlaceItem.SetTilesAsOccupied(true);

        if (_curPlaceItem.placeableHandleObj != null)
        {
            _curPlaceItem.placeableHandleObj.transform.localScale = _curPlaceItemHandleScale;
        }

        if (_curPlaceItem.ObjectData.actorType == ActorType.Room)
        {
            GridTile closestTile = GetClosestRoomGridTile(((PlaceableObject)_curPlaceItem).tileAnchor.transform.position);

            // The comparison must come before roomTileID is overwritten. For example, 12 to 12
            // sends nothing.
            if (((PlaceableRoom)_curPlaceItem).roomData.roomTileID != closestTile.tileID)
            {
                sendRequest = true;
            }

            ((PlaceableRoom)_curPlaceItem).roomData.roomTileID = closestTile.tileID;
            ((PlaceableRoom)_curPlaceItem).SnapToPosition(closestTile.WorldPosition);

            if(sendRequest)
            {
                PHPSendRoomData(((PlaceableRoom)_curPlaceItem).roomData);
            }
        }
        else
        {
            GridTile closestTile = GetClosestObjectGridTile(_curPlaceItem, ((PlaceableObject)_curPlaceItem).tileAnchor.transform.position);

            if (((PlaceableObject)_curPlaceItem).PlaceableObjData.currentTileID != closestTile.tileID)
            {
                sendRequest = true;
            }

            PlaceableObject po = (PlaceableObject)_curPlaceItem;
            PlaceableData po_objData = po.PlaceableObjData;

            // The source room is looked up by the old playerRoomID, which is overwritten further
            // down. Updating the IDs first would make both lookups return the target room.
            RoomLayout fromRoom = _currentLayout.GetRoomLayout(po.PlaceableObjData.playerRoomID);
            RoomLayout toRoom = _currentLayout.GetRoomLayout(closestTile.playerRoomID);

            // When source and target are the same room, removing and re-adding just moves the
            // entry to the end of the list.
            fromRoom.roomObjects.Remove(po_objData);
            toRoom.roomObjects.Add(po_objData);

            PlaceableRoom toPlaceableRoom = GetPlaceableRoom(closestTile.playerRoomID);
            PlaceableRoom fromPlaceableRoom = GetPlaceableRoom(po.PlaceableObjData.playerRoomID);
            fromPlaceableRoom.allRoomObjects.Remove(po);
            toPlaceableRoom.allRoomObjects.Add(po);

            po.PlaceableObjData.currentTileID = closestTile.tileID;
            po.PlaceableObjData.playerRoomID = closestTile.playerRoomID;

            // Reparenting is skipped when no room is found for the target ID.
            if (toPlaceableRoom != null)
            {
                po.transform.parent = toPlaceableRoom.actorContainer;
            }

            if(sendRequest)
            {
                PHPPutPlaceableData(((PlaceableObject)_curPlaceItem).PlaceableObjData);
            }
        }

        isMovingObject = false;
        isPlacingObject = false;
        _curPlaceItem = null;
        builderArrows.gameObject.SetActive(false);

        CheckPathBetweenStartEnd();

        if (editorInterface != null)
        {
            editorInterface.roomPlacementWarning.SetActive(false);
        }

        GameManager.Instance.playerData.ChangeCastleModified();
    }

    /// <summary>
    /// Restarts the check by name. The string form of StopCoroutine stops only coroutines started
    /// with the string form, so repeated calls replace a running check instead of stacking.
    /// </summary>
    public void CheckPathBetweenStartEnd()
    {
        _isCalculatingPath = false;
        StopCoroutine("__CheckPathBetweenStartEnd");
        StartCoroutine("__CheckPathBetweenStartEnd");
    }

    /// <summary>
    /// For the check, each room's doors and obstacles groups are switched on and its floor
    /// obstacles and placed objects' NavMeshObstacles switched off. Doors open or close by
    /// collision. The dock-to-heart path is valid if its last corner lies within 1 unit of the
    /// heart room, and each other room's path needs 0.5. The scene is then restored, and the result
    /// goes to the editor controls and player data.
    /// </summary>
    public IEnumerator __CheckPathBetweenStartEnd()
    {
        _isCalculatingPath = true;

        // FindObjectsOfType returns only active objects, so a room deactivated before the call, as
        // in RemoveSelectedObject, is left out.
        PlaceableRoom[] allRooms = FindObjectsOfType<PlaceableRoom>();
        List<NavMeshObstacle> obstacles = new List<NavMeshObstacle>();

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        for(int i = 0; i < allRooms.Length; ++i)
        {
            GameManager.SetActiveRecursively(allRooms[i].doorsGroup, true);
            GameManager.SetActiveRecursively(allRooms[i].obstaclesGroup, true);

            if (allRooms[i].floorObstacleGroup != null)
            {
                GameManager.SetActiveRecursively(allRooms[i].floorObstacleGroup, false);
            }

            for (int j = 0; j < allRooms[i].allRoomObjects.Count; ++j)
            {
                PlaceableObject obj = allRooms[i].allRoomObjects[j];

                if(obj != null)
                {
                    // Placed objects' NavMeshObstacles are switched off during the test and
                    // collected so they can be turned back on. Entries destroyed meanwhile are
                    // skipped when restoring.
                    NavMeshObstacle obstacle = allRooms[i].allRoomObjects[j].GetComponent<NavMeshObstacle>();

                    if(obstacle != null)
                    {
                        obstacles.Add(obstacle);
                        obstacle.enabled = false;
                    }
                }
            }
        }

        // Two loops, so every door is initialized before any door opens or closes.
        CastleDoor[] allDoors = FindObjectsOfType<CastleDoor>();

        for(int i = 0; i < allDoors.Length; ++i)
        {
            allDoors[i].Initialize();
        }

        for(int i = 0; i < allDoors.Length; ++i)
        {
            if(allDoors[i].IsColliding)
            {
                allDoors[i].Open();
            }
            else
            {
                allDoors[i].Close();
            }
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        NavMeshPath myPath = new NavMeshPath();
        // Area mask 1 covers NavMesh area index 0 only.
        NavMesh.CalculatePath(dockRoom.transform.position, heartRoom.transform.position, 1, myPath);

        // Debug lines are drawn 1 unit above the corners for 3 seconds and show in the Scene view.
        for (int i = 0; i < myPath.corners.Length - 1; i++)
        {
            Debug.DrawLine(myPath.corners[i] + Vector3.up, myPath.corners[i+1] + Vector3.up, Color.red, 3f);
        }

        // When no path is found, corners is empty, heartIndex is -1, and the path counts as
        // invalid. A partial path ending 3 units short of the heart fails the 1-unit test.
        int heartIndex = myPath.corners.Length - 1;
        if (heartIndex < myPath.corners.Length && myPath.corners.Length > 0)
        {
            _isValidCastlePath = Vector3.Distance(myPath.corners[heartIndex], heartRoom.transform.position) <= 1f;
        }
        else
        {
            _isValidCastlePath = false;
        }

        // Other rooms are tested only if the dock path passed. The loop stops at the first room
        // whose path ends more than 0.5 from the heart.
        if(_isValidCastlePath)
        {
            for(int i = 0; i< theOtherRooms.Count; ++i)
            {
                myPath = new NavMeshPath();
                NavMesh.CalculatePath(theOtherRooms[i].transform.position, heartRoom.transform.position, 1, myPath);

                for (int j = 0; j < myPath.corners.Length - 1; j++)
                {
                    Debug.DrawLine(myPath.corners[j] + Vector3.up, myPath.corners[j+1] + Vector3.up, Color.red, 3f);
                }

                heartIndex = myPath.corners.Length - 1;
                if (heartIndex < myPath.corners.Length && myPath.corners.Length > 0)
                {
                    _isValidCastlePath = Vector3.Distance(myPath.corners[heartIndex], heartRoom.transform.position) <= .5f;
                }
                else
                {
                    _isValidCastlePath = false;
                }

                if(!_isValidCastlePath)
                {
                    break;
                }
            }
        }
        
        yield return new WaitForEndOfFrame();

        // Restores the groups to their editing state: doors and obstacles hidden, floor obstacles
        // shown.
        for (int i = 0; i < allRooms.Length; ++i)
        {
            GameManager.SetActiveRecursively(allRooms[i].doorsGroup, false);
            GameManager.SetActiveRecursively(allRooms[i].obstaclesGroup, false);

            if (allRooms[i].floorObstacleGroup != null)
            {
                GameManager.SetActiveRecursively(allRooms[i].floorObstacleGroup, true);
            }
        }

        for (int i = 0; i < obstacles.Count; ++i)
        {
            if(obstacles[i] != null)
            {
                obstacles[i].enabled = true;
            }
        }
        
        // editorInterface is set when a layout finishes loading. Until then this waits each frame
        // and _isCalculatingPath stays true.
        while(editorInterface == null)
        {
            yield return new WaitForEndOfFrame();
        }
    
        if (editorInterface != null)
        {
            editorInterface.roomPathfindingWarning.SetActive(!_isValidCastlePath);
            editorInterface.doneButton.interactable = _isValidCastlePath;
            editorInterface.playButton.interactable = _isValidCastlePath;
            editorInterface.validateButton.interactable = _isValidCastlePath;
            editorInterface.enabledBattleButtonGO.SetActive(_isValidCastlePath);
            editorInterface.disabledBattleButtonGO.SetActive(!_isValidCastlePath);
	    	editorInterface.enabledStoryButtonGO.SetActive(_isValidCastlePath);
            editorInterface.disabledStoryButtonGO.SetActive(!_isValidCastlePath);
        }

        // The player data learns the result before the calculating flag is cleared.
        GameManager.Instance.playerData.validateInvalidateCastle(_isValidCastlePath);
        _isCalculatingPath = false;
    }

    /// <summary>
    /// Returns the moved item to its saved position. With pShouldUnselect, the saved tiles are
    /// marked occupied again and the selection is cleared. Without it, the item stays selected and
    /// moving, and showing tiles under its current spot are reset: white if free, hidden if
    /// occupied. A selected item is required.
    /// </summary>
    public void CancelMoveObject(bool pShouldUnselect = true)
    {
        if (_curPlaceItem.placeableHandleObj != null)
        {
            _curPlaceItem.placeableHandleObj.transform.localScale = _curPlaceItemHandleScale;
        }
        CastleObject tempItem = _curPlaceItem;

        if (pShouldUnselect)
        {
            // The touching list is rebuilt from the saved array, so occupancy returns to the tiles
            // held before StartMoveObject freed them.
            tempItem.GridTilesTouching = new List<GridTile>(_curPlaceItemTiles);
            tempItem.SetTilesAsOccupied(true);
        }
        else
        {
            foreach(GridTile tile in tempItem.GridTilesTouching)
            {
                if(tile.IsShowing && !tile.IsOccupied)
                {
                    tile.HighlightTile(Color.white);
                }
                else if(tile.IsShowing && tile.IsOccupied)
                {
                    tile.IsShowing = false;
                }
            }
        }
        

        tempItem.transform.position = _curPlaceItemPos;
        // Arrows follow the item back, keeping their current size and scale.
        builderArrows.UpdateArrows(_curPlaceItemPos, builderArrows.currentSize, builderArrows.currentArrowScale);

        if (pShouldUnselect)
        {
            tempItem.IsSelected = false;
            _curPlaceItem = null;
            _curPlaceItemPos = Vector3.zero;
            _curPlaceItemTiles = new GridTile[0];
            isMovingObject = false;
            isPlacingObject = false;

            Debug.LogWarning("Can't move object there! Returning to previous position");
            builderArrows.gameObject.SetActive(false);

            if (editorInterface != null)
            {
                editorInterface.roomPlacementWarning.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Deletes the selected item from the room lists, the layout and the scene, and calls the
    /// matching remove hook. With nothing selected it only hides the placement warning.
    /// </summary>
    public void RemoveSelectedObject()
    {
        if (_curPlaceItem != null)
        {
            _curPlaceItem.HighlightCurrentTouchingTiles(TILE_COLOR_UNOCCUPIED, true);

            if (_curPlaceItem.ObjectData.actorType != ActorType.Room)
            {
                for (int i = 0; i < AllRooms.Count; ++i)
                {
                    if (AllRooms[i].roomData.playerRoomID == _curPlaceItem.PlaceableObjData.playerRoomID && _curPlaceItem != DockRoom && _curPlaceItem != HeartRoom)
                    {
                        AllRooms[i].allRoomObjects.Remove(_curPlaceItem as PlaceableObject);
                    }
                }
            }

            // The cast requires the selection to be a PlaceableObject.
            PlaceableObject toBase = (PlaceableObject)_curPlaceItem;

            if (toBase.ObjectData.actorType == ActorType.Room)
            {
                PlaceableRoom room = (PlaceableRoom)toBase;
                // The room's layout entry is found by playerRoomID and removed from the layout and
                // the scene room list before PHPRemoveRoom receives its data.
                RoomLayout roomLayout = _currentLayout.GetRoomLayout(room.roomData.playerRoomID);
                _currentLayout.theOtherRooms.Remove(roomLayout);

                TheOtherRooms.Remove(room);

                PHPRemoveRoom(roomLayout.roomData);
            }
            else
            {
                _currentLayout.RemovePlaceableData(toBase.PlaceableObjData);

                PHPRemoveObject(toBase.PlaceableObjData);
            }

            if(_curPlaceItem.ObjectData.actorType == ActorType.Room)
            {
                // Destroy takes effect only at the end of the frame, while the path coroutine
                // searches for rooms at once. Deactivating first keeps the removed room out of the
                // check.
                _curPlaceItem.gameObject.SetActive(false);
                CheckPathBetweenStartEnd();
            }

            Destroy(_curPlaceItem.gameObject);

            _curPlaceItem = null;
            _curPlaceItemPos = Vector3.zero;
            _curPlaceItemTiles = new GridTile[0];
            isPlacingObject = false;
            isMovingObject = false;

            builderArrows.gameObject.SetActive(false);
        }

        if (editorInterface != null)
        {
            editorInterface.roomPlacementWarning.SetActive(false);
        }
    }

    /// <summary>
    /// Add any PUT/POST events for Public editor and play here.
    /// </summary>
    /// <param name="pData"></param>
    public virtual void PHPSendRoomData(RoomLayoutData pData) { }

    /// <summary>
    /// Add any DELETE events for Public editor and play here.
    /// </summary>
    /// <param name="pData"></param>
    public virtual void PHPRemoveRoom(RoomLayoutData pData) { }

    /// <summary>
    /// Add any DELETE events for Public editor and play here.
    /// </summary>
    /// <param name="pData"></param>
    public virtual void PHPRemoveObject(PlaceableData pData) { }

    /// <summary>
    /// Add any POST, PUT events for the Public editor and play here.
    /// </summary>
    /// <param name="pData"></param>
    public virtual int PHPSendNewObject(PlaceableData pData) { return -1; }

    /// <summary>
    /// Add any POST, PUT events for the Public editor and play here.
    /// </summary>
    /// <param name="pData"></param>
    public virtual int PHPSendNewRoom(RoomLayoutData pData) { return _currentLayout.theOtherRooms.Count + 1; }

    /// <summary>
    /// Add any POST, PUT events for the Public editor and play here.
    /// </summary>
    /// <param name="pData"></param>
    public virtual void PHPPutPlaceableData(PlaceableData pData) { }

    /// <summary>
    /// Add any POST, PUT events for the Public editor and play here.
    /// </summary>
    /// <param name="pData"></param>
    public virtual void PHPPutAllUserData(PlayerData pData)
    {
        // The only hook here with a body: it forwards the whole player data to PHPConnectManager.
        PHPConnectManager.Instance.SendRequest_PutAllUserData(pData);
    }

    /// <summary>
    /// Only forwards to the base class.
    /// </summary>
    public override void Initialize(LevelDetails pLevelData)
    {
        base.Initialize(pLevelData);
    }

    /// <summary>
    /// Initializes a CastleLayout fetched from the server into the scene using world space coordinates. Overrides the base variant so that the CastleLayout is loaded from the start if it exists.
    /// </summary>
    /// <param name="pCastleLayout">The CastleLayout to render and initialize all castle objects from.</param>
    public override Coroutine LoadCastleLayout(CastleLayout pCastleLayout, bool pIsValidating = false)
    {
        // Clears the loaded flag and stores the layout before the coroutine starts. The returned
        // Coroutine lets callers yield until loading ends.
        _isCastleLoaded = false;
        _currentLayout = pCastleLayout;
        return StartCoroutine(__LoadCastleLayout(pCastleLayout, pIsValidating));
    }

    /// <summary>
    /// Loads in order: room grid, rooms, heart, object grid, then objects of the heart, dock and
    /// other rooms. It then starts the heart upgrade timer, finds the editor UI, and starts the
    /// path check.
    /// </summary>
    private IEnumerator __LoadCastleLayout(CastleLayout pCastleLayout, bool pIsValidating)
    {
        PlayerData playerData = GameManager.Instance.playerData;

        // Only logs; the coroutine carries on.
        if (playerData == null)
        {
            Debug.LogError("PlayerData NULL, no CastleLayout to load.");
        }

        CreateRoomSnapGrid(roomGridUnitSize, roomGridTilePrefab, true);
        HideRoomTileGrid();
        yield return StartCoroutine(__SpawnCastleRooms(pCastleLayout));

        // In the dev level editor the heart level comes from the layout, otherwise from player
        // data.
        if (GameManager.Instance.IsDevLevelEditorActive)
        {
            SpawnCastleHeart(HeartRoom.heartSpawnPoint, CurrentLayout.castleHeartLvl, playerData.CastleHeartUpgradeTime, true, SetCastleHeart);
        }
        else
        {
            SpawnCastleHeart(HeartRoom.heartSpawnPoint, playerData.CastleHeartLevel, playerData.CastleHeartUpgradeTime, false, SetCastleHeart);
        }
        

        CreateObjectTileGrid();
        yield return StartCoroutine(__LoadRoomLayout(pCastleLayout.heartRoomLayout, heartRoom));
        // __LoadRoomLayout does not read its room argument. Each object's room comes from its
        // playerRoomID in SetPlaceable.
        yield return StartCoroutine(__LoadRoomLayout(pCastleLayout.dockRoomLayout, heartRoom));

        // Layout rooms are paired with spawned rooms by index, so both lists must line up in the
        // order __SpawnCastleRooms built.
        for (int i = 0; i < theOtherRooms.Count; ++i)
        {
            PlaceableRoom room = theOtherRooms.Find(el => el.roomData.playerRoomID == theOtherRooms[i].roomData.playerRoomID);
            yield return StartCoroutine(__LoadRoomLayout(pCastleLayout.theOtherRooms[i], room));
        }

        // "N/A" means no upgrade is pending. Any other value is parsed as the upgrade time and
        // starts the heart's timer.
        if (GameManager.Instance.playerData.CastleHeartUpgradeTime != "N/A")
        {
            MapEditorInterface mapEditorInterface = FindObjectOfType<MapEditorInterface>();
            _castleHeart.SetUpgradeCompleteCallback(mapEditorInterface.OnUpgradeComplete);
            _castleHeart.InitializeUpgradeTimer(GameManager.StringToDateTime(GameManager.Instance.playerData.CastleHeartUpgradeTime, false), false, false);
        }

        // Setting this releases any path-check coroutine waiting for the editor UI.
        if (editorInterface == null)
        {
            editorInterface = FindObjectOfType<MapEditorInterface>();
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // _isCastleLoaded turns true as soon as the check starts, before its result is known.
        CheckPathBetweenStartEnd();
        _isCastleLoaded = true;
    }

    /// <summary>
    /// Spawns the heart, dock and other rooms, then waits 5 frames before marking their tiles
    /// occupied. theOtherRooms is not cleared here, so loading again adds to it.
    /// </summary>
    public IEnumerator __SpawnCastleRooms(CastleLayout pCastleLayout)
    {
        heartRoom = SpawnRoom(pCastleLayout.heartRoomLayout.roomData);
        dockRoom = SpawnRoom(pCastleLayout.dockRoomLayout.roomData);

        for (int i = 0; i < pCastleLayout.theOtherRooms.Count; ++i)
        {
            PlaceableRoom newRoom = SpawnRoom(pCastleLayout.theOtherRooms[i].roomData);
            if (!theOtherRooms.Contains(newRoom))
            {
                theOtherRooms.Add(newRoom);
            }
        }

        for(int i = 0; i < 5; ++i)
        {
            yield return new WaitForEndOfFrame();
        }

        heartRoom.SetTilesAsOccupied(true);
        dockRoom.SetTilesAsOccupied(true);

        for (int i = 0; i < theOtherRooms.Count; ++i)
        {
            theOtherRooms[i].SetTilesAsOccupied(true);
        }
    }

    /// <summary>
    /// Loads the prefab from Resources at "CastleBuilder/Room/Layouts/" plus the room name, so
    /// "RoomA" gives "CastleBuilder/Room/Layouts/RoomA". It places the room under castleSpawnPoint
    /// with an identity local transform, applies data, rotation and skin, and snaps to the room
    /// tile whose ID matches roomTileID.
    /// </summary>
    public PlaceableRoom SpawnRoom(RoomLayoutData pRoomLayoutData)
    {
        string resourcePath = "CastleBuilder/Room/Layouts/" + pRoomLayoutData.roomName;
        GameObject newRoomObject = Instantiate(Resources.Load(resourcePath, typeof(GameObject))) as GameObject;
        PlaceableRoom roomScript = newRoomObject.GetComponent<PlaceableRoom>();

        newRoomObject.transform.parent = castleSpawnPoint;
        newRoomObject.transform.localPosition = Vector3.zero;
        newRoomObject.transform.localRotation = Quaternion.identity;
        newRoomObject.transform.localScale = Vector3.one;
        roomScript.Initialize();

        roomScript.SetRoomData(pRoomLayoutData);
        roomScript.ObjectData = DataManager.Instance.GetRoomData(pRoomLayoutData.roomName);
        roomScript.InitializeRotation();
        roomScript.UpdateSkin(pRoomLayoutData.skinData);
        roomScript.UpdateAnchorOffset();

        GridTile newTile = roomGridTiles.Find(el => el.tileID == roomScript.roomData.roomTileID);

        // When no room tile has the stored ID, the first room grid tile is used.
        if (newTile == null)
        {
            int xUnits = xRoomGridUnits / 2;
            int zUnits = zRoomGridUnits / 2;
            int totalUnits = xRoomGridUnits;
            int index = 0;

            newTile = roomGridTiles[index];
        }

        roomScript.SnapToPosition(newTile.transform.position);
        roomScript.DoTileCheck();

        // Doors and obstacles stay hidden while editing; the path check shows them only for the
        // test.
        roomScript.obstaclesGroup.SetActive(false);
        roomScript.doorsGroup.SetActive(false);

        GameObject floorObs = GameManager.FindRecursively(newRoomObject, "FloorObstacles");
        if(floorObs != null)
        {
            floorObs.SetActive(true);
        }

        return roomScript;
    }

    /// <summary>
    /// Spawns a room's saved objects one at a time, waiting until each spawn finishes before
    /// starting the next. Traps and types with no data lookup are skipped because objData stays
    /// null. Monster and Decor lookups ignore the level.
    /// </summary>
    public IEnumerator __LoadRoomLayout(RoomLayout pRoomLayout, PlaceableRoom pRoomObject)
    {
        for (int i = 0; i < pRoomLayout.roomObjects.Count; ++i)
        {
            ActorData objData = null;
            ActorType objType = pRoomLayout.roomObjects[i].objectType;
            int objID = pRoomLayout.roomObjects[i].objectID;
            int objLvl = pRoomLayout.roomObjects[i].upgradeLvl;
            bool isUpgrading = false;

            // A saved level of 0 is treated as 1, so Defense and RevGen lookups start at level 1.
            if(objLvl == 0)
            {
                objLvl = 1;
            }

            DateTime upgradeStartTime = GameManager.Instance.netSyncClock.NowTime.AddMinutes(1);

            switch (objType)
            {
                case ActorType.Monster:
                    objData = DataManager.Instance.GetMonsterCharacterData(objID);
                    break;

                case ActorType.Defense:
                    if (pRoomLayout.roomObjects[i].lastUpgradeTime != "N/A")
                    {
                        upgradeStartTime = GameManager.StringToDateTime(pRoomLayout.roomObjects[i].lastUpgradeTime, false);
                        isUpgrading = true;
                    }
                    objData = DataManager.Instance.GetDefenseData(objID, objLvl);
                    break;

                case ActorType.Decor:
                    isUpgrading = false;
                    objData = DataManager.Instance.GetDecorData(objID);
                    break;

                case ActorType.RevGen:
                    if (pRoomLayout.roomObjects[i].lastUpgradeTime != "N/A")
                    {
                        upgradeStartTime = GameManager.StringToDateTime(pRoomLayout.roomObjects[i].lastUpgradeTime, false);
                        isUpgrading = true;
                    }
                    objData = DataManager.Instance.GetRevGenData(objID, objLvl);
                    break;

                case ActorType.Trap: break;
            }

            if (objData != null)
            {
                // SetPlaceable runs as the spawn callback; IsSpawnIDActive is polled once per
                // frame.
                int spawnID = SpawnPlaceable(objData, SetPlaceable, pRoomLayout.roomObjects[i]);

                while (IsSpawnIDActive(spawnID))
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Finishes setting up a spawned object. It limits colliders, tags and initializes the object,
    /// hides the health bar, and initializes its actor without gameplay. It then snaps the object
    /// to its saved tile in its room, starts repair or upgrade timers, registers it with the room,
    /// and marks its tiles occupied once physics reports them.
    /// </summary>
    public void SetPlaceable(PlaceableObject pPlaceObject)
    {
        // The default GetComponentsInChildren skips inactive children and includes the root.
        // Afterwards only the trigger box collider and the handle collider are switched back on.
        Collider[] temp_colliders = pPlaceObject.gameObject.GetComponentsInChildren<Collider>();

        for (int i = 0; i < temp_colliders.Length; ++i)
        {
            temp_colliders[i].enabled = false;
        }

        if (pPlaceObject.boxCollider)
        {
            pPlaceObject.boxCollider.enabled = true;
            pPlaceObject.boxCollider.isTrigger = true;
        }

        // worldPositionStays true keeps the spawned world position until the snap below.
        pPlaceObject.transform.SetParent(actorsParent, true);

        pPlaceObject.IsPlaceable = true;
        pPlaceObject.gameObject.tag = GlobalGUIValues.TAG_PLACEABLE_ITEM;
        pPlaceObject.Initialize();
        pPlaceObject.InitializeRotation();
        pPlaceObject.UpdateAnchorOffset();

        GameObject healthBar = GameManager.FindChildGameObject(pPlaceObject.gameObject, "HealthBar");
        healthBar.SetActive(false);

        Actor actor = pPlaceObject.GetComponent<Actor>();

        if (actor != null)
        {
            Cannon cannon = actor as Cannon;

            if(cannon)
            {
                // Cannons use the Gameplay overload and then start idling.
                cannon.Initialize((Gameplay)null, pPlaceObject.ObjectData);
                cannon.StartIdle();
            }
            else
            {
                actor.Initialize(null, pPlaceObject.ObjectData);
            }

           
            if (actor.myActorData.actorType == ActorType.RevGen)
            {
                RevGenObject revGen = pPlaceObject as RevGenObject;

                if(revGen)
                {
                    // A resource generator runs only when it is neither repairing nor upgrading.
                    if (!revGen.IsRepairing && !revGen.IsUpgrading)
                    {
                        revGen.ActivateResourceGen();
                    }
                    else
                    {
                        revGen.DeactivateResourceGen();
                    }
                }
            }
        }

        PlaceableRoom parentRoom = GetPlaceableRoom(pPlaceObject.PlaceableObjData.playerRoomID);
        GridTile newTile = parentRoom.gridTiles.Find(el => el.tileID == pPlaceObject.PlaceableObjData.currentTileID);

        // When the stored tile ID is not in the room's grid, the room's first tile is used.
        if (newTile == null)
        {
            int xUnits = parentRoom.XGridUnits / 2;
            int zUnits = parentRoom.ZGridUnits / 2;
            int totalUnits = parentRoom.XGridUnits;
            int index = 0;
            Debug.Log("INDEX: " + index);

            newTile = parentRoom.gridTiles[index];
        }

        Actor newBaseActor = pPlaceObject.GetComponent<Actor>();
        bool isAutoSave = newBaseActor.unitType == UnitType.PassiveStructure;
        // Passive structures are marked validated and sent once. The flag stays true, so later
        // loads don't resend.
        if (isAutoSave && !pPlaceObject.PlaceableObjData.isValidated)
        {
            pPlaceObject.PlaceableObjData.isValidated = true;
            PHPConnectManager.Instance.SendRequest_PutPlaceableData(pPlaceObject.PlaceableObjData);
        }

        pPlaceObject.SetAsValidated();
        pPlaceObject.SnapToPosition(newTile.transform.position);
        pPlaceObject.transform.parent = parentRoom.actorContainer;

        // Repair takes precedence; the upgrade timer starts only when not repairing and the time
        // isn't "N/A".
        if (pPlaceObject.IsRepairing)
        {
            pPlaceObject.InitializeRepairTimer();
            pPlaceObject.OnRepairComplete += FindObjectOfType<MapEditorInterface>().OnRepairComplete;
        }
        else if (pPlaceObject.PlaceableObjData.lastUpgradeTime != "N/A")
        {
            DateTime upgradeTime = GameManager.StringToDateTime(pPlaceObject.PlaceableObjData.lastUpgradeTime, false);

            pPlaceObject.SetUpgradeCompleteCallback(FindObjectOfType<MapEditorInterface>().OnUpgradeComplete);
            pPlaceObject.InitializeUpgradeTimer(upgradeTime, false, true);
        }

        if (pPlaceObject.PlaceableObjData.objectType == ActorType.Defense || pPlaceObject.PlaceableObjData.objectType == ActorType.RevGen)
        {
            pPlaceObject.ShowUpgradeLevel();
        }

        // Registering here feeds the room's list used by the path check, moves and removal.
        parentRoom.allRoomObjects.Add(pPlaceObject);
        pPlaceObject.placeableHandleObj.GetComponent<Collider>().enabled = true;

        StartCoroutine(__WaitForPhysics(pPlaceObject));
    }

    /// <summary>
    /// Waits for physics to report touching tiles, for at most 20 frames. The post-decrement checks
    /// 20 down to 1, then 0 ends the loop. Tiles are marked occupied even if the list is still
    /// empty.
    /// </summary>
    IEnumerator __WaitForPhysics(PlaceableObject pPlaceObject)
    {
        int maxWait = 20;

        while (pPlaceObject.GridTilesTouching.Count == 0 && maxWait-- > 0)
        {
            yield return new WaitForEndOfFrame();
        }

        pPlaceObject.SetTilesAsOccupied(true);
    }

    /// <summary>
    /// Spawn callback for the heart: it shows its level, hides its health bar and initializes it
    /// without gameplay. A Structure also starts idling.
    /// </summary>
    public void SetCastleHeart(CastleHeart pCastleHeart)
    {
        pCastleHeart.ShowUpgradeLevel();
        pCastleHeart.GetComponent<Structure>().healthBarObject.gameObject.SetActive(false);
        Actor actor = pCastleHeart.GetComponent<Actor>();

        if (actor != null)
        {
            Structure st = actor as Structure;

            if(st)
            {
                st.Initialize((Gameplay)null, pCastleHeart.ObjectData);
                st.StartIdle();
            }
            else
            {
                actor.Initialize(null, pCastleHeart.ObjectData);
            }
               
        }
    }

    public bool IsCastleValidated()
    {
        return GameManager.Instance.playerData.IsCastleValidated;
    }

    public void OnPlaceableLoadComplete(PlaceableObject pPlaceObject)
    {

    }

    /// <summary>
    /// Shows the object grids of the heart, dock and every other room; HideObjectTileGrid below
    /// hides the same set.
    /// </summary>
    public void ShowObjectTileGrid()
    {
        HeartRoom.ShowTileGrid();
        DockRoom.ShowTileGrid();

        for (int i = 0; i < theOtherRooms.Count; ++i)
        {
            theOtherRooms[i].ShowTileGrid();
        }
    }

    public void HideObjectTileGrid()
    {
        HeartRoom.HideTileGrid();
        DockRoom.HideTileGrid();

        for (int i = 0; i < theOtherRooms.Count; ++i)
        {
            theOtherRooms[i].HideTileGrid();
        }
    }

    /// <summary>
    /// Switches which tile grids are active and moves the camera to the bounds object tagged with
    /// the mode. ObjectPlacement zooms in to its bounds, and RoomPlacement zooms out to its own.
    /// ObjectAndRoomPlacement enables both grids and finds RoomPlacement bounds but doesn't move
    /// the camera. NONE disables both. With several matching bounds, the last one found wins.
    /// </summary>
    public void SwitchEditMode(CastleEditModeType pCastleEditMode)
    {
        castleEditMode = pCastleEditMode;

        GameObject showThis = null;

        if (castleEditMode == CastleEditModeType.ObjectPlacement)
        {
            SetRoomTilesAsActive(false);
            SetObjectTilesAsActive(true);

            CastleBuilderEditModeBounds[] modeBounds = FindObjectsOfType<CastleBuilderEditModeBounds>();

            foreach (CastleBuilderEditModeBounds modeBound in modeBounds)
            {
                if (modeBound.modeWithinBounds == CastleEditModeType.ObjectPlacement)
                {
                    showThis = modeBound.gameObject;
                }
            }

            if (showThis != null)
            {
                ZoomIn(showThis);
            }

        }

        else if (castleEditMode == CastleEditModeType.RoomPlacement)
        {
            HideObjectTileGrid();
            SetObjectTilesAsActive(false);
            SetRoomTilesAsActive(true);

            CastleBuilderEditModeBounds[] modeBounds = FindObjectsOfType<CastleBuilderEditModeBounds>();

            foreach (CastleBuilderEditModeBounds modeBound in modeBounds)
            {
                if (modeBound.modeWithinBounds == CastleEditModeType.RoomPlacement)
                {
                    showThis = modeBound.gameObject;
                }
            }

            if (showThis != null)
            {
                ZoomOut(showThis);
            }
        }

        else if (castleEditMode == CastleEditModeType.ObjectAndRoomPlacement)
        {
            HideObjectTileGrid();
            SetObjectTilesAsActive(true);
            SetRoomTilesAsActive(true);

            CastleBuilderEditModeBounds[] modeBounds = FindObjectsOfType<CastleBuilderEditModeBounds>();

            foreach (CastleBuilderEditModeBounds modeBound in modeBounds)
            {
                if (modeBound.modeWithinBounds == CastleEditModeType.RoomPlacement)
                {
                    showThis = modeBound.gameObject;
                }
            }
        }

        else if (castleEditMode == CastleEditModeType.NONE)
        {
            HideObjectTileGrid();
            SetObjectTilesAsActive(false);
            SetRoomTilesAsActive(false);
        }

        if (editorInterface != null)
        {
            editorInterface.roomPlacementWarning.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the game camera along its forward vector to the horizontal plane at the bounds' height
    /// over 0.6 seconds, killing earlier tweens first. Length is (planeY - cameraY) / forward.y.
    /// Camera y 20, plane y 0 and forward.y -0.5 give 40. A level camera with forward.y 0 gives an
    /// infinite or NaN length.
    /// </summary>
    public void ZoomIn(GameObject camerabounds)
    {
        float planeOffset = camerabounds.transform.position.y;
        float length = (-Utilities.CameraManager.Instance.gameCamera.transform.position.y + planeOffset) / Utilities.CameraManager.Instance.gameCamera.transform.forward.y;
        Vector3 newLocation = (Utilities.CameraManager.Instance.gameCamera.transform.position + Utilities.CameraManager.Instance.gameCamera.transform.forward * length);

        Utilities.CameraManager.Instance.gameCamera.transform.DOKill();
        Utilities.CameraManager.Instance.gameCamera.transform.DOMove(newLocation, 0.6f, false);
    }

    /// <summary>
    /// Same computation as ZoomIn; whether the camera moves in or out depends only on the bounds'
    /// height.
    /// </summary>
    public void ZoomOut(GameObject camerabounds)
    {
        float planeOffset = camerabounds.transform.position.y;
        float length = (-Utilities.CameraManager.Instance.gameCamera.transform.position.y + planeOffset) / Utilities.CameraManager.Instance.gameCamera.transform.forward.y;
        Vector3 newLocation = (Utilities.CameraManager.Instance.gameCamera.transform.position + Utilities.CameraManager.Instance.gameCamera.transform.forward * length);

        Utilities.CameraManager.Instance.gameCamera.transform.DOKill();
        Utilities.CameraManager.Instance.gameCamera.transform.DOMove(newLocation, 0.6f, false);
    }
}

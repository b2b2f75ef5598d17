/*
 * Rebuilds a saved castle layout for play as one coroutine pipeline: resolve the owner, spawn and
 * skin the heart, dock and other rooms, spawn the castle heart, then spawn each room's placeables
 * and pass the dock's spawn points to Gameplay. Spawning is asynchronous, so each step polls a
 * readiness flag every frame before going on. SetPlaceable and SetCastleHeart are the spawn
 * callbacks that fix each object in place as an enemy-team piece. _isCastleLoaded is false from
 * either public entry point until the last frame of the load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameplayCastleLoader : CastleLoader {
    public bool isValidating = false;

    /// <summary>
    /// Passing the PlayerData skips the owner lookup and makes the heart use the owner's stored
    /// heart level.
    /// </summary>
    public Coroutine LoadCastleLayout(PlayerData pPlayerData, bool pIsValidating) {
        // Cleared before the coroutine starts, so callers polling it never see true left over from
        // an earlier load.
        _isCastleLoaded = false;
        return StartCoroutine(__LoadCastleLayout(pPlayerData.MyCastleLayout, pIsValidating, pPlayerData));
    }

    public override Coroutine LoadCastleLayout(CastleLayout pCastleLayout, bool pIsValidating) {
        _isCastleLoaded = false;
        return StartCoroutine(__LoadCastleLayout(pCastleLayout, pIsValidating, null));
    }

    /// <summary>
    /// Rooms come first because the heart spawns at the heart room's spawn point and SetPlaceable
    /// looks up each object's room and grid tile.
    /// </summary>
    private IEnumerator __LoadCastleLayout(CastleLayout pCastleLayout, bool pIsValidating, PlayerData playerData) {
        isValidating = pIsValidating;
        // Without PlayerData the owner is the local player if the IDs match, else the first match
        // in OtherPlayerData, which is null when none matches.
        if (playerData == null) {
            if (pCastleLayout.playerID == Singleton<GameManager>.Instance.playerData.PlayerID) {
                playerData = Singleton<GameManager>.Instance.playerData;
            } else {
                playerData = Singleton<GameManager>.Instance.OtherPlayerData.Find(el => el.PlayerID == pCastleLayout.playerID);
            }
        }

        CreateRoomSnapGrid(roomGridUnitSize, roomGridTilePrefab);
        HideRoomTileGrid();

        yield return StartCoroutine(__SpawnCastleRooms(pCastleLayout));
        // A known owner gives the owner's heart level without validation; an unknown owner falls
        // back to the level saved in the layout, with validation.
        if (playerData != null) {
            SpawnCastleHeart(HeartRoom.heartSpawnPoint, playerData.CastleHeartLevel, shouldValidate: false, pCallback: SetCastleHeart);
        } else {
            SpawnCastleHeart(HeartRoom.heartSpawnPoint, pCastleLayout.castleHeartLvl, shouldValidate: true, pCallback: SetCastleHeart);
        }
        CreateObjectTileGrid();
        _currentLayout = pCastleLayout;
        yield return StartCoroutine(__LoadRoomLayout(pCastleLayout.heartRoomLayout, heartRoom, pIsValidating));
        yield return StartCoroutine(__LoadRoomLayout(pCastleLayout.dockRoomLayout, dockRoom, pIsValidating));
        // The loop is bounded by the spawned-room list but indexes the layout list with the same
        // i, so both must match in count and order.
        for (int i = 0; i < theOtherRooms.Count; i++) {
            PlaceableRoom room = theOtherRooms.Find(el => el.roomData.playerRoomID == theOtherRooms[i].roomData.playerRoomID);
            yield return StartCoroutine(__LoadRoomLayout(pCastleLayout.theOtherRooms[i], room, pIsValidating));
        }

        // Spawn points sit under a child named PlayerSpawnPoints in the dock room; they are handed
        // over only if a Gameplay object exists.
        GameObject spawnContainer = GameManager.FindRecursively(DockRoom.gameObject, "PlayerSpawnPoints");
        Gameplay gameplay = GameObject.FindObjectOfType<Gameplay>();
        if (gameplay != null) {
            gameplay.SetHeroSpawnPoints(spawnContainer);
        }

        // Both grids were only needed for snapping, so they are switched off once everything is
        // placed.
        SetObjectTilesAsActive(false);
        SetRoomTilesAsActive(false);

        yield return new WaitForEndOfFrame();
        _isCastleLoaded = true;
    }

    public void SpawnCastleRooms(CastleLayout pCastleLayout) {
        StartCoroutine(__SpawnCastleRooms(pCastleLayout));
    }

    /// <summary>
    /// Spawns heart, dock, then each other room in layout order, waiting for each room's skin
    /// before the next; rooms already listed are not added twice.
    /// </summary>
    public IEnumerator __SpawnCastleRooms(CastleLayout pCastleLayout) {
        heartRoom = _SpawnRoom(pCastleLayout.heartRoomLayout.roomData);
        while (!heartRoom.IsSkinLoaded) {
            yield return new WaitForEndOfFrame();
        }

        dockRoom = _SpawnRoom(pCastleLayout.dockRoomLayout.roomData);
        while (!dockRoom.IsSkinLoaded) {
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < pCastleLayout.theOtherRooms.Count; i++) {
            PlaceableRoom newRoom = _SpawnRoom(pCastleLayout.theOtherRooms[i].roomData);
            if (!theOtherRooms.Contains(newRoom)) {
                theOtherRooms.Add(newRoom);
            }

            while (!newRoom.IsSkinLoaded) {
                yield return new WaitForEndOfFrame();
            }
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Every door is initialized before any is tested, so the open pass sees all doors
        // initialized; doors reporting IsColliding are opened.
        CastleDoor[] myDoors = FindObjectsOfType<CastleDoor>();
        for (int i = 0; i < myDoors.Length; i++) {
            myDoors[i].Initialize();
        }
        for (int i = 0; i < myDoors.Length; i++) {
            if (myDoors[i].IsColliding) {
                myDoors[i].Open();
            }
        }
    }

    /// <summary>
    /// Loads the prefab named by roomName from Resources/CastleBuilder/Room/Layouts, parents it at
    /// castleSpawnPoint with an identity local transform, and snaps it to the room grid tile
    /// matching roomTileID; returns null for null data.
    /// </summary>
    private PlaceableRoom _SpawnRoom(RoomLayoutData pRoomLayoutData) {
        PlaceableRoom roomScript = null;

        if (pRoomLayoutData != null) {
            GameObject go = Instantiate(Resources.Load("CastleBuilder/Room/Layouts/" + pRoomLayoutData.roomName, typeof(GameObject))) as GameObject;
            roomScript = go.GetComponent<PlaceableRoom>();

            go.name             = pRoomLayoutData.roomName;
            go.transform.parent = castleSpawnPoint;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            // SetRoomData must precede the tile lookup below, which reads roomData.roomTileID.
            roomScript.Initialize();
            roomScript.SetRoomData(pRoomLayoutData);
            roomScript.InitializeRotation();
            roomScript.UpdateSkin(pRoomLayoutData.skinData);

            GridTile tile = roomGridTiles.Find(el => el.tileID == roomScript.roomData.roomTileID);
            roomScript.SnapToPosition(tile.transform.position);

            // With its collider off and Rigidbody destroyed, the room is a static piece outside
            // triggers and physics.
            roomScript.GetComponent<Collider>().enabled = false;
            Rigidbody rb = go.GetComponent<Rigidbody>();
            Destroy(rb);
        }

        return roomScript;
    }

    /// <summary>
    /// Spawns placeables one at a time, waiting until each spawn ID is no longer active;
    /// SetPlaceable positions each one.
    /// </summary>
    public IEnumerator __LoadRoomLayout(RoomLayout pRoomLayout, PlaceableRoom pRoomObject, bool pIsValidating) {
        List<PlaceableData> roomObjects = pRoomLayout.roomObjects;
        for (int i = 0; i < roomObjects.Count; i++) {
            PlaceableData placeable = roomObjects[i];
            ActorData objData = null;
            ActorType objType = placeable.objectType;
            int objID = placeable.objectID;
            int objLvl = placeable.upgradeLvl;

            // Only these types get data; any other type leaves objData null and is skipped.
            switch (objType) {
            case ActorType.Monster:
            case ActorType.Defense:
            case ActorType.Trap:
            case ActorType.RevGen:
            case ActorType.Room:
            case ActorType.Decor:
            case ActorType.CastleHeart:
                objData = Singleton<DataManager>.Instance.GetActorDataFromPlaceableData(placeable);
                break;
            }

            // Level 0 objects are skipped except decor: a trap at upgradeLvl 0 is not spawned,
            // decor at 0 is.
            if (objLvl > 0 || objType == ActorType.Decor) {
                if (objData != null) {
                    int spawnID = SpawnPlaceable(objData, SetPlaceable, placeable, null);
                    while (IsSpawnIDActive(spawnID)) {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Disables every collider in the hierarchy, snaps the object to tile currentTileID of room
    /// playerRoomID, registers it there, and puts any Actor on the enemy team with its tile, object
    /// ID and level.
    /// </summary>
    public virtual void SetPlaceable(PlaceableObject pPlaceable) {
        Collider[] cols = pPlaceable.gameObject.GetComponentsInChildren<Collider>();
        for (int i = 0; i < cols.Length; i++) {
            cols[i].enabled = false;
        }

        // SnapToPosition subtracts the anchor offset, so the offset is refreshed after rotation
        // and before snapping.
        pPlaceable.Initialize();
        pPlaceable.InitializeRotation();
        pPlaceable.UpdateAnchorOffset();

        PlaceableRoom room = GetPlaceableRoom(pPlaceable.PlaceableObjData.playerRoomID);
        GridTile gridTile = room.gridTiles.Find(el => el.tileID == pPlaceable.PlaceableObjData.currentTileID);

        pPlaceable.SnapToPosition(gridTile.transform.position);
        room.allRoomObjects.Add(pPlaceable);
        Actor myActor = pPlaceable.gameObject.GetComponent<Actor>();
        bool isStruct = false;
        if (myActor) {
            myActor.team = Team.Enemy;
            myActor.spawnGridID = gridTile.tileID;
            myActor.placeableObjectID = pPlaceable.PlaceableObjData.objectID;
            myActor.placeableObjectUpgradeLvl = pPlaceable.PlaceableObjData.upgradeLvl;

            if (myActor.myActorData.strScriptClass == "Structure") {
                isStruct = true;
            }
        }

        pPlaceable.SetAsValidated();
        RevGenObject myRevGen = pPlaceable.gameObject.GetComponent<RevGenObject>();

        if (myRevGen != null) {
            myRevGen.ResourceGenData = Singleton<DataManager>.Instance.GetRevGenData(myActor.placeableObjectID);
            myRevGen.DeactivateResourceGen();
        }

        // Levels are shown only in PVP castles, and only on defenses and resource generators.
        if (myLevelData.IsPVPCastle) {
            if (pPlaceable.PlaceableObjData.objectType == ActorType.Defense || pPlaceable.PlaceableObjData.objectType == ActorType.RevGen) {
                pPlaceable.ShowUpgradeLevel();
            }
        }

        Rigidbody rb = pPlaceable.gameObject.GetComponent<Rigidbody>();
        Destroy(rb);
    }

    /// <summary>
    /// Shows the heart's level in PVP castles, moves its handle to the enemy-handle layer and puts
    /// its Actor on the enemy team.
    /// </summary>
    public void SetCastleHeart(CastleHeart pCastleHeart) {
        if (myLevelData.IsPVPCastle) {
            pCastleHeart.ShowUpgradeLevel();
        }
        pCastleHeart.placeableHandleObj.layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY_HANDLE);

        Actor myActor = pCastleHeart.gameObject.GetComponent<Actor>();
        if (myActor) {
            myActor.team = Team.Enemy;
        }
    }
}

/*
 * Gives a castle object grid placement. While dragged in the map editor, its triggers gather
 * overlapped grid tiles into _gridTilesTouching, and DoTileCheck decides from that list and
 * tileFootprint whether it can be placed, colouring the tiles green or red. Positions go through a
 * tile anchor: SnapToPosition puts the anchor, not the pivot, on the target, and SetRotation
 * detaches the anchor and some UI children so they keep their world pose. Initialize must run
 * after instantiation, since it creates the touching list and sets the grid tag the triggers test.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PlaceableObject : CastleObject {
    /// <summary>
    /// Shared default copied into the drag and tile heights on each Initialize.
    /// </summary>
    public static float OBJECT_DRAG_HEIGHT_OFFSET = 0;

    /// <summary>
    /// Minimum count of touching tiles DoTileCheck needs to allow placement.
    /// </summary>
    public int tileFootprint;
    /// <summary>
    /// Child whose world position is the snap point; the anchor offset is measured from the root to
    /// it.
    /// </summary>
    public GameObject tileAnchor;
    public PlaceableObject oldUpgradedObject;

    #region Member Variables
    protected string _gridTag;
    protected Vector3 _anchorOffset;
    protected GameObject _sleepyParticles;
    protected float _dragHeightOffset;
    protected float _raisedTileHeight;
    protected float _loweredTileHeight;
    #endregion // Member Variables

    private bool isPurchased = true;

    public bool IsPurchased {
        get {
            return isPurchased;
        }
        set {
            isPurchased = value;
        }
    }
    /// <summary>
    /// Reacts only to colliders tagged as object grid tiles, while a map editor interface exists
    /// and no path calculation runs. Each tile enters the touching list once; an occupied tile
    /// during room placement while moving or placing shows the warning, any other tile hides it.
    /// </summary>
    public void OnTriggerEnter(Collider pCollider) {
        if (pCollider.gameObject.tag == _gridTag && MyMapEditorInterface != null && !MyMapEditorInterface.castleBuilderScript.IsCalculatingPath) {
            GridTile tile = pCollider.gameObject.GetComponent<GridTile>();

            if (tile != null) {
                if (tile.IsOccupied && !Singleton<MenuManager>.Instance.screenSwipper.IsInProgress) {
                    if (MyMapEditorInterface != null && !Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor) && MyMapEditorInterface.castleBuilderScript.castleEditMode == CastleEditModeType.RoomPlacement) {
                        if (MyMapEditorInterface.castleBuilderScript.isMovingObject || mapEditorInterface.castleBuilderScript.isPlacingObject) {
                            MyMapEditorInterface.roomPlacementWarning.SetActive(true);
                        }
                    }
                } else if (MyMapEditorInterface != null) {
                    MyMapEditorInterface.roomPlacementWarning.SetActive(false);
                }

                // The selected object reveals each tile it enters.
                if (_isSelected) { // Update target tile
                    if (!tile.IsShowing) {
                        tile.IsShowing = true;
                    }
                }

                if (!_gridTilesTouching.Contains(tile)) {
                    _gridTilesTouching.Add(tile);
                }
            }

            if (_isSelected) {
                DoTileCheck();
            }
        }

        if (MyMapEditorInterface && MyMapEditorInterface.showOnTriggerDebugLog) {
            Debug.LogWarning("OnTriggerEnter with: " + pCollider.name);
        }
    }

    /// <summary>
    /// Mirrors OnTriggerEnter: the tile is reset to white, hidden if occupied, lowered to local
    /// height 0 for rooms, and dropped from the touching list.
    /// </summary>
    public  void OnTriggerExit(Collider pCollider) {
        if (pCollider.gameObject.tag == _gridTag && MyMapEditorInterface != null && !MyMapEditorInterface.castleBuilderScript.IsCalculatingPath) {
            GridTile tile = pCollider.gameObject.GetComponent<GridTile>();

            if (tile != null) {
                if (tile.IsOccupied) { // Just in case
                    tile.IsShowing = false;
                }

                tile.HighlightTile(Color.white); // Default to white for outer edges of selection bounds

                if (ObjectData.actorType == ActorType.Room) {
                    tile.SetSpriteHeight(0, false); // Drop back down if object had been raised due to previous collision
                }

                if (_gridTilesTouching.Contains(tile)) {
                    _gridTilesTouching.Remove(tile);
                }
            }

            if (_isSelected) {
                DoTileCheck();
            }
        }

        if (MyMapEditorInterface && MyMapEditorInterface.showOnTriggerDebugLog) {
            Debug.LogWarning("OnTriggerExit with: " + pCollider.name);
        }
    }

    public void Awake() {
        reassignAllShaders(transform);
    }

    /// <summary>
    /// Walks the whole hierarchy swapping each material's shader for the one found by the same
    /// name; renderer.materials yields this renderer's own instances, and a failure on one material
    /// is logged while the rest go on.
    /// </summary>
    private void reassignAllShaders(Transform parent){
        Renderer renderer = parent.gameObject.GetComponent<Renderer>();
        if(renderer != null){
            
            Material[] mats = renderer.materials;
            for(int i=0; i<mats.Length;i++){
                Material ogMat = mats[i];
                try {
                    ogMat.shader = Shader.Find(ogMat.shader.name);
                }
                catch(Exception e){
                    Debug.LogError("UnityException for ogMat: "+ogMat.name + " this: "+name + " parent: "+parent.name + " error: "+ e.ToString());
                }

            }

        }
        foreach(Transform child in parent){
            reassignAllShaders(child);
        }
    }

    // Call after instantiate of prefab
    public override void Initialize() {
        // Created only once, so tiles gathered before a repeated Initialize are kept.
        if (_gridTilesTouching == null) {
            _gridTilesTouching = new List<GridTile>(0);
        }

        _anchorOffset   = new Vector3();
        _gridTag        = GlobalGUIValues.TAG_OBJECT_GRID_TILE;

        // Computed before any rotation; InitializeRotation and SetRotation recompute it
        // afterwards.
        UpdateAnchorOffset();
        if (boxCollider == null) {
            boxCollider = GetComponent<BoxCollider>();
        }

        if (placeableHandleObj == null) {
            placeableHandleObj = GameManager.FindRecursively(gameObject, "Handle");
        }

        if (targetHandleObj == null) {
            targetHandleObj = GameManager.FindRecursively(gameObject, "Handle_Target");
        }

        if (targetHandleObj != null) {
            targetHandleObj.SetActive(false);
        }

        // Hides the actor's health bar and target markers while it is handled as a placeable.
        Actor myActor = GetComponent<Actor>();
        if (myActor) {
            myActor.healthBarSlider.gameObject.SetActive(false);
            myActor.ShowTarget(false);
            if(myActor.targetedSprite!=null){
                myActor.targetedSprite.SetActive(false);
            }
        }

        _dragHeightOffset  = OBJECT_DRAG_HEIGHT_OFFSET;
        _loweredTileHeight = _dragHeightOffset;
        _raisedTileHeight  = _dragHeightOffset;
    }

    /// <summary>
    /// Maps the saved quarter turn to a yaw; missing data means no rotation.
    /// </summary>
    public override void InitializeRotation() {
        RotationIteration r = PlaceableObjData != null ? PlaceableObjData.rotIteration : RotationIteration.None;

        switch (r) {
        case RotationIteration.None:
            SetRotation(Vector3.zero);
            break;
        case RotationIteration.Deg90:
            SetRotation(Vector3.up * 90.0f);
            break;
        case RotationIteration.Deg180:
            SetRotation(Vector3.up * 180.0f);
            break;
        case RotationIteration.Deg270:
            SetRotation(Vector3.up * 270.0f);
            break;
        }

        UpdateAnchorOffset();
    }

    /// <summary>
    /// Puts the anchor on pPosition: with the anchor 0.5 right of the pivot and target x 10, the
    /// root goes to 9.5 and the anchor to 10.
    /// </summary>
    public override void SnapToPosition(Vector3 pPosition) {
        pPosition -= _anchorOffset;
        transform.position = pPosition;
    }

    public override void SetAsValidated() {
        PlaceableObjData.isValidated = true;
    }

    public override void SetAsInvalidated() {
        PlaceableObjData.isValidated = false;
    }

    /// <summary>
    /// Particles spawn once under the tile anchor; only monsters and defenses with an Actor are
    /// also put to sleep, and repeat calls while particles exist do nothing.
    /// </summary>
    public  override void ShowSleepies() {
        if (_sleepyParticles == null) {
            _sleepyParticles = GameObject.Instantiate(Resources.Load<GameObject>("Particles/Particles_ZZZs")) as GameObject;
            _sleepyParticles.transform.parent = tileAnchor.transform;
            _sleepyParticles.transform.localPosition = Vector3.zero;
            _sleepyParticles.transform.localRotation = Quaternion.identity;
            _sleepyParticles.transform.localScale    = Vector3.one;

            if (ObjectData.actorType == ActorType.Monster || ObjectData.actorType == ActorType.Defense) {
                Actor myActor = this.GetComponent<Actor>();
                if (myActor != null) {
                    myActor.PutToSleep();
                }
            }
        }
    }

    public void HideSleepies() {
        if (_sleepyParticles != null) {
            Destroy(_sleepyParticles);
            _sleepyParticles = null;
        }
    }

    /// <summary>
    /// Placeable when at least tileFootprint tiles touch and none is occupied: footprint 4 with 4
    /// free tiles is green, 3 tiles or one occupied is red. Tiles are coloured only while selected,
    /// but _canBePlaced is always set.
    /// </summary>
    public  virtual void DoTileCheck() {
        // Check for occupied tiles
        bool occupied = false;
        for (int i = 0; i < _gridTilesTouching.Count; i++) {
            if (_gridTilesTouching[i].IsOccupied) {
                occupied = true;
                break;
            }
        }

        if (_gridTilesTouching.Count >= tileFootprint && !occupied) {
            if (_isSelected) {
                HighlightCurrentTouchingTiles(Color.green);
            }
            _canBePlaced = true;
        } else {
            if (_isSelected) {
                HighlightCurrentTouchingTiles(Color.red);
            }
            _canBePlaced = false;
        }
    }

    /// <summary>
    /// SetAsOccupied claims only free tiles and releases only those this object holds, so tiles of
    /// other objects are untouched.
    /// </summary>
    public  override void SetTilesAsOccupied(bool pIsOccupied) {
        for (int i = 0; i < _gridTilesTouching.Count; i++) {
            _gridTilesTouching[i].SetAsOccupied(this, pIsOccupied);
        }
    }
    /// <summary>
    /// Only a new object with no tiles receives this object's tiles, released rather than claimed;
    /// this object's list is cleared either way.
    /// </summary>
    public void GiveOccupiedTiles(PlaceableObject newObject) {
        if (newObject.GridTilesTouching.Count == 0) {
            for (int i = 0; i < _gridTilesTouching.Count; i++) {
                GridTile tile = _gridTilesTouching[i];
                tile.SetAsOccupied(this, false);
                newObject.GridTilesTouching.Add(tile);
            }
            SetTilesAsOccupied(false);
        }
        _gridTilesTouching.Clear();
    }

    /// <summary>
    /// With pHighlightAllTiles false, occupied tiles keep their colour.
    /// </summary>
    public override void HighlightCurrentTouchingTiles(Color pColor, bool pHighlightAllTiles = true) {
        for (int i = 0; i < _gridTilesTouching.Count; i++) {
            if (!pHighlightAllTiles) {
                if (!_gridTilesTouching[i].IsOccupied) {
                    _gridTilesTouching[i].HighlightTile(pColor);
                }
            } else {
                _gridTilesTouching[i].HighlightTile(pColor);
            }
        }
    }

    /// <summary>
    /// Advances one quarter turn and wraps to None when the new value is not below the enum's
    /// member count; optionally saves the data.
    /// </summary>
    public override void IncrementRotation(bool pUpdateDB = false) {
        PlaceableData data = PlaceableObjData;
        data.rotIteration = (RotationIteration)((int)(data.rotIteration + 1));

        if ((int)PlaceableObjData.rotIteration >= Enum.GetValues(typeof(RotationIteration)).Length) {
            PlaceableObjData.rotIteration = RotationIteration.None;
        }

        switch (PlaceableObjData.rotIteration) {
        case RotationIteration.None:
            SetRotation(Vector3.zero);
            break;
        case RotationIteration.Deg90:
            SetRotation(Vector3.up * 90.0f);
            break;
        case RotationIteration.Deg180:
            SetRotation(Vector3.up * 180.0f);
            break;
        case RotationIteration.Deg270:
            SetRotation(Vector3.up * 270.0f);
            break;
        }

        if (pUpdateDB) {
            PHPConnectManager.Instance.SendRequest_PutPlaceableData(PlaceableObjData);
        }
    }

    /// <summary>
    /// Rotates the root while the anchor goes to scene root and the timer, upgrade and spawning
    /// objects go three levels above their parent, all keeping world pose, then each returns to its
    /// old parent and the offset is recomputed.
    /// </summary>
    public void SetRotation(Vector3 pEulerAngles) {
        Transform parentTransform = tileAnchor.transform.parent;
        Transform parentTimer = null;
        Transform parentUpgrade = null;
        Transform parentSpawn = null;
        if (_timerObject != null) {
            parentTimer = _timerObject.transform.parent;
        }

        if (_upgradeLevelObj != null) {
            parentUpgrade = _upgradeLevelObj.transform.parent;
        }

        if (_spawningObject != null) {
            parentSpawn = _spawningObject.transform.parent;
        }
        
        tileAnchor.transform.parent = null;
        if (_timerObject != null) {
            _timerObject.transform.SetParent(parentTimer.parent.parent.parent);
        }

        if (_upgradeLevelObj != null) {
            _upgradeLevelObj.transform.SetParent(parentUpgrade.parent.parent.parent);
        }

        if (_spawningObject != null) {
            _spawningObject.transform.SetParent(parentSpawn.parent.parent.parent);
        }

        transform.eulerAngles = pEulerAngles;
        tileAnchor.transform.SetParent(parentTransform);

        if (_timerObject != null) {
            _timerObject.transform.SetParent(parentTimer);
        }

        if (_upgradeLevelObj != null) {
            _upgradeLevelObj.transform.SetParent(parentUpgrade);
        }

        if (_spawningObject != null) {
            _spawningObject.transform.SetParent(parentSpawn);
        }

        UpdateAnchorOffset();
    }

    /// <summary>
    /// World-space root-to-anchor offset that SnapToPosition subtracts; stale after any rotation
    /// until refreshed.
    /// </summary>
    public void UpdateAnchorOffset() {
        _anchorOffset.x = tileAnchor.transform.position.x - transform.position.x;
        _anchorOffset.y = tileAnchor.transform.position.y - transform.position.y;
        _anchorOffset.z = tileAnchor.transform.position.z - transform.position.z;
    }
}

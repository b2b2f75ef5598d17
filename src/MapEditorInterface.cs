/*
 * Drives the castle editor screen. It turns mouse and touch input into camera panning and into
 * selecting and dragging rooms and placed objects, and it turns button presses into placing,
 * moving, selling, repairing, upgrading and collecting from those objects. Most actions pass
 * through SelectItem, which tracks curSelectedItem, confirms or cancels pending builder moves and
 * picks the bottom bar and buttons to show; LateUpdate then animates the requested bar in and out.
 * Placement and upgrades spawn objects asynchronously through the builder and finish in callbacks
 * such as NewPlaceableObject, SetUpgradedObject and SetUpgradedCastleHeart. Public events let
 * other code veto selection, placement, moves and upgrades. Initialize must run before the screen
 * appears, because ScreenWillAppear loads the builder scene, spawns the dock heroes and waits for
 * them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using Utilities;
using TMPro;

public class MapEditorInterface : Panel
{
    /// <summary>
    /// Each of these events passes its flag by reference, so a subscriber can veto the action by
    /// setting it to false. With several subscribers, each handler sees the value the previous one
    /// left, and the code acts only on the final value.
    /// </summary>
    public delegate void OnCastleObjectSelect (CastleObject castleObject, ref bool allowSelection);
    public event OnCastleObjectSelect onCastleObjectSelect;
    public delegate void OnItemPlacementConfirm (CastleObject castleObject, ref bool allowConfirm);
    public event OnItemPlacementConfirm onItemPlacementConfirm;
    public delegate void OnItemMoveConfirm (CastleObject castleObject, ref bool allowConfirm);
    public event OnItemMoveConfirm onItemMoveConfirm;
    public delegate void OnItemMoveCancel (CastleObject castleObject, ref bool allowConfirm);
    public event OnItemMoveCancel onItemMoveCancel;
    public delegate void OnItemPlacementCancel (CastleObject castleObject, ref bool allowCancel);
    public event OnItemPlacementCancel onItemPlacementCancel;
    public delegate void OnItemUpgrade (CastleObject castleObject, ref bool allowSelectUpgradeUnit);
    public event OnItemUpgrade onItemUpgrade;
    public delegate void OnRoomDrag (CastleObject castleObject, Vector3 newPosition, ref bool allowRoomDrag);
    public event OnRoomDrag onRoomDrag;
    

    /// <summary>
    /// Which bottom bar is requested. SwitchBottomMenuType only records the choice; LateUpdate
    /// plays the Hide and Show animations when it differs from the previous frame's value.
    /// </summary>
    public enum BottomMenuType
    {
        PurchaseConfirm,
        ObjectInteraction,
        UniversalNav,
        None
    }

    /// <summary>
    /// Popups offered once per screen visit, in declaration order, by DisplayNextGameStartPopUp.
    /// None also serves as the end marker that stops its loop, so new popups must be declared
    /// before it.
    /// </summary>
    public enum GameStartPopups
    {
        DailyBonus,
        PVPRotation,
        BattleLog,
        None
    }

    /// <summary>
    /// Each bottom bar has an animator with Hide and Show states and a canvas group whose
    /// blocksRaycasts is on only while that bar is shown, so hidden bars do not swallow taps.
    /// </summary>
    public Animator purchaseConfirmAnimator = null;
    public Animator objectInteractionAnimator = null;
    public Animator universalNavAnimator = null;

    public CanvasGroup purchaseConfirmCanvasGroup = null;
    public CanvasGroup objectInteractionCanvasGroup = null;
    public CanvasGroup universalNavCanvasGroup = null;
    
    public Button infoButton = null;
    public Button collectButton = null;
    public Button upgradeButton = null;
    public Button sellButton = null;
    public Button upgradeNowButton = null;
    public Button skinButton = null;

    public Button rotateButton = null;

    public TextMeshProUGUI itemNameText = null;
    public TextMeshProUGUI sellValueText = null;
    public TextMeshProUGUI instantUpgradeValueText = null;
    public TextMeshProUGUI instantUpgradeText = null;

    public DevCastleBuilder castleBuilderScript = null;


    public float tmrDragStart = 0.0f;

    /// <summary>
    /// True while the selected object follows the pointer. Update sets it once a press on the
    /// selected placeable moves past the drag threshold; release, deselection and removal clear it.
    /// </summary>
    public bool isDraggingObject = false;

    /// <summary>
    /// Selection as this screen sees it. It is changed mostly through SelectItem, which also
    /// confirms or cancels builder moves, highlights tiles and switches bars. The builder keeps its
    /// own SelectedItem, set through StartPlaceObject and StartMoveObject.
    /// </summary>
    public CastleObject curSelectedItem = null;

    /// <summary>
    /// When set, ConfirmPlaceItem skips spending resources, but only while the map editor tutorial
    /// is active. It is cleared after any confirmed placement and on cancel.
    /// </summary>
    public bool isFreeBuy = false;

    public float inputMoveThreshold;

    /// <summary>
    /// Offset from the stamped object at which the next copy spawns, half a unit along x, so
    /// BtnAction_Stamp puts the copy beside the one just confirmed.
    /// </summary>
    public static Vector3 STAMP_SPAWN_OFFSET = new Vector3(0.5f, 0, 0.0f);
    public static int[] BUILDER_GEM_COSTS = {0, 0, 50, 250, 500};
    /// <summary>
    /// Equals the length of BUILDER_GEM_COSTS, which is five as the array stands.
    /// </summary>
    public static int MaxBuyableBuilders { get { return BUILDER_GEM_COSTS.Length; } }
    /// <summary>
    /// Seconds a press must stay on the same room before Update selects it and moves it to the
    /// pointer. A quicker tap goes through the release path instead, where a room is not picked
    /// while nothing is selected.
    /// </summary>
    public static float ROOM_DRAG_HOLD_TIME = 0.25f;

    public Animator animator = null;

    [Header("Repair Buttons")]
    public Button repairButton = null;
    public TextMeshProUGUI repairCost = null;
    public Button repairAllButton = null;
    public TextMeshProUGUI repairAllCost = null;

    [Header("Universal Nav Buttons")]
    public Button storyButton = null;
    public Button battleButton = null;

    [Header("Misc Buttons")]
    public Button editButton = null;
    public Button settingsButton = null;
    public Button chatButton = null;
    public Button announcementButton = null;
    public TextMeshProUGUI battleCostText = null;
    public TextMeshProUGUI disabledBattleCostText = null;
    public GameObject enabledBattleButtonGO = null;
    public GameObject disabledBattleButtonGO = null;
    public GameObject enabledStoryButtonGO = null;
    public GameObject disabledStoryButtonGO = null;

    [Header("Editing Buttons")]
    public Button doneButton = null;
    public Button exitButton = null;
    public Button playButton = null;
    public Button validateButton = null;
    public Button shopButton = null;
    public Button objectPlacementModeButton = null;
    public Button roomPlacementModeButton = null;
    public GameObject roomPlacementWarning = null;
    public GameObject roomPathfindingWarning = null;
    public Text devText = null;

    /// <summary>
    /// When true, SwitchCastleEditMode folds the separate room and object placement modes into
    /// ObjectAndRoomPlacement, so both kinds can be selected without switching modes.
    /// </summary>
    public bool dualEditMode = true;

    /// <summary>
    /// Set on press when the pointer is over the world rather than UI. Update starts drags and
    /// handles taps on release only for presses that began over the world, and clears the flag on
    /// every release.
    /// </summary>
    private bool isTapDownOverGameObject = false;
    /// <summary>
    /// Touch count from the previous frame. When the count changes to one or more touches, Update
    /// stops any camera pan and inertia so that a new finger or a pinch does not continue the old
    /// pan.
    /// </summary>
    private int _lastTouchCount = 0;
    /// <summary>
    /// Object whose upgrade window was opened by BtnAction_OpenCurrentItemUpgrade.
    /// StartUpgradingSelectedObject consumes it, falls back to the builder's selection when it is
    /// null, and clears it when done.
    /// </summary>
    private CastleObject _curUpgradeObject = null;

    /// <summary>
    /// Data for the selected object's next level, looked up in SelectItem and in the upgrade button
    /// handler. A null result from that lookup means there is no next level, which hides the
    /// upgrade button. UpdateDeliverCost reads it every frame to price the instant upgrade.
    /// </summary>
    private ActorData nextUpgradeActorData = null;

    public bool showOnTriggerDebugLog = false;

    /// <summary>
    /// Scene loaded by __LoadScene; Initialize chooses between the dev builder scene and the normal
    /// builder scene.
    /// </summary>
    private string sceneName = null;

    private LevelDetails levelDetails = null;
    /// <summary>
    /// Layout used for story levels: the XML layout whose castle ID matches the level, or a fresh
    /// layout with only the heart and dock rooms when none matches.
    /// </summary>
    private CastleLayout myData = null;

    /// <summary>
    /// Compared with currentBottomMenuType in LateUpdate. ScreenWillAppear resets both to None, so
    /// the first request after appearing always animates.
    /// </summary>
    private BottomMenuType lastFrameBottomMenuType;
    private BottomMenuType currentBottomMenuType;

    /// <summary>
    /// One flag per dock slot. SpawnHeroesOnDock clears a slot's flag before starting an
    /// asynchronous spawn and SetCharacter sets it again; ScreenWillAppear waits until
    /// AreDockHeroesLoaded sees every flag set.
    /// </summary>
    public bool[] isDockHeroesLoaded = null;
    /// <summary>
    /// Heroes standing on the dock, matched by actor ID so the same hero is not added twice.
    /// </summary>
    private List<BaseCharacter> dockHeroes = new List<BaseCharacter>();
    /// <summary>
    /// Party IDs the dock heroes were spawned for. ScreenWillAppear compares them with the current
    /// party and respawns every hero when the length or any entry differs. It is set to null after
    /// a scene load so that the heroes are respawned then.
    /// </summary>
    private int[] dockHeroesIDs = null;

    /// <summary>
    /// Index into GameStartPopups of the next popup to try. Initialize sets it to the first entry,
    /// or to None when popups are turned off.
    /// </summary>
    private int currentGameStartPopup = (int)GameStartPopups.DailyBonus;
    private bool canShownGameStartPopups = true;

    /// <summary>
    /// Set by BtnAction_Stamp just before it starts the copy. NewPlaceableObject uses
    /// stampSpawnPosition once, instead of the screen centre, and then clears the flag.
    /// </summary>
    private bool useStampSpawnPosition = false;
    private Vector3 stampSpawnPosition = Vector3.zero;

    /// <summary>
    /// Camera distance from the heart room along the camera's forward axis: ScreenDidAppear starts
    /// the camera 40 units back and tweens it to 30.
    /// </summary>
    public static float ENTRANCE_ZOOM_LEVEL_START = 40.0f;
    public static float ENTRANCE_ZOOM_LEVEL_END = 30.0f;

    // Room dragging hold stuff
    float mouseDownTime = 0;
    /// <summary>
    /// Room pressed while nothing was selected. Update selects it once the press has lasted
    /// ROOM_DRAG_HOLD_TIME over the same room; it is cleared on release and after that selection.
    /// </summary>
    CastleObject mouseDownRoomObject = null;
    /// <summary>
    /// Set when a hold selected a room, so that the matching release is not also handled as a tap.
    /// </summary>
    bool didHoldToSelectRoom = false;


    /// <summary>
    /// Upgrade timers call this when an upgrade finishes. The instant flag is ignored, and the
    /// object is replaced through UpgradeObject in both cases.
    /// </summary>
    public void OnUpgradeComplete (CastleObject pCastleObject, bool pInstantUpgrade)
    {
        UpgradeObject(pCastleObject);
    }

    /// <summary>
    /// Deselecting and then reselecting rebuilds the interaction bar, so the repair buttons
    /// disappear once the object is no longer repairing.
    /// </summary>
    public void OnRepairComplete (CastleObject pCastleObject)
    {
        if (curSelectedItem == pCastleObject)
        {
            SelectItem(null, false, true);
            SelectItem(pCastleObject, false, true);
        }
    }

    /// <summary>
    /// Deselects first so that no move or placement is left open when the builder changes mode.
    /// </summary>
    public void SwitchCastleEditMode (CastleEditModeType pEditMode)
    {
        SelectItem(null);

        // With dualEditMode on, the two single placement modes never reach the builder; both
        // become ObjectAndRoomPlacement.
        if (dualEditMode)
        {
            if (pEditMode == CastleEditModeType.RoomPlacement || pEditMode == CastleEditModeType.ObjectPlacement)
            {
                pEditMode = CastleEditModeType.ObjectAndRoomPlacement;
            }
        }

        // Each case sets which mode buttons are visible and whether the story, battle and settings
        // buttons respond. Those three are disabled only in the two single placement modes.
        switch (pEditMode)
        {
        case CastleEditModeType.RoomPlacement:
            roomPlacementModeButton.gameObject.SetActive(false);
            objectPlacementModeButton.gameObject.SetActive(true);
            editButton.gameObject.SetActive(false);
            doneButton.gameObject.SetActive(true);
            shopButton.gameObject.SetActive(true);
            storyButton.enabled = false;
            battleButton.enabled = false;
            settingsButton.enabled = false;
            break;
        case CastleEditModeType.ObjectPlacement:
            roomPlacementModeButton.gameObject.SetActive(true);
            objectPlacementModeButton.gameObject.SetActive(false);
            editButton.gameObject.SetActive(false);
            doneButton.gameObject.SetActive(true);
            shopButton.gameObject.SetActive(true);
            storyButton.enabled = false;
            battleButton.enabled = false;
            settingsButton.enabled = false;
            break;
        case CastleEditModeType.ObjectAndRoomPlacement:
            roomPlacementModeButton.gameObject.SetActive(false);
            objectPlacementModeButton.gameObject.SetActive(false);
            editButton.gameObject.SetActive(false);
            doneButton.gameObject.SetActive(false);
            shopButton.gameObject.SetActive(true);
            storyButton.enabled = true;
            battleButton.enabled = true;
            settingsButton.enabled = true;
            break;
        case CastleEditModeType.ResourceCollection:
            editButton.gameObject.SetActive(true);
            doneButton.gameObject.SetActive(false);
            shopButton.gameObject.SetActive(false);
            storyButton.enabled = true;
            battleButton.enabled = true;
            settingsButton.enabled = true;
            break;
        }

        castleBuilderScript.SwitchEditMode(pEditMode);

        // curSelectedItem is still set here only when the SelectItem(null) above was refused by a
        // move veto.
        if (curSelectedItem != null)
            SelectItem(curSelectedItem, false, true);

        roomPlacementWarning.SetActive(false);

        // The dev level editor always shows Done and hides the story and battle buttons, whatever
        // mode was chosen.
        if (Singleton<GameManager>.Instance.IsDevLevelEditorActive)
        {
            doneButton.gameObject.SetActive(true);
            storyButton.gameObject.SetActive(false);
            battleButton.gameObject.SetActive(false);
        }
    }

    public bool BtnAction_StartPlaceItem (ActorData pObjectData)
    {
        return StartPlaceItem(pObjectData);
    }

    /// <summary>
    /// Starts placing a new object from shop data. Rooms are spawned synchronously and passed to
    /// NewPlaceableObject; other objects are spawned by the builder, which calls NewPlaceableObject
    /// back. Returns false when a limit blocks placement. Nothing is charged here, because the cost
    /// is paid in ConfirmPlaceItem.
    /// </summary>
    public bool StartPlaceItem (ActorData pObjectData, bool showAlertText = true)
    {
        PlaceableObject pNewPlaceObject = null;

        if (pObjectData.actorType == ActorType.Room)
        {
            // Outside the dev editor, placement stops once theOtherRooms already holds 10 rooms,
            // so an eleventh is refused with an alert.
            if (Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms.Count >= 10 && !Singleton<GameManager>.Instance.IsDevLevelEditorActive)
            {
                AlertText.Show("Maximum is 10 extra rooms.", 2.0f);
				return false;
            }
			else
			{
				RoomLayoutData pRoomData = new RoomLayoutData();
	            pRoomData.roomName = pObjectData.internalName;
	            pRoomData.roomID = pObjectData.id;
				// roomName is first set from the actor's internal name and then overwritten with
				// the room data's file name; the spawned room gets the second value.
				pRoomData.roomName = Singleton<DataManager>.Instance.GetRoomData(pObjectData.id).fileName;
	            pRoomData.skinData = Singleton<DataManager>.Instance.GetSkinData(GameManager.DEFAULT_CASTLE_SKIN_ID);

	            PlaceableRoom newPlaceableRoom = castleBuilderScript.SpawnRoom(pRoomData);
	            // During the map editor tutorial, a new room gets one rotation step before it is
	            // placed.
	            if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor))
	                newPlaceableRoom.IncrementRotation();
	            newPlaceableRoom.SetTilesAsOccupied(true);

	            pNewPlaceObject = newPlaceableRoom;
	            NewPlaceableObject(newPlaceableRoom);
			}
        } else {
            if (!Singleton<GameManager>.Instance.IsDevLevelEditorActive) {
                int objectCount = 0;
                objectCount = NumberOfObjectsInCastle(pObjectData.id, pObjectData.actorType);

                // The per-type limit depends on the castle heart level. A negative limit means no
                // limit, so placement is blocked only when the limit is zero or more and the
                // current count has reached it. Example: a limit of 3 with 3 already placed
                // refuses; a limit of -1 never refuses.
                int levelLimit = pObjectData.MaxBuildingCountAtLevel(Singleton<GameManager>.Instance.playerData.CastleHeartLevel);
                if (levelLimit >= 0 && objectCount >= levelLimit) {
                    if (showAlertText)
                        AlertText.Show("Object Limit Reached", 2.0f);
                    return false;
                }
            }

            // Non-room objects start unrotated and are spawned asynchronously; the builder hands
            // the result to NewPlaceableObject.
            PlaceableData placeableData = new PlaceableData(Singleton<GameManager>.Instance.playerData.PlayerID, pObjectData);
            placeableData.rotIteration = RotationIteration.None;
            castleBuilderScript.SpawnPlaceable(pObjectData, NewPlaceableObject, placeableData);
        }

        roomPlacementWarning.SetActive(false);
        return true;
    }

    public void BtnAction_ConfirmPlaceItem ()
    {
        ConfirmPlaceItem();
    }

    /// <summary>
    /// Confirms the current placement and at once starts another copy of the same object beside it.
    /// The data and position are read first because ConfirmPlaceItem deselects the item. Rooms are
    /// never stamped, nothing is stamped during a tutorial, and outside the dev editor a copy
    /// starts only if the player can still afford it.
    /// </summary>
    public void BtnAction_Stamp ()
    {
        ActorData pActorData = curSelectedItem.ObjectData;
        stampSpawnPosition = curSelectedItem.transform.position + STAMP_SPAWN_OFFSET;

        if (ConfirmPlaceItem())
        {
            if (pActorData.actorType != ActorType.Room)
            {
                if (!Singleton<TutorialManager>.Instance.IsTutorialActive()) {
                    if (Singleton<GameManager>.Instance.IsDevLevelEditorActive || Singleton<GameManager>.Instance.CheckIfEnoughResources(pActorData.costSC, pActorData.costHC, pActorData.costWood,
                            pActorData.costIron, pActorData.costElixir, false))
                    {
                        // Cancels any placement the builder still has open before the copy starts.
                        // useStampSpawnPosition makes NewPlaceableObject put the copy at
                        // stampSpawnPosition, and showAlertText false keeps a reached object limit
                        // silent.
                        castleBuilderScript.CancelPlaceObject();
                        useStampSpawnPosition = true;
                        StartPlaceItem(pActorData, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Subscribers may refuse the cancel. Otherwise the free-buy flag is dropped, and
    /// SelectItem(null) cancels the builder placement, which also plays the smoke effect.
    /// </summary>
    public void BtnAction_CancelPlaceItem ()
    {
        bool allowCancel = true;
        if (onItemPlacementCancel != null)
        {
            onItemPlacementCancel(curSelectedItem, ref allowCancel);
        }

        if (!allowCancel)
            return;

        isFreeBuy = false;
        SelectItem(null);
    }

    public void BtnAction_ConfirmMoveItem ()
    {
        ConfirmMoveItem();
    }

    /// <summary>
    /// Toggles the chat window: it is closed when it is already the top screen and opened as a
    /// modal otherwise, after a deselect that confirms any move.
    /// </summary>
    public void BtnAction_OpenChatWindow ()
    {
        SelectItem(null, true);

        if (Singleton<MenuManager>.Instance.TopMostScreen is ChatClientInterface)
            Singleton<MenuManager>.Instance.PopScreen();
        else
            Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_ChatWindow");
    }

    public void BtnAction_OpenAnnouncements ()
    {
        Singleton<EtceteraComboManager>.Instance.ShowWebPage(Singleton<DataManager>.Instance.CurrentAnnouncement.url);
    }

    public void BtnAction_OpenInactiveDefenceWarning ()
    {
        Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_Defense_Inactive");
    }

    public void BtnAction_BuyBuilders ()
    {
        Singleton<MenuManager>.Instance.DisplayBuyBuildersWindow();
    }

    /// <summary>
    /// Passing true makes SelectItem try to confirm the move first and cancel it only when the
    /// confirm is vetoed.
    /// </summary>
    public void BtnAction_CancelMoveItem ()
    {
        SelectItem(null, true);
    }

    /// <summary>
    /// Opens the info window that matches the selected object's type; heroes and traps have none.
    /// The null check is made on the builder's selection, but the object shown is curSelectedItem,
    /// so the two are expected to match.
    /// </summary>
    public void BtnAction_OpenCurrentItemInfo ()
    {
        if (castleBuilderScript.SelectedItem != null) {
            CastleObject currentObject = curSelectedItem;

            switch (currentObject.ObjectData.actorType) {
                case ActorType.Defense:
                case ActorType.Decor:
                    Singleton<MenuManager>.Instance.DisplayMapEditorDefenseInfoWindow(currentObject.ObjectData);
                    break;
                case ActorType.CastleHeart:
                    Singleton<MenuManager>.Instance.DisplayMapEditorCastleHeartInfoWindow(currentObject.ObjectData);
                    break;
                case ActorType.Hero:
                    break;
                case ActorType.Monster:
                    Singleton<MenuManager>.Instance.DisplayEnemyInfoPopup(currentObject.ObjectData as CharacterData);
                    break;
                case ActorType.RevGen:
                    RevGenObject revGenObject = currentObject.GetComponent<RevGenObject>();
                    if (revGenObject != null) {
                        Singleton<MenuManager>.Instance.DisplayMapEditorRevGenInfoWindow(revGenObject.ResourceGenData);
                    }
                    break;
                case ActorType.Room:
                    Singleton<MenuManager>.Instance.DisplayRoomInfoWindow(currentObject.ObjectData);
                    break;
                case ActorType.Trap:
                    break;
            }
        }
    }

    /// <summary>
    /// In the dev editor the object upgrades at once, with no window and no cost. Otherwise the
    /// upgrade window for the object's type opens and the next level's data is looked up for the
    /// delivery cost. The object is stored in _curUpgradeObject for StartUpgradingSelectedObject to
    /// pick up.
    /// </summary>
    public void BtnAction_OpenCurrentItemUpgrade ()
    {
        if (Singleton<GameManager>.Instance.IsDevLevelEditorActive)
        {
            castleBuilderScript.CancelMoveObject(false);
            UpgradeObject(curSelectedItem);
            return;
        }

        if (castleBuilderScript.SelectedItem != null) {
            Debug.Log("Open Item Upgrade For: " + castleBuilderScript.SelectedItem.name);
            CastleObject currentObject = castleBuilderScript.SelectedItem;
            switch (currentObject.ObjectData.actorType) {
                case ActorType.Defense:
                    Singleton<MenuManager>.Instance.DisplayMapEditorDefenseUpgradeWindow(currentObject.ObjectData);
                    nextUpgradeActorData = Singleton<DataManager>.Instance.GetDefenseData(
                        currentObject.ObjectData.id, currentObject.ObjectData.upgradeLvl + 1);
                    break;
                case ActorType.CastleHeart:
                    Singleton<MenuManager>.Instance.DisplayMapEditorCastleHeartUpgradeWindow();
                    nextUpgradeActorData = Singleton<DataManager>.Instance.GetCastleHeartData(
                        currentObject.ObjectData.upgradeLvl + 1);
                    break;
                case ActorType.Hero:
                    break;
                case ActorType.Monster:
                    // Monsters have no data per level, so the same monster data serves as the
                    // next-level data.
                    nextUpgradeActorData = Singleton<DataManager>.Instance.GetMonsterCharacterData(
                        currentObject.ObjectData.id);
                    break;
                case ActorType.RevGen:
                    Singleton<MenuManager>.Instance.DisplayMapEditorRevGenUpgradeWindow(currentObject.ObjectData as RevGenData);
                    nextUpgradeActorData = Singleton<DataManager>.Instance.GetRevGenData(
                        currentObject.ObjectData.id, currentObject.ObjectData.upgradeLvl + 1);
                    break;
                case ActorType.Trap:
                    break;
            }

            _curUpgradeObject = currentObject;
        }
    }

    /// <summary>
    /// During the map editor tutorial, the upgrade timer restarts from now with its second flag set
    /// and the data is saved to the server, with no window. Otherwise a window offers the instant
    /// upgrade.
    /// </summary>
    public void BtnAction_InstantUpgradeCurrentItem () {
        if (curSelectedItem == null) {
            Debug.LogError("Cannot Instant Upgrade non selected item.");
            return;
        }

        if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor)) {
            ActorData actorData = Singleton<DataManager>.Instance.GetActorDataFromNextUpgradedPlaceableData(curSelectedItem.PlaceableObjData);
            curSelectedItem.InitializeUpgradeTimer(Singleton<GameManager>.Instance.netSyncClock.NowTime, true, true);
            PHPConnectManager.Instance.SendRequest_PutPlaceableData(curSelectedItem.PlaceableObjData);
        } else {
            Singleton<MenuManager>.Instance.DisplayMapEditorObjectInstantUpgradeWindow(curSelectedItem.PlaceableObjData);
        }
    }

    /// <summary>
    /// Pays the repair cost in soft cash; if the payment fails, nothing changes. A paid repair ends
    /// the repair timer, saves the object, resumes any pending upgrade timer and reselects the
    /// object to refresh its buttons.
    /// </summary>
    public void BtnAction_RepairCurrentItem ()
    {
        if (curSelectedItem != null)
        {
            if (Singleton<GameManager>.Instance.SpendSoftCash(curSelectedItem.RepairCost))
            {
                CastleObject repairingObject = curSelectedItem;
                repairingObject.FinishRepairTimer();
                PHPConnectManager.Instance.SendRequest_PutPlaceableData(repairingObject.PlaceableObjData);

                CheckUpgradesForItem(repairingObject);
                SelectItem(null, false, true);
                SelectItem(repairingObject, false, true);
            }
        }
    }

    /// <summary>
    /// Charges the summed repair cost of every repairing object in one payment, then finishes each
    /// one the same way as a single repair. Does nothing when no item is selected.
    /// </summary>
    public void BtnAction_RepairAllItems ()
    {
        if (curSelectedItem != null)
        {
            if (Singleton<GameManager>.Instance.SpendSoftCash(GetCurrentRepairAllCost()))
            {
                for (int i = 0; i < castleBuilderScript.AllRooms.Count; i++)
                {
                    List<PlaceableObject> roomObjects = castleBuilderScript.AllRooms[i].allRoomObjects;
                    for (int j = 0; j < roomObjects.Count; j++)
                    {
                        PlaceableObject repairingObject = roomObjects[j];
                        if (repairingObject.IsRepairing)
                        {
                            repairingObject.FinishRepairTimer();
                            PHPConnectManager.Instance.SendRequest_PutPlaceableData(repairingObject.PlaceableObjData);
                            
                            CheckUpgradesForItem(repairingObject);
                        }
                    }
                }

                SelectItem(curSelectedItem, false, true);
            }
        }
    }

    /// <summary>
    /// Rooms that still contain objects cannot be sold and only show a warning. An empty room or
    /// any other object goes to a confirmation window, or is removed at once in the dev editor.
    /// RemoveSelectedObject also refuses the heart and dock rooms.
    /// </summary>
    public void BtnAction_SellCurrentItem ()
    {
        if (curSelectedItem != null)
        {
            if (curSelectedItem.ObjectData.actorType == ActorType.Room)
            {
                PlaceableRoom room = curSelectedItem.GetComponent<PlaceableRoom>();
                if (room != null)
                {
                    if (room.allRoomObjects.Count > 0)
                    {
                        Singleton<MenuManager>.Instance.DisplayRoomSellWarningWindow();
                    }
                    else
                    {
                        if (Singleton<GameManager>.Instance.IsDevLevelEditorActive)
                        {
                            RemoveSelectedObject();
                        }
                        else
                        {
                            Singleton<MenuManager>.Instance.DisplayConfirmSellMapEditorObjectWindow(curSelectedItem.ObjectData);
                        }
                    }
                }
            }
            else
            {
                if (Singleton<GameManager>.Instance.IsDevLevelEditorActive)
                {
                    RemoveSelectedObject();
                }
                else
                {
                    Singleton<MenuManager>.Instance.DisplayConfirmSellMapEditorObjectWindow(curSelectedItem.ObjectData);
                }
            }
        }
    }

    /// <summary>
    /// Forced collect: skips the upgrading, repairing, empty and validation checks, and shows a
    /// message when there is nothing to collect yet.
    /// </summary>
    public void BtnAction_ActivateCurrentItemCollect ()
    {
        if (castleBuilderScript.SelectedItem != null)
            CollectResources(castleBuilderScript.SelectedItem as RevGenObject, true, true);
    }

    /// <summary>
    /// Ignored while a screen swipe transition runs. Outside the dev editor, the confirm window is
    /// told whether the castle passes validation.
    /// </summary>
    public void BtnAction_Exit ()
    {
        if (Singleton<MenuManager>.Instance.screenSwipper.IsInProgress)
            return;

        SelectItem(null);
        if (Singleton<GameManager>.Instance.IsDevLevelEditorActive)
        {
            Singleton<MenuManager>.Instance.DisplayLevelEditorDataSendWindow();
        }
        else
        {
            Singleton<MenuManager>.Instance.DisplayConfirmCastleBuilderExitWindow(castleBuilderScript.IsCastleValidated(), false);
        }

    }

    public void BtnAction_ExitToHeroMenu ()
    {
        if (Singleton<MenuManager>.Instance.screenSwipper.IsInProgress)
            return;

        Singleton<MenuManager>.Instance.PushToScreenWithScreenName("Panel_HeroInterface", true, null);
    }

    /// <summary>
    /// Opens the story map only when there is a valid path through the castle. A player who has not
    /// finished the single player tutorial, with tutorials enabled, goes straight into level 1; the
    /// coroutine runs on MenuManager, so it is not tied to this screen's lifetime.
    /// </summary>
    public void BtnAction_Campaingn ()
    {
        if (castleBuilderScript.IsValidCastlePath)
        {
            if (!Singleton<TutorialManager>.Instance.HasCompletedTutorial(TutorialType.SinglePlayer)
                && !Singleton<TutorialManager>.Instance.disableAllTutorials)
            {
                Singleton<MenuManager>.Instance.StartCoroutine(__GoToFirstLevel());
            }
            else
            {
                Singleton<MenuManager>.Instance.PushToScreenWithScreenName("Panel_MetaMap2D", true, null);
            }
        }
        else
        {
            Singleton<MenuManager>.Instance.DisplayConfirmCastleBuilderExitWindow(castleBuilderScript.IsValidCastlePath, false);
        }
    }

    /// <summary>
    /// Closes the swipe, pushes the story map, selects level 1 and shows its start window. With an
    /// empty party the swipe reopens and the player stays on the start window; otherwise the level
    /// starts from that window.
    /// </summary>
    public System.Collections.IEnumerator __GoToFirstLevel()
    {
        yield return Singleton<MenuManager>.Instance.screenSwipper.PlayCloseSequence();
        yield return Singleton<MenuManager>.Instance.PushToScreenWithScreenName("Panel_MetaMap2D", false);
        Singleton<GameManager>.Instance.gameRoundData.curLevelDetails = Singleton<GameManager>.Instance.GetLevelDetails(1);
        LevelDetails levelDetails = Singleton<GameManager>.Instance.gameRoundData.curLevelDetails;
        yield return Singleton<MenuManager>.Instance.DisplayLevelStartWindow(levelDetails, false);
        if (Singleton<GameManager>.Instance.playerData.IsPartyEmpty)
        {
            yield return Singleton<MenuManager>.Instance.screenSwipper.PlayOpenSequence();
            yield break;
        }
        LevelStartWindow levelStartWindow = GameObject.FindObjectOfType<LevelStartWindow>();
        yield return levelStartWindow.PlaySelectedLevel();
    }

    public void BtnAction_GemStore ()
    {
        Singleton<MenuManager>.Instance.DisplayCurrencyShopWindow(ResourceType.Gem);
    }

    public void BtnAction_Shop ()
    {
        Singleton<MenuManager>.Instance.DisplayMapEditorShopWindow(this);
    }

    /// <summary>
    /// Test-plays the player's own castle with the current layout. Any open placement or move is
    /// cancelled first, and an empty party opens the hero menu instead.
    /// </summary>
    public void BtnAction_Play ()
    {
        if (Singleton<MenuManager>.Instance.screenSwipper.IsInProgress || Singleton<MenuManager>.Instance.__isInNavigationStackTransition)
            return;

        if (castleBuilderScript.isPlacingObject)
            BtnAction_CancelPlaceItem();
        if (castleBuilderScript.isMovingObject)
            BtnAction_CancelMoveItem();

        if (!Singleton<GameManager>.Instance.playerData.IsPartyEmpty)
        {
            LevelDetails details = new LevelDetails();
            details.isOwnPlayerCastle = true;

            Singleton<GameManager>.Instance.LoadDungeon(details, null, true, castleBuilderScript.CurrentLayout);
        }
        else
        {
            Singleton<MenuManager>.Instance.DisplayHeroMenu(-1);
        }
    }

    /// <summary>
    /// Toggles the universal navigation bar. Opening it deselects and confirms any move, since only
    /// one bottom bar type is current at a time.
    /// </summary>
    public void BtnAction_ShowUniversalNav ()
    {
        if (currentBottomMenuType == BottomMenuType.UniversalNav)
            SwitchBottomMenuType(BottomMenuType.None);
        else
        {
            SelectItem(null, true);
            SwitchBottomMenuType(BottomMenuType.UniversalNav);
        }
    }

    /// <summary>
    /// Rotation can change the route through the castle, so the path is checked again and the
    /// castle is marked modified, even when nothing is selected.
    /// </summary>
    public void BtnAction_Rotate ()
    {
        if (castleBuilderScript.SelectedItem != null)
            castleBuilderScript.SelectedItem.IncrementRotation();
        castleBuilderScript.CheckPathBetweenStartEnd();

        Singleton<GameManager>.Instance.playerData.ChangeCastleModified();
    }

    public void BtnAction_DismissRoomPlacementWarning ()
    {
        roomPlacementWarning.SetActive(false);
    }

    public void BtnAction_ObjectPlacement ()
    {
        SwitchCastleEditMode(CastleEditModeType.ObjectPlacement);
        AlertText.Show("Object Editing Mode", 1.7f);
    }

    public void BtnAction_RoomPlacement ()
    {
        SwitchCastleEditMode(CastleEditModeType.RoomPlacement);
        AlertText.Show("Room Placement Mode", 1.7f);
    }

    /// <summary>
    /// Outside the dev editor, Done always switches to resource collection. An unvalidated castle
    /// shows the confirm window instead of the mode alert.
    /// </summary>
    public void BtnAction_Done ()
    {
        if (Singleton<GameManager>.Instance.IsDevLevelEditorActive)
        {
            Singleton<MenuManager>.Instance.DisplayLevelEditorDataSendWindow();
        }
        else
        {
            if (!castleBuilderScript.IsCastleValidated())
            {
                Singleton<MenuManager>.Instance.DisplayConfirmCastleBuilderExitWindow(castleBuilderScript.IsCastleValidated(), false);
            }
            else
            {
                AlertText.Show("Resource Collection Mode", 1.7f);
            }

            SwitchCastleEditMode(CastleEditModeType.ResourceCollection);
        }   
    }

    public void BtnAction_Edit ()
    {
        SwitchCastleEditMode(CastleEditModeType.ObjectAndRoomPlacement);
        AlertText.Show("Object Editing Mode", 1.7f);
    }

    public void BtnAction_Skin ()
    {
        Singleton<MenuManager>.Instance.DisplayRoomSkinShopWindow(this);
    }

    public void BtnAction_DevExitDungeon ()
    {
        Singleton<GameManager>.Instance.IsDevLevelEditorActive = false;
        Singleton<MenuManager>.Instance.PopScreen();
    }

    /// <summary>
    /// Starts a multiplayer match. The battle cost is paid up front and the button stays disabled
    /// until the outcome is known. With an active shield a warning appears: continuing searches for
    /// an opponent, and closing without continuing refunds the cost; in both cases closing
    /// re-enables the button.
    /// </summary>
    public void BtnAction_OpenPVPInfoWindow()
    {
        if (Singleton<MenuManager>.Instance.__isInNavigationStackTransition)
            return;

        if (!castleBuilderScript.IsValidCastlePath)
        {
            Singleton<MenuManager>.Instance.DisplayConfirmCastleBuilderExitWindow(castleBuilderScript.IsValidCastlePath, false);
            return;
        }

        if (!Singleton<GameManager>.Instance.SpendSoftCash(Singleton<GameManager>.Instance.GetBattleCost()))
            return;

        battleButton.interactable = false;
        if (Singleton<GameManager>.Instance.playerData.ShieldTimeLeft.Ticks > 0)
        {
            var shieldWarningPopup = Singleton<MenuManager>.Instance.DisplayShieldWarningPopup();
            shieldWarningPopup.Continued += () =>
            {
                Singleton<GameManager>.Instance.GetRandomPlayerForMultiplayer(DisplayNextPlayerForMultiplayer);
            };

            shieldWarningPopup.Closed += () =>
            {
                if (!shieldWarningPopup.WasContinued)
                    Singleton<GameManager>.Instance.AwardSoftCash(Singleton<GameManager>.Instance.GetBattleCost());
                battleButton.interactable = true;
            };
        }
        else
        {
            Singleton<GameManager>.Instance.GetRandomPlayerForMultiplayer(DisplayNextPlayerForMultiplayer);
        }
    }

    public void BtnAction_RankClicked()
    {
        Singleton<MenuManager>.Instance.DisplayPVPBoardsWindow(PVPBoardsWindow.SelectedPanel.LeaderboardOverall);
    }

    /// <summary>
    /// Prepares the screen before it appears. A normal castle uses a blank LevelDetails; the dev
    /// editor uses pLevelData and turns on the dev flag, and the dev scene is chosen only if that
    /// flag is on afterwards. The story layout comes from the XML layouts by level ID, or is built
    /// fresh with only the heart and dock rooms. Subscribes to TutorialEnded, which OnDestroy
    /// undoes.
    /// </summary>
    public void Initialize (LevelDetails pLevelData, bool pDevLevelEditor = false, bool pCanShowGameStartPopups = true)
    {
        base.Initialize();

        if (pCanShowGameStartPopups)
        {
            currentGameStartPopup = (int)GameStartPopups.DailyBonus;
        }
        else
        {
            currentGameStartPopup = (int)GameStartPopups.None;
        }

        battleButton.interactable = true;
        playButton.gameObject.SetActive(false);

        if (!pDevLevelEditor)
        {
            levelDetails = new LevelDetails();
        }
        else
        {
            Singleton<GameManager>.Instance.IsDevLevelEditorActive = true;
            levelDetails = pLevelData;
        }

        if (pDevLevelEditor && Singleton<GameManager>.Instance.IsDevLevelEditorActive)
            sceneName = "DevCastleBuilder";
        else
            sceneName = "CastleBuilder";

        // With a null pLevelData the predicate never matches, so a fresh layout is always built.
        myData = Singleton<XMLLayoutManager>.Instance.allXMLLayouts.Find(el => pLevelData != null && el.castleID == pLevelData.levelID);

        if (myData == null)
        {
            myData = new CastleLayout();

            RoomLayoutData heartRoomData = new RoomLayoutData();
            ActorData heartData = Singleton<DataManager>.Instance.GetRoomData(RoomType.CastleHeartRoom.ToString());
            heartRoomData.roomID = heartData.id;
            heartRoomData.roomName = Singleton<DataManager>.Instance.GetRoomName(heartRoomData.roomID);
            heartRoomData.playerID = Singleton<GameManager>.Instance.playerData.PlayerID;
            heartRoomData.skinData = Singleton<DataManager>.Instance.GetSkinData(GameManager.DEFAULT_CASTLE_SKIN_ID);
            heartRoomData.roomTileID = 45;
            heartRoomData.upgradeLevel = heartData.upgradeLvl;
            heartRoomData.rotIteration = RotationIteration.None;

            RoomLayoutData dockRoomData = new RoomLayoutData();
            ActorData dockData = Singleton<DataManager>.Instance.GetRoomData(RoomType.Dock.ToString());
            dockRoomData.roomID = dockData.id;
            dockRoomData.roomName = Singleton<DataManager>.Instance.GetRoomName(dockRoomData.roomID);
            dockRoomData.playerID = Singleton<GameManager>.Instance.playerData.PlayerID;
            dockRoomData.skinData = Singleton<DataManager>.Instance.GetSkinData(GameManager.DEFAULT_CASTLE_SKIN_ID);
            dockRoomData.roomTileID = 44;
            dockRoomData.upgradeLevel = dockData.upgradeLvl;
            dockRoomData.rotIteration = RotationIteration.None;

            myData.heartRoomLayout.roomData = heartRoomData;
            myData.dockRoomLayout.roomData = dockRoomData;
            // The fresh layout takes its ID and name from levelDetails, which for a normal castle
            // is the blank LevelDetails created above.
            myData.castleID = levelDetails.levelID;
            myData.castleName = levelDetails.levelName;
        }

        HeaderView header = GameManager.FindObjectTypeRecursively<HeaderView>(gameObject);
        if (header != null)
            header.Initialize(HeaderView.PartyButtonType.SingleButton, null);

        BuildCounter buildCounter = GameManager.FindObjectTypeRecursively<BuildCounter>(gameObject);
        if (buildCounter != null)
            buildCounter.Initialize(this);

        Singleton<GameEventManager>.Instance.Subscribe(GameEventType.TutorialEnded, OnTutorialEnded);
    }

    /// <summary>
    /// Runs before the screen shows. It loads the builder scene only when that scene is not already
    /// current, resets the bottom bars to hidden, respawns the dock heroes when the party has
    /// changed and waits for them, starts tutorials and zooms the camera.
    /// </summary>
    public override IEnumerator ScreenWillAppear ()
    {
        Utilities.CameraManager.Instance.gameCamera.gameObject.SetActive(true);
        Utilities.CameraManager.Instance.bgCamera.gameObject.SetActive(true);
        Utilities.CameraManager.Instance.cameraManagerInputBlocked = true;
        Utilities.CameraManager.Instance.SetGameCameraMode(GameCameraMode.CastleBuilder);

        Singleton<MenuManager>.Instance.UnloadHeroPreviewStage();

        if (!Singleton<MenuManager>.Instance.IsCurrentSceneIdentifier(this))
        {
            yield return StartCoroutine(__LoadScene());
            dockHeroesIDs = null;
        }

        devText.enabled = Singleton<GameManager>.Instance.IsDevLevelEditorActive;
        devText.text = "Dev\nBuilder\n" + castleBuilderScript.MyLevelData.levelName;

        exitButton.gameObject.SetActive(Singleton<GameManager>.Instance.IsDevLevelEditorActive);

        if (Singleton<DataManager>.Instance.CurrentAnnouncement.showNotification) {
            announcementButton.gameObject.SetActive(true);
        } else {
            announcementButton.gameObject.SetActive(false);
        }

        // Both branches request ObjectPlacement, which dualEditMode turns into
        // ObjectAndRoomPlacement.
        if (Singleton<GameManager>.Instance.IsDevLevelEditorActive)
        {
            SwitchCastleEditMode(CastleEditModeType.ObjectPlacement);
        }
        else
        {
            SwitchCastleEditMode(CastleEditModeType.ObjectPlacement);
        }

        validateButton.gameObject.SetActive(false);

        battleCostText.text = Singleton<GameManager>.Instance.GetBattleCost().ToString();
        disabledBattleCostText.text = Singleton<GameManager>.Instance.GetBattleCost().ToString();

        // Playing Hide at normalized time 1 jumps each bar straight to the end of its hide
        // animation, so nothing animates on entry; the canvas groups stop blocking raycasts to
        // match.
        purchaseConfirmAnimator.Play("Hide", -1, 1);
        purchaseConfirmCanvasGroup.blocksRaycasts = false;
        objectInteractionAnimator.Play("Hide", -1, 1);
        objectInteractionCanvasGroup.blocksRaycasts = false;
        universalNavAnimator.Play("Hide", -1, 1);
        universalNavCanvasGroup.blocksRaycasts = false;

        SelectItem(null);
        lastFrameBottomMenuType = BottomMenuType.None;
        currentBottomMenuType = BottomMenuType.None;
        bool respawnHeroes = false;


        // A respawn is needed when no heroes have been spawned yet, when the party size has
        // changed, or when any slot holds a different ID. Example: old [4, 7, 0] against new [4,
        // 9, 0] differs at index 1, so every hero respawns.
        if (dockHeroesIDs == null || Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length != dockHeroesIDs.Length) {
            respawnHeroes = true;
        } else {
            for (int i = 0; i < dockHeroesIDs.Length; i++) {
                if (dockHeroesIDs[i] != Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i]) {
                    respawnHeroes = true;
                    break;
                }
            }
        }

        if (respawnHeroes) {
            for (int i = 0; i < dockHeroes.Count; i++) {
                if (dockHeroes[i] != null)
                    Destroy(dockHeroes[i].gameObject);
            }
            dockHeroes.Clear();

            SpawnHeroesOnDock();
        }
        // Waits frame by frame until each dock slot's spawn callback has run.
        while (!AreDockHeroesLoaded()) {
            yield return new WaitForEndOfFrame();
        }

        // Tutorials
        if (Singleton<GameManager>.Instance.playerData.PlayerLevel >= GameManager.CASTLE_EDITOR_UNLOCK_LEVEL)
        {
            // From the unlock level on, the map editor tutorial starts if it is unfinished; once
            // it is finished, the healing tooltip tutorial may start instead.
            if (!Singleton<TutorialManager>.Instance.HasCompletedTutorial(TutorialType.MapEditor))
                Singleton<TutorialManager>.Instance.StartTutorial(TutorialType.MapEditor);
            else if (Singleton<TutorialManager>.Instance.CanStartHealingToolTip())
                Singleton<TutorialManager>.Instance.StartTutorial(TutorialType.HealingMapEditorToolTip);
        }

        CamMovementUtils.ZoomToLevel(4, Utilities.CameraManager.Instance.gameCamera.gameObject, castleBuilderScript.zonesBounds);

        Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CastleObjectUpgrading, null);

        yield return StartCoroutine(base.ScreenWillAppear());
    }

    /// <summary>
    /// Loads the scene and polls its name each frame until the load is done, then registers this
    /// screen as the scene's owner so later appearances skip the load. It then finds the builder in
    /// the new scene and loads the story layout for story levels, or the player's own layout
    /// otherwise.
    /// </summary>
    private IEnumerator __LoadScene ()
    {

        UnityEngine.Application.LoadLevel(sceneName);
        while (UnityEngine.Application.loadedLevelName != sceneName)
        {
            yield return new WaitForEndOfFrame();
        }
        Singleton<MenuManager>.Instance.SetSceneIdentifier(this);
        QualitySettings.masterTextureLimit = Singleton<GameManager>.Instance.MasterTextureLimit;

        castleBuilderScript = FindObjectOfType<DevCastleBuilder>();
        castleBuilderScript.Initialize(levelDetails);
        if (levelDetails.IsStoryLevel)
            yield return castleBuilderScript.LoadCastleLayout(myData);
        else
            yield return castleBuilderScript.LoadCastleLayout(Singleton<GameManager>.Instance.playerData.MyCastleLayout);
        
        roomPlacementWarning.SetActive(false);

        yield break;
    }

    void OnDestroy ()
    {
        if (Singleton<GameEventManager>.Instance != null ) {
            Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.TutorialEnded, OnTutorialEnded);
        }
    }

    /// <summary>
    /// Kills running camera tweens, puts the camera 40 units back from the heart along its view
    /// direction and tweens it to 30 units over 1.1 seconds, which gives a zoom-in on entry.
    /// </summary>
    public override IEnumerator ScreenDidAppear ()
    {

        CameraManager.Instance.gameCamera.transform.DOKill();

        // Zoom to castle heart
        Vector3 finalCamPos = castleBuilderScript.HeartRoom.transform.position - CameraManager.Instance.gameCamera.transform.forward * ENTRANCE_ZOOM_LEVEL_END;
        CameraManager.Instance.gameCamera.transform.position = castleBuilderScript.HeartRoom.transform.position - CameraManager.Instance.gameCamera.transform.forward * ENTRANCE_ZOOM_LEVEL_START;
        CameraManager.Instance.gameCamera.transform.DOMove(finalCamPos, 1.1f);

        yield return StartCoroutine(base.ScreenDidAppear());

        Utilities.CameraManager.Instance.cameraManagerInputBlocked = true;

        UpdatePartyMugshots();

        Singleton<AdManager>.Instance.HideBanner();

        if (Singleton<GameManager>.Instance.IsDevLevelEditorActive)
        {
            SwitchCastleEditMode(CastleEditModeType.ObjectPlacement);
        }
    }

    /// <summary>
    /// Game start popups are offered only once the map editor tutorial is finished and no tutorial
    /// is running.
    /// </summary>
    public override IEnumerator ScreenDidGainFocus () {
        yield return StartCoroutine(base.ScreenDidGainFocus());

        if (Singleton<TutorialManager>.Instance.HasCompletedTutorial(TutorialType.MapEditor) && !Singleton<TutorialManager>.Instance.IsTutorialActive()) {
            DisplayNextGameStartPopUp();
        }
    }

    public void OnTutorialEnded (GameEventData gameEventData) {
        HeaderView header = GameManager.FindObjectTypeRecursively<HeaderView>(gameObject);
        if (header != null)
            header.Initialize(HeaderView.PartyButtonType.SingleButton, null);
    }

    /// <summary>
    /// Walks the popups in order and shows the first one that applies. The index moves on before
    /// each check, so after a popup is shown the next call continues with the following entry; an
    /// active tutorial ends the sequence for this visit. Example: with no daily bonus due and a new
    /// PVP rotation, the first call skips DailyBonus, shows the rotation popup and leaves the index
    /// at BattleLog.
    /// </summary>
    private void DisplayNextGameStartPopUp () {
        if (Singleton<TutorialManager>.Instance.IsTutorialActive()) {
            currentGameStartPopup = (int)GameStartPopups.None;
            return;
        }

        while (currentGameStartPopup < (int)GameStartPopups.None) {
            switch (currentGameStartPopup) {
            case (int)GameStartPopups.DailyBonus:
                currentGameStartPopup++;
                if (Singleton<GameManager>.Instance.UnawardedDailyLoginBonus()) {
                    StartCoroutine(__ShowDailyBonusWindow());
                    return;
                }
                break;
            case (int)GameStartPopups.PVPRotation:
                currentGameStartPopup++;
                if (Singleton<GameManager>.Instance.playerData.IsNewPVPRotation)
                {                    
                    // Rank points are reset at the moment the rotation popup is queued, not when
                    // it closes.
                    Singleton<GameManager>.Instance.playerData.ResetRankPointsToCurrentBadge();

                    StartCoroutine(__ShowNewPVPRotationPopup());
                    return;
                }
                break;
            case (int)GameStartPopups.BattleLog:
                currentGameStartPopup++;
                if (Singleton<DataManager>.Instance.HasNewReventBattleLogs()) {
                    StartCoroutine(__ShowBattleLogWindow());
                    return;
                }
                break;
            default:
                currentGameStartPopup++;
                break;
            }
        }
    }

    /// <summary>
    /// Waits one frame and then until any swipe transition has finished before showing the popup;
    /// the battle log and daily bonus coroutines below wait the same way.
    /// </summary>
    public IEnumerator __ShowNewPVPRotationPopup()
    {
        yield return 0;

        while (Singleton<MenuManager>.Instance.screenSwipper.IsInProgress)
        {
            yield return new WaitForEndOfFrame();
        }

        Singleton<MenuManager>.Instance.DisplayNewPVPRotationPopup();
    }

    public IEnumerator __ShowBattleLogWindow()
    {
        yield return 0;

        while (Singleton<MenuManager>.Instance.screenSwipper.IsInProgress)
        {
            yield return new WaitForEndOfFrame();
        }

        Singleton<MenuManager>.Instance.DisplayPVPBoardsWindow(PVPBoardsWindow.SelectedPanel.BattleLog);
    }

    public IEnumerator __ShowDailyBonusWindow ()
    {
        yield return 0;

        while (Singleton<MenuManager>.Instance.screenSwipper.IsInProgress)
        {
            yield return new WaitForEndOfFrame();
        }

        Singleton<GameManager>.Instance.DailyLoginBonusCheck();
    }

    /// <summary>
    /// Kills camera tweens and backs the camera 15 units along its view direction over 1.5 seconds
    /// while the screen leaves.
    /// </summary>
    public override IEnumerator ScreenWillDisappear ()
    {
        CameraManager.Instance.gameCamera.transform.DOKill();

        // Zoom out a little
        Vector3 curCamPos = CameraManager.Instance.gameCamera.transform.position;
        CameraManager.Instance.gameCamera.transform.DOMove(curCamPos - CameraManager.Instance.gameCamera.transform.forward * 15.0f, 1.5f);

        yield return StartCoroutine(base.ScreenWillDisappear());
    }

    public override IEnumerator ScreenDidDisappear ()
    {
        yield return StartCoroutine(base.ScreenDidDisappear());
    }

    public override void Show (bool pImmediate, int pLayer)
    {
        base.Show(pImmediate, pLayer);
    }

    /// <summary>
    /// The bar itself is shown through SwitchBottomMenuType; this method sets only the rotate
    /// button.
    /// </summary>
    public void ShowPurchaseConfirmButtons (bool pShouldShow, bool pShowRotate)
    {
        rotateButton.gameObject.SetActive(pShowRotate);
    }

    /// <summary>
    /// Sets each button's visibility from its flag. The sell label reads curSelectedItem, so it
    /// must already be set whenever pShowSell is true.
    /// </summary>
    public void ShowObjectInteractionButtons (bool pShouldShow, bool pShowInfo, bool pShowRotate, bool pShowUpgrade, bool pShowCollect, bool pShowSell, bool pShowInstantUpgrade, bool pShowSkin, bool pShowRepair, bool pShowRepairAll)
    {
        objectInteractionAnimator.gameObject.SetActive(pShouldShow);
        infoButton.gameObject.SetActive(pShowInfo);
        rotateButton.gameObject.SetActive(pShowRotate);
        upgradeButton.gameObject.SetActive(pShowUpgrade);
        collectButton.gameObject.SetActive(pShowCollect);
        sellButton.gameObject.SetActive(pShowSell);
        skinButton.gameObject.SetActive(pShowSkin);

        if (pShowSell) {
            sellValueText.text = string.Empty + curSelectedItem.ObjectData.sellValue;
        }

        upgradeNowButton.gameObject.SetActive(pShowInstantUpgrade);
        repairButton.gameObject.SetActive(pShowRepair);
        repairAllButton.gameObject.SetActive(pShowRepairAll);
    }

    /// <summary>
    /// The dev editor never shows the universal nav; such a request hides the bar instead.
    /// </summary>
    public void SwitchBottomMenuType (BottomMenuType bottomMenuType)
    {
        if (bottomMenuType == BottomMenuType.UniversalNav && Singleton<GameManager>.Instance.IsDevLevelEditorActive)
        {
            bottomMenuType = BottomMenuType.None;
        }

        currentBottomMenuType = bottomMenuType;
    }

    /// <summary>
    /// Counts placed objects with this ID and type across every room's object list; StartPlaceItem
    /// compares the count with the per-level building limit.
    /// </summary>
    public int NumberOfObjectsInCastle(int objectId, ActorType actorType)
    {
        int objectCount = 0;
        for (int i = 0; i < castleBuilderScript.AllRooms.Count; i++)
        {
            List<PlaceableObject> roomObjects = castleBuilderScript.AllRooms[i].allRoomObjects;
            for (int j = 0; j < roomObjects.Count; j++)
            {
                if (roomObjects[j].ObjectData.id == objectId && roomObjects[j].ObjectData.actorType == actorType)
                {
                    objectCount++;
                }
            }
        }

        return objectCount;
    }

    public int NumberOfObjectsUpgrading() {
        List<PlaceableObject> objectsUpgrading = GetUpgradingObjects();
        return objectsUpgrading.Count;
    }

    /// <summary>
    /// Gathers upgrading objects from every room, leaving out those in the spawn-complete state.
    /// Returns an empty list before the builder exists.
    /// </summary>
    private List<PlaceableObject> GetUpgradingObjects() {
        List<PlaceableObject> upgradingObjects = new List<PlaceableObject>();
        if (castleBuilderScript == null)   // Castle builder not loaded yet (NOT CASTLEBUILDER SCENE YET)
            return upgradingObjects;

        for (int i = 0; i < castleBuilderScript.AllRooms.Count; i++)
        {
            List<PlaceableObject> roomObjects = castleBuilderScript.AllRooms[i].allRoomObjects;
            upgradingObjects.AddRange(roomObjects.FindAll(x => x.IsUpgrading && !x.IsInSpawnCompleteState));
        }

        return upgradingObjects;
    }

    /// <summary>
    /// Sum of RepairCost over all repairing objects; zero when none are repairing.
    /// </summary>
    private int GetCurrentRepairAllCost ()
    {
        int repairCost = 0;
        for (int i = 0; i < castleBuilderScript.AllRooms.Count; i++)
        {
            List<PlaceableObject> roomObjects = castleBuilderScript.AllRooms[i].allRoomObjects;
            for (int j = 0; j < roomObjects.Count; j++)
            {
                if (roomObjects[j].IsRepairing)
                {
                    repairCost += roomObjects[j].RepairCost;
                }
            }
        }

        return repairCost;
    }

    /// <summary>
    /// Stops at the first repairing object; SelectItem uses the result to offer repair-all on the
    /// castle heart.
    /// </summary>
    private bool DoAnyItemsNeedRepair ()
    {
        for (int i = 0; i < castleBuilderScript.AllRooms.Count; i++)
        {
            List<PlaceableObject> roomObjects = castleBuilderScript.AllRooms[i].allRoomObjects;
            for (int j = 0; j < roomObjects.Count; j++)
            {
                if (roomObjects[j].IsRepairing)
                {
                    return true;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// Finishes starting a placement once a new object exists. The object is marked unpurchased,
    /// handed to the builder and snapped to the grid near the screen centre, then the camera slides
    /// until the object is centred. Its colliders are switched off apart from the trigger box and
    /// the drag handle, it is set up as an actor where it has one, and it is then selected, which
    /// shows the purchase confirm bar.
    /// </summary>
    public void NewPlaceableObject (PlaceableObject pPlaceObject)
    {
        // A spawn that produced nothing is ignored.
        if (pPlaceObject == null)
            return;

        SelectItem(null);
        pPlaceObject.IsPurchased = false;

        castleBuilderScript.StartPlaceObject(pPlaceObject);

        Ray newRay;
        RaycastHit rayHit = new RaycastHit();
        // The screen-centre ray is tested against the meta map and walkable layers within 100
        // units. During the map editor tutorial the fixed tutorial position is used even when the
        // ray misses.
        int objColYMask = 1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP) | 1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_WALKABLE);

        newRay = CameraManager.Instance.gameCamera.ScreenPointToRay(new Vector3(Screen.width/2, Screen.height/2, 0));

        if (Physics.Raycast(newRay, out rayHit, 100.0f, objColYMask) || Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor))
        {
            GridTile closestTile = null;
            Vector3 gridPosForObj = Vector3.zero;
            Vector3 hitPos = Vector3.zero;

            if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor)) {
                hitPos = TutorialManager.CASTLE_OBJECT_SPAWN_POSITION;;
            }
            else if (useStampSpawnPosition && pPlaceObject.PlaceableObjData.upgradeLvl == 0) {
                // The stamp position is used once, and only for fresh objects at level 0.
                hitPos = stampSpawnPosition;
                useStampSpawnPosition = false;
            }
            else {
                hitPos = rayHit.point;
            }

            if (pPlaceObject.ObjectData.actorType == ActorType.Room)
            {
                closestTile = castleBuilderScript.GetClosestRoomGridTile(hitPos);
            }
            else
            {
                closestTile = castleBuilderScript.GetClosestObjectGridTile(pPlaceObject, hitPos);
            }

            if (closestTile != null)
            {
                gridPosForObj = closestTile.WorldPosition;
            }
            else
            {
                // Without a grid tile, the object keeps the hit point's x and z, takes the height
                // of the heart room's first tile and is raised 2 units.
                gridPosForObj = hitPos;
                gridPosForObj.y = castleBuilderScript.HeartRoom.gridTiles[0].WorldPosition.y;
                gridPosForObj += Vector3.up * 2.0f;
            }

            // Rooms hover ROOM_DRAG_HEIGHT_OFFSET above their grid position while being placed,
            // the same lift DoObjectDragging applies.
            if (pPlaceObject.ObjectData.actorType == ActorType.Room)
                gridPosForObj += Vector3.up * DevCastleBuilder.ROOM_DRAG_HEIGHT_OFFSET;

            pPlaceObject.SnapToPosition(gridPosForObj);

            // Move the camera back
            float vertDist = pPlaceObject.transform.position.y;
            // Finds where the camera's view line crosses the horizontal plane at the object's
            // height, then moves the camera by the same offset from the object so it ends up
            // centred on it. Example: a camera at y 20 with forward.y -0.5 and an object at y 2
            // gives t = (-20 + 2) / -0.5 = 36, so the focus point is 36 units along the view line.
            float t = (-CameraManager.Instance.gameCamera.transform.position.y + vertDist) / CameraManager.Instance.gameCamera.transform.forward.y;
            Vector3 focusPos = CameraManager.Instance.gameCamera.transform.position + CameraManager.Instance.gameCamera.transform.forward * t;

            Vector3 dist = focusPos - CameraManager.Instance.gameCamera.transform.position;

            focusPos = pPlaceObject.transform.position - dist;
            CameraManager.Instance.gameCamera.transform.DOMove(focusPos, 0.6f);
        }

        // Builder arrows frame the object: one unit from the centre for objects and five for
        // rooms, whose width also gains 2.
        float distFromCenterForArrows = 1.0f;
        float xSizeForArrows = pPlaceObject.boxCollider.size.x;
        if (pPlaceObject.ObjectData.actorType == ActorType.Room)
        {
            distFromCenterForArrows = 5.0f;
            xSizeForArrows += 2.0f;
        }

        castleBuilderScript.builderArrows.gameObject.SetActive(true);
        castleBuilderScript.builderArrows.UpdateArrows(pPlaceObject.transform.position, xSizeForArrows, distFromCenterForArrows);

        // All child colliders are switched off. Only the box collider, now a trigger, and the
        // handle collider stay on; the handle is what the drag and tap raycasts hit.
        Collider[] colliders = pPlaceObject.gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider curCollider in colliders)
            curCollider.enabled = false;

        if (pPlaceObject.boxCollider)
        {
            pPlaceObject.boxCollider.enabled = true;
            pPlaceObject.boxCollider.isTrigger = true;
        }

        pPlaceObject.placeableHandleObj.GetComponent<Collider>().enabled = true;

        Actor pActor = pPlaceObject.GetComponent<Actor>();

        if (pActor != null)
        {
            pActor.Initialize(null, pPlaceObject.ObjectData);

            Cannon pAsCannon = pActor as Cannon;

            if(pAsCannon)
                pAsCannon.StartIdle();

            // Passive structures count as validated from the start; anything else starts
            // unvalidated.
            pPlaceObject.PlaceableObjData.isValidated = (pActor.unitType == UnitType.PassiveStructure);
        }

        // curSelectedItem is null after the SelectItem(null) above, so this selects the new object
        // instead of toggling it off.
        SelectItem(pPlaceObject, false, true);
    }

    /// <summary>
    /// Checks that the selected item may be dropped where it stands. The object must report
    /// CanBePlaced, and a non-room object must not push its room over MAXIMUM_OBJECTS_PER_ROOM. The
    /// room is found from the grid tile under the object's anchor; with no tile there, the room
    /// check is skipped.
    /// </summary>
    public bool CanPlaceSelectedItem (bool showAlertText = false)
    {
        if (!curSelectedItem.CanBePlaced)
        {
            if (showAlertText)
            {
                AlertText.Show("This object can't be placed here", 2.0f);
            }

            return false;
        }

        if (curSelectedItem.ObjectData.actorType != ActorType.Room)
        {
            GridTile gridTile = castleBuilderScript.GetClosestObjectGridTile(curSelectedItem, ((PlaceableObject)curSelectedItem).tileAnchor.transform.position);
            PlaceableRoom selectedObjectRoom = null;
            for (int i = 0; i < castleBuilderScript.AllRooms.Count; i++)
            {
                if (i < castleBuilderScript.AllRooms.Count
                    && i > -1
                    && gridTile != null
                    && castleBuilderScript.AllRooms[i].roomData.playerRoomID == gridTile.playerRoomID)
                {
                    selectedObjectRoom = castleBuilderScript.AllRooms[i];
                }
            }

            // The + 1 counts the object being placed. Example: with a maximum of 10 and 10 objects
            // already in the room, 11 > 10 refuses.
            if (selectedObjectRoom != null && (selectedObjectRoom.allRoomObjects.Count + 1) > DevCastleBuilder.MAXIMUM_OBJECTS_PER_ROOM)
            {
                if (showAlertText)
                {
                    AlertText.Show("You can't place any more objects in this room", 2.0f);
                }

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Completes a placement. The checks run in order: the selection must be placeable, allowed
    /// where it stands, not vetoed by subscribers, a builder must be free, and the cost must be
    /// paid. Each failure returns false and leaves the placement open. On success it tracks
    /// analytics, starts construction or finishes at level 1, commits through the builder, plays
    /// effects, records achievements and deselects.
    /// </summary>
    public bool ConfirmPlaceItem ()
    {
        PlaceableObject pPlaceObject = curSelectedItem as PlaceableObject;
        if (pPlaceObject == null)
        {
            Debug.LogError("Trying to place non-placeable object");
            return false;
        }

        if (!CanPlaceSelectedItem(true))
        {
            return false;
        }

        bool allowConfirm = true;
        if (onItemPlacementConfirm != null)
        {
            onItemPlacementConfirm(curSelectedItem, ref allowConfirm);
        }

        if (!allowConfirm)
            return false;

        // When every builder is busy, the build-all popup appears and placement stops here, before
        // anything is charged.
        if (!CanUpgradeOrBuildNewObject())
            return false;

        // The cost is skipped only for a free buy during the map editor tutorial, and in the dev
        // editor.
        if (!isFreeBuy || !Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor))
        {
            if (!Singleton<GameManager>.Instance.IsDevLevelEditorActive && !Singleton<GameManager>.Instance.SpendResources(
                curSelectedItem.ObjectData.costSC, curSelectedItem.ObjectData.costHC, curSelectedItem.ObjectData.costWood,
                curSelectedItem.ObjectData.costIron, curSelectedItem.ObjectData.costElixir, curSelectedItem.ObjectData.displayName))
            {
                return false;
            }
        }
        isFreeBuy = false;

        string analyticsEvent = LocalyticsManager.EVENT_CASTLE_OBJECT_PLACED;
        Dictionary<string, string> attributes = new Dictionary<string, string>() {
            {"object_name", pPlaceObject.ObjectData.displayName}
        };
        LocalyticsManager.TrackEvent(analyticsEvent, attributes, true);

        pPlaceObject.IsPurchased = true;

        // Objects with a delivery time, except decor, keep their current level and start a
        // construction timer that ends in OnUpgradeComplete. All others finish at once at level 1
        // with no pending upgrade time.
        if (pPlaceObject.ObjectData.deliverTime != 0 && pPlaceObject.ObjectData.actorType != ActorType.Decor)
        {
            DateTime time = Singleton<GameManager>.Instance.netSyncClock.NowTime;
            pPlaceObject.PlaceableObjData.lastUpgradeTime = GameManager.DateTimeToString(time);
            pPlaceObject.InitializeUpgradeTimer(time, false, true);
            pPlaceObject.SetUpgradeCompleteCallback(OnUpgradeComplete);
        }
        else
        {
            pPlaceObject.PlaceableObjData.upgradeLvl = 1;
            // "N/A" marks that no upgrade is pending; CheckUpgradesForItem tests for it.
            pPlaceObject.PlaceableObjData.lastUpgradeTime = "N/A";

            if (pPlaceObject.ObjectData.actorType != ActorType.Room)
                pPlaceObject.ShowUpgradeLevel();
        }

        castleBuilderScript.ConfirmPlaceObject();
        Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CastleObjectUpgrading, null);
        castleBuilderScript.HideRoomTileGrid();

        Singleton<ParticleManager>.Instance.LoadParticleFromResources(
            "Particles_AssetBuy", curSelectedItem.transform.position,
            LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));

        Singleton<AudioManager>.Instance.PlaySFXClip(
            Singleton<GameManager>.Instance.sfxContainer.GetClip("Add_Asset_1"),
            AudioPriority.Player);

        curSelectedItem.IsSelected = false;
        curSelectedItem.HighlightCurrentTouchingTiles(DevCastleBuilder.TILE_COLOR_UNOCCUPIED);

        int achievementID = 0;
        AchievementActionType achievementType = AchievementActionType.None;

        switch (curSelectedItem.ObjectData.actorType) {
            case ActorType.Defense:
                achievementType = AchievementActionType.BuyDefence;
                break;
            case ActorType.Monster:
                achievementType = AchievementActionType.BuyMonster;
                break;
            case ActorType.RevGen:
                achievementType = AchievementActionType.BuyRevGen;
                break;
            case ActorType.Room:
                achievementType = AchievementActionType.BuyRoom;
                break;
            default:
                break;
        }

        // Room purchases are tracked with ID -1 and other purchases with the object's ID; types
        // not listed above are tracked as AchievementActionType.None.
        if (achievementType == AchievementActionType.BuyRoom) {
            achievementID = -1;
        } else {
            achievementID = curSelectedItem.ObjectData.id;
        }

        Singleton<AchievementManager>.Instance.TrackAction(achievementType, achievementID, 1);

        // Placing a heart or a generator recalculates the player's resource caps.
        if (curSelectedItem.ObjectData.actorType == ActorType.CastleHeart || curSelectedItem.ObjectData.actorType == ActorType.RevGen)
        {
            UpdateResourceCaps();
        }

        castleBuilderScript.HideObjectTileGrid();

        CastleObject pNewlyPlacedObject = curSelectedItem;

        SelectItem(null);               // Deselect this, because we are trying to place something else

        // During a tutorial, a newly placed non-room object is selected again straight away.
        if (Singleton<TutorialManager>.Instance.IsTutorialActive() && pNewlyPlacedObject.ObjectData.actorType != ActorType.Room) {
            SelectItem(pNewlyPlacedObject);
        }

        return true;
    }

    /// <summary>
    /// Commits the move if subscribers allow it and the item can be placed there, then deselects.
    /// Otherwise it returns false and the move stays open.
    /// </summary>
    public bool ConfirmMoveItem ()
    {
        if (CanMoveItem())
        {
            castleBuilderScript.ConfirmMoveObject();
            SelectItem(null);

            return true;
        }

        return false;
    }

    public bool CanMoveItem ()
    {
        bool allowConfirm = true;
        if (onItemMoveConfirm != null)
        {
            onItemMoveConfirm(curSelectedItem, ref allowConfirm);
        }

        if (!allowConfirm)
            return false;

        if (!curSelectedItem.CanBePlaced)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True unless a subscriber vetoes cancelling the move.
    /// </summary>
    public bool CanCancelMove ()
    {
        bool allowCancel = true;
        if (onItemMoveCancel != null)
        {
            onItemMoveCancel(curSelectedItem, ref allowCancel);
        }
        return allowCancel;
    }

    /// <summary>
    /// Callback for the opponent search. With no opponent, the battle cost is refunded. Otherwise
    /// the shield end time is set to DateTime.MinValue, which drops any remaining shield, and the
    /// battle start screen opens; its last flag is true when more than one opponent was matched.
    /// </summary>
    private void DisplayNextPlayerForMultiplayer(PlayerData pPlayerData)
    {

        if (pPlayerData == null)
        {
            AlertText.Show("There are no warriors around to battle you, Brave one.", 2.0f);
            Singleton<GameManager>.Instance.AwardSoftCash(Singleton<GameManager>.Instance.GetBattleCost());
            battleButton.interactable = true;
            return;
        }

        Singleton<GameManager>.Instance.playerData._shieldEndTime = DateTime.MinValue;
        Singleton<MenuManager>.Instance.DisplayBattleStartInterface(pPlayerData, null, (Singleton<DataManager>.Instance.numMatchedOpponents > 1));
        battleButton.interactable = true;
    }

    public void PlayAgainstOpponent(PlayerData playerData, BattleLogEntry pRevengeBattleLog)
    {
        StartCoroutine(__PlayAgainstOpponent(playerData, pRevengeBattleLog));
    }

    /// <summary>
    /// Pops the top screen and waits for it, then opens the battle start screen with the revenge
    /// entry; the button is re-enabled afterwards. __DisplayBattleReview below follows the same
    /// order.
    /// </summary>
    private IEnumerator __PlayAgainstOpponent(PlayerData playerData, BattleLogEntry pRevengeBattleLog)
    {
        yield return Singleton<MenuManager>.Instance.PopScreen(false);
        Singleton<MenuManager>.Instance.DisplayBattleStartInterface(playerData, pRevengeBattleLog, true);
        battleButton.interactable = true;
    }

    public void DisplayBattleReview(PlayerData pAttacker, BattleLogEntry pRevengeBattleLog)
    {
        StartCoroutine(__DisplayBattleReview(pAttacker, pRevengeBattleLog));
    }

    private IEnumerator __DisplayBattleReview(PlayerData pAttacker, BattleLogEntry pRevengeBattleLog)
    {
        yield return Singleton<MenuManager>.Instance.PopScreen(false);
        Singleton<MenuManager>.Instance.DisplayBattleReview(pAttacker, pRevengeBattleLog);
        battleButton.interactable = true;
    }

    /// <summary>
    /// Central selection routine; passing null deselects. Selecting the current item again
    /// deselects it and confirms any move when allowDeselect is set, and otherwise returns true and
    /// changes nothing. Leaving an item confirms or cancels its move through the move events and
    /// cancels an open placement with a smoke effect. Returns false only when the old item cannot
    /// be released. A new item gets the purchase bar if unpurchased, or otherwise the interaction
    /// bar and becomes the builder's moving object.
    /// </summary>
    public bool SelectItem (CastleObject pObject, bool confirmMoveActions = false, bool allowDeselect = true)
    {
        if (curSelectedItem == pObject)
        {
            if (allowDeselect)
            {
                pObject = null;
                confirmMoveActions = true;
            }
            else
            {
                return true;
            }
        }

        if (curSelectedItem != null)
        {
            if (castleBuilderScript.isMovingObject)
            {
                // With confirmMoveActions the move is confirmed when possible and cancelled when
                // not; if both are vetoed, the old item stays selected and false is returned.
                // Without it the move can only be cancelled.
                if (confirmMoveActions)
                {
                    if (CanMoveItem())
                        castleBuilderScript.ConfirmMoveObject();
                    else if (CanCancelMove())
                        castleBuilderScript.CancelMoveObject();
                    else
                        return false;
                }
                else
                {
                    if (CanCancelMove())
                        castleBuilderScript.CancelMoveObject();
                    else
                        return false;
                }
            }

            if (castleBuilderScript.isPlacingObject)
            {
                Singleton<ParticleManager>.Instance.LoadParticleFromResources(
                    "Particles_SmokePoofWhite", curSelectedItem.transform.position,
                    LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));
                castleBuilderScript.CancelPlaceObject();
            }

            curSelectedItem.HighlightCurrentTouchingTiles(DevCastleBuilder.TILE_COLOR_UNOCCUPIED);

            curSelectedItem.IsSelected = false;
            isDraggingObject = false;
            castleBuilderScript.HideObjectTileGrid();
            castleBuilderScript.HideRoomTileGrid();
            roomPlacementWarning.SetActive(false);
        }

        // An object in the spawn-complete state is finished by this call instead of being
        // selected.
        if (pObject != null && pObject.IsInSpawnCompleteState)
        {
            pObject.CompleteSpawn();
            pObject = null;
        }

        curSelectedItem = pObject;

        // Deselecting leaves the universal nav open if it is showing and hides any other bar.
        if (curSelectedItem == null) {
            if (currentBottomMenuType != BottomMenuType.UniversalNav)
                SwitchBottomMenuType(BottomMenuType.None);
            return true;
        }

        // Selecting an object closes the chat window when it is the top screen.
        if (Singleton<MenuManager>.Instance.TopMostScreen is ChatClientInterface)
            Singleton<MenuManager>.Instance.PopScreen();

        curSelectedItem.IsSelected = true;

        PlaceableObject purchasePlaceObject = pObject as PlaceableObject;

        // An unpurchased placeable is still being placed, so it gets the purchase confirm bar,
        // always with rotate.
        if (purchasePlaceObject != null && !purchasePlaceObject.IsPurchased)
        {
            bool isRotatable = true;
            ShowPurchaseConfirmButtons(true, isRotatable);
            SwitchBottomMenuType(BottomMenuType.PurchaseConfirm);

        }
        else
        {
            bool pShowCollect = pObject.ObjectData.actorType == ActorType.RevGen;
            bool pShowInfo = true;
            bool pShowUpgrade = false;
            bool pShowInstantUpgrade = false;
            bool pShowRepair = false;
            bool pShowRepairAll = false;
            bool pShowRotate = true;
            bool pShowSell = false;
            bool pShowSkin = false;

            switch (pObject.ObjectData.actorType) {
                // For each type the next level's data is looked up; a null result means the top
                // level and hides the upgrade button. The castle heart cannot be rotated, and it
                // offers repair-all when anything in the castle is repairing.
                case ActorType.CastleHeart:
                    nextUpgradeActorData = Singleton<DataManager>.Instance.GetCastleHeartData(pObject.PlaceableObjData.upgradeLvl + 1);

                    if (nextUpgradeActorData != null) {
                        pShowUpgrade = true;
                    } else {
                        pShowUpgrade = false;
                    }

                    pShowRotate = false;
                    pShowRepairAll = DoAnyItemsNeedRepair();
                    break;
                case ActorType.Defense:
                    nextUpgradeActorData = Singleton<DataManager>.Instance.GetDefenseData(
                        pObject.PlaceableObjData.objectID, pObject.PlaceableObjData.upgradeLvl + 1);

                    if (nextUpgradeActorData != null) {
                        pShowUpgrade = true;
                    } else {
                        pShowUpgrade = false;
                    }
                    break;
                case ActorType.RevGen:
                    nextUpgradeActorData = Singleton<DataManager>.Instance.GetRevGenData(
                        pObject.PlaceableObjData.objectID, pObject.PlaceableObjData.upgradeLvl + 1);

                    if (nextUpgradeActorData != null) {
                        pShowUpgrade = true;
                    } else {
                        pShowUpgrade = false;
                    }
                    break;
                case ActorType.Trap:
                    break;
                case ActorType.Monster:
                    // Monster data is looked up only while the monster is at level 0.
                    if (pObject.PlaceableObjData.upgradeLvl == 0) {
                        nextUpgradeActorData = Singleton<DataManager>.Instance.GetMonsterCharacterData(
                        pObject.PlaceableObjData.objectID);
                    }
                    break;
                case ActorType.Room:
                    pShowSkin = true;
                    break;
                default:
                    break;
            }

            // Level 0 means not yet built, so the instant button reads Build, or Spawn for
            // monsters; built objects read Upgrade.
            if (pObject.PlaceableObjData.upgradeLvl == 0) {
                if (pObject.ObjectData.actorType == ActorType.Monster) {
                    instantUpgradeText.text = "Spawn\nNow";
                } else {
                    instantUpgradeText.text = "Build\nNow";
                }
            }
            else {
                instantUpgradeText.text = "Upgrade\nNow";
            }

            // The instant price is hidden during the map editor tutorial.
            if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor)) {
                instantUpgradeValueText.enabled = false;
            } else {
                instantUpgradeValueText.enabled = true;
            }

            // While an upgrade runs, the normal upgrade button gives way to the instant one.
            if (pObject.IsUpgrading) {
                pShowUpgrade = false;
                pShowInstantUpgrade = true;
            }

            // Placeable non-room objects can be sold. Rooms can be sold unless they are the heart
            // room or the dock, which are recognised by room name.
            if (pObject.IsPlaceable && pObject.ObjectData.actorType != ActorType.Room)
            {
                pShowSell = true;
            }
            else if (pObject.ObjectData.actorType == ActorType.Room)
            {
                PlaceableRoom pRoom = (PlaceableRoom) pObject;
                if (pRoom.roomData.roomName != RoomType.CastleHeartRoom.ToString() && pRoom.roomData.roomName != RoomType.Dock.ToString())
                {
                    pShowSell = true;
                }
            }

            if (Singleton<GameManager>.Instance.IsDevLevelEditorActive && pObject.ObjectData.actorType == ActorType.Room)
            {
                pShowSkin = true;
            }

            // Repairing overrides everything else: only repair, repair-all and info remain.
            if (pObject.IsRepairing)
            {
                pShowRepair = true;
                pShowRepairAll = true;
                pShowUpgrade = false;
                pShowInstantUpgrade = false;
                pShowRotate = false;
                pShowSell = false;
                pShowCollect = false;
                pShowSkin = false;
            }

            // Tapping a generator that has resources stored collects them instead of opening the
            // bar. The method returns before the builder move starts or the bar changes. When
            // CollectResources returns false, nothing was collected and selection continues as
            // usual.
            if (!Singleton<GameManager>.Instance.IsDevLevelEditorActive && pShowCollect)
            {
                if (CollectResources((RevGenObject) pObject, false, false) == true)
                {
                    return true;
                }
            }

            // The selected object becomes the builder's moving object at once, so a later deselect
            // confirms or cancels this move.
            castleBuilderScript.StartMoveObject(pObject);
            itemNameText.text = pObject.ObjectData.displayName;
            curSelectedItem = pObject;
            ShowObjectInteractionButtons(true, pShowInfo, pShowRotate, pShowUpgrade, pShowCollect, pShowSell, pShowInstantUpgrade, pShowSkin, pShowRepair, pShowRepairAll);
            SwitchBottomMenuType(BottomMenuType.ObjectInteraction);

            // Green marks the tiles the selection stands on; deselection restores
            // TILE_COLOR_UNOCCUPIED.
            curSelectedItem.HighlightCurrentTouchingTiles(Color.green);
            curSelectedItem.IsSelected = true;
        }

        return true;
    }

    /// <summary>
    /// Restarts whichever timer the object still needs after a repair. If it is still repairing,
    /// the repair timer restarts; otherwise, when an upgrade is pending, the upgrade timer resumes
    /// from its stored start time. The callback is OnUpgradeComplete of the interface found in the
    /// scene.
    /// </summary>
    public void CheckUpgradesForItem (CastleObject pCastleObject)
    {
        if (pCastleObject.IsRepairing)
        {
            pCastleObject.InitializeRepairTimer();
        } else if (pCastleObject.PlaceableObjData.lastUpgradeTime != "N/A")
        {
            DateTime lastUpgradeTime = GameManager.StringToDateTime(pCastleObject.PlaceableObjData.lastUpgradeTime);
            pCastleObject.SetUpgradeCompleteCallback(FindObjectOfType<MapEditorInterface>().OnUpgradeComplete);
            pCastleObject.InitializeUpgradeTimer(lastUpgradeTime, false, true);
        }
    }

    public void SelectRoom (PlaceableRoom pRoom)
    {

    }

    /// <summary>
    /// Per-frame input; nothing runs before the builder scene exists. It refreshes the instant and
    /// repair prices, runs inertia, pinch and screen-edge panning, then handles the mouse or first
    /// touch in three phases. A press records the time, position and any pressed room. A hold
    /// starts an object drag or a camera pan once the pointer moves far enough, or selects a held
    /// room after ROOM_DRAG_HOLD_TIME. A release handles taps and resets all drag state.
    /// </summary>
    public void Update ()
    {
        if (castleBuilderScript == null)   // Castle builder not loaded yet (NOT CASTLEBUILDER SCENE YET)
            return;

        UpdateDeliverCost();
        UpdateRepairCost();

        if (CamMovementUtils.IsInertiaPanning)
        {
            CamMovementUtils.DoInertiaPanning(CameraManager.Instance.gameCamera, castleBuilderScript.zonesBounds);
        }
        CamMovementUtils.PinchZoomProc(CameraManager.Instance.gameCamera.gameObject, castleBuilderScript.zonesBounds);

        // Edge panning follows a dragged object, except in the map editor tutorial, where the
        // camera stays put.
        if (isDraggingObject && !Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor))
        {
            CamMovementUtils.DoScreenEdgeCameraPanning(CameraManager.Instance.gameCamera, castleBuilderScript.zonesBounds);
        }
        if (_lastTouchCount != Input.touchCount)
        {
            if (Input.touchCount >= 1)
            {
                CamMovementUtils.IsInertiaPanning = false;
                CamMovementUtils.IsPanningCamera = false;
            }
            _lastTouchCount = Input.touchCount;
        }

        // A per-frame local, so in the release block it is true only when press and release fall
        // in the same frame.
        bool isPointerOverFrontEndObject = false;
        if (Input.GetMouseButtonDown(0))
        {
            mouseDownTime = Time.time;

            // True when the pointer is not over UI or player menu objects, that is, when it is
            // over the world.
            isPointerOverFrontEndObject = !InputUtils.IsPointerOverUIOrPlayerMenuObject();

            if (isPointerOverFrontEndObject)
            {
                isTapDownOverGameObject = true;
            }

            CamMovementUtils.MouseDownPosition = Input.mousePosition;
            CamMovementUtils.IsInertiaPanning = false;

            tmrDragStart = 0.0f;

            // The pressed room is remembered for hold-to-select only when nothing is selected;
            // rooms are hit here on the front decor layer.
            if (isPointerOverFrontEndObject && curSelectedItem == null) {
                int layerMask = 0;
                layerMask |= 1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_FRONT_DECOR);

                RaycastHit hit;
                if (Physics.Raycast (CameraManager.Instance.gameCamera.ScreenPointToRay (Input.mousePosition), out hit, 500.0f, layerMask)) {
                    // The hit collider sits on a child object, so the CastleObject is read from
                    // the collider's parent.
                    CastleObject pTestObj = hit.collider.transform.parent.gameObject.GetComponent<CastleObject>();
                    if (pTestObj != null && pTestObj.ObjectData.actorType == ActorType.Room) {
                        mouseDownRoomObject = pTestObj;
                    }
                }
            }
        }

        if (Input.GetMouseButton(0))
        {
            // A drag can start only on a frame where the pointer has moved past the threshold, no
            // drag or pan is running, and the press began over the world.
            if (!CamMovementUtils.IsPanningCamera && !isDraggingObject && CamMovementUtils.DidMouseMoveEnoughForDrag() && isTapDownOverGameObject) {
                RaycastHit hit;
                Ray newRay;

                newRay = CameraManager.Instance.gameCamera.ScreenPointToRay(Input.mousePosition);

                int dragObjMask = 0;
                dragObjMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_DEFAULT);
                dragObjMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_PLAYERMENU);

                // The layers the drag ray can hit depend on the mode: rooms through front decor in
                // room placement, object handles in object placement, and in the combined mode
                // whichever matches the current selection. With nothing selected in the combined
                // mode, only the default and player menu layers are tested.
                if (castleBuilderScript.castleEditMode == CastleEditModeType.RoomPlacement) {
                    dragObjMask |= 1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_FRONT_DECOR);
                } else if (castleBuilderScript.castleEditMode == CastleEditModeType.ObjectPlacement) {
                    dragObjMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_PLAYER_HANDLE);
                    dragObjMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_ENEMY_HANDLE);
                }
                else if (castleBuilderScript.castleEditMode == CastleEditModeType.ObjectAndRoomPlacement && curSelectedItem != null) {
                    if (curSelectedItem.ObjectData.actorType == ActorType.Room) {
                        dragObjMask |= 1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_FRONT_DECOR);
                    } else {
                        dragObjMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_PLAYER_HANDLE);
                        dragObjMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_ENEMY_HANDLE);
                    }
                }

                if (Physics.Raycast(newRay, out hit, 500.0f, dragObjMask)) {
                    GameObject testDragObj = null;
                    if (hit.collider.transform.parent != null)
                        testDragObj = hit.collider.transform.parent.gameObject;
                    else
                        testDragObj = hit.collider.gameObject;

                    // A press on the selected placeable starts an object drag with the tile grid
                    // shown; a press on anything else starts a camera pan anchored at the hit
                    // point. A miss starts neither.
                    if (testDragObj.tag == GlobalGUIValues.TAG_PLACEABLE_ITEM && curSelectedItem != null 
                        && testDragObj == curSelectedItem.gameObject 
                        && curSelectedItem.IsPlaceable) {
                        ShowTileGrid();

                        isDraggingObject = true;
                        ((PlaceableObject)curSelectedItem).DoTileCheck();
                    } else {
                        CamMovementUtils.StartCameraPan(newRay, hit.point);
                    }
                }

                tmrDragStart = 0.0f;
            } else if (isDraggingObject) {
                DoObjectDragging();
            } else if (CamMovementUtils.IsPanningCamera) {
                CamMovementUtils.DoCameraPanning(CameraManager.Instance.gameCamera, castleBuilderScript.zonesBounds);
            }
        }

        // Hold-to-select for rooms: once the hold time has passed, with no drag or pan, the
        // pointer must still be over the room pressed at the start. Subscribers may refuse;
        // otherwise the room is selected, confirming any move of the old selection, and moved to
        // the pointer once straight away.
        if (Input.GetMouseButton(0) && Time.time - mouseDownTime > ROOM_DRAG_HOLD_TIME && !isDraggingObject && mouseDownRoomObject != null && mouseDownRoomObject != curSelectedItem && !CamMovementUtils.IsPanningCamera) {
            int layerMask = 0;
            layerMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_FRONT_DECOR);

            RaycastHit hit;
            if (Physics.Raycast (CameraManager.Instance.gameCamera.ScreenPointToRay (Input.mousePosition), out hit, 500.0f, layerMask)) {
                CastleObject pTestObj = hit.collider.transform.parent.gameObject.GetComponent<CastleObject>();
                if (pTestObj != null && mouseDownRoomObject == pTestObj) {
                    bool isSelectedAllowed = true;
                    if (onCastleObjectSelect != null) {
                        onCastleObjectSelect(pTestObj, ref isSelectedAllowed);
                    }
                    if (isSelectedAllowed) {
                        SelectItem(pTestObj, true, true);
                        mouseDownRoomObject = null;
                        DoObjectDragging();
                        didHoldToSelectRoom = true;
                    }
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            // Tap handling is skipped when the press began over UI or a hold already selected a
            // room; a tap during an open placement changes nothing.
            if (isTapDownOverGameObject && !didHoldToSelectRoom)
            {       
                if (castleBuilderScript.isPlacingObject)
                {
                }
                else if (!isDraggingObject && !CamMovementUtils.IsPanningCamera && !isPointerOverFrontEndObject)
                {
                    int layerMask = 0;
                    // Tap targets depend on the mode: handles in object placement and validation,
                    // rooms in room placement, and both in the combined mode.
                    if (castleBuilderScript.castleEditMode == CastleEditModeType.ObjectPlacement 
                        || castleBuilderScript.castleEditMode == CastleEditModeType.CastleValidation)
                    {
                        layerMask = 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_PLAYER_HANDLE) | 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_ENEMY_HANDLE);
                    }
                    else if (castleBuilderScript.castleEditMode == CastleEditModeType.RoomPlacement)
                    {
                        layerMask = 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_FRONT_DECOR);
                    }
                    else if (castleBuilderScript.castleEditMode == CastleEditModeType.ObjectAndRoomPlacement)
                    {
                        layerMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_PLAYER_HANDLE);
                        layerMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_ENEMY_HANDLE);
                        layerMask |= 1 << LayerMask.NameToLayer (GlobalGUIValues.LAYER_FRONT_DECOR);
                    }

                    RaycastHit hit;
                    if (Physics.Raycast(CameraManager.Instance.gameCamera.ScreenPointToRay (Input.mousePosition), out hit, 500.0f, layerMask))
                    {
                        CastleObject pTestObj = hit.collider.transform.parent.gameObject.GetComponent<CastleObject>();
                        if (pTestObj != null)
                        {
                            // With nothing selected, a tapped room is ignored, since rooms are
                            // picked by holding. With a selection, a tap on the same kind of
                            // target selects it and a tap across kinds deselects; tapping the
                            // current item again toggles it off through SelectItem.
                            if (! (curSelectedItem == null && pTestObj.ObjectData.actorType == ActorType.Room))
                            {
                                bool isSelectedAllowed = true;
                                if (onCastleObjectSelect != null)
                                    onCastleObjectSelect(pTestObj, ref isSelectedAllowed);

                                if (isSelectedAllowed)
                                {
                                    if (curSelectedItem != null)
                                    {
                                        if (curSelectedItem.ObjectData.actorType == ActorType.Room && pTestObj.ObjectData.actorType == ActorType.Room)
                                        {
                                            SelectItem(pTestObj, true, true);
                                        } else if (curSelectedItem.ObjectData.actorType != ActorType.Room && pTestObj.ObjectData.actorType != ActorType.Room) {
                                            SelectItem(pTestObj, true, true);
                                        } else {
                                            // Deselect
                                            SelectItem(null, true, true);
                                        }
                                    } else if (pTestObj.ObjectData.actorType != ActorType.Room) {
                                        SelectItem(pTestObj, true, true);
                                    }
                                }
                            }
                        }
                    }
                    else if (curSelectedItem != null && !castleBuilderScript.isPlacingObject)
                    {
                        // A tap on empty ground deselects unless a placement is open; subscribers
                        // receive null and may keep the selection.
                        bool isSelectedAllowed = true;
                        if (onCastleObjectSelect != null) {
                            onCastleObjectSelect(null, ref isSelectedAllowed);
                        }
                        if (isSelectedAllowed) {
                            SelectItem(null, true, true);
                        }
                    }
                }
                else
                {
                    if (isDraggingObject && !castleBuilderScript.isPlacingObject)
                    {
                    }
                    else if (CamMovementUtils.IsPanningCamera)
                    {
                        // Releasing during a pan hands the camera over to inertia panning.
                        CamMovementUtils.IsInertiaPanning = true;
                    }
                }

                tmrDragStart = 0.0f;
            }

            // All drag state is reset on every release, whether or not the tap was handled.
            isDraggingObject = false;
            CamMovementUtils.IsPanningCamera = false;
            isTapDownOverGameObject = false;
            didHoldToSelectRoom = false;
            mouseDownRoomObject = null;
        }
    }

    /// <summary>
    /// Applies the requested bottom bar once per change: the previous bar hides and stops blocking
    /// raycasts, and the new one shows and starts blocking. Because this runs after Update, several
    /// switches in one frame animate only the final state. Example: ObjectInteraction, then None,
    /// then UniversalNav in one frame hides ObjectInteraction and shows UniversalNav.
    /// </summary>
    void LateUpdate () {
        if (currentBottomMenuType != lastFrameBottomMenuType) {
            switch (lastFrameBottomMenuType) {
            case BottomMenuType.PurchaseConfirm:
                purchaseConfirmCanvasGroup.blocksRaycasts = false;
                purchaseConfirmAnimator.Play("Hide");
                break;
            case BottomMenuType.ObjectInteraction:
                objectInteractionCanvasGroup.blocksRaycasts = false;
                objectInteractionAnimator.Play("Hide");
                break;
            case BottomMenuType.UniversalNav:
                universalNavCanvasGroup.blocksRaycasts = false;
                universalNavAnimator.Play("Hide");
                break;

            default:
                break;
            }

            switch (currentBottomMenuType) {
            case BottomMenuType.PurchaseConfirm:
                purchaseConfirmCanvasGroup.blocksRaycasts = true;
                purchaseConfirmAnimator.Play("Show");
                break;
            case BottomMenuType.ObjectInteraction:
                objectInteractionCanvasGroup.blocksRaycasts = true;
                objectInteractionAnimator.Play("Show");
                break;
            case BottomMenuType.UniversalNav:
                universalNavCanvasGroup.blocksRaycasts = true;
                universalNavAnimator.Play("Show");
                break;
            default:
                break;
            }

            lastFrameBottomMenuType = currentBottomMenuType;
        }
    }

    /// <summary>
    /// Recomputed every frame while an item is selected and next-level data exists, from the
    /// selected object's data and that next level.
    /// </summary>
    public void UpdateDeliverCost () {
        if (nextUpgradeActorData != null && curSelectedItem != null) {
            instantUpgradeValueText.text = string.Empty + curSelectedItem.PlaceableObjData.CurrentDeliveryCost(nextUpgradeActorData);
        }
    }

    public void UpdateRepairCost ()
    {
        if (curSelectedItem != null)
        {
            repairCost.text = curSelectedItem.RepairCost.ToString();
            repairAllCost.text = GetCurrentRepairAllCost().ToString();
        }
    }

    /// <summary>
    /// Moves the builder's selected item to the grid position under the pointer. The ray is tested
    /// only against the Walkable layer within 400 units, and a miss leaves the item where it is.
    /// Objects snap straight to their grid spot; rooms are lifted by ROOM_DRAG_HEIGHT_OFFSET and
    /// can be held back by onRoomDrag, though their touching tiles are raised either way. The
    /// arrows are then redrawn around the item.
    /// </summary>
    public void DoObjectDragging ()
    {
        Ray newRay;
        RaycastHit rayHit = new RaycastHit();

        newRay = CameraManager.Instance.gameCamera.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(newRay, out rayHit, 400, 1 << LayerMask.NameToLayer("Walkable")))
        {
            Vector3 posToHover = Vector3.zero;
            posToHover = rayHit.point;

            if (castleBuilderScript.SelectedItem.ObjectData.actorType != ActorType.Room)
            {
                castleBuilderScript.SelectedItem.SnapToPosition(castleBuilderScript.GetClosestObjectGridPos(castleBuilderScript.SelectedItem, posToHover));
            }
            else
            {
                Vector3 newPos = castleBuilderScript.GetClosestRoomGridPos(posToHover) + Vector3.up * DevCastleBuilder.ROOM_DRAG_HEIGHT_OFFSET;
                bool allowMove = true;
                if (onRoomDrag != null)
                {
                    onRoomDrag(curSelectedItem, newPos, ref allowMove);
                }

                if (allowMove)
                {
                    castleBuilderScript.SelectedItem.SnapToPosition(newPos);
                }

                ((PlaceableRoom)castleBuilderScript.SelectedItem).RaiseCurrentTouchingTiles();
            }

            float distFromCenterForArrows = 1.0f;
            float xSizeForArrows = curSelectedItem.boxCollider.size.x;
            if (castleBuilderScript.SelectedItem.ObjectData.actorType == ActorType.Room)
            {
                distFromCenterForArrows = 5.0f;
                xSizeForArrows += 2.0f;
            }

            castleBuilderScript.builderArrows.UpdateArrows(castleBuilderScript.SelectedItem.transform.position, xSizeForArrows, distFromCenterForArrows);
        }
    }

    public void UpdatePartyMugshots () {
    }

    /// <summary>
    /// Deletes the selected object from the castle, except the heart and dock rooms. Outside the
    /// dev editor the sell value is refunded in soft cash with a floating label. curSelectedItem is
    /// cleared only after the refund, because the refund reads its sell value and position; then
    /// the path is checked again and the castle marked modified.
    /// </summary>
    public void RemoveSelectedObject () {
        if (castleBuilderScript.SelectedItem != null) {
            if (curSelectedItem == castleBuilderScript.HeartRoom || curSelectedItem == castleBuilderScript.DockRoom) {
                return;
            }

            curSelectedItem.IsSelected = false;
            curSelectedItem.HighlightCurrentTouchingTiles(DevCastleBuilder.TILE_COLOR_UNOCCUPIED);

            castleBuilderScript.HideObjectTileGrid();

            Singleton<ParticleManager>.Instance.LoadParticleFromResources(
                "Particles_SmokePoofWhite", curSelectedItem.transform.position,
                LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));

            Singleton<AudioManager>.Instance.PlaySFXClip(
                Singleton<GameManager>.Instance.sfxContainer.GetClip("Remove_Asset_1"),
                AudioPriority.Player);

            castleBuilderScript.RemoveSelectedObject();
            Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CastleObjectUpgrading, null);

            if (currentBottomMenuType != BottomMenuType.UniversalNav)
                SwitchBottomMenuType(BottomMenuType.None);

            if (!Singleton<GameManager>.Instance.IsDevLevelEditorActive) {
                // non scripted refund.
                Singleton<GameManager>.Instance.AwardSoftCash(curSelectedItem.ObjectData.sellValue);

                Singleton<MenuManager>.Instance.DisplayGenericFloatingLabel(curSelectedItem.ObjectData.sellValue, Color.yellow, curSelectedItem.transform.position, 1.5f, 1.0f, (LayerMask)curSelectedItem.gameObject.layer);
            }

            curSelectedItem = null;
            isDraggingObject = false;
            castleBuilderScript.CheckPathBetweenStartEnd();
            Singleton<GameManager>.Instance.playerData.ChangeCastleModified();
        }
    }

    /// <summary>
    /// Pays out a generator's stored production. An unset last collect time, "N/A" or "0", is first
    /// set to now, so a new generator starts accruing from this call. Unless forced, upgrading,
    /// repairing or empty generators and an unvalidated castle collect nothing. Production counts
    /// only after more than ProductionTime seconds; the amount is the rate times the elapsed
    /// seconds, capped at StorageMax and then at the player's cap. Returns true only when something
    /// was awarded.
    /// </summary>
    public bool CollectResources (RevGenObject pRevGenObject, bool pForceCollect = false, bool showNothingToCollectText = false)
    {
        if (pRevGenObject.PlaceableObjData.lastCollectTime == "N/A" || pRevGenObject.PlaceableObjData.lastCollectTime == "0")
        {
            pRevGenObject.PlaceableObjData.lastCollectTime = GameManager.DateTimeToString(Singleton<GameManager>.Instance.netSyncClock.NowTime);
        }

        if ((pRevGenObject.IsUpgrading || !pRevGenObject.HasResourcesStored || pRevGenObject.IsRepairing || !castleBuilderScript.IsCastleValidated()) && !pForceCollect)
        {
            return false;
        }

        DateTime startTime = GameManager.StringToDateTime(pRevGenObject.PlaceableObjData.lastCollectTime);
        DateTime endTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;

        TimeSpan collectDuration = endTime - startTime;

        TimeSpan fromDelta = new TimeSpan(0, 0, 0, 0, (int)((pRevGenObject.ProductionTime) * 1000.0f)) - (Singleton<GameManager>.Instance.netSyncClock.NowTime - startTime);

        bool wasCollectionPerformed = false;

        float curGenMax = pRevGenObject.StorageMax;

        // Example: a rate of 2 per second and 300 seconds since the last collect give 600, reduced
        // to StorageMax if that is lower.
        if ((float)collectDuration.TotalSeconds > pRevGenObject.ProductionTime)
        {
            DateTime finalTime = new DateTime();
            float totalAmount = 0;

            pRevGenObject.CollectResources();

            totalAmount = pRevGenObject.ProductionRate * (float)collectDuration.TotalSeconds;
            if (totalAmount > curGenMax)
                totalAmount = curGenMax;

            int capCount = 0;
            int curCount = 0;

            #region resource max cap calculations
            switch (pRevGenObject.ResourceGenData.generatedResource) {
            case ResourceType.Gold:
                curCount = Singleton<GameManager>.Instance.playerData.SoftCash;
                capCount = Singleton<GameManager>.Instance.playerData.SoftCashCap;
                break;
            case ResourceType.Wood:
                curCount = Singleton<GameManager>.Instance.playerData.Wood;
                capCount = Singleton<GameManager>.Instance.playerData.WoodCap;
                break;
            case ResourceType.Iron:
                curCount = Singleton<GameManager>.Instance.playerData.Iron;
                capCount = Singleton<GameManager>.Instance.playerData.IronCap;
                break;
            case ResourceType.Elixir:
                curCount = Singleton<GameManager>.Instance.playerData.Elixir;
                capCount = Singleton<GameManager>.Instance.playerData.ElixirCap;
                break;
            }
            #endregion

            // When the award would go past the player's cap, only the part up to the cap is paid,
            // and the last collect time moves forward by the same fraction of the elapsed time, so
            // the rest stays stored. Example: 900 held, cap 1000 and 400 produced give 300 over
            // the cap and 100 collected; the fraction is 0.25, so a quarter of the elapsed ticks
            // are used up and 100 is paid. The tick fraction is truncated to a whole percent. The
            // map editor tutorial ignores the cap.
            if (curCount + totalAmount > capCount && !Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor))
            {
                int over_cap_count = curCount + (int)totalAmount - capCount;     // full cap

                int totalCollected = (int)totalAmount - over_cap_count;     // amount till cap
                float capDiff = totalCollected / totalAmount;
                long tickDiff = collectDuration.Ticks * (long)(capDiff * 100.0f);
                tickDiff /= 100;

                DateTime capCollectTime = startTime.AddTicks(tickDiff);
                finalTime = capCollectTime;
                totalAmount *= capDiff;

                pRevGenObject.HideCollectIcon(true);
                // When the player is already at or above the cap, the fraction is zero or less, so
                // nothing is paid and the max-capacity alert shows; the last collect time is then
                // left unchanged.
                if (curCount >= capCount)
                    AlertText.ShowMaxCapacityAlert(pRevGenObject.ResourceGenData.generatedResource);
            }
            else
            {
                finalTime = endTime;
                pRevGenObject.HideCollectIcon(false);
            }

            if (totalAmount > 0) {
                switch (pRevGenObject.ResourceGenData.generatedResource) {
                case ResourceType.Gold:
                    Singleton<GameManager>.Instance.AwardSoftCash((int)totalAmount, true);
                    break;
                case ResourceType.Wood:
                    Singleton<GameManager>.Instance.AwardWood((int)totalAmount, true);
                    break;
                case ResourceType.Iron:
                    Singleton<GameManager>.Instance.AwardIron((int)totalAmount, true);
                    break;
                case ResourceType.Elixir:
                    Singleton<GameManager>.Instance.AwardElixir((int)totalAmount, true);
                    break;
                }

                Singleton<MenuManager>.Instance.DisplayGenericFloatingLabel((int)totalAmount, Color.yellow, pRevGenObject.transform.position + Vector3.up, 1.5f, 1.0f, (LayerMask)pRevGenObject.gameObject.layer);

                // The saved collect time is either the capped time or now, and it is sent to the
                // server with the object's data.
                pRevGenObject.PlaceableObjData.lastCollectTime = GameManager.DateTimeToString(finalTime);
                castleBuilderScript.PHPPutPlaceableData(pRevGenObject.PlaceableObjData);

                #region particles
                string collectionParticleName = pRevGenObject.ResourceGenData.generatedResource.ToString();

                // Forced collects play no particle effect.
                if (!pForceCollect) {
                    Singleton<ParticleManager>.Instance.LoadParticleFromResources(
                        "Collect_" + collectionParticleName, pRevGenObject.transform.position,
                        pRevGenObject.gameObject.layer);
                }
                #endregion

                wasCollectionPerformed = true;
            }
        } else if (showNothingToCollectText) {
            AlertText.Show("Nothing to collect yet!", 2.0f);
        }

        return wasCollectionPerformed;
    }

    /// <summary>
    /// Builders limit how much work runs at once. Outside the dev editor, when the upgrading
    /// objects already number BuilderCount or more, the build-all popup lists them and false is
    /// returned. The popup's callback restarts each listed object's timer from now with its second
    /// flag set, the same call the tutorial instant upgrade uses. Example: with 2 builders and 2
    /// objects upgrading, a third is refused.
    /// </summary>
    public bool CanUpgradeOrBuildNewObject () {
        List<PlaceableObject> upgradingObjects = GetUpgradingObjects();
        if (!Singleton<GameManager>.Instance.IsDevLevelEditorActive && upgradingObjects.Count >= Singleton<GameManager>.Instance.playerData.BuilderCount) {
            Singleton<MenuManager>.Instance.DisplayBuildAllPopup(upgradingObjects, Singleton<GameManager>.Instance.playerData.BuilderCount, delegate() {
                upgradingObjects.ForEach((PlaceableObject placeableObject) => {
                    placeableObject.InitializeUpgradeTimer(Singleton<GameManager>.Instance.netSyncClock.NowTime, true, true);
                });
            });
            return false;
        }

        return true;
    }

    /// <summary>
    /// Starts the upgrade chosen in the upgrade window. In a validated castle, generators first
    /// collect whatever they have produced; otherwise they are switched off. The next level's
    /// delivery time decides between a timed upgrade that ends in OnUpgradeComplete and an
    /// immediate UpgradeObject. A selected object is reselected to refresh its buttons, and the
    /// data is saved, except for the heart.
    /// </summary>
    public void StartUpgradingSelectedObject ()
    {

        if (!CanUpgradeOrBuildNewObject())
            return;

        if (_curUpgradeObject == null)
            Debug.Log("OBJECT NULL: " + (_curUpgradeObject == null));
        DateTime currentDateTime = new DateTime();

        if (_curUpgradeObject == null && castleBuilderScript.SelectedItem != null)
            _curUpgradeObject = castleBuilderScript.SelectedItem;

        if (_curUpgradeObject == null)
            return;

        PlaceableData myPlaceableData = _curUpgradeObject.PlaceableObjData;
        CastleObject myCastleObject = _curUpgradeObject;

        bool saveAfterSetup = true;
        bool clearRevenue = false;

        if (myPlaceableData.objectType == ActorType.RevGen)
        {
            RevGenObject asRevGenObj = myCastleObject as RevGenObject;
            if (Singleton<GameManager>.Instance.playerData.IsCastleValidated) {
                CollectResources(asRevGenObj, true);
            } else {
                asRevGenObj.HideCollectIcon(false);
                asRevGenObj.DeactivateResourceGen();
            }
        }

        // Defaults to 1, so types without a case below, such as monsters, take the timed path.
        float deliverTime = 1;

        switch (_curUpgradeObject.ObjectData.actorType)
        {
        // The heart's upgrade start time is stored on the player data instead of being saved as
        // placeable data.
        case ActorType.CastleHeart:
            deliverTime = Singleton<DataManager>.Instance.GetCastleHeartData(_curUpgradeObject.ObjectData.upgradeLvl + 1).deliverTime;
            Singleton<GameManager>.Instance.playerData.CastleHeartUpgradeTime = GameManager.DateTimeToString(Singleton<GameManager>.Instance.netSyncClock.NowTime);
            saveAfterSetup = false;
            break;
        case ActorType.Defense:
            deliverTime = Singleton<DataManager>.Instance.GetDefenseData(_curUpgradeObject.ObjectData.id, _curUpgradeObject.ObjectData.upgradeLvl + 1).deliverTime;
            break;
        case ActorType.RevGen:
            deliverTime = Singleton<DataManager>.Instance.GetRevGenData(_curUpgradeObject.ObjectData.id, _curUpgradeObject.ObjectData.upgradeLvl + 1).deliverTime;
            break;
        case ActorType.Trap:
            break;
        }

        if (deliverTime > 0)
        {
            currentDateTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
            myPlaceableData.lastUpgradeTime = GameManager.DateTimeToString(currentDateTime);
            myCastleObject.InitializeUpgradeTimer(currentDateTime, false, true);
            myCastleObject.SetUpgradeCompleteCallback(OnUpgradeComplete);
        }
        else
        {
            currentDateTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
            myPlaceableData.lastUpgradeTime = GameManager.DateTimeToString(currentDateTime);
            UpgradeObject(_curUpgradeObject);
        }

        if (_curUpgradeObject == curSelectedItem) {
            SelectItem(null, false, true);
            SelectItem(_curUpgradeObject, false, true);
        }
        _curUpgradeObject = null;

        if (myPlaceableData.objectType != ActorType.CastleHeart)
            castleBuilderScript.PHPPutPlaceableData(myPlaceableData);
    }

    /// <summary>
    /// Raises the object to its next level and swaps in a new object built from that level's data.
    /// Defenses, generators and monsters are respawned through the builder, which calls
    /// SetUpgradedObject; the heart updates the player's heart level, refreshes the battle cost
    /// labels and is respawned with SetUpgradedCastleHeart as the callback. With no data for the
    /// new level nothing is respawned, but the level change and the achievement still happen. The
    /// shop reloads if it is open.
    /// </summary>
    public void UpgradeObject (CastleObject pCastleObject)
    {
        PlaceableData myPDaya = pCastleObject.PlaceableObjData;
        int id = pCastleObject.ObjectData.id;
        Vector3 position = pCastleObject.transform.position;
        ActorType objectType = pCastleObject.ObjectData.actorType;
        myPDaya.upgradeLvl = myPDaya.NextUpgradeLevel;
        ActorData newActorData = null;

        switch (objectType)
        {
        case ActorType.Defense:
            newActorData = Singleton<DataManager>.Instance.GetDefenseData(id, myPDaya.upgradeLvl);
            break;
        case ActorType.RevGen:
            newActorData = Singleton<DataManager>.Instance.GetRevGenData(id, myPDaya.upgradeLvl);
            break;
        case ActorType.CastleHeart:
            newActorData = Singleton<DataManager>.Instance.GetCastleHeartData(myPDaya.upgradeLvl);
            break;
        case ActorType.Monster:
            newActorData = Singleton<DataManager>.Instance.GetMonsterCharacterData(id);
            break;
        }

        if (newActorData != null)
        {
            CastleObject myNewObject = null;

            // Rooms have no case above, so they never reach this point with data; the else branch
            // serves the heart.
            if (objectType != ActorType.CastleHeart && objectType != ActorType.Room)
            {
                castleBuilderScript.SpawnPlaceable(newActorData, SetUpgradedObject, myPDaya, pCastleObject as PlaceableObject);
            } else {
                Singleton<GameManager>.Instance.playerData.CastleHeartLevel = myPDaya.upgradeLvl;
                Singleton<GameManager>.Instance.playerData.MyCastleLayout.castleHeartLvl = myPDaya.upgradeLvl;
                // The battle cost labels are refreshed right after the heart level changes, by
                // reading GetBattleCost again.
                battleCostText.text = Singleton<GameManager>.Instance.GetBattleCost().ToString();
                disabledBattleCostText.text = Singleton<GameManager>.Instance.GetBattleCost().ToString();

                if (Singleton<GameManager>.Instance.IsDevLevelEditorActive) {
                    castleBuilderScript.SpawnCastleHeart(castleBuilderScript.HeartRoom.heartSpawnPoint, myPDaya.upgradeLvl, "N/A", true, SetUpgradedCastleHeart,
                        pCastleObject as CastleHeart);
                }
                else {
                    castleBuilderScript.SpawnCastleHeart(castleBuilderScript.HeartRoom.heartSpawnPoint, myPDaya.upgradeLvl, "N/A", false, SetUpgradedCastleHeart,
                        pCastleObject as CastleHeart);
                }
            }

            MapEditorShop mapEditorShop = FindObjectOfType<MapEditorShop>();
            if (mapEditorShop != null) {
                mapEditorShop.ReloadShopItems();
            }

            if (objectType == ActorType.CastleHeart)
                castleBuilderScript.CurrentLayout.castleHeartLvl = myPDaya.upgradeLvl;
        }

        AchievementActionType actionType = AchievementActionType.UpgradeDefence;
        switch (pCastleObject.ObjectData.actorType) {
            case ActorType.CastleHeart:
                actionType = AchievementActionType.UpgradeCastleHeart;
                break;
            case ActorType.Defense:
                actionType = AchievementActionType.UpgradeDefence;
                break;
            case ActorType.RevGen:
                actionType = AchievementActionType.UpgradeRevGen;
                break;
        }
        Singleton<AchievementManager>.Instance.TrackAction(actionType, pCastleObject.PlaceableObjData.upgradeLvl.ToString(), pCastleObject.ObjectData.id, 1);
    }

    /// <summary>
    /// Finishes a heart upgrade once the new heart has spawned. The new heart takes the old heart's
    /// position and parent, pending upgrade times are cleared on the object and the player, all
    /// user data and the object are saved, caps are recalculated and effects play. Subscribers to
    /// onItemUpgrade receive the old heart.
    /// </summary>
    public void SetUpgradedCastleHeart(CastleHeart pCastleHeart)
    {
        CastleHeart upgradedObject = pCastleHeart.oldUpgradedObject;

        if (upgradedObject == null)
        {
            Debug.LogError("Upgrading non-existing object");
            Destroy(pCastleHeart);
            return;
        }

        bool wasUpgradedObjectSelected = false;
        if (upgradedObject == curSelectedItem)
        {
            if (!SelectItem(null, true, true))
            {
                Debug.LogError("Wasn't able to deselect upgrading object");
                Destroy(pCastleHeart.gameObject);
            }
            wasUpgradedObjectSelected = true;
        }

        if (onItemUpgrade != null)
        {
            bool allowReselect = true;
            onItemUpgrade(upgradedObject, ref allowReselect);

            if (!allowReselect)
            {
                wasUpgradedObjectSelected = false;
            }
        }

        pCastleHeart.transform.position = pCastleHeart.oldUpgradedObject.transform.position;
        pCastleHeart.transform.parent = pCastleHeart.oldUpgradedObject.transform.parent;
        pCastleHeart.PlaceableObjData.lastUpgradeTime = "N/A";

        Singleton<GameManager>.Instance.playerData.CastleHeartUpgradeTime = "N/A";
        castleBuilderScript.PHPPutAllUserData(Singleton<GameManager>.Instance.playerData);

        Singleton<ParticleManager>.Instance.LoadParticleFromResources(
            "Particles_AssetUpgrade", pCastleHeart.transform.position,
            LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));

        Singleton<AudioManager>.Instance.PlaySFXClip(
            Singleton<GameManager>.Instance.sfxContainer.GetClip("Asset_Upgrade_1"),
            AudioPriority.Player);

        castleBuilderScript.PHPPutPlaceableData(pCastleHeart.PlaceableObjData);

        if (pCastleHeart.ObjectData.actorType == ActorType.CastleHeart || pCastleHeart.ObjectData.actorType == ActorType.RevGen) {
            UpdateResourceCaps();
        }

        // When the new heart is the builder's selection, the placing and moving flags are cleared,
        // its game object is destroyed and it is passed to SelectItem; otherwise the old heart's
        // game object is destroyed.
        if (pCastleHeart != null && castleBuilderScript.SelectedItem != null && pCastleHeart.gameObject == castleBuilderScript.SelectedItem.gameObject)
        {
            castleBuilderScript.isPlacingObject = false;
            castleBuilderScript.isMovingObject = false;
            Destroy(pCastleHeart.gameObject);
            SelectItem(pCastleHeart, false, true);
        } else {
            Destroy(pCastleHeart.oldUpgradedObject.gameObject);
        }
    }

    /// <summary>
    /// Finishes a regular upgrade once the replacement has spawned. The old object is deselected if
    /// it was selected, and subscribers may block reselection. The new object takes the old one's
    /// position, parent and occupied tiles and is registered with the builder. The old object
    /// leaves its room's list and is destroyed; the new one is saved and is reselected if the old
    /// one was selected.
    /// </summary>
    public void SetUpgradedObject (PlaceableObject pPlaceObject)
    {
        PlaceableObject upgradedObject = pPlaceObject.oldUpgradedObject;

        if (upgradedObject == null)
        {
            Debug.LogError("Upgrading non-existing object");
            Destroy(pPlaceObject);
            return;
        }

        bool wasUpgradedObjectSelected = false;
        if (upgradedObject == curSelectedItem)
        {
            if (!SelectItem(null, true, true))
            {
                Debug.LogError("Wasn't able to deselect upgrading object");
                Destroy(pPlaceObject.gameObject);
            }
            wasUpgradedObjectSelected = true;
        }

        if (onItemUpgrade != null)
        {
            bool allowReselect = true;
            onItemUpgrade(upgradedObject, ref allowReselect);

            if (!allowReselect)
            {
                wasUpgradedObjectSelected = false;
            }
        }

        pPlaceObject.transform.position = pPlaceObject.oldUpgradedObject.transform.position;
        pPlaceObject.transform.parent = pPlaceObject.oldUpgradedObject.transform.parent;
        pPlaceObject.PlaceableObjData.lastUpgradeTime = "N/A";

        upgradedObject.GiveOccupiedTiles(pPlaceObject);
        castleBuilderScript.SetPlaceable(pPlaceObject);

        // Outside the dev editor, in an unvalidated castle, an upgraded generator is switched off
        // and its collect icon hidden.
        if (!Singleton<GameManager>.Instance.IsDevLevelEditorActive && !Singleton<GameManager>.Instance.playerData.IsCastleValidated && pPlaceObject.PlaceableObjData.objectType == ActorType.RevGen)
        {
            RevGenObject pRevGen = pPlaceObject as RevGenObject;
            pRevGen.DeactivateResourceGen();
            pRevGen.HideCollectIcon(false);
        }

        // Level 1 means construction has just finished, so the buy effect plays; higher levels
        // play the upgrade effect.
        if (pPlaceObject.PlaceableObjData.upgradeLvl > 1) {
            Singleton<ParticleManager>.Instance.LoadParticleFromResources(
                "Particles_AssetUpgrade", pPlaceObject.transform.position, LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));
        } else {
            Singleton<ParticleManager>.Instance.LoadParticleFromResources(
                "Particles_AssetBuy", pPlaceObject.transform.position, LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));
        }

        Singleton<AudioManager>.Instance.PlaySFXClip(
            Singleton<GameManager>.Instance.sfxContainer.GetClip("Asset_Upgrade_1"), AudioPriority.Player);

        castleBuilderScript.PHPPutPlaceableData(pPlaceObject.PlaceableObjData);

        PlaceableRoom myRoom = castleBuilderScript.GetPlaceableRoom(pPlaceObject.PlaceableObjData.playerRoomID);
        if (myRoom && myRoom.allRoomObjects.Contains(upgradedObject)) {
            myRoom.allRoomObjects.Remove(upgradedObject);
        }

        if (pPlaceObject.ObjectData.actorType == ActorType.RevGen)
        {
            RevGenObject pRevGenObject = pPlaceObject.GetComponent<RevGenObject>();
            pRevGenObject.ActivateResourceGen();
            UpdateResourceCaps();
        }

        // Destroyed only after its tiles and its room entry have been handed over.
        Destroy(upgradedObject.gameObject);

        if (wasUpgradedObjectSelected)
        {
            SelectItem(pPlaceObject, false, true);
        }

        Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CastleObjectUpgrading, null);
    }

    /// <summary>
    /// Selects the heart unless it is already selected, so this call never toggles it off.
    /// </summary>
    public void SelectCastleHeart ()
    {
        if (castleBuilderScript.Heart != curSelectedItem)
            SelectItem(castleBuilderScript.Heart);
    }


    /// <summary>
    /// Shows the room grid while a room is selected and the object grid for anything else.
    /// </summary>
    public void ShowTileGrid ()
    {
        if (curSelectedItem != null)
        {
            if (curSelectedItem.ObjectData.actorType == ActorType.Room)
            {
                castleBuilderScript.ShowRoomTileGrid();
            }
            else
            {
                castleBuilderScript.ShowObjectTileGrid();
            }
        }
    }

    public void UpdateResourceCaps ()
    {
        Singleton<GameManager>.Instance.playerData.CalculateResourceCaps();
    }

    /// <summary>
    /// Places the party on the dock. The spawn points are the children of MapEditorSpawnPoints
    /// under the dock room. Each party slot with a positive ID and a spawn point either reuses a
    /// hero already on the dock or starts an asynchronous spawn facing 180 degrees; that slot is
    /// marked not loaded until SetCharacter runs. Slots without a hero count as loaded.
    /// </summary>
    public void SpawnHeroesOnDock() {
        GameObject spawnPointObjParent = GameManager.FindRecursively(castleBuilderScript.DockRoom.gameObject, "MapEditorSpawnPoints");
        Transform spawnPointParent = spawnPointObjParent.transform;
        Transform[] spawnPoints = new Transform[spawnPointParent.childCount];
        for (int i = 0; i < spawnPointParent.childCount; i++)
        {
            spawnPoints[i] = spawnPointParent.GetChild(i);
        }

        // Three slots, all starting as loaded.
        isDockHeroesLoaded = new bool[]{ true, true, true};

        if (!Singleton<GameManager>.Instance.playerData.IsPartyEmpty) {
            dockHeroesIDs = new int[Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length];
            for (int i = 0; i < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; i++) {
                dockHeroesIDs[i] = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i];
            }

            CharacterData curCharData = null;
            // Only as many heroes as there are spawn points are placed.
            for (int i = 0; i < spawnPoints.Length && i < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; ++i){
                isDockHeroesLoaded[i] = true;
                if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i] > 0) {
                    curCharData = Singleton<GameManager>.Instance.GetPlayerCharacterData(Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i]);
                    bool foundCharacter = false;
                    for (int j = 0; j < dockHeroes.Count; j++) {
                        if (curCharData.id == dockHeroes[j].myActorData.id) {
                            foundCharacter = true;
                        }
                    }

                    if (!foundCharacter) {
                        Quaternion partyRotation = Quaternion.identity;
                        partyRotation.eulerAngles = new Vector3(0, 180, 0);
                        isDockHeroesLoaded[i] = false;
                        LoadCharacter(curCharData, spawnPoints[i], Vector3.one, partyRotation);
                    } else {
                        // When a hero is already on the dock, every dock hero replays its menu
                        // idle animation.
                        foreach (BaseCharacter pChar in dockHeroes) {
                            pChar.animControl.PlayAnim("MenuIdle", false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawning is asynchronous; SetCharacter receives the hero.
    /// </summary>
    public void LoadCharacter(CharacterData pCharData, Transform pTrans, Vector3 pScale, Quaternion rotation) {
        Singleton<GameManager>.Instance.SpawnCharacterForMenu(Singleton<GameManager>.Instance.playerData, pCharData, pTrans, rotation, pScale, SetCharacter);
    }

    /// <summary>
    /// Receives each spawned dock hero. The hero goes on the player layer with its handle on the
    /// player menu layer, which the drag raycast includes. It is then reset to its spawn point,
    /// recorded once by actor ID, and its party slot is marked loaded.
    /// </summary>
    public void SetCharacter(BaseCharacter pChar) {
        // Unity's overloaded comparison makes a destroyed component equal to null, so a hero that
        // arrives after this screen is gone is destroyed as well.
        if (this == null) {
            Destroy(pChar.gameObject);
            return;
        }
        GameManager.SetLayerRecursively(pChar.gameObject, LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYER));
        GameObject handleObj = GameManager.FindRecursively(pChar.gameObject, "Handle");
        handleObj.layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU);
        pChar.animControl.PlayAnim("MenuIdle", false);
        pChar.transform.localPosition = Vector3.zero;

        if (dockHeroes.Find (element => element.myActorData.id == pChar.myActorData.id) == null) {
            dockHeroes.Add(pChar);
        }

        int index = Singleton<GameManager>.Instance.playerData.GetIndexInParty(pChar.myCharacterData.id);
        isDockHeroesLoaded[index] = true;
    }

    /// <summary>
    /// True when every dock slot flag is set.
    /// </summary>
    public bool AreDockHeroesLoaded() {
        for (int i = 0; i < isDockHeroesLoaded.Length; i++) {
            if (!isDockHeroesLoaded[i]) {
                return false;
            }
        }
        return true;
    }

}

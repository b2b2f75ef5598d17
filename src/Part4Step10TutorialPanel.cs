/*
 * Keeps the camera on the castle heart room while the player confirms a placement in the map
 * editor. CanStartStep resolves a linked button and the MapEditorInterface. StepStarting hooks
 * placement confirm and cancel, enables the button and aims child trackers at it. Cancelling is
 * always refused, and a confirm succeeds and ends the step only for an object whose CanBePlaced is
 * true.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Part4Step10TutorialPanel : TutorialPanel
{
    [Header("Interactable Button")]
    public string buttonLinkName;
    public bool setTutorialObjectTrackers;
    public float cameraDistance = 10f;
    public Vector3 cameraPositionOffset = default(Vector3);
    private Button button;
    private MapEditorInterface mapEditorInterface;

    private void Update() {
        if (this.isActive) {
            // The target is the heart room position plus cameraPositionOffset, backed off along
            // the camera's forward axis. With the defaults and forward (0,0,1), a room at (5,0,5)
            // gives (5,0,-5).
            Vector3 endValue = this.mapEditorInterface.castleBuilderScript.HeartRoom.transform.position + this.cameraPositionOffset - Utilities.CameraManager.Instance.gameCamera.transform.forward * this.cameraDistance;
            // A fresh 0.6 second move starts every frame, so the running tween is killed first to
            // stop tweens piling up.
            Utilities.CameraManager.Instance.gameCamera.transform.DOKill();
            Utilities.CameraManager.Instance.gameCamera.transform.DOMove(endValue, 0.6f);
        }
    }
    
    protected override void StepStarting() {
        this.mapEditorInterface.onItemPlacementConfirm += OnItemPlacementConfirm;
        this.mapEditorInterface.onItemPlacementCancel += OnItemPlacementCancel;
        this.button.enabled = true;
        this.button.interactable = true;
        TutorialObjectTracker[] componentsInChildren = GetComponentsInChildren<TutorialObjectTracker>();
        foreach (TutorialObjectTracker tutorialObjectTracker in componentsInChildren) {
            tutorialObjectTracker.targetGameObject = this.button.gameObject;
        }
    }
    
    protected override void StepEnding() {
        this.mapEditorInterface.onItemPlacementConfirm -= OnItemPlacementConfirm;
        this.mapEditorInterface.onItemPlacementCancel -= OnItemPlacementCancel;
        this.button.enabled = false;
    }
    
    protected override bool CanStartStep() {
        this.button = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, this.buttonLinkName);
        if (this.button == null) {
            return false;
        }
        this.mapEditorInterface = FindObjectOfType<MapEditorInterface>();
        if (this.mapEditorInterface == null) {
            return false;
        }
        return true;
    }
    
    private void OnItemPlacementConfirm(CastleObject castleObject, ref bool allowConfirm) {
        if (!castleObject.CanBePlaced) {
            allowConfirm = false;
        } else {
            this.EndStep();
        }
    }
    
    private void OnItemPlacementCancel(CastleObject castleObject, ref bool allowCancel) {
        allowCancel = false;
    }
}

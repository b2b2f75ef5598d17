/*
 * Allows only one named castle object to be selected in the map editor and ends when it is.
 * CanStartStep finds the MapEditorInterface and the first CastleObject in the scene whose
 * GameObject name equals castleObjectName. StepStarting vetoes any other selection through
 * onCastleObjectSelect and aims world trackers at the allowed object, while Update keeps the
 * camera tweened toward the castle heart room.
 */
using DG.Tweening;
using UnityEngine;

public class Part4Step18TutorialPanel : TutorialPanel
{
    [Header("Interactable Castle Object")]
    public string castleObjectName;
    public float cameraDistance = 10f;
    public Vector3 cameraPositionOffset = default(Vector3);
    private CastleObject allowedCastleObject;
    private MapEditorInterface mapEditorInterface;

    private void Update() {
        if (!this.isActive) {
            return;
        }
        // With cameraDistance 10 and a zero offset, the camera ends 10 units behind the heart room
        // along its own forward axis, so the room lies straight ahead of it.
        Vector3 endValue = this.mapEditorInterface.castleBuilderScript.HeartRoom.transform.position + this.cameraPositionOffset - Utilities.CameraManager.Instance.gameCamera.transform.forward * this.cameraDistance;
        Utilities.CameraManager.Instance.gameCamera.transform.DOKill();
        Utilities.CameraManager.Instance.gameCamera.transform.DOMove(endValue, 0.6f);
    }
    
    protected override void StepStarting() {
        this.mapEditorInterface.onCastleObjectSelect += new MapEditorInterface.OnCastleObjectSelect(onCastleObjectSelect);
        WorldTutorialObjectTracker[] componentsInChildren = base.GetComponentsInChildren<WorldTutorialObjectTracker>();
        foreach (WorldTutorialObjectTracker worldTutorialObjectTracker in componentsInChildren) {
            worldTutorialObjectTracker.SetTarget(this.allowedCastleObject.gameObject);
        }
    }
    
    protected override void StepEnding() {
        // A new delegate over the same method compares equal, so this removes the handler added in
        // StepStarting.
        this.mapEditorInterface.onCastleObjectSelect -= new MapEditorInterface.OnCastleObjectSelect(onCastleObjectSelect);
    }
    
    protected override bool CanStartStep() {
        this.mapEditorInterface = UnityEngine.Object.FindObjectOfType<MapEditorInterface>();
        if (this.mapEditorInterface == null) {
            return false;
        }
        // The field is cleared first so a result from an earlier call cannot survive a failed
        // search.
        this.allowedCastleObject = null;
        CastleObject[] array = UnityEngine.Object.FindObjectsOfType<CastleObject>();
        foreach (CastleObject castleObject in array) {
            if (castleObject.gameObject.name == this.castleObjectName) {
                this.allowedCastleObject = castleObject;
                break;
            }
        }
        if (this.allowedCastleObject == null) {
            return false;
        }
        return true;
    }
    
    public void onCastleObjectSelect(CastleObject castleObject, ref bool allowSelection) {
        if (castleObject != this.allowedCastleObject) {
            allowSelection = false;
        } else {
            this.EndStep();
        }
    }
}

/*
 * Makes the player confirm a placement in the map editor. CanStartStep resolves a linked button
 * and the MapEditorInterface. StepStarting hooks placement confirm and cancel, enables the button
 * and aims child trackers at it. Cancel is always refused, and confirm is refused while the
 * object's CanBePlaced is false and otherwise ends the step.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part4Step6TutorialPanel : TutorialPanel
{
    [Header("Interactable Button")]
    public string buttonLinkName;
    public bool setTutorialObjectTrackers;
    private Button button;
    private MapEditorInterface mapEditorInterface;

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
    
    /// <summary>
    /// On success allowConfirm is left untouched, so the confirm is not vetoed.
    /// </summary>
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

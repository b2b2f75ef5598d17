/*
 * Finds a button inside a map editor entry and ends the step when it is clicked. CanStartStep
 * looks up the linked panel and takes the first MapEditorObject under it, inactive ones included,
 * whose objectData.internalName equals searchText. It then searches that object's hierarchy for a
 * GameObject named buttonGameObjectName and takes its Button. StepStarting can aim child trackers
 * at the button and hooks EndStep to its click.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part4V2Step21TutorialPanel : TutorialPanel
{
    [Header("Step Specific")]
    public string searchText;
    public string buttonGameObjectName;
    public bool setTutorialObjectTracker;
    private Button button;

    protected override void StepStarting() {
        if (this.setTutorialObjectTracker) {
            TutorialObjectTracker[] componentsInChildren = base.gameObject.GetComponentsInChildren<TutorialObjectTracker>();
            foreach (TutorialObjectTracker tutorialObjectTracker in componentsInChildren) {
                tutorialObjectTracker.targetGameObject = this.button.gameObject;
            }
        }
        this.button.enabled = true;
        this.button.interactable = true;
        this.button.onClick.AddListener(EndStep);
    }
    
    protected override void StepEnding() {
        this.button.onClick.RemoveListener(EndStep);
        this.button.enabled = false;
    }
    
    protected override bool CanStartStep() {
        Panel panel = TutorialManager.FindPanel(this.linkedPanel);
        if (panel == null) {
            return false;
        }
        MapEditorObject mapEditorObject = null;
        MapEditorObject[] componentsInChildren = panel.GetComponentsInChildren<MapEditorObject>(true);
        foreach (MapEditorObject mapEditorObject2 in componentsInChildren) {
            // Matching is exact and case-sensitive, and with duplicate names the first in
            // hierarchy order wins.
            if (mapEditorObject2.objectData.internalName == this.searchText) {
                mapEditorObject = mapEditorObject2;
                break;
            }
        }
        if (mapEditorObject == null) {
            return false;
        }
        GameObject gameObject = GameManager.FindRecursively(mapEditorObject.gameObject, this.buttonGameObjectName);
        if (gameObject == null) {
            return false;
        }
        this.button = gameObject.GetComponent<Button>();
        if (this.button == null) {
            return false;
        }
        return true;
    }
}

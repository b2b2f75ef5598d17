/*
 * Runs a castle-editor step that ends when the player presses continueButton, while trackers point
 * at a battle button and a story button found in the linked panel. CanStartStep needs the
 * inspector-assigned continue button, both linked buttons and a MapEditorInterface in the scene.
 * StepStarting adds EndStep to the button's click and blocks castle object selection through
 * onCastleObjectSelect, and StepEnding removes both handlers and disables the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part3V2Step1TutorialPanel : TutorialPanel
{
    [Header("Step Specific")]
    public Button continueButton;
    public string battleButtonLinkName;
    public string storyButtonLinkName;
    private Button battleButton;
    private Button storyButton;
    private MapEditorInterface mapEditorInterface;

    protected override void StepStarting() {
        this.mapEditorInterface.onCastleObjectSelect += OnCastleObjectSelect;
        this.continueButton.enabled = true;
        this.continueButton.interactable = true;
        this.continueButton.onClick.AddListener(EndStep);
        TutorialObjectTracker[] componentsInChildren = GetComponentsInChildren<TutorialObjectTracker>();
        if (componentsInChildren != null) {
            if (componentsInChildren.Length > 0) {
                // Trackers are matched by child order: the first follows the battle button, the
                // second the story button, and any extra trackers keep their old targets.
                componentsInChildren[0].targetGameObject = this.battleButton.gameObject;
            }
            if (componentsInChildren.Length > 1) {
                componentsInChildren[1].targetGameObject = this.storyButton.gameObject;
            }
        }
    }
    
    protected override void StepEnding() {
        this.mapEditorInterface.onCastleObjectSelect -= OnCastleObjectSelect;
        this.continueButton.onClick.RemoveListener(EndStep);
        this.continueButton.enabled = false;
    }
    
    protected override bool CanStartStep() {
        if (this.continueButton == null) {
            return false;
        }
        this.battleButton = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, this.battleButtonLinkName);
        if (this.battleButton == null) {
            return false;
        }
        this.storyButton = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, this.storyButtonLinkName);
        if (this.storyButton == null) {
            return false;
        }
        this.mapEditorInterface = FindObjectOfType<MapEditorInterface>();
        if (this.mapEditorInterface == null) {
            return false;
        }
        return true;
    }
    
    private void OnCastleObjectSelect(CastleObject castleObject, ref bool allowSelection) {
        // Setting the ref flag to false vetoes every selection for as long as the step is
        // subscribed.
        allowSelection = false;
    }
}

/*
 * Pauses the round timer and points every child tracker at the round time Text, found by
 * timeLinkName in the linked panel, until the assigned button is clicked. CanStartStep needs the
 * button, the Text and a Gameplay. StepEnding removes the listener, disables the button and
 * resumes the timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part4Step29TutorialPanel : TutorialPanel
{
    [Header("Step Specific")]
    public Button button;
    private Gameplay gameplay;
    public string timeLinkName;
    private Text timeText;

    protected override void StepStarting() {
        // PauseRoundTimer here and UnpauseRoundTimer in StepEnding must stay paired, or the round
        // clock stays frozen after the step.
        this.gameplay.PauseRoundTimer();
        this.button.enabled = true;
        this.button.interactable = true;
        this.button.onClick.AddListener(EndStep);
        TutorialObjectTracker[] componentsInChildren = GetComponentsInChildren<TutorialObjectTracker>();
        foreach (TutorialObjectTracker tutorialObjectTracker in componentsInChildren) {
            tutorialObjectTracker.targetGameObject = this.timeText.gameObject;
        }
    }
    
    protected override void StepEnding() {
        this.button.onClick.RemoveListener(EndStep);
        this.button.enabled = false;
        this.gameplay.UnpauseRoundTimer();
    }
    
    protected override bool CanStartStep() {
        if (this.button == null) {
            return false;
        }
        this.timeText = TutorialManager.FindTutorialLinkComponent<Text>(this.linkedPanel, this.timeLinkName);
        if (this.timeText == null) {
            return false;
        }
        this.gameplay = FindObjectOfType<Gameplay>();
        if (this.gameplay == null) {
            return false;
        }
        return true;
    }
}

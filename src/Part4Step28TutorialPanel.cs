/*
 * Pauses the round timer, points the first world tracker under this panel at the scene's Cannon,
 * and ends when the assigned button is clicked. CanStartStep needs the button, a Gameplay and a
 * Cannon. StepEnding removes the click listener, disables the button and resumes the timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part4Step28TutorialPanel : TutorialPanel
{
    [Header("Step Specific")]
    public Button button;
    private Gameplay gameplay;
    private Cannon cannon;

    protected override void StepStarting() {
        this.gameplay.PauseRoundTimer();
        WorldTutorialObjectTracker componentInChildren = GetComponentInChildren<WorldTutorialObjectTracker>();
        // Only the first tracker found is retargeted, and the step still runs if there is none.
        if (componentInChildren != null) {
            componentInChildren.SetTarget(this.cannon.gameObject);
        }
        this.button.enabled = true;
        this.button.interactable = true;
        this.button.onClick.AddListener(EndStep);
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
        this.gameplay = FindObjectOfType<Gameplay>();
        if (this.gameplay == null) {
            return false;
        }
        this.cannon = FindObjectOfType<Cannon>();
        if (this.cannon == null) {
            return false;
        }
        return true;
    }
}

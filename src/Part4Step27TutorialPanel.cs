/*
 * Pauses the round timer while the tutorial waits for the assigned button to be clicked, and
 * unpauses it in StepEnding after removing the click listener. CanStartStep requires that button
 * and a Gameplay in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part4Step27TutorialPanel : TutorialPanel
{
    [Header("Step Specific")]
    public Button button;
    private Gameplay gameplay;

    protected override void StepStarting() {
        this.gameplay.PauseRoundTimer();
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
        return true;
    }
}

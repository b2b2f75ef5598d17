/*
 * Points glow and arrow trackers at buttons looked up by name in the linked panel, and ends when
 * the assigned button is clicked. CanStartStep resolves glowButtons in the order of
 * buttonLinkNames and fails if any name is not found. StepEnding also closes a PVPBoardsWindow if
 * one exists, then removes the click listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part3V2Step3TutorialPanel : TutorialPanel
{
    [Header("Step Specific")]
    public Button button;
    public string[] buttonLinkNames;
    public TutorialObjectTracker[] glows;
    public TutorialObjectTracker[] arrows;
    private Button[] glowButtons;

    protected override void StepStarting() {
        // Trackers pair with buttons by index. With 3 buttons, 2 glows and 4 arrows, glows 0 and 1
        // and arrows 0 to 2 get targets, and arrow 3 keeps its old one.
        for (int i = 0; i < glowButtons.Length; i++) {
            if (i < this.glows.Length) {
                this.glows[i].targetGameObject = this.glowButtons[i].gameObject;
            }
            if (i < this.arrows.Length) {
                this.arrows[i].targetGameObject = this.glowButtons[i].gameObject;
            }
        }
        this.button.enabled = true;
        this.button.interactable = true;
        this.button.onClick.AddListener(this.EndStep);
    }
    
    protected override void StepEnding() {
        PVPBoardsWindow pVPBoardsWindow = FindObjectOfType<PVPBoardsWindow>();
        if (pVPBoardsWindow != null) {
            pVPBoardsWindow.BtnAction_CloseWindow();
        }
        this.button.onClick.RemoveListener(this.EndStep);
        this.button.enabled = false;
    }
    
    protected override bool CanStartStep() {
        if (this.button == null) {
            return false;
        }
        this.glowButtons = new Button[buttonLinkNames.Length];
        for (int i = 0; i < buttonLinkNames.Length; i++) {
            this.glowButtons[i] = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, buttonLinkNames[i]);
            if (this.glowButtons[i] == null) {
                return false;
            }
        }
        return true;
    }
}

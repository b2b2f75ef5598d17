/*
 * Waits for the player's character to start a skill. CanStartStep resolves one Button per name in
 * buttonLinkNames from the linked panel, plus the HeroHUD, the Gameplay and the first entry of
 * AllPlayers, and any missing piece keeps the step from starting. StepStarting enables those
 * buttons, hides the castle heart, shows mana glows and subscribes EndStep to onStartSkill, and
 * StepEnding reverses each change.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part2Step4TutorialPanel : TutorialPanel
{
    [Header("Step Specific")]
    public string[] buttonLinkNames;
    private Button[] buttons;
    private PlayerCharacter playerChar;
    private Gameplay gameplay;
    private HeroHUD heroHUD;

    protected override void StepStarting() {
        this.playerChar.onStartSkill += this.EndStep;
        Button[] array = this.buttons;
        foreach (Button button in array) {
            button.enabled = true;
        }
        gameplay.castleHeart.gameObject.SetActive(false);
        TutorialObjectTracker[] componentsInChildren = GetComponentsInChildren<TutorialObjectTracker>();
        foreach (TutorialObjectTracker tutorialObjectTracker in componentsInChildren) {
            // Every tracker points at the second resolved button, so buttonLinkNames needs at
            // least two entries for this index to exist.
            tutorialObjectTracker.targetGameObject = this.buttons[1].gameObject;
        }
        this.heroHUD.ShowManaGlows();
    }
    
    protected override void StepEnding() {
        this.playerChar.onStartSkill -= this.EndStep;
        Button[] array = this.buttons;
        foreach (Button button in array) {
            button.enabled = false;
        }
        gameplay.castleHeart.gameObject.SetActive(true);
        this.heroHUD.HideManaGlows();
    }
    
    protected override bool CanStartStep() {
        // The array is sized to the name list so buttons[i] always matches buttonLinkNames[i].
        this.buttons = new Button[buttonLinkNames.Length];
        for (int i = 0; i < buttonLinkNames.Length; i++) {
            this.buttons[i] = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, buttonLinkNames[i]);
            if (this.buttons[i] == null) {
                return false;
            }
        }
        this.heroHUD = FindObjectOfType<HeroHUD>();
        if (this.heroHUD == null) {
            return false;
        }
        this.gameplay = FindObjectOfType<Gameplay>();
        if (this.gameplay == null) {
            return false;
        }
        this.playerChar = this.gameplay.AllPlayers[0];
        if (this.playerChar == null) {
            return false;
        }
        return true;
    }
}

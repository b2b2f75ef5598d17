/*
 * Highlights a named city on the 2D meta map and ends when the assigned button is clicked.
 * CanStartStep finds the MetaMap2dInterface and searches its hierarchy for City2Name with
 * GameManager.FindRecursively. StepStarting points every child tracker at that city and hooks
 * EndStep to the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part3V2Step5TutorialPanel : TutorialPanel
{
    [Header("Step Specific")]
    public Button button;
    public string City2Name = "Kingdom01-Citiy-02";
    private GameObject city2GO;
    private MetaMap2dInterface metaMap;

    protected override void StepStarting() {
        TutorialObjectTracker[] componentsInChildren = base.gameObject.GetComponentsInChildren<TutorialObjectTracker>();
        foreach (TutorialObjectTracker tutorialObjectTracker in componentsInChildren) {
            tutorialObjectTracker.targetGameObject = this.city2GO;
        }
        this.button.enabled = true;
        this.button.interactable = true;
        this.button.onClick.AddListener(EndStep);
    }
    
    protected override void StepEnding() {
        this.button.onClick.RemoveListener(EndStep);
        this.button.enabled = false;
        // Map scrolling is switched on when the step ends, whatever state it was in before.
        this.metaMap.scrollRect.enabled = true;
    }
    
    protected override bool CanStartStep() {
        if (this.button == null) {
            return false;
        }
        this.metaMap = FindObjectOfType<MetaMap2dInterface>();
        if (this.metaMap == null) {
            return false;
        }
        this.city2GO = GameManager.FindRecursively(this.metaMap.gameObject, this.City2Name);
        if (this.city2GO == null) {
            return false;
        }
        return true;
    }
}

/*
 * Waits for a press of a button found by link name on the linked panel. CanStartStep stores the
 * button, StepStarting makes it clickable and sends its click to EndStep, and StepEnding removes
 * that listener and disables it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonLinkTutorialPanel : TutorialPanel {
	[Header("Step Specific")]
	public string buttonLinkName;
	public bool setTutorialObjectTrackers;

	Button button;

	protected override void StepStarting () {
		button.enabled = true;
        button.interactable = true;
        button.onClick.AddListener(EndStep);

		// Points every child tracker at the button so they follow it.
		foreach (TutorialObjectTracker panelChild in GetComponentsInChildren<TutorialObjectTracker>()) {
			panelChild.targetGameObject = button.gameObject;
		}
	}

	protected override void StepEnding () {
		button.onClick.RemoveListener(EndStep);
		button.enabled = false;
	}

	protected override bool CanStartStep () {
		button = TutorialManager.FindTutorialLinkComponent<Button>(linkedPanel, buttonLinkName);
		if (button == null) {
			return false;
		}

		return true;
	}
}

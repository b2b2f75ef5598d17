/*
 * Waits for a press of a button assigned in the Inspector while refusing castle object selections.
 * CanStartStep requires both the button and a MapEditorInterface in the scene. StepStarting and
 * StepEnding add and remove the selection veto alongside the click listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonNoCastleObjectSelectionTutorialPanel : TutorialPanel {
	[Header("Step Specific")]
	public Button button;
	public bool setTutorialObjectTrackers;

	MapEditorInterface mapEditorInterface;

	protected override void StepStarting () {
		mapEditorInterface.onCastleObjectSelect += OnCastleObjectSelect;
		button.enabled = true;
        button.interactable = true;
        button.onClick.AddListener(EndStep);

		foreach (TutorialObjectTracker panelChild in GetComponentsInChildren<TutorialObjectTracker>()) {
			panelChild.targetGameObject = button.gameObject;
		}
	}

	protected override void StepEnding () {
		// Without this unsubscribe, the veto handler would stay on the event and keep blocking
		// selections after the step.
		mapEditorInterface.onCastleObjectSelect -= OnCastleObjectSelect;
		button.onClick.RemoveListener(EndStep);
		button.enabled = false;
	}

	protected override bool CanStartStep () {
		if (button == null) {
			return false;
		}

		mapEditorInterface = FindObjectOfType<MapEditorInterface>();
		if (mapEditorInterface == null) {
			return false;
		}

		return true;
	}

	void OnCastleObjectSelect (CastleObject castleObject, ref bool allowSelection) {
		allowSelection = false;
	}
}

/*
 * Waits for the player to press a button found by link name on the linked panel, and refuses every
 * castle object selection in the map editor until then. CanStartStep looks up the button and the
 * scene's MapEditorInterface. StepStarting uses both, so it relies on CanStartStep having returned
 * true. StepStarting adds the selection veto and the click listener, and StepEnding removes them.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonLinkNoCastleObjectSelectionTutorialPanel : TutorialPanel {
	[Header("Step Specific")]
	public string buttonLinkName;
	public bool setTutorialObjectTrackers;

	Button button;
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
		mapEditorInterface.onCastleObjectSelect -= OnCastleObjectSelect;
		button.onClick.RemoveListener(EndStep);
		button.enabled = false;
	}

	protected override bool CanStartStep () {
		button = TutorialManager.FindTutorialLinkComponent<Button>(linkedPanel, buttonLinkName);
		if (button == null) {
			Debug.LogError("Could not find button");
			return false;
		}

		mapEditorInterface = FindObjectOfType<MapEditorInterface>();
		if (mapEditorInterface == null) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Setting the ref flag to false refuses each selection for as long as this handler stays
	/// subscribed.
	/// </summary>
	void OnCastleObjectSelect (CastleObject castleObject, ref bool allowSelection) {
		allowSelection = false;
	}
}

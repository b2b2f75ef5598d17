/*
 * Ends a tutorial step when a toggle, found by link name on the linked panel, is switched on.
 * CanStartStep must find the toggle before StepStarting enables it, subscribes to its value
 * changes and points each child TutorialObjectTracker at it. Turning the toggle off is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleLinkTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public string toggleLinkName;
	public bool setTutorialObjectTrackers;

	private Toggle toggle;

	protected override void StepStarting()
	{
		toggle.enabled = true;
		toggle.interactable = true;
		toggle.onValueChanged.AddListener(OnToggleValueChanged);

		var trackers = GetComponentsInChildren<TutorialObjectTracker>();
		foreach (var tracker in trackers)
		{
			tracker.targetGameObject = toggle.gameObject;
		}
	}

	protected override void StepEnding()
	{
		toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
	}

	protected override bool CanStartStep()
	{
		this.toggle = TutorialManager.FindTutorialLinkComponent<Toggle>(this.linkedPanel, toggleLinkName);

		if (this.toggle == null)
		{
			return false;
		}

		return true;
	}

	private void OnToggleValueChanged(bool value)
	{
		if (value)
		{
			EndStep();
		}
	}
}

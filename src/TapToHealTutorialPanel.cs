/*
 * Ends a tutorial step when the player clicks a button found by link name on the linked panel, or
 * when that button's object becomes inactive. StepStarting enables the button, wires EndStep to
 * its click and points each child TutorialObjectTracker at it. StepEnding removes the listener and
 * disables the button again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class TapToHealTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public string buttonLinkName;
	public bool setTutorialObjectTrackers;

	private Button button;

	private void Update()
	{
		if (isActive && button.gameObject.activeInHierarchy == false)
		{
			EndStep();
		}
	}

	protected override void StepStarting()
	{
		button.enabled = true;
		button.interactable = true;
		button.onClick.AddListener(EndStep);

		var trackers = GetComponentsInChildren<TutorialObjectTracker>();
		foreach (var tracker in trackers)
		{
			tracker.targetGameObject = button.gameObject;
		}
	}

	protected override void StepEnding()
	{
		button.onClick.RemoveListener(EndStep);
		button.enabled = false;
	}

	protected override bool CanStartStep()
	{
		this.button = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, buttonLinkName);

		if (this.button == null)
		{
			return false;
		}

		return true;
	}
}

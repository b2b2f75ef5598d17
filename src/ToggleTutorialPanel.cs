/*
 * Ends a tutorial step when the inspector-assigned toggle is switched on. The step cannot start
 * without a toggle, and StepEnding only unsubscribes, so the toggle stays enabled afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public Toggle toggle;

	protected override void StepStarting()
	{
		toggle.enabled = true;
		toggle.interactable = true;
		toggle.onValueChanged.AddListener(OnToggleValueChanged);
	}

	protected override void StepEnding()
	{
		toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
	}

	protected override bool CanStartStep()
	{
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

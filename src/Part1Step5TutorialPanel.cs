/*
 * Shows a row of linked toggles, each with a matching arrow and glow, and ends the step when the
 * serialized button is clicked. CanStartStep resolves every toggle by link name, and StepEnding
 * turns the toggles back on.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part1Step5TutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public Button button;

	public string[] toggleLinkNames;

	public TutorialObjectTracker[] arrows;

	public TutorialObjectTracker[] glows;

	private Toggle[] toggles;

	protected override void StepStarting()
	{
		for (int i = 0; i < this.toggles.Length; i++)
		{
			this.toggles[i].interactable = true;
			// With interactable set but the component disabled, the toggle keeps its normal look
			// while not responding until StepEnding re-enables it.
			this.toggles[i].enabled = false;
			// Pairing is by index; e.g. three toggles with two arrows leave the third toggle
			// without an arrow, and extra trackers are left untouched.
			if (i < this.arrows.Length)
			{
				this.arrows[i].targetGameObject = this.toggles[i].gameObject;
			}
			if (i < this.glows.Length)
			{
				this.glows[i].targetGameObject = this.toggles[i].gameObject;
			}
		}
		this.button.enabled = true;
		this.button.interactable = true;
		this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(base.EndStep));
	}

	protected override void StepEnding()
	{
		Toggle[] array = this.toggles;
		for (int i = 0; i < array.Length; i++)
		{
			Toggle toggle = array[i];
			toggle.enabled = true;
		}
		this.button.onClick.RemoveListener(new UnityEngine.Events.UnityAction(base.EndStep));
		this.button.enabled = false;
	}

	protected override bool CanStartStep()
	{
		if (this.button == null)
		{
			return false;
		}
		this.toggles = new Toggle[this.toggleLinkNames.Length];
		for (int i = 0; i < this.toggleLinkNames.Length; i++)
		{
			this.toggles[i] = TutorialManager.FindTutorialLinkComponent<Toggle>(this.linkedPanel, this.toggleLinkNames[i]);
			if (this.toggles[i] == null)
			{
				return false;
			}
		}
		return true;
	}
}

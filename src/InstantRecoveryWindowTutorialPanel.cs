/*
 * Points child trackers at a linked button and ends the step either when that button is clicked
 * or, through Update, as soon as the scene's InstantRecoveryInterface stops counting down.
 * CanStartStep must cache both the button and the interface, since StepStarting and Update use
 * them without checks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InstantRecoveryWindowTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public string buttonLinkName;

	public bool setTutorialObjectTrackers;

	private Button button;

	private InstantRecoveryInterface recoveryInterface;

	private void Update()
	{
		// The && short-circuits, so recoveryInterface is not read while the step is inactive.
		if (this.isActive && !this.recoveryInterface.isCountingDown)
		{
			this.EndStep();
		}
	}

	protected override void StepStarting()
	{
		this.button.enabled = true;
		this.button.interactable = true;
		this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(base.EndStep));
		TutorialObjectTracker[] componentsInChildren = base.GetComponentsInChildren<TutorialObjectTracker>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].targetGameObject = this.button.gameObject;
		}
	}

	protected override void StepEnding()
	{
		this.button.onClick.RemoveListener(new UnityEngine.Events.UnityAction(base.EndStep));
		this.button.enabled = false;
	}

	protected override bool CanStartStep()
	{
		this.button = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, this.buttonLinkName);
		if (this.button == null)
		{
			return false;
		}
		this.recoveryInterface = UnityEngine.Object.FindObjectOfType<InstantRecoveryInterface>();
		return !(this.recoveryInterface == null);
	}
}

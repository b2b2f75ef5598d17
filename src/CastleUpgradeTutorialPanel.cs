/*
 * Drives a tutorial step around one linked button: CanStartStep caches the button and the scene's
 * CastleHeartUpgrade, and StepStarting enables the button, listens for its clicks and points every
 * child tracker at it. StepEnding detaches the listener and disables the button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CastleUpgradeTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public string buttonLinkName;

	public bool setTutorialObjectTrackers;

	private Button button;

	private CastleHeartUpgrade castleHeartUpgrade;

	protected override void StepStarting()
	{
		this.button.enabled = true;
		this.button.interactable = true;
		this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonClicked));
		TutorialObjectTracker[] componentsInChildren = base.GetComponentsInChildren<TutorialObjectTracker>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].targetGameObject = this.button.gameObject;
		}
	}

	protected override void StepEnding()
	{
		this.button.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnButtonClicked));
		this.button.enabled = false;
	}

	protected override bool CanStartStep()
	{
		this.button = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, this.buttonLinkName);
		if (this.button == null)
		{
			return false;
		}
		this.castleHeartUpgrade = UnityEngine.Object.FindObjectOfType<CastleHeartUpgrade>();
		return !(this.castleHeartUpgrade == null);
	}

	public void OnButtonClicked()
	{
		// Unity's overloaded null comparison also treats a destroyed upgrade object as null, so a
		// destroyed window lets the click end the step too.
		if (this.castleHeartUpgrade == null || this.castleHeartUpgrade.isClosing)
		{
			this.EndStep();
		}
	}
}

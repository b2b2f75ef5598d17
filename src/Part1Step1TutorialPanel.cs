/*
 * Points every child tracker at a linked button and ends the step on its click. CanStartStep
 * requires a HeroInterface in the scene and the link to resolve before StepStarting runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Part1Step1TutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public string buttonLinkName;

	public bool setTutorialObjectTrackers;

	private Button button;

	/// <summary>
	/// Only checked for presence in CanStartStep; nothing else here reads it.
	/// </summary>
	private HeroInterface heroMenu;

	protected override void StepStarting()
	{
		TutorialObjectTracker[] componentsInChildren = base.GetComponentsInChildren<TutorialObjectTracker>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].targetGameObject = this.button.gameObject;
		}
		base.StartCoroutine(this.WaitForLoad());
	}

	/// <summary>
	/// Everything before the first yield runs inside StartCoroutine, so the button is live before
	/// StepStarting returns; the one-frame yield afterwards does nothing further.
	/// </summary>
	private IEnumerator WaitForLoad()
	{
		this.button.enabled = true;
		this.button.interactable = true;
		this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(base.EndStep));
		yield return null;
		yield break;
	}

	protected override void StepEnding()
	{
		this.button.onClick.RemoveListener(new UnityEngine.Events.UnityAction(base.EndStep));
		this.button.enabled = false;
	}

	protected override bool CanStartStep()
	{
		this.heroMenu = UnityEngine.Object.FindObjectOfType<HeroInterface>();
		if (this.heroMenu == null)
		{
			return false;
		}
		this.button = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, this.buttonLinkName);
		return !(this.button == null);
	}
}

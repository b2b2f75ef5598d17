/*
 * Ends on a click of the serialized button while three sets of trackers highlight other map
 * elements: the party HUD and castle buttons, found through tutorial links, and a city object
 * found by name under the scene's MetaMap2dInterface. CanStartStep resolves all of these and fails
 * on the first missing one, and StepStarting relies on every one of them being set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MetaMapAdventureBeginsTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public Button button;

	public string partyHudButtonLinkName;

	/// <summary>
	/// Filled in the inspector; StepStarting gives every entry a target but never changes the
	/// count, and an empty array just highlights nothing.
	/// </summary>
	public TutorialObjectTracker[] partyHudTrackers;

	public string castleButtonLinkName;

	public TutorialObjectTracker[] castleTrackers;

	public string City2Name = "Kingdom01-Citiy-02";

	public TutorialObjectTracker[] cityTrackers;

	private Button partyHudButton;

	private Button castleButton;

	private GameObject city2GO;

	private MetaMap2dInterface metaMap;

	protected override void StepStarting()
	{
		this.button.enabled = true;
		this.button.interactable = true;
		this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(base.EndStep));
		TutorialObjectTracker[] array = this.partyHudTrackers;
		for (int i = 0; i < array.Length; i++)
		{
			TutorialObjectTracker tutorialObjectTracker = array[i];
			tutorialObjectTracker.targetGameObject = this.partyHudButton.gameObject;
		}
		array = this.castleTrackers;
		for (int i = 0; i < array.Length; i++)
		{
			TutorialObjectTracker tutorialObjectTracker2 = array[i];
			tutorialObjectTracker2.targetGameObject = this.castleButton.gameObject;
		}
		array = this.cityTrackers;
		for (int i = 0; i < array.Length; i++)
		{
			TutorialObjectTracker tutorialObjectTracker3 = array[i];
			tutorialObjectTracker3.targetGameObject = this.city2GO;
		}
	}

	protected override void StepEnding()
	{
		this.button.onClick.RemoveListener(new UnityEngine.Events.UnityAction(base.EndStep));
		// Only the click listener and button state are undone here; the trackers keep the targets
		// set at start.
		this.button.enabled = false;
	}

	protected override bool CanStartStep()
	{
		if (this.button == null)
		{
			return false;
		}
		this.partyHudButton = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, this.partyHudButtonLinkName);
		if (this.partyHudButton == null)
		{
			return false;
		}
		this.castleButton = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, this.castleButtonLinkName);
		if (this.castleButton == null)
		{
			return false;
		}
		this.metaMap = UnityEngine.Object.FindObjectOfType<MetaMap2dInterface>();
		if (this.metaMap == null)
		{
			return false;
		}
		this.city2GO = GameManager.FindRecursively(this.metaMap.gameObject, this.City2Name);
		return !(this.city2GO == null);
	}
}

/*
 * Targets one button inside a shop entry: CanStartStep finds the linked panel, picks the first
 * MapEditorObject child whose data has the wanted internal name, then looks for a child with the
 * given name under that entry and takes its Button. StepStarting enables the button so a click
 * ends the step and optionally aims child trackers at it; StepEnding detaches and disables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapShopItemTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public string mapEditorObjectInternalName;

	public string buttonGameObjectName;

	public bool setTutorialObjectTracker;

	private Button button;

	protected override void StepStarting()
	{
		if (this.setTutorialObjectTracker)
		{
			TutorialObjectTracker[] componentsInChildren = base.gameObject.GetComponentsInChildren<TutorialObjectTracker>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].targetGameObject = this.button.gameObject;
			}
		}
		this.button.enabled = true;
		this.button.interactable = true;
		this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(base.EndStep));
	}

	protected override void StepEnding()
	{
		this.button.onClick.RemoveListener(new UnityEngine.Events.UnityAction(base.EndStep));
		this.button.enabled = false;
	}

	protected override bool CanStartStep()
	{
		Panel panel = TutorialManager.FindPanel(this.linkedPanel);
		if (panel == null)
		{
			return false;
		}
		MapEditorObject mapEditorObject = null;
		MapEditorObject[] componentsInChildren = panel.GetComponentsInChildren<MapEditorObject>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			// The break keeps the first match, so duplicate internal names resolve to the entry
			// found first among the panel's children.
			if (componentsInChildren[i].objectData.internalName == this.mapEditorObjectInternalName)
			{
				mapEditorObject = componentsInChildren[i];
				break;
			}
		}
		if (mapEditorObject == null)
		{
			return false;
		}
		GameObject gameObject = GameManager.FindRecursively(mapEditorObject.gameObject, this.buttonGameObjectName);
		if (gameObject == null)
		{
			return false;
		}
		this.button = gameObject.GetComponent<Button>();
		return !(this.button == null);
	}
}

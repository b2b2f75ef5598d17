/*
 * Follows the same flow as the inventory free-buy step but against the scene's MapEditorShop.
 * CanStartStep has the shop prepare the named map editor object for a free buy and keeps its place
 * button. StepStarting enables that button so a click ends the step, optionally aims child
 * trackers at it and disables scroll views that are currently on; StepEnding restores both.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorFreeBuyTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public string itemInternalName;

	public bool setTutorialObjectTracker;

	public bool disableScrollRects = true;

	private Button button;

	private ScrollRect[] scrollRects;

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
		if (this.disableScrollRects)
		{
			// Capturing only the enabled scroll rects lets StepEnding restore the prior state
			// instead of enabling every scroll view in the scene.
			this.scrollRects = Array.FindAll(UnityEngine.Object.FindObjectsOfType<ScrollRect>(), (ScrollRect s) => s.enabled);
			if (this.scrollRects != null)
			{
				for (int j = 0; j < this.scrollRects.Length; j++)
				{
					this.scrollRects[j].enabled = false;
				}
			}
		}
	}

	protected override void StepEnding()
	{
		// A new delegate to the same method on the same instance compares equal, so this detaches
		// the listener added at start.
		this.button.onClick.RemoveListener(new UnityEngine.Events.UnityAction(base.EndStep));
		this.button.enabled = false;
		if (this.disableScrollRects && this.scrollRects != null)
		{
			for (int i = 0; i < this.scrollRects.Length; i++)
			{
				this.scrollRects[i].enabled = true;
			}
		}
	}

	protected override bool CanStartStep()
	{
		MapEditorShop mapEditorShop = UnityEngine.Object.FindObjectOfType<MapEditorShop>();
		if (mapEditorShop == null)
		{
			Debug.LogError("Could not find MapEditorShop");
			return false;
		}
		MapEditorObject mapEditorObject = mapEditorShop.SetFreeBuyMapEditorObject(this.itemInternalName);
		if (mapEditorObject == null)
		{
			Debug.LogError("Could not find InventoryObject");
			return false;
		}
		this.button = mapEditorObject.placeButton;
		if (this.button == null)
		{
			Debug.LogErrorFormat("Button component not found", new object[0]);
			return false;
		}
		return true;
	}
}

/*
 * Holds the player in the map editor until the castle room is dragged to a set spot. CanStartStep
 * finds the MapEditorInterface, resolves every linked button and records the heart room's position
 * as the camera target. StepStarting hooks the editor's select, move and drag events and aims the
 * world trackers, and StepEnding unhooks them and re-enables the buttons. While the step is
 * active, Update keeps the buttons off and the camera on the heart room.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class DragRoomTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public Vector3 placementLocation;

	/// <summary>
	/// Added to placementLocation only for the world trackers' target; the drag check in OnRoomDrag
	/// compares against placementLocation alone.
	/// </summary>
	public Vector3 offset = new Vector3(256.4f, 0f, -101.6f);

	public float cameraDistance = 10f;

	public Vector3 cameraPositionOffset;

	public string[] buttonLinkNames;

	private List<Button> buttons;

	private MapEditorInterface mapEditorInterface;

	private Vector3 cameraTarget;

	private void Update()
	{
		if (!this.isActive)
		{
			return;
		}
		foreach (Button current in this.buttons)
		{
			current.enabled = false;
		}
		// Pulls the camera back along its own view direction from the target; e.g. target (0,0,0),
		// no position offset, forward (0,0,1) and distance 10 give (0,0,-10). DOKill first drops
		// any running tween, so only one 0.6 second move is in flight even though it restarts
		// every frame.
		Vector3 endValue = this.cameraTarget + this.cameraPositionOffset - CameraManager.Instance.gameCamera.transform.forward * this.cameraDistance;
		CameraManager.Instance.gameCamera.transform.DOKill(false);
		CameraManager.Instance.gameCamera.transform.DOMove(endValue, 0.6f, false);
	}

	protected override void StepStarting()
	{
		this.mapEditorInterface.onCastleObjectSelect += new MapEditorInterface.OnCastleObjectSelect(this.OnCastleObjectSelect);
		this.mapEditorInterface.onItemMoveConfirm += new MapEditorInterface.OnItemMoveConfirm(this.OnItemMoveConfirm);
		this.mapEditorInterface.onItemMoveCancel += new MapEditorInterface.OnItemMoveCancel(this.OnItemMoveCancel);
		this.mapEditorInterface.onRoomDrag += new MapEditorInterface.OnRoomDrag(this.OnRoomDrag);
		WorldTutorialObjectTracker[] componentsInChildren = base.GetComponentsInChildren<WorldTutorialObjectTracker>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].SetTarget(this.placementLocation + this.offset);
		}
	}

	protected override void StepEnding()
	{
		this.mapEditorInterface.onCastleObjectSelect -= new MapEditorInterface.OnCastleObjectSelect(this.OnCastleObjectSelect);
		this.mapEditorInterface.onItemMoveConfirm -= new MapEditorInterface.OnItemMoveConfirm(this.OnItemMoveConfirm);
		this.mapEditorInterface.onItemMoveCancel -= new MapEditorInterface.OnItemMoveCancel(this.OnItemMoveCancel);
		this.mapEditorInterface.onRoomDrag -= new MapEditorInterface.OnRoomDrag(this.OnRoomDrag);
		foreach (Button current in this.buttons)
		{
			current.enabled = true;
		}
	}

	protected override bool CanStartStep()
	{
		this.mapEditorInterface = UnityEngine.Object.FindObjectOfType<MapEditorInterface>();
		if (this.mapEditorInterface == null)
		{
			return false;
		}
		this.buttons = new List<Button>();
		string[] array = this.buttonLinkNames;
		for (int i = 0; i < array.Length; i++)
		{
			string linkName = array[i];
			Button button = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, linkName);
			if (button == null)
			{
				// One missing link aborts the start, leaving the list partly filled; an empty
				// buttonLinkNames array passes with no buttons to hold.
				return false;
			}
			this.buttons.Add(button);
		}
		this.cameraTarget = this.mapEditorInterface.castleBuilderScript.HeartRoom.transform.position;
		return true;
	}

	public void OnCastleObjectSelect(CastleObject castleObject, ref bool allowSelection)
	{
		allowSelection = false;
	}

	public void OnItemMoveConfirm(CastleObject castleObject, ref bool allowMove)
	{
		allowMove = false;
	}

	public void OnItemMoveCancel(CastleObject castleObject, ref bool allowCancel)
	{
		allowCancel = false;
	}

	public void OnRoomDrag(CastleObject castleObject, Vector3 newPosition, ref bool allowRoomDrag)
	{
		// A drop more than 1 unit from placementLocation is vetoed; e.g. a position off by
		// (0.5,0,0.5) has length about 0.71, so the flag is left as the caller set it and the step
		// ends.
		if ((newPosition - this.placementLocation).magnitude > 1f)
		{
			allowRoomDrag = false;
			return;
		}
		this.EndStep();
	}
}

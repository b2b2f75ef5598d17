/*
 * Guides the player through placing a room by hooking the map editor's select, move and drag
 * events. CanStartStep finds the MapEditorInterface, resolves the linked buttons and records the
 * heart room position, and fails if any of these is missing. StepStarting and StepEnding subscribe
 * and unsubscribe the handlers. While the step is active, Update keeps those buttons disabled and
 * tweens the camera to the heart room. Selecting the current item while it is placeable within one
 * unit of placementLocation ends the step.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class TapRoomTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public Vector3 placementLocation;
	/// <summary>
	/// Added to placementLocation to give the tracker targets; with placementLocation at (0,0,0)
	/// the trackers point at (256.4, 0, -101.6).
	/// </summary>
	public Vector3 offset   = new Vector3(256.4f, 0, -101.6f);
	public float cameraDistance = 10;
	public Vector3 cameraPositionOffset = new Vector3();
	public string[] buttonLinkNames;

	private List<Button> buttons;
	private MapEditorInterface mapEditorInterface;

	private Vector3 cameraTarget;

	private void Update()
	{
		if (isActive)
		{
			foreach (var button in buttons)
			{
				button.enabled = false;
			}
			// Backs away from the target along the camera's forward axis, so a camera facing
			// straight down with cameraDistance 10 ends up 10 units above cameraTarget plus
			// cameraPositionOffset.
			Vector3 position = cameraTarget + cameraPositionOffset - Utilities.CameraManager.Instance.gameCamera.transform.forward * cameraDistance;
			Utilities.CameraManager.Instance.gameCamera.transform.DOKill();
			Utilities.CameraManager.Instance.gameCamera.transform.DOMove(position, 0.6f);
		}
	}

	protected override void StepStarting()
	{
		mapEditorInterface.onCastleObjectSelect += this.OnCastleObjectSelect;
		mapEditorInterface.onItemMoveConfirm += this.OnItemMoveConfirm;
		mapEditorInterface.onItemMoveCancel += this.OnItemMoveCancel;
		mapEditorInterface.onRoomDrag += this.OnRoomDrag;

		var trackers = this.GetComponentsInChildren<WorldTutorialObjectTracker>();
		foreach(var tracker in trackers)
		{
			tracker.SetTarget(this.placementLocation + offset);
		}
	}

	protected override void StepEnding()
	{
		this.mapEditorInterface.onCastleObjectSelect -= this.OnCastleObjectSelect;
		this.mapEditorInterface.onItemMoveConfirm -= this.OnItemMoveConfirm;
		this.mapEditorInterface.onItemMoveCancel -= this.OnItemMoveCancel;
		this.mapEditorInterface.onRoomDrag -= this.OnRoomDrag;

		foreach (var button in buttons)
		{
			button.enabled = true;
		}
	}

	protected override bool CanStartStep()
	{
		mapEditorInterface = Object.FindObjectOfType<MapEditorInterface>();

		if (mapEditorInterface == null)
		{
			return false;
		}

		buttons = new List<Button>();

		foreach(var buttonName in buttonLinkNames)
		{
			var button = TutorialManager.FindTutorialLinkComponent<Button>(this.linkedPanel, buttonName);
			if(button == null)
			{
				return false;
			}
			buttons.Add(button);
		}

		cameraTarget = this.mapEditorInterface.castleBuilderScript.HeartRoom.transform.position;

		return true;
	}

	public void OnCastleObjectSelect(CastleObject castleObject, ref bool allowSelection)
	{
		// can't select a different object
		if (castleObject != mapEditorInterface.curSelectedItem)
		{
			allowSelection = false;
			return;
		}

		// if can't be placed.. NO
		if (castleObject.CanBePlaced != true)
		{
			allowSelection = false;
			return;
		}

		// too far away... NO
		if ((castleObject.transform.localPosition - placementLocation).magnitude > 1.0f)
		{
			allowSelection = false;
			return;
		}

		EndStep();
	}

	public void OnItemMoveConfirm(CastleObject castleObject, ref bool allowMove)
	{
		// Confirming and cancelling a move are both refused while the step runs.
		allowMove = false;
	}

	public void OnItemMoveCancel(CastleObject castleObject, ref bool allowCancel)
	{
		allowCancel = false;
	}

	public void OnRoomDrag(CastleObject castleObject, Vector3 newPosition, ref bool allowRoomDrag)
	{
		if ((newPosition - placementLocation).magnitude > 1.0f)
		{
			allowRoomDrag = false;
			return;
		}
	}
}

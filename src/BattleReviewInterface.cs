/*
 * Shows a past defence of the player's castle as a review. The base castle viewer loads the
 * castle, and this screen marks which side won. It then fetches the battle details from the server
 * and waits until both the castle and the details are ready. At that point it applies each
 * recorded health value, marks dead items and shows the loot and the battle duration. Initialize
 * must run before the screen appears, because ScreenWillAppear reads the battle log and attacker
 * it stores, and taps on enemy-layer objects open an item window through the menu manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Utilities;
using ExtensionMethods;

/// <summary>
/// Battle Review Page Interface Page Controller
/// </summary>

public class BattleReviewInterface : CastleViewerInterface
{
	public GameObject goWin;
	public GameObject goLose;
	
	private PlayerData _attacker;
	private BattleLogEntry _battleLog;

	public void Initialize(PlayerData pPlayerData, PlayerData pAttackerData, BattleLogEntry pBattleLogEntry)
	{
		_battleLog = pBattleLogEntry;
		_attacker = pAttackerData;

		base.Initialize(pPlayerData);

		goWin.SetActive(_battleLog.IsDefenderWon);
		goLose.SetActive(_battleLog.IsAttackerWon);

		// Loot labels start at zero and get the real amounts in ScreenWillAppear, once the details
		// request has been handled.
		textGoldLootValue.text = "0";
		textWoodLootValue.text = "0";
		textIronLootValue.text = "0";
		textElixirLootValue.text = "0";
		
		ownersUsernameText.text = _battleLog.attackerName;
		// The duration is formatted through a DateTime built from the span's ticks, so 95 seconds
		// reads 01:35; hours are not shown, so 3,700 seconds reads 01:40.
		textCastleTime.text = new DateTime(_battleLog.timeTaken.Ticks).ToString("mm':'ss");

		// Load the badge of the attacker
		SetBadge();
	}

	public override IEnumerator ScreenWillAppear()
	{
		yield return StartCoroutine(base.ScreenWillAppear());

		ownersUsernameText.text = _battleLog.attackerName;

		SetBadge();

		// Get the battle log details from the Server
		PHPRequest replayRequest = PHPConnectManager.Instance.SendRequest_GetBattleLogDetails(_battleLog);

		// Polls once per frame until the castle builder exists and has loaded, and the details
		// request is handled with details filled in; everything below reads both the loaded rooms
		// and the details, so it cannot run earlier.
		while (castleBuilderScript == null ||
			!castleBuilderScript.IsCastleLoaded ||
			_battleLog.details == null ||
			!replayRequest.isHandled)
		{

			yield return new WaitForEndOfFrame();

		}

		// Displaying the health of the Castle Heart
		_battleLog.details.SetHealthOfItem(castleBuilderScript.Heart.myActor, castleBuilderScript.Heart.ObjectData);

		// The heart counts as dead at zero or below; room objects use IsItemDead instead.
		if (_battleLog.details.castleHeartHealth <= 0.0f)
		{
			castleBuilderScript.Heart.ShowDeadIcon();
		}

		foreach (PlaceableRoom roomScript in castleBuilderScript.AllRooms)
		{
			foreach (PlaceableObject entityScript in roomScript.allRoomObjects)
			{
				Actor myActor = entityScript.GetComponent<Actor>();

				_battleLog.details.SetHealthOfItem(myActor, entityScript.ObjectData);
				
				if (_battleLog.details.IsItemDead(myActor))
				{
					entityScript.ShowDeadIcon();
				}
				
				// Disable all hooks.
				Collider[] hookObjs = entityScript.gameObject.GetComponentsInChildren<Collider>();
				// Every collider on the object and its children is switched off, then the object's
				// box collider alone is turned back on as a trigger, leaving it as the object's
				// only enabled collider.
				for (int i = 0; i < hookObjs.Length; ++i)
				{
					hookObjs[i].enabled = false;
				}

				if (entityScript.boxCollider)
				{
					entityScript.boxCollider.enabled = true;
					entityScript.boxCollider.isTrigger = true;
				}
			}
		}
		
		textGoldLootValue.text = _battleLog.softCashWon.ToCurrencyString();
		textWoodLootValue.text = _battleLog.woodWon.ToCurrencyString();
		textIronLootValue.text = _battleLog.ironWon.ToCurrencyString();
		textElixirLootValue.text = _battleLog.elixirWon.ToCurrencyString();
		textCastleTime.text = new DateTime(_battleLog.timeTaken.Ticks).ToString("mm':'ss");
	}

	protected override void SetCameraPosition()
	{
		CameraManager.Instance.SetGameCameraMode(GameCameraMode.BattleReview);

		base.SetCameraPosition();
	}

	protected override void Update()
	{
		base.Update();

		// A tap counts only on mouse release when the pointer is not over UI or a player menu
		// object and no camera pan or inertia pan is running.
		if (Input.GetMouseButtonUp(0) &&
			!InputUtils.IsPointerOverUIOrPlayerMenuObject() &&
			!CamMovementUtils.IsPanningCamera &&
			!CamMovementUtils.IsInertiaPanning)
		{
			CamMovementUtils.MouseDownPosition = Input.mousePosition;
			CamMovementUtils.IsInertiaPanning = false;

			int layerMask = 0;
			// The mask holds a single bit for the enemy layer; if that layer were index 9 the mask
			// would be 512, so the 500-unit ray ignores every other layer.
			layerMask |= (1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY));

			Ray cameraRay = CameraManager.Instance.gameCamera.ScreenPointToRay(Input.mousePosition);

			RaycastHit hitInfo;
			if (Physics.Raycast(cameraRay, out hitInfo,500.0f,layerMask))
			{
				CastleObject obj = hitInfo.collider.gameObject.GetComponent<CastleObject>(); //get entity
				//Load up the item we touched
				if (obj == null)
				{
					// When the hit collider sits on a child without a CastleObject, its parent is
					// checked instead; if neither has one, SelectItem does nothing.
					obj = hitInfo.collider.transform.parent.gameObject.GetComponent<CastleObject>(); //get entity
				}

				SelectItem(obj);
			}
		}
	}

	void SetBadge()
	{
		if (imgBadge != null)
		{
			// Keeps the current sprite when the attacker has no badge or no sprite is found for
			// the badge's sprite name.
			BadgeData badgeData = _attacker.GetCurrentBadge();
			Sprite badgeSprite = (badgeData != null ? SpriteUtils.Instance.GetBadgeSprite(badgeData.spriteName) : null);

			if (badgeSprite != null)
			{
				imgBadge.sprite = badgeSprite;
			}
		}
	}

	private void SelectItem(CastleObject pCastleObject)
	{
		if (pCastleObject != null)
		{
			MenuManager.Instance.DisplayBattleReviewItemWindow(pCastleObject);
		}
	}
}

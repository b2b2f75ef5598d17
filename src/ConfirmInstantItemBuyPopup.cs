/*
 * Shows a confirmation popup for buying one equipment item or one actor instantly with gems.
 * Initialize sets the icon and gem price from whichever data object is non-null, checking
 * equipment first, and logs an analytics event. The buy button asks the IAP manager for the price
 * again and closes the screen and runs the buy callback only when the spend succeeds. The close
 * button always closes the screen and runs the close callback. All three paths log the same item
 * type, id and gem amount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class ConfirmInstantItemBuyPopup : Panel
{
	//  ================================================================================

	//  Editor Vars

	public Image imgItemIcon;
	public TMPro.TextMeshProUGUI txtItemGemCost;


	//  ================================================================================

	//  Vars

	private BaseEquipmentData _equipmentData = null;
	private ActorData _actorData = null;
	/// <summary>
	/// Used only for the price label and analytics. BtnAction_BuyNow looks the price up again
	/// instead of reading this value.
	/// </summary>
	private int _gemAmount = 0;

	// BUTTON CALLBACKS

	private Action _buyCallback = () => { };
	/// <summary>
	/// Both callbacks start as empty lambdas, so they can be invoked even if Initialize was never
	/// called. Initialize appends to them with +=, so calling it twice on one instance makes every
	/// earlier callback fire as well.
	/// </summary>
	private Action _closeCallback = () => {};


	//  ================================================================================

	//  Init

	// INIT FOR EQUIPMENT
	public void Initialize(BaseEquipmentData pEquipmentData, ActorData pActorData, Action pBuyCallback, Action pCloseCallback)
	{
		// Set vars
		_equipmentData = pEquipmentData;
		_actorData = pActorData;

		if (pBuyCallback != null) _buyCallback += pBuyCallback;
		if (pCloseCallback != null) _closeCallback += pCloseCallback;

		// Set visible details
		if (_equipmentData != null)
		{
			imgItemIcon.sprite = Singleton<SpriteUtils>.Instance.GetInventorySprite(_equipmentData.internalName);
			_gemAmount = Singleton<IAPManager>.Instance.GetInstantHardCostForEquipment(_equipmentData);
		}
		else if (_actorData != null)
		{
			// Monster actors look up their sprite with a prefix. For example, internalName "X"
			// becomes "Mugshot_Enemy_X", while other actor types use "X" unchanged.
			imgItemIcon.sprite = Singleton<SpriteUtils>.Instance.GetInventorySprite((_actorData.actorType == ActorType.Monster ? "Mugshot_Enemy_" : string.Empty) + _actorData.internalName);
			_gemAmount = Singleton<IAPManager>.Instance.GetInstantHardCostForActor(_actorData);
		}

		// If both data objects are null, the icon is left unchanged and the label shows the
		// current _gemAmount, which is 0 on a fresh instance.
		txtItemGemCost.text = _gemAmount.ToCurrencyString();


		// Analytics
		LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_INSTANT_BUY_POPUP, new Dictionary<string, string>
		{
			{"item_type", _equipmentData != null ? "equipment" : _actorData != null ? "castleItem" : "other"},
			{"item_id", (_equipmentData != null ? _equipmentData.id : _actorData != null ? _actorData.id : -1).ToString()},
			{"gem_amount", _gemAmount.ToString()},
		});
	}


	//  ================================================================================

	//  Buttons

	public void BtnAction_BuyNow()
	{
		// Short-circuit order means equipment is tried first. The click is logged below whether or
		// not any gems were spent.
		if (
			(_equipmentData != null && Singleton<GameManager>.Instance.SpendHardCash(Singleton<IAPManager>.Instance.GetInstantHardCostForEquipment(_equipmentData), true))
			|| (_actorData != null && Singleton<GameManager>.Instance.SpendHardCash(Singleton<IAPManager>.Instance.GetInstantHardCostForActor(_actorData), true))
			)
		{
			// The screen is popped before the callback runs, so the callback sees the menu stack
			// without this popup.
			Singleton<MenuManager>.Instance.PopScreen();
			_buyCallback();
		}

		// Analytics
		LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_INSTANT_BUY_BUY_CLICKED, new Dictionary<string, string>
		{
			{"item_type", _equipmentData != null ? "equipment" : _actorData != null ? "castleItem" : "other"},
			{"item_id", (_equipmentData != null ? _equipmentData.id : _actorData != null ? _actorData.id : -1).ToString()},
			{"gem_amount", _gemAmount.ToString()},
		});
	}

	public void BtnAction_Close()
	{
		// Closing does not depend on any purchase state, and the close callback runs after the
		// pop.
		Singleton<MenuManager>.Instance.PopScreen();
		_closeCallback();

		// Analytics
		LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_INSTANT_BUY_CANCELED, new Dictionary<string, string>
		{
			{"item_type", _equipmentData != null ? "equipment" : _actorData != null ? "castleItem" : "other"},
			{"item_id", (_equipmentData != null ? _equipmentData.id : _actorData != null ? _actorData.id : -1).ToString()},
			{"gem_amount", _gemAmount.ToString()},
		});
	}
}

/*
 * Shows a confirmation for building all listed objects at once. It displays a limit text with
 * `{MAX_ITEMS}` replaced and the summed hard-cash cost, both recomputed every frame. Buying spends
 * that cost and, only if the spend succeeds, runs the callback and pops the screen.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using TMPro;

public class ConfirmBuildAllPopup : Panel
{
	private const string MAX_ITEMS_TOKEN = "{MAX_ITEMS}";

	public TextMeshProUGUI txtBuildLimitDescription;

	public TextMeshProUGUI txtCost;

	private List<PlaceableObject> _upgradingObjects;

	private int _upgradeLimit;

	/// <summary>
	/// Starts as an empty delegate, so calling it never fails when no callback was given.
	/// </summary>
	private Action _buyCallback = delegate
	{
	};

	private string _defaultBuildLimitDescription = string.Empty;

	public void Initialize(List<PlaceableObject> pUpgradeObjects, int pUpgradeLimit, Action pBuyCallback)
	{
		// Keeps the label's text, including the token, as the template that UpdateInfo fills.
		_defaultBuildLimitDescription = txtBuildLimitDescription.text;
		_upgradeLimit = pUpgradeLimit;
		_upgradingObjects = pUpgradeObjects;
		if (pBuyCallback != null)
		{
			// Uses +=, so each Initialize call adds its callback to the ones already there.
			_buyCallback += pBuyCallback;
		}
		UpdateInfo();
	}

	public void Update()
	{
		UpdateInfo();
	}

	public void BtnAction_OnBuy()
	{
		if (Singleton<GameManager>.Instance.SpendHardCash(GetCurrentTotalBuildCost(), false, "BuildAll", true))
		{
			_buyCallback();
			Singleton<MenuManager>.Instance.PopScreen(true);
		}
	}

	public void BtnAction_OnClose()
	{
		Singleton<MenuManager>.Instance.PopScreen(true);
	}

	private void UpdateInfo()
	{
		txtBuildLimitDescription.text = _defaultBuildLimitDescription.Replace(MAX_ITEMS_TOKEN, _upgradeLimit.ToString());
		txtCost.text = GetCurrentTotalBuildCost().ToCurrencyString();
	}

	/// <summary>
	/// Returns 0 for a null list. Otherwise it sums each object's delivery cost for its next
	/// upgrade, so costs of 5 and 12 give 17.
	/// </summary>
	private int GetCurrentTotalBuildCost()
	{
		if (_upgradingObjects == null)
		{
			return 0;
		}
		int totalCost = 0;
		_upgradingObjects.ForEach(delegate(PlaceableObject placeableObject)
		{
			ActorData upgradingActorData = Singleton<DataManager>.Instance.GetActorDataFromNextUpgradedPlaceableData(placeableObject.PlaceableObjData);
			totalCost += placeableObject.PlaceableObjData.CurrentDeliveryCost(upgradingActorData);
		});
		return totalCost;
	}
}

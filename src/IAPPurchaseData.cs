/*
 * Describes one store offer and works out what it grants and what it costs. A fixed offer returns
 * its stored reward and cost. When fillToMaxCap is set, both values are computed at call time from
 * the player's current amount and cap for the reward resource, so they change as the player earns
 * or spends and should be read just before the offer is shown or bought.
 */
using UnityEngine;
using System;

[System.Serializable]
public class IAPPurchaseData {

	public int productID;
	public string bundleID;
	public string productDisplayName;
	public string productSpriteName;
	public ResourceType rewardCashType;
	public int rewardCashValue;
	public ResourceType resourceCostType;
	public float resourceCostValue;
	public bool fillToMaxCap; 
	public int resourceCostCents;

	public bool isMostPopular;
	public bool isGreatDeal;
	public bool isHidden;

	public IAPPurchaseData()
	{
		productID = 0;
		bundleID = string.Empty;
		productDisplayName = string.Empty;
		rewardCashType = ResourceType.Gold;
		rewardCashValue = 0;
		resourceCostType = ResourceType.Gold;
		resourceCostValue = 0;
		resourceCostCents = 0;

		isMostPopular = false;
		isGreatDeal = false;
		isHidden = false;
	}

	public int GetRewardCashValue()
	{
		// A fill offer ignores rewardCashValue and grants the gap to the cap. For example, WoodCap
		// 500 with Wood 320 gives 180. A reward type without a case, such as Gem, gives 0.
		if( !fillToMaxCap )
			return rewardCashValue;

		switch( rewardCashType )
		{
		case ResourceType.Gold:
			return GameManager.Instance.playerData.SoftCashCap - GameManager.Instance.playerData.SoftCash;
		case ResourceType.Wood:
			return GameManager.Instance.playerData.WoodCap - GameManager.Instance.playerData.Wood;
		case ResourceType.Iron:
			return GameManager.Instance.playerData.IronCap - GameManager.Instance.playerData.Iron;
		case ResourceType.Elixir:
			return GameManager.Instance.playerData.ElixirCap - GameManager.Instance.playerData.Elixir;
		}

		return 0;
	}

	public float GetResourceCostValue()
	{
		if( !fillToMaxCap )
			return resourceCostValue;

		// Fill offers are priced only in gems; any other cost type yields positive infinity
		// instead of a price.
		if( resourceCostType != ResourceType.Gem )
			return float.PositiveInfinity;


		// The gem price is the missing amount times the matching IAPManager rate, rounded up: a
		// gap of 250 at a rate of 0.01 gives 2.5, so 3.
		switch( rewardCashType )
		{
		case ResourceType.Gold:
			return Mathf.Ceil( (GameManager.Instance.playerData.SoftCashCap - GameManager.Instance.playerData.SoftCash) * IAPManager.Instance.hardToSoftConversion );
		case ResourceType.Wood:
			return Mathf.Ceil( (GameManager.Instance.playerData.WoodCap - GameManager.Instance.playerData.Wood) * IAPManager.Instance.hardToWoodConversion );
		case ResourceType.Iron:
			return Mathf.Ceil( (GameManager.Instance.playerData.IronCap - GameManager.Instance.playerData.Iron) * IAPManager.Instance.hardToIronConversion );
		case ResourceType.Elixir:
			return Mathf.Ceil( (GameManager.Instance.playerData.ElixirCap - GameManager.Instance.playerData.Elixir) * IAPManager.Instance.hardToElixirConversion );
		}

		return float.PositiveInfinity;
	}
}

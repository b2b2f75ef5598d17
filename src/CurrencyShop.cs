/*
 * Builds a three-tab shop inside a UniversalShopInterface: gem packs, resource conversions and
 * shields. Initialize must run first. It creates one UI object per visible IAP product and per
 * shield, parks them all under the interface's object pool transform, and picks the starting tab.
 * OnTabSelectedChange moves the outgoing tab's objects back to the pool and moves the incoming
 * tab's objects into the scroll content, so only one list is shown at a time. Real-money purchases
 * disable every button until the IAP completion callback, registered in OnEnable, turns them back
 * on. Gem swaps and shield buys spend in-game currency directly.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using ExtensionMethods;
using UnityEngine;

public class CurrencyShop : UniversalShop
{

	/// <summary>
	/// Holds the gem-pack and conversion objects together, so EnableButtons can reach every IAP buy
	/// button. Shields are kept in their own list.
	/// </summary>
	public List<IAPCurrencyObject> allIAPObjects = new List<IAPCurrencyObject>();

	public List<IAPCurrencyObject> gemPackIAPObjects = new List<IAPCurrencyObject>();

	public List<IAPCurrencyObject> resourceConversionIAPObjects = new List<IAPCurrencyObject>();

	public List<ShieldShopObject> shieldShopObjects = new List<ShieldShopObject>();

	/// <summary>
	/// Picks the starting tab in Initialize. It also decides which conversion item the resources
	/// tab scrolls to the first time it is shown.
	/// </summary>
	private ResourceType defaultResourceType;

	/// <summary>
	/// Set by whichever tab is shown first. Only the resources tab behaves differently on that
	/// first showing: it starts the alignment coroutine instead of resetting the scroll.
	/// </summary>
	private bool hasInitializedScrollRect;

	public static string narratorGemMeassageText = "Gems can be used to speed up build times in your castle, trade for resources, and buy shields and pets!";

	public static string narratoResourcesMeassageText = "Running short on resources? Instantly fill your supply!";

	public static string narratorShieldsMeassageText = "Buy shields to protect your castle from attacks by other players.";

	public void Initialize(UniversalShopInterface pUniversalShopInterface, ResourceType pDefaultResourceType, bool showShieldTab)
	{
		this.defaultResourceType = pDefaultResourceType;
		base.Initialize(pUniversalShopInterface);
		// The tab indices 0, 1 and 2 set up here are the same indices the switches in
		// OnTabSelectedChange handle.
		this.shopInterface.SetActiveTabs(3);
		this.shopInterface.shopTabs[0].SetTabNameAndIcon("Gems", this.shopInterface.GetIconSprite("df3_icon_gem"));
		this.shopInterface.shopTabs[1].SetTabNameAndIcon("Resources", this.shopInterface.GetIconSprite("DF_Achieve_Elixir"));
		this.shopInterface.shopTabs[2].SetTabNameAndIcon("Shields", this.shopInterface.GetIconSprite("df3_icon_shield"));
		// Works on a List copy of the product collection, so the FindAll filters below can run on
		// it.
		List<IAPPurchaseData> list = Singleton<IAPManager>.Instance.iapProducts.ToList<IAPPurchaseData>();
		GameObject gameObject = Resources.Load("InterfaceObjects_New/IAPObject") as GameObject;
		// Conversion products with fillToMaxCap use this prefab. Every other product uses the
		// IAPObject prefab.
		GameObject gameObject2 = Resources.Load("InterfaceObjects_New/ResourceFillObject") as GameObject;
		
		// GEM PACKS
		{
			// Gem packs are the non-hidden products priced in real money.
			List<IAPPurchaseData> iapPurchaseDatas = list.FindAll(x => x.resourceCostType == ResourceType.Real && !x.isHidden);
			for (int i = 0; i < iapPurchaseDatas.Count; i++)
			{
				GameObject gameObject3 = UnityEngine.Object.Instantiate(gameObject, Vector3.zero, Quaternion.identity) as GameObject;
				IAPPurchaseData iapPurchaseData = iapPurchaseDatas[i];
				// Passing false to SetParent keeps the prefab's local layout values instead of
				// preserving its world position.
				gameObject3.transform.SetParent(this.shopInterface.objectPoolTransform, false);
				IAPCurrencyObject component = gameObject3.GetComponent<IAPCurrencyObject>();
				// An instance without the component stays under the pool but is not tracked, so
				// tab switches and EnableButtons never touch it.
				if (component != null)
				{
					component.Initialize(iapPurchaseData, this);
					this.gemPackIAPObjects.Add(component);
					this.allIAPObjects.Add(component);
				}
			}
		}

		// CONVERSION RESOURCES
		{
			// Takes every non-hidden product not priced in real money.
			// BtnAction_IAP_BuyCurrencyItem acts only on gem-priced ones.
			List<IAPPurchaseData> iapPurchaseDatas = list.FindAll(x => x.resourceCostType != ResourceType.Real && !x.isHidden);
			for (int i = 0; i < iapPurchaseDatas.Count; i++)
			{
				GameObject gameObject3 = null;
				// A product that fills resources to the maximum cap gets the ResourceFillObject
				// prefab. Any other product gets the standard IAP object prefab.
				if (iapPurchaseDatas[i].fillToMaxCap)
				{
					gameObject3 = UnityEngine.Object.Instantiate(gameObject2, Vector3.zero, Quaternion.identity) as GameObject;
				}
				else
				{
					gameObject3 = UnityEngine.Object.Instantiate(gameObject, Vector3.zero, Quaternion.identity) as GameObject;
				}
				IAPPurchaseData iapPurchaseData = iapPurchaseDatas[i];
				gameObject3.transform.SetParent(this.shopInterface.objectPoolTransform, false);
				IAPCurrencyObject component = gameObject3.GetComponent<IAPCurrencyObject>();
				if (component != null)
				{
					component.Initialize(iapPurchaseData, this);
					this.resourceConversionIAPObjects.Add(component);
					this.allIAPObjects.Add(component);
				}
			}
		}

		// SHIELDS
		{
			GameObject gameObject4 = Resources.Load("InterfaceObjects_New/ShieldShopObject") as GameObject;
			// Shields come from the data manager's list and are not filtered.
			List<ShieldData> iapPurchaseDatas = Singleton<DataManager>.Instance._shieldList;
			for (int i = 0; i < iapPurchaseDatas.Count; i++)
			{
				GameObject gameObject3 = UnityEngine.Object.Instantiate(gameObject4, Vector3.zero, Quaternion.identity) as GameObject;
				ShieldData shieldData = iapPurchaseDatas[i];
				gameObject3.transform.SetParent(this.shopInterface.objectPoolTransform, false);
				ShieldShopObject component = gameObject3.GetComponent<ShieldShopObject>();
				if (component != null)
				{
					component.Initialize(shieldData, this);
					this.shieldShopObjects.Add(component);
				}
			}
		}

		// set the active tab

		if (showShieldTab)
		{
			// Priority order is shields, then gems, then resources. Any default type other than
			// Gem, such as Wood, opens the resources tab.
			this.shopInterface.ChangeSelectedTab(2);
		}
		else if (this.defaultResourceType == ResourceType.Gem)
		{
			this.shopInterface.ChangeSelectedTab(0);
		}
		else
		{
			this.shopInterface.ChangeSelectedTab(1);
		}
	}

	public override void OnTabSelectedChange(int tabIndex)
	{
		// Uses the interface's current selected index as the outgoing tab and returns its objects
		// to the pool. An index outside 0–2 moves nothing.
		switch (this.shopInterface.selectedTabIndex)
		{
			case 0:
				for (int i = 0; i < this.gemPackIAPObjects.Count; i++)
				{
					this.gemPackIAPObjects[i].transform.SetParent(this.shopInterface.objectPoolTransform, false);
				}
				break;
			case 1:
				for (int i = 0; i < this.resourceConversionIAPObjects.Count; i++)
				{
					this.resourceConversionIAPObjects[i].transform.SetParent(this.shopInterface.objectPoolTransform, false);
				}
				break;
			case 2:
				for (int i = 0; i < this.shieldShopObjects.Count; i++)
				{
					this.shieldShopObjects[i].transform.SetParent(this.shopInterface.objectPoolTransform, false);
				}
				break;
		}
		// Moves the incoming tab's objects into the scroll content, sets the scroll position, and
		// updates the narrator text.
		switch (tabIndex)
		{
			case 0:
				for (int i = 0; i < this.gemPackIAPObjects.Count; i++)
				{
					this.gemPackIAPObjects[i].transform.SetParent(this.shopInterface.scrollRect.content, false);
				}
				// Both branches reset the scroll to the left. The flag is only marked here so that
				// a later first visit to the resources tab skips the alignment coroutine.
				if (!this.hasInitializedScrollRect)
				{
					this.shopInterface.scrollRect.horizontalNormalizedPosition = 0f;
					this.hasInitializedScrollRect = true;
				}
				else
				{
					this.shopInterface.scrollRect.horizontalNormalizedPosition = 0f;
				}
				this.shopInterface.SetNarratorMessageText(CurrencyShop.narratorGemMeassageText);

				break;
			case 1:
				for (int i = 0; i < this.resourceConversionIAPObjects.Count; i++)
				{
					this.resourceConversionIAPObjects[i].transform.SetParent(this.shopInterface.scrollRect.content, false);
				}
				if (!this.hasInitializedScrollRect)
				{
					// On the first showing, the scroll position is not reset to 0. The coroutine
					// positions the list instead.
					StartCoroutine(this.__SetNormalizedPosition());
					this.hasInitializedScrollRect = true;
				}
				else
				{
					this.shopInterface.scrollRect.horizontalNormalizedPosition = 0f;
				}
				this.shopInterface.SetNarratorMessageText(CurrencyShop.narratoResourcesMeassageText);
				break;
			case 2:
				for (int i = 0; i < this.shieldShopObjects.Count; i++)
				{
					this.shieldShopObjects[i].transform.SetParent(this.shopInterface.scrollRect.content, false);
				}
				if (!this.hasInitializedScrollRect)
				{
					this.shopInterface.scrollRect.horizontalNormalizedPosition = 0f;
					this.hasInitializedScrollRect = true;
				}
				else
				{
					this.shopInterface.scrollRect.horizontalNormalizedPosition = 0f;
				}
				this.shopInterface.SetNarratorMessageText(CurrencyShop.narratorShieldsMeassageText);

				break;
		}
	}

	/// <summary>
	/// Waits two frames and then left-aligns the first conversion object whose reward type matches
	/// defaultResourceType. If no object matches, the scroll position stays where it was.
	/// </summary>
	private IEnumerator __SetNormalizedPosition()
	{

		// Each yield return 0 waits one frame.
		yield return 0;
		yield return 0;
		for (int i = 0; i < this.resourceConversionIAPObjects.Count; i++)
		{
			// myData.rewardCashType is compared against the type passed to Initialize. The break
			// stops at the first match, so only one item is aligned.
			if (this.resourceConversionIAPObjects[i].myData.rewardCashType == this.defaultResourceType)
			{
				shopInterface.scrollRect.LeftAlign((RectTransform)this.resourceConversionIAPObjects[i].transform);
				break;
			}
		}
		yield break;
	}

	/// <summary>
	/// Real-money products lock the shop's buttons and hand off to MenuManager. Gem-priced products
	/// are swapped locally. Any other cost type does nothing.
	/// </summary>
	public void BtnAction_IAP_BuyCurrencyItem(IAPPurchaseData purchaseData)
	{
		if (purchaseData.resourceCostType == ResourceType.Real)
		{
			this.EnableButtons(false);
			Singleton<MenuManager>.Instance.BtnAction_IAP_BuyCurrencyItem(purchaseData);
		}
		else if (purchaseData.resourceCostType == ResourceType.Gem)
		{
			this.SwapGemsForResources(purchaseData);
		}
	}

	public void SwapGemsForResources(IAPPurchaseData pData)
	{
		// The cost is truncated to an int, so 12.9 gems becomes 12.
		int num = (int)pData.GetResourceCostValue();
		if (!Singleton<GameManager>.Instance.HasEnoughResource(ResourceType.Gem, num))
		{
			// With too few gems, the shop screen is popped first and the out-of-gems window opens
			// in the pop callback.
			Singleton<MenuManager>.Instance.PopScreen(delegate
			{
				Singleton<MenuManager>.Instance.DisplayOutOfCashWindow(ResourceType.Gem, false);
			});
		}
		else if (Singleton<GameManager>.Instance.SpendHardCash(num, false, pData.productDisplayName, true))
		{
			// The switch runs only after the gem spend succeeds. It handles four reward types, and
			// only Gold also logs the Flurry swap event.
			switch (pData.rewardCashType)
			{
				case ResourceType.Gold:
					FlurryManager.Instance.LogEvent(FlurryManager.EVENT_GEM_TO_CASH_SWAP, false);
					Singleton<GameManager>.Instance.AwardSoftCash(pData.GetRewardCashValue(), true);
					break;
				case ResourceType.Wood:
					Singleton<GameManager>.Instance.AwardWood(pData.GetRewardCashValue(), true);
					break;
				case ResourceType.Elixir:
					Singleton<GameManager>.Instance.AwardElixir(pData.GetRewardCashValue(), true);
					break;
				case ResourceType.Iron:
					Singleton<GameManager>.Instance.AwardIron(pData.GetRewardCashValue(), true);
					break;
			}
		}
	}

	/// <summary>
	/// Shields priced in real money return immediately. Of the other cost types, only Gem and Gold
	/// reach a spend call.
	/// </summary>
	public void PurshaseShield(ShieldData shieldData)
	{
		// Real-money shields return here before any balance check or spend.
		if (shieldData.resourceCostType == ResourceType.Real)
		{
			return;
		}
		// The cost is truncated to an int before the balance check and the spend.
		int num = (int)shieldData.resourceCostValue;
		if (!Singleton<GameManager>.Instance.HasEnoughResource(shieldData.resourceCostType, num))
		{
			Singleton<MenuManager>.Instance.PopScreen(delegate
			{
				Singleton<MenuManager>.Instance.DisplayOutOfCashWindow(shieldData.resourceCostType, false);
			});
		}
		else
		{
			switch (shieldData.resourceCostType)
			{
				case ResourceType.Gem:
					if (Singleton<GameManager>.Instance.SpendHardCash(num, false, shieldData.displayName, false))
					{
						UnityEngine.Debug.LogFormat("Buying {0}", new object[]
						{
							shieldData.displayName
						});
						// An expired shield restarts from the current clock time, while an active
						// one is extended. For example, a shield with 2 hours left plus a 24-hour
						// purchase ends in 26 hours, and an expired one ends 24 hours from now.
						if (Singleton<GameManager>.Instance.playerData.ShieldEndTime < Singleton<GameManager>.Instance.netSyncClock.NowTime)
						{
							Singleton<GameManager>.Instance.playerData.ShieldEndTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
						}
						// The duration is always added on top of ShieldEndTime, so a shield bought
						// while one is active extends it.
						Singleton<GameManager>.Instance.playerData.ShieldEndTime += TimeSpan.FromHours((double)shieldData.durationHours);
						// The server request is sent after the local end time has been updated.
						PHPConnectManager.Instance.SendRequest_PurchaseShield(Singleton<GameManager>.Instance.playerData.PlayerID, shieldData);
					}
					break;
				case ResourceType.Gold:
					if (Singleton<GameManager>.Instance.SpendSoftCash(num, false))
					{
						UnityEngine.Debug.LogFormat("Buying {0}", new object[]
						{
							shieldData.displayName
						});
						if (Singleton<GameManager>.Instance.playerData.ShieldEndTime < Singleton<GameManager>.Instance.netSyncClock.NowTime)
						{
							Singleton<GameManager>.Instance.playerData.ShieldEndTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
						}
						Singleton<GameManager>.Instance.playerData.ShieldEndTime += TimeSpan.FromHours((double)shieldData.durationHours);
						PHPConnectManager.Instance.SendRequest_PurchaseShield(Singleton<GameManager>.Instance.playerData.PlayerID, shieldData);
					}
					break;
			}
		}
	}

	private void OnEnable()
	{
		// The completion callback exists only while this shop is enabled, which is how buttons
		// disabled for a real-money purchase get turned back on.
		Singleton<IAPManager>.Instance.SetOnPurchaseCompleteCallback(new Action(this.OnPurchaseComplete));
	}

	private void OnDisable()
	{
		// Checks that the IAPManager instance still exists before unsetting the callback.
		if (Singleton<IAPManager>.Instance != null)
		{
			Singleton<IAPManager>.Instance.UnsetOnPurchaseCompleteCallback();
		}
	}

	public void OnPurchaseComplete()
	{
		this.EnableButtons(true);
	}

	/// <summary>
	/// Covers the buy buttons of every tracked IAP and shield object, both buttons of every tab,
	/// and the close button, so nothing can be clicked while a store purchase is pending.
	/// </summary>
	private void EnableButtons(bool pEnable)
	{
		for (int i = 0; i < this.allIAPObjects.Count; i++)
		{
			this.allIAPObjects[i].buttonBuy.interactable = pEnable;
		}
		for (int i = 0; i < this.shieldShopObjects.Count; i++)
		{
			this.shieldShopObjects[i].buttonBuy.interactable = pEnable;
		}
		for (int i = 0; i < this.shopInterface.shopTabs.Length; i++)
		{
			this.shopInterface.shopTabs[i].backButton.enabled = pEnable;
			this.shopInterface.shopTabs[i].frontButton.enabled = pEnable;
		}
		this.shopInterface.closeButton.enabled = pEnable;
	}
}

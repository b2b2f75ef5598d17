/*
 * Runs in-app purchases through the Google Play billing plugin. Initialize wires the plugin's
 * inventory and purchase events and requests the product list. Each Purchase method picks a
 * product ID and hands it to a coroutine that waits for that list before it starts the store
 * purchase. When the store reports success, the product ID is matched to a reward (energy refill,
 * soft or hard currency, or a deal amount), an analytics event is logged, the product is consumed
 * and the completion callback runs, while failures and cancellations hide the loading screen and
 * also run the callback. _curProductID, curIAPData and productListReceiveStatus carry state from
 * the starting call to these later store events, so one purchase at a time is expected; the class
 * also derives hard-currency conversion rates from the product table and prices equipment with
 * them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IAPManager : Singleton<IAPManager> {

	/// <summary>
	/// Passed to GoogleIAB.init in Initialize, which runs before any inventory query or purchase
	/// made by this class.
	/// </summary>
	private const string GOOGLE_IAB_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
	/// <summary>
	/// Payload sent with every purchase started in __PurchaseProduct; NON_CONSUMABLE_PAYLOAD is not
	/// passed to the store anywhere in this class.
	/// </summary>
	private const string CONSUMABLE_PAYLOAD = "consume";
	private const string NON_CONSUMABLE_PAYLOAD = "nonconsume";

	// iOS String Constants
	public const string IOS_PRODUCT_ENERGY099 = "com.df3.energy";
	/// <summary>
	/// The iOS IDs are gathered into the iOS arrays below, but the purchase, reward and analytics
	/// paths in this class switch on the Android constants.
	/// </summary>
	public const string IOS_PRODUCT_SOFTCASH299 = "com.df3.gold3";
	public const string IOS_PRODUCT_SOFTCASH499 = "com.df3.gold5";
	public const string IOS_PRODUCT_SOFTCASH999 = "com.df3.gold10";
	public const string IOS_PRODUCT_SOFTCASH1999 = "com.df3.gold20";
	public const string IOS_PRODUCT_SOFTCASH4999 = "com.df3.gold50";
	public const string IOS_PRODUCT_SOFTCASH9999 = "com.df3.gold100";
	public const string IOS_PRODUCT_HARDCASH299 = "com.df3.gems3";
	public const string IOS_PRODUCT_HARDCASH499 = "com.df3.gems5";
	public const string IOS_PRODUCT_HARDCASH999 = "com.df3.gems10";
	public const string IOS_PRODUCT_HARDCASH1999 = "com.df3.gems20";
	public const string IOS_PRODUCT_HARDCASH4999 = "com.df3.gems50";
	public const string IOS_PRODUCT_HARDCASH9999 = "com.df3.gems100";
	/// <summary>
	/// Deal products are bought like the regular packs, but a successful deal awards
	/// curCashDealValueAmount rather than curIAPData.rewardCashValue.
	/// </summary>
	public const string IOS_PRODUCT_DEAL_SOFTCASH299 = "com.df3.gold3bonus";
	public const string IOS_PRODUCT_DEAL_SOFTCASH499 = "com.df3.gold5bonus";
	public const string IOS_PRODUCT_DEAL_SOFTCASH999 = "com.df3.gold10bonus";
	public const string IOS_PRODUCT_DEAL_SOFTCASH1999 = "com.df3.gold20bonus";
	public const string IOS_PRODUCT_DEAL_SOFTCASH4999 = "com.df3.gold50bonus";
	public const string IOS_PRODUCT_DEAL_SOFTCASH9999 = "com.df3.gold100bonus";
	public const string IOS_PRODUCT_DEAL_HARDCASH299 = "com.df3.gems3bonus";
	public const string IOS_PRODUCT_DEAL_HARDCASH499 = "com.df3.gems5bonus";
	public const string IOS_PRODUCT_DEAL_HARDCASH999 = "com.df3.gems10bonus";
	public const string IOS_PRODUCT_DEAL_HARDCASH1999 = "com.df3.gems20bonus";
	public const string IOS_PRODUCT_DEAL_HARDCASH4999 = "com.df3.gems50bonus";
	public const string IOS_PRODUCT_DEAL_HARDCASH9999 = "com.df3.gems100bonus";

	// Sabotage Items - iOS
	public const string IOS_PRODUCT_SABOTAGE_0_099_HEAL = "com.df3.heal1";
	public const string IOS_PRODUCT_SABOTAGE_1_099_AUTOFIRE = "com.df3.auto1";
	public const string IOS_PRODUCT_SABOTAGE_2_099_SHIELD = "com.df3.shield1";
	public const string IOS_PRODUCT_SABOTAGE_3_099_RAGE = "com.df3.rage1";
	public const string IOS_PRODUCT_SABOTAGE_4_099_RAINOFFIRE = "com.df3.rain1";
	public const string IOS_PRODUCT_SABOTAGE_5_099_RALLY = "com.df3.rally1";

	// Sabotage Items - Bundle
	public const string IOS_PRODUCT_SABOTAGE_BUNDLE_0_499 = "com.df3.bundle5";

	// Android String Constants
	public const string ANDROID_PRODUCT_ENERGY099 = "com.df3.energy1";
	/// <summary>
	/// These match the iOS strings except the energy product, so Android and iOS share the same
	/// store IDs for every currency, deal and sabotage product.
	/// </summary>
	public const string ANDROID_PRODUCT_SOFTCASH299 = "com.df3.gold3";
	public const string ANDROID_PRODUCT_SOFTCASH499 = "com.df3.gold5";
	public const string ANDROID_PRODUCT_SOFTCASH999 = "com.df3.gold10";
	public const string ANDROID_PRODUCT_SOFTCASH1999 = "com.df3.gold20";
	public const string ANDROID_PRODUCT_SOFTCASH4999 = "com.df3.gold50";
	public const string ANDROID_PRODUCT_SOFTCASH9999 = "com.df3.gold100";
	public const string ANDROID_PRODUCT_HARDCASH299 = "com.df3.gems3";
	public const string ANDROID_PRODUCT_HARDCASH499 = "com.df3.gems5";
	public const string ANDROID_PRODUCT_HARDCASH999 = "com.df3.gems10";
	public const string ANDROID_PRODUCT_HARDCASH1999 = "com.df3.gems20";
	public const string ANDROID_PRODUCT_HARDCASH4999 = "com.df3.gems50";
	public const string ANDROID_PRODUCT_HARDCASH9999 = "com.df3.gems100";
	public const string ANDROID_PRODUCT_DEAL_SOFTCASH299 = "com.df3.gold3bonus";
	public const string ANDROID_PRODUCT_DEAL_SOFTCASH499 = "com.df3.gold5bonus";
	public const string ANDROID_PRODUCT_DEAL_SOFTCASH999 = "com.df3.gold10bonus";
	public const string ANDROID_PRODUCT_DEAL_SOFTCASH1999 = "com.df3.gold20bonus";
	public const string ANDROID_PRODUCT_DEAL_SOFTCASH4999 = "com.df3.gold50bonus";
	public const string ANDROID_PRODUCT_DEAL_SOFTCASH9999 = "com.df3.gold100bonus";
	public const string ANDROID_PRODUCT_DEAL_HARDCASH299 = "com.df3.gems3bonus";
	public const string ANDROID_PRODUCT_DEAL_HARDCASH499 = "com.df3.gems5bonus";
	public const string ANDROID_PRODUCT_DEAL_HARDCASH999 = "com.df3.gems10bonus";
	public const string ANDROID_PRODUCT_DEAL_HARDCASH1999 = "com.df3.gems20bonus";
	public const string ANDROID_PRODUCT_DEAL_HARDCASH4999 = "com.df3.gems50bonus";
	public const string ANDROID_PRODUCT_DEAL_HARDCASH9999 = "com.df3.gems100bonus";
    
	// Sabotage Items - Android
	public const string ANDROID_PRODUCT_SABOTAGE_0_099_HEAL = "com.df3.heal1";
	/// <summary>
	/// Their order in _androidSabotageProductIDs is the index used by PurchaseSabotageBoost:
	/// SabotageData.id 0 buys the heal product, 5 buys the rally product, and an id of 6 or more
	/// throws IndexOutOfRangeException.
	/// </summary>
	public const string ANDROID_PRODUCT_SABOTAGE_1_099_AUTOFIRE = "com.df3.auto1";
	public const string ANDROID_PRODUCT_SABOTAGE_2_099_SHIELD = "com.df3.shield1";
	public const string ANDROID_PRODUCT_SABOTAGE_3_099_RAGE = "com.df3.rage1";
	public const string ANDROID_PRODUCT_SABOTAGE_4_099_RAINOFFIRE = "com.df3.rain1";
	public const string ANDROID_PRODUCT_SABOTAGE_5_099_RALLY = "com.df3.rally1";
    
	// Sabotage Items - Bundle
	public const string ANDROID_PRODUCT_SABOTAGE_BUNDLE_0_499 = "com.df3.bundle5";
	
	/// <summary>
	/// Set by PurchaseCurrency before the store purchase starts and read when the success event
	/// arrives, both for the currency amount and for the confirmation window; every success other
	/// than the energy refill reads it, so it must be non-null by then.
	/// </summary>
	public IAPPurchaseData curIAPData;
	public string curCashDealCashType = string.Empty;
	/// <summary>
	/// Read at the moment a deal product's success arrives, so the caller has to set it before the
	/// purchase completes; it is not reset afterwards.
	/// </summary>
	public int curCashDealValueAmount = 0;

	//Android Only To Filter Results Later On
	public ProductListStatus productListReceiveStatus;

	//iOS Only
	private List<StoreKitProduct> _iosProductList;

	//Android Only
	private List<GoogleSkuInfo> _androidProductList;
	
	/// <summary>
	/// Full iOS catalogue in the same order as the Android list below.
	/// </summary>
	private string[] _alliOSProductIDs = new string[]
	{
		IOS_PRODUCT_ENERGY099,
		IOS_PRODUCT_SOFTCASH299,
		IOS_PRODUCT_SOFTCASH499,
		IOS_PRODUCT_SOFTCASH999,
		IOS_PRODUCT_SOFTCASH1999,
		IOS_PRODUCT_SOFTCASH4999,
		IOS_PRODUCT_SOFTCASH9999,
		IOS_PRODUCT_HARDCASH299,
		IOS_PRODUCT_HARDCASH499,
		IOS_PRODUCT_HARDCASH999,
		IOS_PRODUCT_HARDCASH1999,
		IOS_PRODUCT_HARDCASH4999,
		IOS_PRODUCT_HARDCASH9999,
		IOS_PRODUCT_DEAL_SOFTCASH299,
		IOS_PRODUCT_DEAL_SOFTCASH499,
		IOS_PRODUCT_DEAL_SOFTCASH999,
		IOS_PRODUCT_DEAL_SOFTCASH1999,
		IOS_PRODUCT_DEAL_SOFTCASH4999,
		IOS_PRODUCT_DEAL_SOFTCASH9999,
		IOS_PRODUCT_DEAL_HARDCASH299,
		IOS_PRODUCT_DEAL_HARDCASH499,
		IOS_PRODUCT_DEAL_HARDCASH999,
		IOS_PRODUCT_DEAL_HARDCASH1999,
		IOS_PRODUCT_DEAL_HARDCASH4999,
		IOS_PRODUCT_DEAL_HARDCASH9999,
		IOS_PRODUCT_SABOTAGE_0_099_HEAL,
		IOS_PRODUCT_SABOTAGE_1_099_AUTOFIRE,
		IOS_PRODUCT_SABOTAGE_2_099_SHIELD,
		IOS_PRODUCT_SABOTAGE_3_099_RAGE,
		IOS_PRODUCT_SABOTAGE_4_099_RAINOFFIRE,
		IOS_PRODUCT_SABOTAGE_5_099_RALLY,
		IOS_PRODUCT_SABOTAGE_BUNDLE_0_499
	};
	
	/// <summary>
	/// Every inventory query in this class sends this whole list: at startup, when a purchase
	/// starts while purchases are not yet allowed, and when recovering from a null-data failure.
	/// </summary>
	private string[] _allAndroidProductIDs = new string[]
	{
		ANDROID_PRODUCT_ENERGY099,
		ANDROID_PRODUCT_SOFTCASH299,
		ANDROID_PRODUCT_SOFTCASH499,
		ANDROID_PRODUCT_SOFTCASH999,
		ANDROID_PRODUCT_SOFTCASH1999,
		ANDROID_PRODUCT_SOFTCASH4999,
		ANDROID_PRODUCT_SOFTCASH9999,
		ANDROID_PRODUCT_HARDCASH299,
		ANDROID_PRODUCT_HARDCASH499,
		ANDROID_PRODUCT_HARDCASH999,
		ANDROID_PRODUCT_HARDCASH1999,
		ANDROID_PRODUCT_HARDCASH4999,
		ANDROID_PRODUCT_HARDCASH9999,
		ANDROID_PRODUCT_DEAL_SOFTCASH299,
		ANDROID_PRODUCT_DEAL_SOFTCASH499,
		ANDROID_PRODUCT_DEAL_SOFTCASH999,
		ANDROID_PRODUCT_DEAL_SOFTCASH1999,
		ANDROID_PRODUCT_DEAL_SOFTCASH4999,
		ANDROID_PRODUCT_DEAL_SOFTCASH9999,
		ANDROID_PRODUCT_DEAL_HARDCASH299,
		ANDROID_PRODUCT_DEAL_HARDCASH499,
		ANDROID_PRODUCT_DEAL_HARDCASH999,
		ANDROID_PRODUCT_DEAL_HARDCASH1999,
		ANDROID_PRODUCT_DEAL_HARDCASH4999,
		ANDROID_PRODUCT_DEAL_HARDCASH9999,
		ANDROID_PRODUCT_SABOTAGE_0_099_HEAL,
		ANDROID_PRODUCT_SABOTAGE_1_099_AUTOFIRE,
		ANDROID_PRODUCT_SABOTAGE_2_099_SHIELD,
		ANDROID_PRODUCT_SABOTAGE_3_099_RAGE,
		ANDROID_PRODUCT_SABOTAGE_4_099_RAINOFFIRE,
		ANDROID_PRODUCT_SABOTAGE_5_099_RALLY,
		ANDROID_PRODUCT_SABOTAGE_BUNDLE_0_499
	};
	
	/// <summary>
	/// Per-category iOS subsets; the public properties below return only the Android ones.
	/// </summary>
	private string[] _iOSSoftCashProductIDs = new string[]
	{
		IOS_PRODUCT_SOFTCASH299,
		IOS_PRODUCT_SOFTCASH499,
		IOS_PRODUCT_SOFTCASH999,
		IOS_PRODUCT_SOFTCASH1999,
		IOS_PRODUCT_SOFTCASH4999,
		IOS_PRODUCT_SOFTCASH9999
	};
	
	private string[] _iOSHardCashProductIDs = new string[]
	{
		IOS_PRODUCT_HARDCASH299,
		IOS_PRODUCT_HARDCASH499,
		IOS_PRODUCT_HARDCASH999,
		IOS_PRODUCT_HARDCASH1999,
		IOS_PRODUCT_HARDCASH4999,
		IOS_PRODUCT_HARDCASH9999
	};
	
	private string[] _iOSSoftCashDealProductIDs = new string[]
	{
		IOS_PRODUCT_DEAL_SOFTCASH299,
		IOS_PRODUCT_DEAL_SOFTCASH499,
		IOS_PRODUCT_DEAL_SOFTCASH999,
		IOS_PRODUCT_DEAL_SOFTCASH1999,
		IOS_PRODUCT_DEAL_SOFTCASH4999,
		IOS_PRODUCT_DEAL_SOFTCASH9999
	};
	
	private string[] _iOSHardCashDealProductIDs = new string[]
	{
		IOS_PRODUCT_DEAL_HARDCASH299,
		IOS_PRODUCT_DEAL_HARDCASH499,
		IOS_PRODUCT_DEAL_HARDCASH999,
		IOS_PRODUCT_DEAL_HARDCASH1999,
		IOS_PRODUCT_DEAL_HARDCASH4999,
		IOS_PRODUCT_DEAL_HARDCASH9999
	};
	
	private string[] _iOSSabotageProductIDs = new string[]
	{
		IOS_PRODUCT_SABOTAGE_0_099_HEAL,
		IOS_PRODUCT_SABOTAGE_1_099_AUTOFIRE,
		IOS_PRODUCT_SABOTAGE_2_099_SHIELD,
		IOS_PRODUCT_SABOTAGE_3_099_RAGE,
		IOS_PRODUCT_SABOTAGE_4_099_RAINOFFIRE,
		IOS_PRODUCT_SABOTAGE_5_099_RALLY
	};
	
	private string[] _iOSSabotageBundleProductIDs = new string[]
	{
		IOS_PRODUCT_SABOTAGE_BUNDLE_0_499
	};
	
	/// <summary>
	/// Returned by the public properties as the arrays themselves, not copies, so a caller that
	/// writes an element changes the list for every later caller.
	/// </summary>
	private string[] _androidSoftCashProductIDs = new string[]
	{
		ANDROID_PRODUCT_SOFTCASH299,
		ANDROID_PRODUCT_SOFTCASH499,
		ANDROID_PRODUCT_SOFTCASH999,
		ANDROID_PRODUCT_SOFTCASH1999,
		ANDROID_PRODUCT_SOFTCASH4999,
		ANDROID_PRODUCT_SOFTCASH9999
	};
	
	private string[] _androidHardCashProductIDs = new string[]
	{
		ANDROID_PRODUCT_HARDCASH299,
		ANDROID_PRODUCT_HARDCASH499,
		ANDROID_PRODUCT_HARDCASH999,
		ANDROID_PRODUCT_HARDCASH1999,
		ANDROID_PRODUCT_HARDCASH4999,
		ANDROID_PRODUCT_HARDCASH9999
	};
	
	private string[] _androidSoftCashDealProductIDs = new string[]
	{
		ANDROID_PRODUCT_DEAL_SOFTCASH299,
		ANDROID_PRODUCT_DEAL_SOFTCASH499,
		ANDROID_PRODUCT_DEAL_SOFTCASH999,
		ANDROID_PRODUCT_DEAL_SOFTCASH1999,
		ANDROID_PRODUCT_DEAL_SOFTCASH4999,
		ANDROID_PRODUCT_DEAL_SOFTCASH9999
	};
	
	private string[] _androidHardCashDealProductIDs = new string[]
	{
		ANDROID_PRODUCT_DEAL_HARDCASH299,
		ANDROID_PRODUCT_DEAL_HARDCASH499,
		ANDROID_PRODUCT_DEAL_HARDCASH999,
		ANDROID_PRODUCT_DEAL_HARDCASH1999,
		ANDROID_PRODUCT_DEAL_HARDCASH4999,
		ANDROID_PRODUCT_DEAL_HARDCASH9999
	};
	
	private string[] _androidSabotageProductIDs = new string[]
	{
		ANDROID_PRODUCT_SABOTAGE_0_099_HEAL,
		ANDROID_PRODUCT_SABOTAGE_1_099_AUTOFIRE,
		ANDROID_PRODUCT_SABOTAGE_2_099_SHIELD,
		ANDROID_PRODUCT_SABOTAGE_3_099_RAGE,
		ANDROID_PRODUCT_SABOTAGE_4_099_RAINOFFIRE,
		ANDROID_PRODUCT_SABOTAGE_5_099_RALLY
	};
	
	/// <summary>
	/// One entry, so SabotageBundleData.id 0 is the only index PurchaseSabotageBundle accepts.
	/// </summary>
	private string[] _androidSabotageBundleProductIDs = new string[]
	{
		ANDROID_PRODUCT_SABOTAGE_BUNDLE_0_499
	};
	
	/// <summary>
	/// Returns the Android list on every platform, as do the three properties below.
	/// </summary>
	public string[] SoftCashProductIDs
	{
		get
		{
			return _androidSoftCashProductIDs;
		}
	}
	public string[] HardCashProductIDs
	{
		get
		{
			return _androidHardCashProductIDs;
		}
	}
	public string[] SoftCashDealProductIDs
	{
		get
		{
			return _androidSoftCashDealProductIDs;
		}
	}
	public string[] HardCashDealProductIDs
	{
		get
		{
			return _androidHardCashDealProductIDs;
		}
	}

	/// <summary>
	/// Hard currency per unit of each resource, used by GetInstantHardCostForEquipment; the default
	/// of 10 stays unless InitializeHardConversionRates finds a product for that resource.
	/// </summary>
	public float hardToSoftConversion = 10;
	public float hardToWoodConversion = 10;
	public float hardToIronConversion = 10;
	public float hardToElixirConversion = 10;

	public int[] _softCashProductValues;
	public string[] _softCashProductNames;
	public int[] _hardCashProductValues;
	public string[] _hardCashProductNames;
	public int[] _softCashDealProductValues;
	public int[] _hardCashDealProductValues;

	//Conversion System
	public int _convertHardCashCost;
	public int _convertSoftCashReturn;
	public int ConvertCashHardCashCost{get {return _convertHardCashCost;}}
	public int ConvertCashSoftCashReturn{get {return _convertSoftCashReturn;}}
	
	//Sanity check for currency values (time check for initial stage)
	public bool _currencyValuesSet = false;
	
	//Check if Purchase was Activated
	private bool _isSuccessful = false;
	/// <summary>
	/// Both flags are reset to false when a purchase starts and again after each Android success.
	/// </summary>
	private bool _isSandbox = false;
	public bool canMakePurchases = false;
	/// <summary>
	/// Set when a purchase fails with a null-data result; the next successful inventory query then
	/// grants every owned purchase through the reward path and clears it.
	/// </summary>
	public bool isRecoveringFromPurchaseError;
	public bool IsSuccessful{
		get{return _isSuccessful;}
		set{_isSuccessful = value;}
	}
	public bool IsSandbox{
		get{return _isSandbox;}
		set{_isSandbox = value;}
	}

	/// <summary>
	/// Hides the loading screen and runs the completion callback so the caller's UI can resume;
	/// nothing is awarded and _curProductID is left as it was.
	/// </summary>
	public void OnPurchaseCancelled(string pCanceledString)
	{
		Log.Instance.Add("Purchase Cancelled: " + pCanceledString);
		Singleton<MenuManager>.Instance.HideiTunesLoadingScreen();
		if (_onPurchaseCompleteCallback != null)
			_onPurchaseCompleteCallback();
	}
	
	/// <summary>
	/// Only hides the loading screen; the callback is not run here, so the caller keeps waiting for
	/// a later success or failure event.
	/// </summary>
	public void OniOSProductAwaitingConfirmation(StoreKitTransaction pTransaction)
	{
		Log.Instance.Add("Awaiting Confirmation");
		Singleton<MenuManager>.Instance.HideiTunesLoadingScreen();
	}
	
	/// <summary>
	/// Same handling as a cancellation: log, hide the loading screen and run the callback.
	/// </summary>
	public void OniOSProductPurchaseFail(string pPurchaseFailMsg)
	{
		Log.Instance.Add("Error Purchasing: " + pPurchaseFailMsg);
		Singleton<MenuManager>.Instance.HideiTunesLoadingScreen();
		if (_onPurchaseCompleteCallback != null)
			_onPurchaseCompleteCallback();
	}
	
	/// <summary>
	/// Non-null while this class has the validating window on screen; ShowValidatingScreen and
	/// HideValidatingScreen use it to keep at most one such window pushed.
	/// </summary>
	private Panel _validatingPopup;
	
	/// <summary>
	/// The field is cleared before PopScreen so a second call does not pop another screen; when no
	/// window was shown the callback runs at once, so callers get their callback on both paths.
	/// </summary>
	private void HideValidatingScreen(System.Action callback = null)
	{
		if (_validatingPopup != null)
		{
			_validatingPopup = null;
			Singleton<MenuManager>.Instance.PopScreen(callback, true);
		}
		else
		{
			if (callback != null)
				callback();
		}
	}
	/// <summary>
	/// A second call while the window is already up does nothing.
	/// </summary>
	private void ShowValidatingScreen()
	{
		if (_validatingPopup == null)
			_validatingPopup = Singleton<MenuManager>.Instance.DisplayIAPValidatingWindow();
	}
	
	/// <summary>
	/// Logs the transaction and hands further handling to a coroutine, so this event handler
	/// returns at once.
	/// </summary>
	public void OniOSProductPurchased(StoreKitTransaction pTransactionInfo)
	{
		Log.Instance.Add(pTransactionInfo.ToString());
		StartCoroutine(__ValidatePurchaseAndCompleteTransaction(pTransactionInfo));
	}
	
	private IEnumerator __ValidatePurchaseAndCompleteTransaction(StoreKitTransaction pTransactionInfo)
	{
		yield return null;
	}
	
	/// <summary>
	/// Picks its handling from substrings of the plugin's message text, so a message matching none
	/// of them only logs, hides the loading screen and runs the callback.
	/// </summary>
	public void OnAndroidProductPurchaseFail(string pPurchaseFailMsg)
	{
		Log.Instance.Add("Error Purchasing: " + pPurchaseFailMsg);
		Log.Instance.Add("Error Sku: " + _curProductID);

		Singleton<MenuManager>.Instance.HideiTunesLoadingScreen();
		
		// Consumes the product that was being bought before telling the player, so the same
		// product ID can be bought again.
		if (pPurchaseFailMsg.Contains("Unable to buy item"))
		{
			GoogleIAB.consumeProduct(_curProductID);
			Log.Instance.Add("Unable to buy item");
			AlertText.Show("Purchase Failed", 2);
		}
		else if (pPurchaseFailMsg.Contains("Null data in IAB result") && _curProductID != string.Empty)
		{
			// Only taken when a purchase was started and not finished, since success clears
			// _curProductID; the re-query with the flag set lets the inventory success handler
			// grant whatever the store reports as owned.
			Log.Instance.Add("Purchase Error - Null Data");
			isRecoveringFromPurchaseError = true;
			GoogleIAB.queryInventory(_allAndroidProductIDs);
		}
		else if (pPurchaseFailMsg.Contains("User canceled."))
		{
			AlertText.Show("Purchase Canceled.", 2);
		}
		
		// Runs after every branch, including messages that matched none of them.
		if (_onPurchaseCompleteCallback != null)
			_onPurchaseCompleteCallback();		
	}
	
	/// <summary>
	/// Forwards only the product ID, so the inventory recovery path can drive the same reward code
	/// with nothing but an ID.
	/// </summary>
	public void OnAndroidProductPurchased(GooglePurchase pTransactionInfo)
	{
		_OnAndroidProductPurchased(pTransactionInfo.productId);
	}

	/// <summary>
	/// Order matters: grant the reward, show the confirmation window, log the analytics event,
	/// consume the product, run the callback, then clear _curProductID and the flags so no stale
	/// product is left for a later failure.
	/// </summary>
	private void _OnAndroidProductPurchased(string pProductID)
	{
		Log.Instance.Add("Product Purchase Successful");

		bool isEnergyRefill = false;
		bool isCurrencyPack = false;
		bool isCashDeal = false;
		string eventName = string.Empty;

		// Example: ANDROID_PRODUCT_HARDCASH999 awards curIAPData.rewardCashValue as hard cash and
		// selects EVENT_DIAMONDS_COMPLETE_999; an ID no case matches, such as a sabotage product,
		// awards nothing and leaves eventName as initialised.
		switch (pProductID)
		{
		case ANDROID_PRODUCT_ENERGY099:
			Singleton<GameManager>.Instance.RefillEnergy();
			isEnergyRefill = true;
			eventName = FlurryManager.EVENT_ENERGY_COMPLETE;
			break;
		case ANDROID_PRODUCT_SOFTCASH299:
			Singleton<GameManager>.Instance.AwardSoftCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_CASH_COMPLETE_299;
			break;
		case ANDROID_PRODUCT_SOFTCASH499:
			Singleton<GameManager>.Instance.AwardSoftCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_CASH_COMPLETE_499;
			break;
		case ANDROID_PRODUCT_SOFTCASH999:
			Singleton<GameManager>.Instance.AwardSoftCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_CASH_COMPLETE_999;
			break;
		case ANDROID_PRODUCT_SOFTCASH1999:
			Singleton<GameManager>.Instance.AwardSoftCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_CASH_COMPLETE_1999;
			break;
		case ANDROID_PRODUCT_SOFTCASH4999:
			Singleton<GameManager>.Instance.AwardSoftCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_CASH_COMPLETE_4999;
			break;
		case ANDROID_PRODUCT_SOFTCASH9999:
			Singleton<GameManager>.Instance.AwardSoftCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_CASH_COMPLETE_9999;
			break;
		case ANDROID_PRODUCT_HARDCASH299:
			Singleton<GameManager>.Instance.AwardHardCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_DIAMONDS_COMPLETE_299;
			break;
		case ANDROID_PRODUCT_HARDCASH499:
			Singleton<GameManager>.Instance.AwardHardCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_DIAMONDS_COMPLETE_499;
			break;
		case ANDROID_PRODUCT_HARDCASH999:
			Singleton<GameManager>.Instance.AwardHardCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_DIAMONDS_COMPLETE_999;
			break;
		case ANDROID_PRODUCT_HARDCASH1999:
			Singleton<GameManager>.Instance.AwardHardCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_DIAMONDS_COMPLETE_1999;
			break;
		case ANDROID_PRODUCT_HARDCASH4999:
			Singleton<GameManager>.Instance.AwardHardCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_DIAMONDS_COMPLETE_4999;
			break;
		case ANDROID_PRODUCT_HARDCASH9999:
			Singleton<GameManager>.Instance.AwardHardCash(curIAPData.rewardCashValue, true);
			isCurrencyPack = true;
			eventName = FlurryManager.EVENT_DIAMONDS_COMPLETE_9999;
			break;
		// Deal cases award curCashDealValueAmount and set isCashDeal instead of isCurrencyPack.
		case ANDROID_PRODUCT_DEAL_SOFTCASH299:
			Singleton<GameManager>.Instance.AwardSoftCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_CASH_DEAL_COMPLETE_299;
			break;
		case ANDROID_PRODUCT_DEAL_SOFTCASH499:
			Singleton<GameManager>.Instance.AwardSoftCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_CASH_DEAL_COMPLETE_499;
			break;
		case ANDROID_PRODUCT_DEAL_SOFTCASH999:
			Singleton<GameManager>.Instance.AwardSoftCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_CASH_DEAL_COMPLETE_999;
			break;
		case ANDROID_PRODUCT_DEAL_SOFTCASH1999:
			Singleton<GameManager>.Instance.AwardSoftCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_CASH_DEAL_COMPLETE_1999;
			break;
		case ANDROID_PRODUCT_DEAL_SOFTCASH4999:
			Singleton<GameManager>.Instance.AwardSoftCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_CASH_DEAL_COMPLETE_4999;
			break;
		case ANDROID_PRODUCT_DEAL_SOFTCASH9999:
			Singleton<GameManager>.Instance.AwardSoftCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_CASH_DEAL_COMPLETE_9999;
			break;
		case ANDROID_PRODUCT_DEAL_HARDCASH299:
			Singleton<GameManager>.Instance.AwardHardCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_DIAMONDS_DEAL_COMPLETE_299;
			break;
		case ANDROID_PRODUCT_DEAL_HARDCASH499:
			Singleton<GameManager>.Instance.AwardHardCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_DIAMONDS_DEAL_COMPLETE_499;
			break;
		case ANDROID_PRODUCT_DEAL_HARDCASH999:
			Singleton<GameManager>.Instance.AwardHardCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_DIAMONDS_DEAL_COMPLETE_999;
			break;
		case ANDROID_PRODUCT_DEAL_HARDCASH1999:
			Singleton<GameManager>.Instance.AwardHardCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_DIAMONDS_DEAL_COMPLETE_1999;
			break;
		case ANDROID_PRODUCT_DEAL_HARDCASH4999:
			Singleton<GameManager>.Instance.AwardHardCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_DIAMONDS_DEAL_COMPLETE_4999;
			break;
		case ANDROID_PRODUCT_DEAL_HARDCASH9999:
			Singleton<GameManager>.Instance.AwardHardCash(curCashDealValueAmount, true);
			isCashDeal = true;
			eventName = FlurryManager.EVENT_DIAMONDS_DEAL_COMPLETE_9999;
			break;
		}
		
		// The label and the amount passed to the confirmation window are the same whichever case
		// was taken; the amount comes from curIAPData.
		string cashType = "Gems";
		if (!isEnergyRefill)
			Singleton<MenuManager>.Instance.DisplayIAPWin_ConfirmCashFinal(cashType, curIAPData.rewardCashValue, _onPurchaseCompleteCallback);
		
		Log.Instance.Add("PURCHASE MADE");
		
		// The event logged is the one chosen by the switch, so only products with a case get a
		// named event.
		FlurryManager.Instance.LogEvent(eventName, false);
		
		Log.Instance.Add("Purchase Event Logged");

		// Consumed for every product ID that reaches here, including those no case matched.
		GoogleIAB.consumeProduct(pProductID);

		// The same callback was also handed to the confirmation window above, and it is run here
		// as well.
		if (_onPurchaseCompleteCallback != null)
			_onPurchaseCompleteCallback();

		// Clearing it means a later null-data failure does not start recovery unless a new
		// purchase has set a product ID.
		_curProductID = string.Empty;
		_isSuccessful = false;
		_isSandbox = false;
	}
	
	/// <summary>
	/// Marking the list Failed makes a waiting __PurchaseProduct loop stop without buying, and
	/// canMakePurchases false makes the next purchase re-query.
	/// </summary>
	public void OniOSProductListFailed(string pError)
	{
		productListReceiveStatus = ProductListStatus.Failed;
		Log.Instance.Add("Product List Request Failed. Error: " + pError);
		Singleton<MenuManager>.Instance.HideiTunesLoadingScreen();
		canMakePurchases = false;
	}
	
	/// <summary>
	/// Meant to run once before any purchase: each call subscribes the handlers again, so a second
	/// call would make every store event run them twice.
	/// </summary>
	public void Initialize()
	{
		DontDestroyOnLoad(gameObject);

		// Set before the query so a purchase started meanwhile waits in __PurchaseProduct until
		// the result arrives.
		productListReceiveStatus = ProductListStatus.Requested;

		GoogleIAB.init(GOOGLE_IAB_KEY);

		// Stores the returned SKUs and allows purchases; when recovering, each owned purchase goes
		// through the reward path, which grants and consumes it, so two owned purchases give two
		// rewards and two consumes.
		GoogleIABManager.queryInventorySucceededEvent += (purchases, skus) => { 
			Log.Instance.Add("Product List Request Success");
			productListReceiveStatus = ProductListStatus.Received;
			_androidProductList = skus;
			canMakePurchases = true;

			if (isRecoveringFromPurchaseError)
			{
				for (int i = 0; i < purchases.Count; i ++)
				{
					Log.Instance.Add("Purchase correcting: " + purchases[i].productId);
					_OnAndroidProductPurchased(purchases[i].productId);
				}
				isRecoveringFromPurchaseError = false;
			}
		};

		// Disables purchases; the next PurchaseProduct call sees canMakePurchases false and
		// queries the inventory again.
		GoogleIABManager.queryInventoryFailedEvent += (error) => { 
			Log.Instance.Add("Product List Request Failed. Error: " + error);
			productListReceiveStatus = ProductListStatus.Failed;
			Singleton<MenuManager>.Instance.HideiTunesLoadingScreen();
			canMakePurchases = false; 
		};

		GoogleIABManager.purchaseSucceededEvent += OnAndroidProductPurchased;
		GoogleIABManager.purchaseFailedEvent += OnAndroidProductPurchaseFail;

		// Its success or failure event moves the status out of Requested, which a purchase waiting
		// in __PurchaseProduct depends on.
		GoogleIAB.queryInventory(_allAndroidProductIDs);

		Log.Instance.Add("QueryInventory");
	}
	
	/// <summary>
	/// One slot shared by every purchase: callers set it before buying, every outcome handler runs
	/// it, and setting it again replaces the previous one.
	/// </summary>
	private System.Action _onPurchaseCompleteCallback;
	public IAPPurchaseData[] iapProducts;

	public void SetOnPurchaseCompleteCallback(System.Action pCallback)
	{
		_onPurchaseCompleteCallback = pCallback;
	}
	public void UnsetOnPurchaseCompleteCallback()
	{
		_onPurchaseCompleteCallback = null;
	}
	
	public void SetCurrencyValues(IAPPurchaseData[] pCurrencyValues)
	{
	}
	
	/// <summary>
	/// Always buys the Android energy product; the attempt event is logged even when
	/// PurchaseProduct starts nothing because there is no connection.
	/// </summary>
	public void PurchaseEnergy(int pQuantity)
	{
		string productID = string.Empty;

		productID = ANDROID_PRODUCT_ENERGY099;
		PurchaseProduct(productID, pQuantity);

		FlurryManager.Instance.LogEvent(FlurryManager.EVENT_ENERGY_ATTEMPT, false);
	}

	/// <summary>
	/// Maps the sabotage item to a store ID by its position in _androidSabotageProductIDs.
	/// </summary>
	public void PurchaseSabotageBoost(SabotageData pSabotageData, int pQuantity)
	{
		string productID = string.Empty;
		productID = _androidSabotageProductIDs[pSabotageData.id];
		PurchaseProduct(productID, pQuantity);
	}
	public void PurchaseSabotageBundle(SabotageBundleData pSabotageBundleData, int pQuantity)
	{
		string productID = string.Empty;
		productID = _androidSabotageBundleProductIDs[pSabotageBundleData.id];
		PurchaseProduct(productID, pQuantity);
	}
	
	/// <summary>
	/// curIAPData is stored before the purchase starts so the success handler can read the reward
	/// amount; an attempt event is logged only for the twelve regular currency IDs, and any other
	/// ID logs none.
	/// </summary>
	public void PurchaseCurrency(IAPPurchaseData pData)
	{
		curIAPData = pData;
		PurchaseProduct(pData.bundleID, 1);

		switch (pData.bundleID)
		{
		case ANDROID_PRODUCT_SOFTCASH299:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_CASH_ATTEMPT_299, false);
			break;
		case ANDROID_PRODUCT_SOFTCASH499:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_CASH_ATTEMPT_499, false);
			break;
		case ANDROID_PRODUCT_SOFTCASH999:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_CASH_ATTEMPT_999, false);
			break;
		case ANDROID_PRODUCT_SOFTCASH1999:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_CASH_ATTEMPT_1999, false);
			break;
		case ANDROID_PRODUCT_SOFTCASH4999:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_CASH_ATTEMPT_4999, false);
			break;
		case ANDROID_PRODUCT_SOFTCASH9999:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_CASH_ATTEMPT_9999, false);
			break;
		case ANDROID_PRODUCT_HARDCASH299:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_DIAMONDS_ATTEMPT_299, false);
			break;
		case ANDROID_PRODUCT_HARDCASH499:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_DIAMONDS_ATTEMPT_499, false);
			break;
		case ANDROID_PRODUCT_HARDCASH999:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_DIAMONDS_ATTEMPT_999, false);
			break;
		case ANDROID_PRODUCT_HARDCASH1999:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_DIAMONDS_ATTEMPT_1999, false);
			break;
		case ANDROID_PRODUCT_HARDCASH4999:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_DIAMONDS_ATTEMPT_4999, false);
			break;
		case ANDROID_PRODUCT_HARDCASH9999:
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_DIAMONDS_ATTEMPT_9999, false);
			break;
		}
	}

	public void PurchaseCurrencyDeal()
	{
	}

	/// <summary>
	/// When PHPConnectManager reports no connection nothing happens: no loading screen, no store
	/// call and no callback.
	/// </summary>
	private void PurchaseProduct(string pProductID, int pQuantity)
	{
		if (PHPConnectManager.Instance._isConnected)
		{
			StartCoroutine(__PurchaseProduct(pProductID, pQuantity));
		}
	}

	public string _curProductID = string.Empty;

	/// <summary>
	/// Shows the loading screen, records the product, re-queries the inventory if purchases are not
	/// allowed, waits frame by frame while the status is Requested, then buys only when it is
	/// Received; on Failed the list-failure handler hides the loading screen and no purchase
	/// starts.
	/// </summary>
	private IEnumerator __PurchaseProduct(string pProductID, int pQuantity)
	{
		Singleton<MenuManager>.Instance.DisplayiTunesLoadingScreen();
		_curProductID = pProductID;
		_isSuccessful = false;
		_isSandbox = false;

		if (!canMakePurchases)
		{
			productListReceiveStatus = ProductListStatus.Requested;
			GoogleIAB.queryInventory(_allAndroidProductIDs);
		}

		while (productListReceiveStatus == ProductListStatus.Requested)
		{
			yield return new WaitForEndOfFrame();
		}

		if (productListReceiveStatus == ProductListStatus.Received)
		{
			GoogleIAB.purchaseProduct(pProductID, CONSUMABLE_PAYLOAD);
		}

		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// For each resource, keeps the iapProducts entry with the lowest resourceCostValue among those
	/// not flagged fillToMaxCap; strict &gt; means the first of equal entries wins, and an empty
	/// array leaves every rate at its default.
	/// </summary>
	public void InitializeHardConversionRates()
	{
		IAPPurchaseData softCashConverter = null;
		IAPPurchaseData woodCashConverter = null;
		IAPPurchaseData ironCashConverter = null;
		IAPPurchaseData elixirCashConverter = null;

		for (int i = 0; i < iapProducts.Length; i ++)
		{
			IAPPurchaseData curData = iapProducts[i];

			if (!curData.fillToMaxCap)
			{
				switch (curData.rewardCashType)
				{
				case ResourceType.Gold:
					if (softCashConverter == null || softCashConverter.resourceCostValue > curData.resourceCostValue)
					{
						softCashConverter = curData;
					}
					break;
				case ResourceType.Wood:
					if (woodCashConverter == null || woodCashConverter.resourceCostValue > curData.resourceCostValue)
					{
						woodCashConverter = curData;
					}
					break;
				case ResourceType.Iron:
					if (ironCashConverter == null || ironCashConverter.resourceCostValue > curData.resourceCostValue)
					{
						ironCashConverter = curData;
					}
					break;
				case ResourceType.Elixir:
					if (elixirCashConverter == null || elixirCashConverter.resourceCostValue > curData.resourceCostValue)
					{
						elixirCashConverter = curData;
					}
					break;
				}
			}
		}

		// Rate is resourceCostValue divided by rewardCashValue of the chosen product: for example
		// a Gold product with resourceCostValue 200 and rewardCashValue 20 sets
		// hardToSoftConversion to 10.
		if (softCashConverter != null)
			hardToSoftConversion = softCashConverter.resourceCostValue / softCashConverter.rewardCashValue;
		if (woodCashConverter != null)
			hardToWoodConversion = woodCashConverter.resourceCostValue / woodCashConverter.rewardCashValue;
		if (ironCashConverter != null)
			hardToIronConversion = ironCashConverter.resourceCostValue / ironCashConverter.rewardCashValue;
		if (elixirCashConverter != null)
			hardToElixirConversion = elixirCashConverter.resourceCostValue / elixirCashConverter.rewardCashValue;
	}
	
	/// <summary>
	/// Multiplies each resource cost by its rate, sums and rounds up: softCashCost 15 at rate 10
	/// plus woodCost 3 at rate 0.5 gives 150 + 1.5 = 151.5, returned as 152.
	/// </summary>
	public int GetInstantHardCostForEquipment(BaseEquipmentData pBaseEquipmentData)
	{
		return (int)System.Math.Ceiling(pBaseEquipmentData.softCashCost * hardToSoftConversion + pBaseEquipmentData.woodCost * hardToWoodConversion + pBaseEquipmentData.ironCost * hardToIronConversion + pBaseEquipmentData.elixirCost * hardToElixirConversion);
	}

	public int GetInstantHardCostForActor(ActorData pActorData)
	{
		return 0;
	}
}

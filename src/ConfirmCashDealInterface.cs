/*
 * Handles a currency deal confirmation window. Closing shows the ad banner again if it was
 * flagged. Confirming forwards the parameters to MenuManager. Both paths destroy the window and
 * unload unused assets.
 */
using UnityEngine;

public class ConfirmCashDealInterface : MonoBehaviour
{
	public UILabel lblCashValuePurchased;

	public UILabel lblCashTypePurchased;

	public UILabel lblCashDealValue;

	public UILabel lblCashDealCostValue;

	public NarrativeModelControl narAnimControl;

	private bool _wasIAdsActive;

	public void BtnAction_CloseWindow()
	{
		if (_wasIAdsActive)
		{
			Singleton<AdManager>.Instance.ShowBanner(true);
		}
		Object.Destroy(base.gameObject);
		Resources.UnloadUnusedAssets();
	}

	public void BtnAction_IAP_ConfirmCurrencyDeal(float[] pParams)
	{
		Singleton<MenuManager>.Instance.BtnAction_IAP_ConfirmCurrencyDeal(pParams);
		Object.Destroy(base.gameObject);
		Resources.UnloadUnusedAssets();
	}

	public void Initialize(int pCashType, int pCashItem)
	{
	}
}

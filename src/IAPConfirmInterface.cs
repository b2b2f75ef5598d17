/*
 * Writes the given purchase amount, currency name, in-game coin offer and real-money cost as text
 * into the four labels of a confirmation popup.
 */
using UnityEngine;

public class IAPConfirmInterface : MonoBehaviour
{
	public UILabel lblPurchasedCurrency;
	public UILabel lblCurrencyTypeName;
	public UILabel lblDealOffered_InGameCurrency;
	public UILabel lblDealOffered_RealMoneyCost;

	public void Initialize(int pPurchasedCurrency, string pCurrencyName, int pInGameCoinOffer, int pRealMoneyCost)
	{
		lblPurchasedCurrency.text = pPurchasedCurrency.ToString();
		lblCurrencyTypeName.text = pCurrencyName;
		lblDealOffered_InGameCurrency.text = pInGameCoinOffer.ToString();
		lblDealOffered_RealMoneyCost.text = pRealMoneyCost.ToString();
	}
}

/*
 * Confirms a currency amount with a celebrating narrator, hiding the ad banner while open and
 * restoring it on close only if it was showing before.
 */
using System;

using TMPro;

using Utilities;

public class CashConfirmInterface : Panel
{
	public bool _wasIAdsActive;

	public TextMeshProUGUI cashTypeLbl;
	public TextMeshProUGUI cashAmountLbl;
    public NarrativeModelControl narAnimControl;

	/// <summary>
	/// Starts as an empty action so it can always be invoked; each Initialize call adds to it with
	/// +=.
	/// </summary>
	private Action _closeCallback = () => {};
	
	public void BtnAction_CloseWindow()
	{
		if (_wasIAdsActive)
		{
			Singleton<AdManager>.Instance.ShowBanner(true);
		}
		PopScreen();
		UnityEngine.Resources.UnloadUnusedAssets();
		_closeCallback();
	}
	
	public void Initialize(string pCashName, string pCashAmount, Action pCloseCallback = null)
	{
		if (pCloseCallback != null)
		{
			_closeCallback += pCloseCallback;
		}

		cashTypeLbl.text = pCashName;
		cashAmountLbl.text = pCashAmount;
		_wasIAdsActive = Singleton<AdManager>.Instance.IsBannerShowing;
		Singleton<AdManager>.Instance.HideBanner();

        narAnimControl.Initialize();
        narAnimControl.PlayRandomCelebatoryAnim();
	}
}

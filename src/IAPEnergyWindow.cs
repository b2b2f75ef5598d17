/*
 * Energy store window that hides the ad banner while open and restores it on close only if it was
 * showing when the window opened. It also shows a live countdown to the next energy point.
 */
using System;
using UnityEngine;

public class IAPEnergyWindow : MonoBehaviour
{
	public UILabel lblEnergyTimer;

	public UIButtonEx btnRefillEnergy;

	private bool _isTimerDisabled;

	private bool _iAdsActiveOnOpen;

	public void BtnAction_CloseWindow()
	{
		if (_iAdsActiveOnOpen && AdManager.Instance != null)
		{
			AdManager.Instance.ShowBanner(true);
		}
		MenuManager.Instance.BtnAction_CloseWindow();
	}

	private void Start()
	{
		if (AdManager.Instance != null)
		{
			_iAdsActiveOnOpen = AdManager.Instance.IsBannerShowing;
			AdManager.Instance.HideBanner();
		}
		// Whether energy is full is checked only once, at Start. The countdown either never runs
		// or keeps running for as long as the window is open.
		if (GameManager.Instance.playerData.PlayerEnergy >= PlayerData.MAX_ENERGY)
		{
			_isTimerDisabled = true;
			btnRefillEnergy.isEnabled = false;
			lblEnergyTimer.text = "---";
		}
	}

	private void Update()
	{
		if (!_isTimerDisabled)
		{
			TimeSpan playerTimeToNextEnergy = GameManager.Instance.playerData.PlayerTimeToNextEnergy;
			// Formats the time as minutes:seconds with the seconds padded to two digits, so 4 min
			// 7 s shows "4:07". TimeSpan.Minutes is only the minutes part (0–59), so whole hours
			// are not shown.
			lblEnergyTimer.text = playerTimeToNextEnergy.Minutes + ":" + ((playerTimeToNextEnergy.Seconds < 10) ? ("0" + playerTimeToNextEnergy.Seconds) : playerTimeToNextEnergy.Seconds.ToString());
		}
	}
}

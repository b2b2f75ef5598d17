/*
 * Energy refill popup that counts down to the next energy point while open, and at full energy
 * disables both refill buttons and freezes the timer label. On appear it records whether the ad
 * banner was showing and hides it. Closing restores the banner only in that case, then pops the
 * screen. The refill and video buttons award energy or request a purchase, then close.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class IAPEnergyInterface : Panel
{
	public Text lblEnergyTimer;
	public Button btnRefillEnergy;
	public Button btnWatchVidForEnergy;

	public NarrativeModelControl narAnimControl;

    bool _isTimerDisabled = false;
	bool _wasIAdsActive;


	/* Button Functions */
	public void BtnAction_CloseWindow()
	{
		if (_wasIAdsActive)
		{
			Singleton<AdManager>.Instance.ShowBanner(true);
		}
		PopScreen();
	}

	public void BtnAction_BuyInstantRefill()
	{		
		// In the editor, energy is granted directly. On devices, the real-money refill request
		// goes to MenuManager with an empty parameter array.
		if ( Application.isEditor )
		{
			// REFILL ENERGY
			Singleton<GameManager>.Instance.AwardEnergy(10, true);
		}
		else
		{
			Singleton<MenuManager>.Instance.BtnAction_RealMoneyEnergyRefill(new float[0]);
		}

		BtnAction_CloseWindow();
	}

	public void BtnAction_WatchVidForEnergy()
	{
		Singleton<GameManager>.Instance.AwardEnergy(10, true);
		BtnAction_CloseWindow();
	}

	public void OnVideoComplete(string pAdName)
	{
		// UPDATE UI
		string _from = string.Empty;
		int _amt = 0;
		// Repeats the full-energy check from ScreenDidAppear, so the buttons are re-enabled if
		// energy is still below the maximum after the video.
		if (Singleton<GameManager>.Instance.playerData.PlayerEnergy >= PlayerData.MAX_ENERGY)
		{
			// UPDATE TIMER DISPLAY
			_isTimerDisabled = true;
			btnRefillEnergy.interactable = false;
			lblEnergyTimer.text = "---";
			btnWatchVidForEnergy.interactable = false;
		}
		else
		{
			btnRefillEnergy.interactable = true;
			btnWatchVidForEnergy.interactable = true;
		}
	}

	public void OnVideoLoadFail(string pAdName)
	{
		Singleton<MenuManager>.Instance.DisplayNoVideosAvailableWindow();
	}


    public override IEnumerator ScreenDidAppear()
    {
        yield return StartCoroutine(base.ScreenDidAppear());

        if (Singleton<GameManager>.Instance.playerData.PlayerEnergy >= PlayerData.MAX_ENERGY)
		{
			_isTimerDisabled = true;
			btnRefillEnergy.interactable = false;
			btnWatchVidForEnergy.interactable = false;
			lblEnergyTimer.text = "---";
		}
		// Read before HideBanner so the close action knows whether to show the banner again.
		_wasIAdsActive = Singleton<AdManager>.Instance.IsBannerShowing;
		Singleton<AdManager>.Instance.HideBanner();

        narAnimControl.Initialize();
        narAnimControl.PlayAnimation("Gesture");

		if (!Singleton<MenuManager>.Instance.IsCharPreviewStageShowing)
		{
			Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
		}
    }

	public override IEnumerator ScreenDidDisappear()
	{
		yield return StartCoroutine(base.ScreenDidDisappear());
	}

    void Update()
    {
        if (!_isTimerDisabled)
        {
                TimeSpan timer = Singleton<GameManager>.Instance.playerData.PlayerTimeToNextEnergy;

                // Seconds are zero-padded, so 3 min 7 s shows "3:07". TimeSpan.Minutes is only the
                // minutes component, so any whole hours are not shown.
                lblEnergyTimer.text = timer.Minutes.ToString() + ":" + ((timer.Seconds < 10) ? "0" + timer.Seconds.ToString() : timer.Seconds.ToString());
        }
    }
}

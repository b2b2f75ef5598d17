/*
 * Popup for a recruit still on the way. A coroutine ticks once a second, showing the time left and
 * scaling the instant-recruit price by the fraction of delivery time remaining. Paying hard cash
 * sets the delivery time to now and marks the character recruited. The countdown is then restarted
 * so it takes the arrival branch, which saves the character and its delivery time. Any open
 * HeroInterface gets the character added to its party. Initialize must run first to supply
 * _curPCData.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class IAPInstantRecruitInterface : Panel
{
	public Text lblDeliveryTimer;
	public Text lblModelArriveText;
	public Text lblInstantRecruitCostValue;
	public Button btnInstantRecruit;

    public NarrativeModelControl narAnimControl;

	/// <summary>
	/// Recomputed on every tick, and BtnAction_InstantRecruit charges this value rather than the
	/// base cost from CharacterData.
	/// </summary>
	public int deliverCost;
    int _curModelClass;
    int _curModelRank;
    

	CharacterData _curPCData;
    bool _isTimerDisabled = false;

    /// <summary>
    /// Once set, the tutorial rule that keeps arrival one minute ahead is skipped for this popup.
    /// </summary>
    bool isInstantRecruit = false;


    /* Button Functions */
    public void BtnAction_InstantRecruit()
    {
		if (Singleton<GameManager>.Instance.SpendHardCash(deliverCost, true , "recruit " + _curPCData.displayName, true))
        {
			StopDeliveryCountdown();

			isInstantRecruit = true;
			_curPCData.curDeliveryTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
			_curPCData.charState = RecruitState.Recruited;

			ContinueDeliveryCountdown();

			btnInstantRecruit.interactable = false;

			HeroInterface hi = FindObjectOfType<HeroInterface>();
			if (hi != null)
			{
				hi.OnInstantRecruit();
				hi.AddToParty(_curPCData);
			}
			PopScreen();
        }
    }

	/* Instance Functions */
	public void Initialize(CharacterData pCharData)
	{
		_curPCData = pCharData;

		lblModelArriveText.text = "Arriving in:";
		lblInstantRecruitCostValue.text = _curPCData.deliverCost.ToString();

		ContinueDeliveryCountdown();

        narAnimControl.Initialize();
        if (narAnimControl.narAnimator != null)
        {
            narAnimControl.PlayAnimation("Gesture");
        }
	}

    public void ContinueDeliveryCountdown()
    {
        // Started by name so StopDeliveryCountdown can stop it by the same string.
        StartCoroutine("__DeliveryCountdown");
    }

	public void StopDeliveryCountdown()
	{
		StopCoroutine("__DeliveryCountdown");
	}

	IEnumerator __DeliveryCountdown()
    {
        DateTime modelDeliverTime = _curPCData.curDeliveryTime;

		bool isCountingDown = true;
		if ( isCountingDown == true )
		{
            btnInstantRecruit.interactable = true;
		}
		while(isCountingDown == true)
        {
			// During the Inventory tutorial, arrival is pushed one minute into the future on every
			// tick, so the countdown cannot finish on its own.
			if (isInstantRecruit == false && Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.Inventory))
			{
				_curPCData.curDeliveryTime = Singleton<GameManager>.Instance.netSyncClock.NowTime.AddMinutes(1);
                modelDeliverTime = _curPCData.curDeliveryTime;
			}
            double timeRemaining = (modelDeliverTime - Singleton<GameManager>.Instance.netSyncClock.NowTime).TotalSeconds;
			float maxTime = (_curPCData.deliverTime * 60);
			// Example: 30 s left of a 1-minute delivery with a base cost of 10 gives a ratio of
			// 0.5 and a price of ceil(5) = 5. A ratio of 0.03 gives ceil(0.3) = 1.
			float ratio = (float)timeRemaining / maxTime;
			deliverCost = Mathf.CeilToInt(_curPCData.deliverCost * ratio);

			lblInstantRecruitCostValue.text = "" + deliverCost;

            if (modelDeliverTime > Singleton<GameManager>.Instance.netSyncClock.NowTime)
            {
                lblDeliveryTimer.text = GameManager.TimeSpanToString(modelDeliverTime - Singleton<GameManager>.Instance.netSyncClock.NowTime);

                yield return new WaitForSeconds(1.0f);
            }
            else
            {
                isCountingDown = false;
                lblDeliveryTimer.text = string.Empty;
                lblModelArriveText.text = _curPCData.displayName + "\nHas Arrived!";
				Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely(_curPCData);
				Singleton<GameManager>.Instance.playerData.SaveCharDeliverTime(_curPCData.id, _curPCData.curDeliveryTime);
            }
        }
		btnInstantRecruit.interactable = false;
		yield return new WaitForEndOfFrame();
    }
}

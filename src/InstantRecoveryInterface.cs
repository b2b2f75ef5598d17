/*
 * Popup for a character recovering from battle. A once-a-second coroutine shows the time left and
 * prices instant recovery in soft cash as remaining seconds times castle heart level, with a
 * minimum of 1. Paying, or being in either healing tutorial where it is free, sets recovery time
 * to now, marks the character recruited, saves it locally and remotely, and restarts the countdown
 * so it reaches the healed branch. The character is then toggled into any open HeroInterface,
 * LevelStartWindow and CastleViewerInterface before the screen pops. Initialize must run first.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class InstantRecoveryInterface : Panel
{
    public TextMeshProUGUI lblRecoveryTime;
    public TextMeshProUGUI lblCharRecoveryText;
    public TextMeshProUGUI lblInstantRecoveryCostValue;
    public TextMeshProUGUI lblHeroHealedText;
    public Image resourceCostIcon;
    public Button btnInstantRecovery;
    public GameObject healingGO;

    public NarrativeModelControl narAnimControl;

    int _curModelClass;
    int _curModelRank;
    int _recoveryCost;
    

    CharacterData _curPCData;
    bool _isTimerDisabled = false;
    public bool isCountingDown = true;


    /* Button Functions */
    public void BtnAction_InstantRecovery()
    {
        // The || short-circuits, so SpendSoftCash is called only when neither healing tutorial is
        // active.
        if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.HealingMapEditorToolTip) || Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.HealingMetaMapToolTip) || Singleton<GameManager>.Instance.SpendSoftCash(_recoveryCost, true))
        {
            StopRecoveryCountdown();

            _curPCData.curRecoveryTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
            _curPCData.charState = RecruitState.Recruited;

            Singleton<GameManager>.Instance.playerData.SaveCharRecoveryTime(_curPCData.id, _curPCData.curRecoveryTime);

			Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely(_curPCData);
            ContinueRecoveryCountdown();

            btnInstantRecovery.interactable = false;
            
            HeroInterface hi = FindObjectOfType<HeroInterface>();
            if (hi != null)
            {
                hi.OnInstantRecover();
                hi.AddToParty(_curPCData);
            }

            LevelStartWindow _levelStartWindow = FindObjectOfType<LevelStartWindow>();
            if (_levelStartWindow != null)
            {
                _levelStartWindow.ToggleInParty(_curPCData);
            }

            CastleViewerInterface _castleViewerInterface = FindObjectOfType<CastleViewerInterface>();
            if (_castleViewerInterface != null)
            {
                _castleViewerInterface.ToggleInParty(_curPCData);
            }

            PopScreen();            
        }
    }

	/* Instance Functions */
	public void Initialize(CharacterData pCharData)
	{
		_curPCData = pCharData;

	    lblCharRecoveryText.text = _curPCData.displayName + " is recovering from their battle wounds";

        if(Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.HealingMapEditorToolTip) || Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.HealingMetaMapToolTip)) 
        {
            // During these tutorials, the cost label and icon are hidden because instant recovery
            // costs nothing there.
            lblInstantRecoveryCostValue.enabled = false;
            resourceCostIcon.enabled = false;
        }
        else
        {
            // This first label value is recoveryTime times castle heart level. The countdown
            // started below overwrites it on its first tick with the per-second price.
            lblInstantRecoveryCostValue.text = ((int)_curPCData.recoveryTime * Singleton<GameManager>.Instance.playerData.CastleHeartLevel).ToString();
        }
        lblHeroHealedText.text = string.Empty;

        ContinueRecoveryCountdown();
        
        btnInstantRecovery.interactable = true;

        healingGO.SetActive( true );
    }

    public void ContinueRecoveryCountdown()
    {
        // Started by name so StopRecoveryCountdown can stop it by the same string.
        StartCoroutine("__RecoveryCountdown");
    }

	public void StopRecoveryCountdown()
	{
		StopCoroutine("__RecoveryCountdown");
	}

    IEnumerator __RecoveryCountdown()
    {
        // The target time is read only once, so the instant-recovery path must restart the
        // coroutine to pick up the new time.
        DateTime charRecoveryTime = _curPCData.curRecoveryTime;

        isCountingDown = true;

        while(isCountingDown == true)
        {
            double timeRemaining = (charRecoveryTime - Singleton<GameManager>.Instance.netSyncClock.NowTime).TotalSeconds;
            float maxTime = (_curPCData.recoveryTime * 60);
            float ratio = (float)timeRemaining / maxTime;
            // Example: 90 s left at castle heart level 3 costs 270. The int cast truncates 0.8 s
            // to 0, which the floor below raises to 1.
            _recoveryCost = (int)timeRemaining * Singleton<GameManager>.Instance.playerData.CastleHeartLevel;
            if (_recoveryCost < 1)
            {
                _recoveryCost = 1;
            }
            lblInstantRecoveryCostValue.text = string.Empty + _recoveryCost;
            if (charRecoveryTime > Singleton<GameManager>.Instance.netSyncClock.NowTime)
            {
                lblRecoveryTime.text = GameManager.TimeSpanToString(charRecoveryTime - Singleton<GameManager>.Instance.netSyncClock.NowTime);

                yield return new WaitForSeconds(1.0f);
            }
            else
            {
                isCountingDown = false;
                lblRecoveryTime.text = string.Empty;
                lblCharRecoveryText.text = string.Empty;
                lblHeroHealedText.text = _curPCData.displayName + "\nHas Arrived!";
                healingGO.SetActive(false);
            }
        }

        // Reached only after the healed branch ends the loop. Initialize re-enables the button.
        btnInstantRecovery.interactable = false;
        yield return new WaitForEndOfFrame();
    }
}

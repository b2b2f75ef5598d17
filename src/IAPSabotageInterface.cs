/*
 * Sabotage shop window. Initialize hides the ad banner and collects sabotage and bundle buttons by
 * scanning scene objects named with a two-digit counter. The buttons are re-enabled when the IAP
 * manager reports a purchase, through a callback registered while the component is enabled and
 * removed when it is disabled. Closing the window resumes the running game round or starts a new
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class IAPSabotageInterface : MonoBehaviour
{
	#region Public Member Variables
	public AudioClip sfxSabotagePurchase;
	public UITexture bkgBlackScreen;
	public List<UISabotageSelectButton> btnsSabotage;
	public List<UISabotageBundleSelectButton> btnsSabBundle;
	#endregion
	#region Public Functionality
	public void BtnAction_CloseWindow()
	{
		Singleton<MenuManager>.Instance.BtnAction_CloseWindow();

		GameRoundControl _gameLoopControl = FindObjectOfType<GameRoundControl>();
		GameRoundHUD _gameRoundHUD = FindObjectOfType<GameRoundHUD>();
		if (_gameLoopControl.IsGameLoopRunning)
		{
			_gameLoopControl.ResumeGameRound();
		}
		else
		{
			_gameLoopControl.StartGameRound(true);
		}
	}

	public void BtnAction_PurchaseSabotage(float[] pParams)
	{

	}

	public void BtnAction_PurchaseSabotageBundle(float[] pParams)
	{

	}

	public void OnPurchaseComplete()
	{
		EnableButtons(true);
	}

	public void Initialize()
	{
		Initialize(false);
	}

	public void Initialize(bool pShowBlackBkg)
	{
		if (Singleton<AdManager>.Instance)
		{
			Singleton<AdManager>.Instance.HideBanner();
		}

		// The lists are rebuilt from scratch on every call, so repeated Initialize calls do not
		// duplicate buttons.
		btnsSabotage = new List<UISabotageSelectButton>(0);
		UISabotageSelectButton _btnSabotageSelect;
		GameObject _obj = null;
		int _count = 0;
		bool _running = true;
		string _num = "00";
		// Looks up Sabotage_00, Sabotage_01 and so on, stopping at the first missing name. Objects
		// without the button component are skipped but still advance the counter. From 10 on no
		// padding is added, giving names like Sabotage_10.
		while (_running)
		{
			_num = (_count < 10 ? "0" + _count.ToString() : _count.ToString());
			_obj = GameObject.Find("Sabotage_" + _num);
			if (_obj)
			{
				if ((_btnSabotageSelect = _obj.GetComponent<UISabotageSelectButton>()) != null)
				{
					btnsSabotage.Add(_btnSabotageSelect);
				}
				_count++;
			}
			else
			{
				_running = false;
			}
		}
		int _count2 = 0;
		for (int i = 0; i < btnsSabotage.Count; i++)
		{
		}

		btnsSabBundle = new List<UISabotageBundleSelectButton>(0);
		_obj = null;
		_count = 0;
		_running = true;
		_num = "00";
		while (_running)
		{
			_num = (_count < 10 ? "0" + _count.ToString() : _count.ToString());
			// Same scan for bundle buttons, using the prefix _SabotageBundle_ with its leading
			// underscore.
			_obj = GameObject.Find("_SabotageBundle_" + _num);
			if (_obj)
			{
				UISabotageBundleSelectButton _btnSabotageBundleSelect;
				if ((_btnSabotageBundleSelect = _obj.GetComponent<UISabotageBundleSelectButton>()) != null)
				{
					btnsSabBundle.Add(_btnSabotageBundleSelect);
				}
				_count++;
			}
			else
			{
				_running = false;
			}
		}
		_count2 = 0;
		for (int i = 0; i < btnsSabBundle.Count; i++)
		{
		}
	}

	#endregion
	#region Events Callbacks
	void OnEnable()
	{
		Singleton<IAPManager>.Instance.SetOnPurchaseCompleteCallback(OnPurchaseComplete);
	}

	void OnDisable()
	{
		Singleton<IAPManager>.Instance.UnsetOnPurchaseCompleteCallback();
	}
	#endregion
	#region Private Utility
	public void UpdateSabotageAmount(SabotageType pSabotageType, int pAmount)
	{
		// Only the first button whose sabotage data matches the type is updated. If none matches,
		// no count change, particle effect or sound happens.
		UISabotageSelectButton _btnSabotageSelects = btnsSabotage.Find(element => element.mySabotageData.sabotageType == pSabotageType);
		if (_btnSabotageSelects)
		{
			_btnSabotageSelects.UpdatePlayerAmount(pAmount);
			Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.StarExplosion_Medium, _btnSabotageSelects.icoPlayerAmountBkg.transform);
			Singleton<AudioManager>.Instance.PlaySFXClip(sfxSabotagePurchase, AudioPriority.Menu, 0f, false);
		}

	}

	void EnableButtons(bool pEnable)
	{
		for (int i = 0; i < btnsSabotage.Count; i++)
		{
			// Both lists come from the most recent Initialize call.
			btnsSabotage[i].btnMyBtnEx.isEnabled = pEnable;
		}
		for (int i = 0; i < btnsSabBundle.Count; i++)
		{
			btnsSabBundle[i].btnMyBtnEx.isEnabled = pEnable;
		}
	}
	#endregion
}

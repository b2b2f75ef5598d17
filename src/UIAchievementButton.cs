/*
 * Displays one achievement row and drives its actions. Initialize fills the title, description,
 * reward badges and icon, then picks the buttons and progress text from the status; timed
 * achievements in progress run a per-frame coroutine showing the remaining time and current
 * amount. Starting a challenge saves a start time and launches that coroutine, and on expiry the
 * coroutine resets the timed achievement and re-runs Initialize with fresh data. Collecting passes
 * the achievement in, swaps the buttons for the completed label, plays a particle burst and
 * notifies the owner through onCollectCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;

public class UIAchievementButton : MonoBehaviour {

	public Image icoAchievementType;
	public TextMeshProUGUI lblTitle;
	public TextMeshProUGUI lblDescription;
	public TextMeshProUGUI lblProgress;
	public Button btnCollectReward;
	public Button btnTimerStart;
	
	public GameObject goldGO;
	public GameObject gemGO;
	public GameObject woodGO;
	public GameObject ironGO;
	public GameObject elixirGO;
	
	public TextMeshProUGUI textGoldValue;
	public TextMeshProUGUI textGemValue;
	public TextMeshProUGUI textWoodValue;
	public TextMeshProUGUI textIronValue;
	public TextMeshProUGUI textElixirValue;

	public TextMeshProUGUI textCompleted;

	public AchievementData myAchievementData;

	public Action<UIAchievementButton> onCollectCallback;

	public void BtnAction_Reclaim()
	{
		Singleton<AchievementManager>.Instance.PassInAchievement(myAchievementData);

		btnCollectReward.gameObject.SetActive(false);
		btnTimerStart.gameObject.SetActive(false);
		textCompleted.gameObject.SetActive(true);
	    
		// star burst
		Vector3 screenPosBtn = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(btnCollectReward.transform.position);
		// The button is mapped from the UI camera's screen space into the image-effect camera's
		// world space, so the burst appears over the button on that camera's layer.
		Vector3 worldPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(screenPosBtn);
	    Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.StarMastery, worldPos,
			                                                    LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), 0.0f);

		if (onCollectCallback != null)
		{
			// The callback runs last, after the row already shows its completed state, and passes
			// this row to the owner.
			onCollectCallback(this);
		}
	}

	public void BtnAction_StartChallenge()
	{
		// Reuses the timed entry for this id and starts a new one only when the lookup returns
		// null.
		TimedAchievementData timedAchievementData = Singleton<AchievementManager>.Instance.GetTimedAchievementData(myAchievementData.id);

		if (timedAchievementData == null)
		{
			timedAchievementData = Singleton<AchievementManager>.Instance.StartTimedAchievement(myAchievementData);
		}

		Singleton<GameManager>.Instance.playerData.SavePlayerCompletedAchievements();
		Singleton<GameManager>.Instance.playerData.SavePlayerAchievementStatus( timedAchievementData.achievementData.id, AchievementStatus.NotComplete);
		// The time is saved before StartTimer, because __StartTimer computes its end from
		// LoadTimedAchievementsTime for this id plus the timer.
		Singleton<GameManager>.Instance.playerData.SaveTimedAchievementsTime(timedAchievementData.achievementData.id, Singleton<GameManager>.Instance.netSyncClock.NowTime);
		btnTimerStart.gameObject.SetActive(false);

		StartTimer();

		FlurryManager.Instance.LogEvent(FlurryManager.EVENT_START_TIMED_ACHIEVEMENT + ": " + myAchievementData.title, false);
	}

	public void Initialize(AchievementData pAchievementData, AchievementStatus pStatus, int pCurrentAmount,
	                       Action<UIAchievementButton> pOnCollectCallback)
	{
		btnCollectReward.gameObject.SetActive(false);
		
		onCollectCallback = pOnCollectCallback;
	    
		lblProgress.text = "0/0";
		lblTitle.text = pAchievementData.title;
		lblDescription.text = pAchievementData.description;
        textCompleted.gameObject.SetActive(false);
		
		// Each reward badge is shown only for a positive amount; a zero or negative amount hides
		// it.
		if (pAchievementData.rewardSC > 0)
		{
			goldGO.SetActive(true);
			textGoldValue.text = string.Empty + pAchievementData.rewardSC;
		} else {
			goldGO.SetActive(false);
		}
		
		if (pAchievementData.rewardHC > 0)
		{
			gemGO.SetActive(true);
			textGemValue.text = string.Empty + pAchievementData.rewardHC;
		} else {
			gemGO.SetActive(false);
		}
		
		
		if (pAchievementData.rewardWood > 0)
		{
			woodGO.SetActive(true);
			textWoodValue.text = string.Empty + pAchievementData.rewardWood;
		} else {
			woodGO.SetActive(false);
		}
		
		if (pAchievementData.rewardIron > 0)
		{
			ironGO.SetActive(true);
			textIronValue.text = string.Empty + pAchievementData.rewardIron;
		} else {
			ironGO.SetActive(false);
		}
		
		if (pAchievementData.rewardElixir > 0)
		{
			elixirGO.SetActive(true);
			textElixirValue.text = string.Empty + pAchievementData.rewardElixir;
		} else {
			elixirGO.SetActive(false);
		}
		
		icoAchievementType.sprite = Resources.Load<Sprite>("Sprites/Achievements/" + pAchievementData.iconName);

        //if we are dealing with huge numbers reset the progress text format a tad
        bool hugeNumbers = pCurrentAmount > 99999999 || pAchievementData.amount > 99999999 ? true : false;

		// Stops a timer left over from an earlier Initialize, so a reused row does not keep
		// counting down for old data.
		StopCoroutine( "__StartTimer" );

		myAchievementData = pAchievementData;

		switch (pStatus)
		{
			// Not started: there is no progress text, only the start-timer button.
			case AchievementStatus.NotStarted:
				lblProgress.text = string.Empty;
				btnTimerStart.gameObject.SetActive(true);
			break;
			case AchievementStatus.NotComplete:

				btnTimerStart.gameObject.SetActive(false);

				// A timed achievement shows the countdown instead of a plain count.
				if(myAchievementData.isTimed)
				{
                    StartTimer();
				} 
				else
				{
					// Progress is capped at the target, so 12 of 10 shows "10/10"; above
					// 99,999,999 a line break splits the text, e.g. "150000000\n/200000000".
					lblProgress.text = Math.Min( pCurrentAmount, pAchievementData.amount).ToString() + (hugeNumbers ? "\n" : string.Empty) + "/" + pAchievementData.amount;
				}

				btnCollectReward.gameObject.SetActive(false);
			break;
			// Ready: the collect button is shown and made clickable.
			case AchievementStatus.ReadyToPassIn:
				lblProgress.text = string.Empty;
				btnTimerStart.gameObject.SetActive(false);
				btnCollectReward.gameObject.SetActive(true);
				btnCollectReward.interactable = true;
			break;
			case AchievementStatus.Completed:
				lblProgress.text = "Completed!";
				btnCollectReward.gameObject.SetActive(false);
			break;
		}
	}

	public void StartTimer()
	{
		StartCoroutine("__StartTimer");
	}

	IEnumerator __StartTimer()
	{
		// The end time is the stored start time plus the achievement's timer duration.
		DateTime timeToEnd = Singleton<GameManager>.Instance.playerData.LoadTimedAchievementsTime(myAchievementData.id) + myAchievementData.timer;

		while (Singleton<GameManager>.Instance.netSyncClock.NowTime < timeToEnd)
		{
			// Rebuilt every frame from the remaining time, then the timed entry's current amount
			// over the target amount.
			lblProgress.text = GameManager.TimeSpanToString(timeToEnd - Singleton<GameManager>.Instance.netSyncClock.NowTime) + 
				                    "      " + Singleton<AchievementManager>.Instance.GetTimedAchievementData(myAchievementData.id).currentAmount + 
			                        " / " +  myAchievementData.amount;

			// Leaves the coroutine once the achievement is completed or ready to pass in, skipping
			// the reset and re-Initialize below.
			if ( myAchievementData.GetPlayerAchievementStatus() == AchievementStatus.Completed ||
			     myAchievementData.GetPlayerAchievementStatus() == AchievementStatus.ReadyToPassIn)
			{
				yield break;
			}

			yield return new WaitForEndOfFrame();
		}
		
		//have to reset the timed achiement in the achievement manager...
		Singleton<AchievementManager>.Instance.ResetTimedAchievement(myAchievementData);

		// After expiry, Initialize rebuilds the row from the status and quest amount read at this
		// moment, so the buttons follow the reset.
		Initialize(myAchievementData, myAchievementData.GetPlayerAchievementStatus(),
		           Singleton<GameManager>.Instance.playerData.GetQuestAmount(myAchievementData.action, myAchievementData.objectID), onCollectCallback);
	}
}

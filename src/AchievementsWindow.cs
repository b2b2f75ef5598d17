/*
 * Builds the achievements list when the window appears, with one button per achievement that is
 * not completed, whose prerequisite is met and whose required level the player has reached. The
 * buttons are kept in __achievementButtons. Collecting a reward shrinks and destroys that button,
 * then rechecks statuses through AchievementManager and re-initializes every remaining button.
 * Timed achievements that are still not complete start their timers only after the window has
 * fully appeared.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsWindow : Panel
{
	public TextMeshProUGUI lblNoneAvailable;

	public ScrollRect scrollRect;

	public Transform achievementsSpawn;

	public GameObject achievementButtonPrefab;

	/// <summary>
	/// Buttons currently shown, in spawn order; InitializeButtons rebuilds them and
	/// __TweenRemoveElement removes them one at a time.
	/// </summary>
	private List<UIAchievementButton> __achievementButtons = new List<UIAchievementButton>(0);

	public void BtnAction_ShowLeaderboards()
	{
		if (Singleton<AdManager>.Instance != null)
		{
			Singleton<AdManager>.Instance.HideBanner();
		}
		Singleton<GameCenterManager>.Instance.ShowLeaderboardUI();
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	public void InitializeButtons()
	{
		for (int j = 0; j < __achievementButtons.Count; j++)
		{
			if (__achievementButtons[j] != null)
			{
				Object.Destroy(__achievementButtons[j].gameObject);
			}
		}
		__achievementButtons.Clear();
		if (achievementButtonPrefab != null)
		{
			AchievementStatus achievementStatus = AchievementStatus.NotStarted;
			for (int i = 0; i < Singleton<GameManager>.Instance.AchievementDataList.Count; i++)
			{
				AchievementData achievementData = Singleton<GameManager>.Instance.AchievementDataList[i];
				achievementStatus = Singleton<GameManager>.Instance.playerData.LoadPlayerAchievementStatus(achievementData.id);
				// Skipped entries get no button. For example, requiredLevel 5 with PlayerLevel 4
				// is skipped, as is any completed achievement.
				if (achievementStatus == AchievementStatus.Completed || !achievementData.MeetsPreReq() || achievementData.requiredLevel > Singleton<GameManager>.Instance.playerData.PlayerLevel)
				{
					continue;
				}
				GameObject gameObject = (GameObject)Object.Instantiate(achievementButtonPrefab, Vector3.zero, Quaternion.identity);
				// The prefab's scale is captured before reparenting and restored after it, so the
				// button keeps its own scale under achievementsSpawn.
				Vector3 localScale = gameObject.transform.localScale;
				gameObject.transform.SetParent(achievementsSpawn, true);
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = localScale;
				int questAmount = Singleton<GameManager>.Instance.playerData.GetQuestAmount(achievementData.action, achievementData.objectID, 0);
				UIAchievementButton component = gameObject.GetComponent<UIAchievementButton>();
				if (!(component != null))
				{
					continue;
				}
				// A non-timed achievement whose progress has reached its target, e.g. quest amount
				// 10 against amount 10, is promoted from NotComplete to ReadyToPassIn and saved
				// before the button is set up, so the button shows it as collectable.
				if (!achievementData.isTimed && questAmount >= achievementData.amount && achievementStatus == AchievementStatus.NotComplete)
				{
					Singleton<GameManager>.Instance.playerData.SavePlayerAchievementStatus(achievementData.id, AchievementStatus.ReadyToPassIn);
					achievementStatus = AchievementStatus.ReadyToPassIn;
				}
				component.Initialize(achievementData, achievementStatus, questAmount, OnCollectReward);
				__achievementButtons.Add(component);
			}
		}
	}

	public override IEnumerator ScreenWillAppear()
	{
		base.ScreenWillAppear();
		if ((bool)Singleton<AdManager>.Instance)
		{
			Singleton<AdManager>.Instance.HideBanner();
		}
		if (achievementButtonPrefab != null)
		{
			InitializeButtons();
			CheckForAchievementStatusChange();
			// The none-available label shows only when the filter produced no buttons.
			lblNoneAvailable.enabled = __achievementButtons.Count == 0;
			scrollRect.verticalNormalizedPosition = 1f;
		}
		else
		{
			Debug.LogError(GetType().ToString() + " requires an achievement button prefab to display achievements");
		}
		scrollRect.verticalNormalizedPosition = 1f;
		yield return new WaitForEndOfFrame();
	}

	public override IEnumerator ScreenDidAppear()
	{
		// Waits for the base appear sequence, then starts timers only for timed achievements whose
		// saved status is still NotComplete.
		yield return StartCoroutine(base.ScreenDidAppear());
		int i = 0;
		while (i < __achievementButtons.Count)
		{
			UIAchievementButton achievementButton = __achievementButtons[i];
			bool isTimed = achievementButton.myAchievementData.isTimed;
			bool isNotComplete = Singleton<GameManager>.Instance.playerData.LoadPlayerAchievementStatus(achievementButton.myAchievementData.id) == AchievementStatus.NotComplete;
			if (isTimed && isNotComplete)
			{
				achievementButton.StartTimer();
			}
			i++;
		}
	}

	public void OnCollectReward(UIAchievementButton pElement)
	{
		StartCoroutine(__TweenRemoveElement(pElement));
	}

	public IEnumerator __TweenRemoveElement(UIAchievementButton pElement)
	{
		// Removal takes about 0.55 seconds: a 0.25 s pause, then a 0.25 s squash to near-zero
		// height, then a 0.3 s wait so the tween ends before the object is destroyed.
		yield return new WaitForSeconds(0.25f);
		Vector3 newScale = new Vector3(1f, 0.01f, 1f);
		pElement.transform.DOScale(newScale, 0.25f);
		yield return new WaitForSeconds(0.3f);
		// The button leaves the list before the status refresh below, so that refresh does not
		// re-initialize it.
		__achievementButtons.Remove(pElement);
		Object.Destroy(pElement.gameObject);
		CheckForAchievementStatusChange();
	}

	public void CheckForAchievementStatusChange()
	{
		// Buttons are refreshed only when the manager reports a change. Each is re-initialized
		// with its freshly loaded status and quest amount and the same callback.
		if (Singleton<AchievementManager>.Instance.CheckAchievementsStatus())
		{
			for (int i = 0; i < __achievementButtons.Count; i++)
			{
				AchievementStatus arg = Singleton<GameManager>.Instance.playerData.LoadPlayerAchievementStatus(__achievementButtons[i].myAchievementData.id);
				int questAmount = Singleton<GameManager>.Instance.playerData.GetQuestAmount(__achievementButtons[i].myAchievementData.action, __achievementButtons[i].myAchievementData.objectID, 0);
				__achievementButtons[i].Initialize(__achievementButtons[i].myAchievementData, arg, questAmount, OnCollectReward);
			}
		}
	}
}

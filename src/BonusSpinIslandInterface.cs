/*
 * Runs the bonus spin island screen: a row of spin machines fed from slot data, and a row of spin
 * tokens crossed off one per spin. A narrator model gestures, celebrates wins, and slides in or
 * out as the screen gains or loses focus. The machines call back into this panel through
 * parentInterface.
 */
using System.Collections;
using UnityEngine;

public class BonusSpinIslandInterface : Panel
{
	private const float WIN_WAIT_TIME_SECONDS = 4.0f;

	public HeaderView headerView;
	public GameObject winnerTextSpawnPoint;
	public System.Collections.Generic.List<SpinToken> spinTokens;
	public System.Collections.Generic.List<SpinMachine> spinMachines;

	[HideInInspector] 
	public bool isFreePlay;

	private NarrativeModelControl __narrativeControl;

	void Awake()
	{
		__narrativeControl = GetComponent<NarrativeModelControl>();
	}

	public override void Initialize()
	{
		base.Initialize();

		headerView = GameManager.FindObjectTypeRecursively<HeaderView>(gameObject);
		headerView.partySingleButton.gameObject.SetActive(false);

		for (int i = 0; i < spinMachines.Count; i++)
		{
			SpinMachine machineRef = spinMachines[i];
			machineRef.parentInterface = this;
			// Machines are matched to slot data by index, so the data list needs at least as many
			// entries as there are machines.
			machineRef.UpdateWithSlotMachineData(Singleton<DataManager>.Instance._slotDataList[i]);
			machineRef.ResetMachine();
		}

		__narrativeControl.modelSpawnPoint.gameObject.SetActive(false);

		Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
	}

	public override IEnumerator ScreenWillAppear()
	{
		// When this screen's scene is not the current one, the Main scene is loaded. The coroutine
		// waits for the load and any ambience fade to finish, then records the identifier so later
		// appearances skip the reload.
		if (!Singleton<MenuManager>.Instance.IsCurrentSceneIdentifier("BonusSpinIslandInterface"))
		{
			Application.LoadLevel("Main");
			while (Application.isLoadingLevel || Singleton<AudioManager>.Instance.isAmbienceFading)
			{
				yield return new WaitForEndOfFrame();
			}
			Singleton<MenuManager>.Instance.SetSceneIdentifier("BonusSpinIslandInterface");
			Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
		}
	}

	public override IEnumerator ScreenDidAppear()
	{
		__narrativeControl.enabled = true;
		__narrativeControl.modelSpawnPoint.gameObject.SetActive(true);

		yield return new WaitForEndOfFrame();

		__narrativeControl.PlayAnimation("Gesture");

		yield return StartCoroutine(base.ScreenDidAppear());
	}

	public override IEnumerator ScreenWillGainFocus()
	{
		ShowNarrator();

		yield return StartCoroutine(base.ScreenWillGainFocus());
	}

	public override IEnumerator ScreenLostFocus()
	{
		HideNarrator();

		yield return StartCoroutine(base.ScreenLostFocus());
	}

	public void OnSpin()
	{
		for (var i = 0; i < spinTokens.Count; i++)
		{
			var refToken = spinTokens[i];
			// Crosses off the first token not yet crossed and stops; a token without a cross
			// container clears every token, and the loop moves on.
			if (refToken.crossContainer != null)
			{
				if (!refToken.crossContainer.activeSelf)
				{
					refToken.crossContainer.SetActive(true);
					break;
				}
			}
			else
			{	
				ClearTokens();
			}
		}

		// With five tokens, the fourth spin crosses off index 3, which is Count - 2, so isFreePlay
		// becomes true.
		isFreePlay = (spinTokens.Count > 1 && spinTokens[spinTokens.Count - 2].crossContainer.activeSelf);
	}

	public void ResetAllMachines()
	{
		for (var i = 0; i < spinMachines.Count; i++)
		{
			spinMachines[i].ResetMachine();
		}
	}

	public void HideNarrator()
	{
		_animatorComponent.Play("HideNarrator");
	}

	public void ShowNarrator()
	{
		_animatorComponent.Play("ShowNarrator");
	}

	public void ResumeNarrator()
	{
		__narrativeControl.PlayAnimation("Gesture");
	}

	public void WinNarrator()
	{
		StartCoroutine(_WinThenResume());
	}

	private IEnumerator _WinThenResume()
	{
		__narrativeControl.PlayRandomCelebatoryAnim();

		// The celebration plays for four seconds before the narrator returns to its gesture.
		yield return new WaitForSeconds(WIN_WAIT_TIME_SECONDS);

		ResumeNarrator();

		yield return null;
	}

	public void ClearTokens()
	{
		for (var i = 0; i < spinTokens.Count; i++)
		{
			var refToken = spinTokens[i];
			if (refToken.crossContainer != null)
			{
				refToken.crossContainer.SetActive(false);
			}
		}
	}
}

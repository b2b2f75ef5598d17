/*
 * Runs the pre-battle screen, where the player views an opponent's castle while a countdown runs
 * from 30 seconds. Update counts the timer down in unscaled time, but only while the screen swiper
 * is open and this is the top screen. Once the timer passes zero, Update triggers the attack just
 * as the attack button would. The player can instead pay gold to skip to another random opponent,
 * which closes and reopens the swiper around a fresh instance of this screen. isTransitioning
 * guards both actions, so a second press during a transition is ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
#pragma warning disable 618

/// <summary>
/// Battle Start Screen controller
/// </summary>

public class BattleStartInterface : CastleViewerInterface
{
	const float battleStartInitialTime = 30;
	
	public TextMeshProUGUI nextCastleCostText;
	public TextMeshProUGUI battleStartTimerText; // actual countdown timer
	public TextMeshProUGUI tweeningBattleStartTimerText; // for scaling
	public Button btnNextCastle;

	int nextCastleCost;
	float battleStartTime;

	BattleLogEntry _revengeBattleLog;

	#region INITIALIZATION

	/// <summary>
	/// Resets the countdown to its full length, so any Initialize call restarts the timer.
	/// </summary>
	public override void Initialize(PlayerData pPlayerData)
	{
		base.Initialize( pPlayerData );

		HeaderView headerControls = GameManager.FindObjectTypeRecursively<HeaderView>(gameObject);
		if (headerControls != null)
		{
			headerControls.Initialize(HeaderView.PartyButtonType.NoResourcesSingleButton, null);
		}

		battleStartTime = battleStartInitialTime;
	}

	public void Initialize(PlayerData pPlayerData, BattleLogEntry pRevengeBattleLog, bool pShowNextButton)
	{
		// Stored before the single-argument Initialize runs, which also resets the timer.
		_revengeBattleLog = pRevengeBattleLog;

		Initialize(pPlayerData);

		btnNextCastle.gameObject.SetActive(pShowNextButton);
	}

	#endregion

	#region LIFECYCLE

	/// <summary>
	/// The timer animation is started by name, and Unity only stops such coroutines through the
	/// string overload, so the same name is used here.
	/// </summary>
	public void OnDisable()
	{
		StopCoroutine("__AnimateTimer");
	}

	public override IEnumerator ScreenWillAppear()
	{
		// The skip cost is read before the base appear step, so the label is already set when the
		// screen shows.
		nextCastleCost = GameManager.Instance.GetBattleCost();
		nextCastleCostText.text = "" + nextCastleCost;

		yield return StartCoroutine( base.ScreenWillAppear() );
		
		// Timer Animation
		StartCoroutine("__AnimateTimer");
	}

	protected override void Update()
	{
		const int WARNING_TIME = 5; //x seconds

		bool warned = false;

		if (MenuManager.Instance.screenSwipper.isClosed == false && 
			MenuManager.Instance.TopMostScreen == this)
		{
			// Whole-second values before and after the step drive the warning pulse: going from
			// 5.02 to 4.99 gives 5 and 4, so a pulse fires, and each later change of whole second
			// fires another.
			int lastSecond = (int)battleStartTime;
			battleStartTime -= Time.unscaledDeltaTime;
			int nowSecond = (int)battleStartTime;


			if (nowSecond <= WARNING_TIME && lastSecond != nowSecond)
			{
				MenuManager.Instance.BloopObject(battleStartTimerText.gameObject, 4.0f);
			}
			
			// This runs on every frame after zero; later calls return early while isTransitioning
			// stays set.
			if (battleStartTime < 0.0f)
			{
				BtnAction_Attack();
			}
		}

		//Countdown Text
		if (battleStartTime < 0)
		{
			battleStartTimerText.text = "0";
		}
		else
		{
			battleStartTimerText.text = "" + (int)battleStartTime;
		}

		// Ticking Animation
		tweeningBattleStartTimerText.text = battleStartTimerText.text;

		base.Update();
	}

	#endregion

	#region ACTIONS

	public override void BtnAction_Attack()
	{
		// Ignores presses while this screen or the navigation stack is already transitioning.
		if(isTransitioning || (MenuManager.Instance.__isInNavigationStackTransition)) return;
		isTransitioning = true;

		if (Singleton<GameManager>.Instance.playerData.IsPartyEmpty)
		{
			// If timer is running then notify them...
			if (battleStartTime > 0.0f)
			{
				AlertText.Show("Your party is empty!", 2);
				isTransitioning = false;
				return;
			}
			// ...if it is not running then close this interface.
			// The next tick will auto-trigger the BtnAction_Attack action, which will cascade the navigation
			else
			{
				PopScreen();
				return;
			}
		}

		// The attack coroutine is started on the menu manager rather than on this screen, so it
		// keeps running when this screen is popped and deactivated.
		if((playerData != null) && (!MenuManager.Instance.screenSwipper.IsInProgress))
		{
			MenuManager.Instance.StartCoroutine(__attack(playerData, levelDetails));
		}
		else
		{
			isTransitioning = false;
		}
	}

	public void BtnAction_NextCastle()
	{
		if(isTransitioning || (MenuManager.Instance.__isInNavigationStackTransition)) return;
		isTransitioning = true;

		// The cost goes in the first slot with the rest zero, matching the gold alert and the soft
		// cash spent below.
		if (!GameManager.Instance.CheckIfEnoughResources(nextCastleCost, 0, 0, 0, 0, false))
		{
			// do nothing, but alert the user they don't have enough resources
			AlertText.Show("You don't have enough Gold!", 2f);
			isTransitioning = false;
			return;
		}

		GameManager.Instance.SpendSoftCash(nextCastleCost, false);

		// remove the opponent from our list of other players
		if (GameManager.Instance.OtherPlayerData.Contains(playerData))
		{
			GameManager.Instance.OtherPlayerData.Remove(playerData);
		}

		GameManager.Instance.GetRandomPlayerForMultiplayer((pPlayerData) =>
		{
			// When no opponent is found, the gold paid is refunded and the screen closes.
			if (pPlayerData == null)
			{
				AlertText.Show("There are no warriors around to battle you, Brave one.", 2f);
				GameManager.Instance.AwardSoftCash(nextCastleCost);
				PopScreen();
			}
			else
			{
				GameManager.Instance.playerData._shieldEndTime = DateTime.MinValue;

				// Another for crossfade possiblity
				MenuManager.Instance.StartCoroutine(__nextCastle(pPlayerData));
			}
		});
	}

	#endregion

	#region LOGIC

	public IEnumerator __AnimateTimer()
	{
		// For one second of unscaled time, the floating copy pulses whenever the whole-second
		// value changes. It then flies to the timer label's parent and grows to scale 1.8 over
		// 1.75 s, and 0.7 s into that move it fades out over 0.35 s.
		float lifeTime = 1.0f;
		int lastBloopSecond = (int)battleStartTime;
		int nowSecond = lastBloopSecond;

		while (lifeTime >= 0.0f)
		{
			lifeTime -= Time.unscaledDeltaTime;

			nowSecond = (int)battleStartTime;
			
			if (lastBloopSecond != nowSecond)
			{
				lastBloopSecond = nowSecond;
				MenuManager.Instance.BloopObject(tweeningBattleStartTimerText.gameObject, 1.15f);
			}

			yield return new WaitForEndOfFrame();
		}

		// after tactile countdown, tween the tweeningBattleStartTimerText to the battleStartTimerText's position
		tweeningBattleStartTimerText.transform.DOMove(battleStartTimerText.transform.parent.position, 1.75f).SetEase(Ease.OutQuart);
		tweeningBattleStartTimerText.transform.DOScale(new Vector3(1.8f,  1.8f, 1.8f), 1.75f).SetEase(Ease.OutQuart);


		yield return new WaitForSeconds(0.7f);

		// fade out tweeningBattleStartTimerText
		tweeningBattleStartTimerText.CrossFadeAlpha(0.0f, 0.35f, true);
		yield return new WaitForEndOfFrame();
	}
	#endregion
	#region CO-ROUTINES

	public IEnumerator __nextCastle(PlayerData pPlayerData)
	{
		// Stops the timer animation first, since this screen is about to be popped.
		StopCoroutine("__AnimateTimer");

		// The swiper closes before the pop and reopens only after the new screen is displayed,
		// hiding the swap.
		yield return MenuManager.Instance.screenSwipper.PlayCloseSequence();

		yield return MenuManager.Instance.PopScreen(false);

		// Display the next castle
		yield return MenuManager.Instance.DisplayBattleStartInterface(pPlayerData, null, DataManager.Instance.numMatchedOpponents > 1);

		yield return MenuManager.Instance.screenSwipper.PlayOpenSequence();
	}

	#endregion

}

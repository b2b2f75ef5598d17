/*
 * Shows the end-of-round result screen for story and PvP battles, and pays out that round's loot
 * while it animates. Initialize must run first. It stores the round details and the win flag,
 * fills the static labels and hero portraits, and locks both navigation buttons. ScreenDidAppear
 * then moves the round's characters onto the preview stage and starts __AnimateRoundRewards. That
 * coroutine awards the resources, counts each non-zero one up in turn, rolls the PvP points bar,
 * and only then unlocks the buttons. The ad banner shown in Initialize is hidden again in
 * OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ExtensionMethods;
using Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerRoundWinLoseWindow : Panel
{
	public TextMeshProUGUI textDefenderName;
	public Text textBattlePoints;
	public TextMeshProUGUI textBattleCost;
	public List<HeroPortrait> heroPortraits = new List<HeroPortrait>();
	public GameObject timerGO;
	public TextMeshProUGUI textYourTime;
	public Button btnReturn;
	public Button btnNext;
	public GameObject goVictory;
	public GameObject goDefeat;
	public Animator cliffAnimator;
	public Transform[] charSpawnPoints;
	public Color negativeColor = Color.red;
	public Color positiveColor = Color.green;
	/// <summary>
	/// Placeholder text for the four reward labels, set before the loot animation replaces it with
	/// "0".
	/// </summary>
	private String DEFAULT_LOOT_VALUE = String.Empty;

	/// <summary>
	/// Scale for each hero slot, indexed by the character's position in charactersInRound and
	/// multiplied by GameManager.MODEL_MAIN_SCALE in ScreenDidAppear.
	/// </summary>
	private Vector3[] _modelSpawnSize = new[]
	{
		new Vector3(0.5f, 0.5f, 0.5f),
		new Vector3(0.5f, 0.5f, 0.5f),
		new Vector3(0.5f, 0.5f, 0.5f),
	};
	/// <summary>
	/// Initialize assigns the same object to _roundOverDetails and roundOverDetails, and the
	/// methods below read either one.
	/// </summary>
	public RoundOverDetails _roundOverDetails;
	public bool _didWin;
	public RoundOverDetails roundOverDetails;
	public Text labelTotalRewardGold;
	public Text labelTotalRewardWood;
	public Text labelTotalRewardIron;
	public Text labelTotalRewardElixir;
	public PVPRotationInfoSlider pvpRotationInfo;
	/// <summary>
	/// Set when Initialize shows the banner, so OnDisable hides it only when this window has shown
	/// it.
	/// </summary>
	private bool _iAdsActiveOnOpen;

	public void BtnAction_ContinueLevel()
	{
		Singleton<MenuManager>.Instance.DisplayGameRoundGUI();
		// Looks up the scene's GameRoundControl and restarts the current round after the round GUI
		// is shown.
		GameRoundControl gameRoundControl = FindObjectOfType<GameRoundControl>();
		gameRoundControl.RestartGameRound(true);
	}

	public void BtnAction_ReturnToCastle()
	{
		// Story levels return to the meta map with their level ID, and all other rounds return to
		// the multiplayer map with 0.
		if (_roundOverDetails.IsStoryLevel)
		{
			Singleton<GameManager>.Instance.ExitBattlefield(PanelNames.MetaMap, roundOverDetails.levelID, false, true);
		}
		else
		{
		    Singleton<GameManager>.Instance.ExitBattlefield(PanelNames.MultiplayerMap, 0, false, true);
		}
	}

	public void BtnAction_NextOpponent()
	{
		// Presses during a navigation-stack transition are ignored.
		if (Singleton<MenuManager>.Instance.__isInNavigationStackTransition)
		{
			return;
		}

		// A false result from SpendSoftCash means the cost was not paid, so nothing happens and
		// both buttons stay usable.
		if (!Singleton<GameManager>.Instance.SpendSoftCash(Singleton<GameManager>.Instance.GetBattleCost()))
		{
			return;
		}

	    Singleton<MenuManager>.Instance.DisplayNextBattleStartInterface();

	    // Once the cost is paid both buttons lock, so a second press cannot pay for another
	    // battle.
	    btnNext.interactable = false;
	    btnReturn.interactable = false;
	}

	public void BtnAction_CloseWindow()
	{
		Singleton<AdManager>.Instance.HideBanner();
	}

	public void Initialize(RoundOverDetails pRoundOverDetails, bool pDidWin)
	{
		roundOverDetails = pRoundOverDetails;

		Singleton<AdManager>.Instance.ShowBanner(true);
		_iAdsActiveOnOpen = true;

		_roundOverDetails = pRoundOverDetails;
		_didWin = pDidWin;

		// Both buttons stay locked until __AnimateRoundRewards reaches its end.
		btnNext.interactable = false;
		btnReturn.interactable = false;

		textBattleCost.text = Singleton<GameManager>.Instance.GetBattleCost().ToString();

		if (pRoundOverDetails.IsStoryLevel)
		{
			//Story levels do not have a timer
			timerGO.SetActive(false);
		}
		else
		{
			timerGO.SetActive(true);
			// The seconds left become ticks and then a DateTime, for example 75 s formats as
			// "01:15". Only minutes and seconds are printed, so 3725 s shows "02:05".
			var playerTime = TimeSpan.FromSeconds(pRoundOverDetails.timeLeft).Ticks;
			// The time is coloured negative only when no time is left.
			textYourTime.color = playerTime == 0 ? negativeColor : positiveColor;
			var playerDateTime = new DateTime(playerTime);
			textYourTime.text = playerDateTime.ToString("mm':'ss");
		}

		goVictory.SetActive(_didWin);
		goDefeat.SetActive(!_didWin);

		textDefenderName.text = _roundOverDetails.defenderName;
		textBattlePoints.text = _roundOverDetails.pvpPointsChanged.ToString();

		// Zero counts as negative, so an unchanged score is shown in negativeColor.
		textBattlePoints.color = _roundOverDetails.pvpPointsChanged <= 0 ? negativeColor : positiveColor;

		labelTotalRewardGold.text = DEFAULT_LOOT_VALUE;
		labelTotalRewardWood.text = DEFAULT_LOOT_VALUE;
		labelTotalRewardIron.text = DEFAULT_LOOT_VALUE;
		labelTotalRewardElixir.text = DEFAULT_LOOT_VALUE;

		// Portraits beyond the number of characters in the round are hidden, and each shown
		// portrait gets crosses when its hero's Health is 0 or less.
		for (var i = 0; i < heroPortraits.Count; i++)
		{
			var heroPortrait = heroPortraits[i];
			if (i < roundOverDetails.charactersInRound.Length)
			{
				heroPortrait.gameObject.SetActive(true);
				var playerCharacter = roundOverDetails.charactersInRound[i] as PlayerCharacter;
				heroPortrait.UpdateWithCharacterData(playerCharacter.myCharacterData);
				
				if (playerCharacter.Health > 0f)
				{
					heroPortrait.HideCrosses();
				}
				else
				{
					heroPortrait.ShowCrosses();
				}
			}
			else
			{
				heroPortrait.gameObject.SetActive(false);
			}
		}

		// The slider starts at the points held before the round, and __AnimateRoundRewards later
		// rolls it to the new total.
		pvpRotationInfo.Initialize(_roundOverDetails.pvpPointsTotalBefore);
	}

    public override IEnumerator ScreenDidAppear()
	{
		yield return StartCoroutine(base.ScreenDidAppear());
		Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);

		// Each character is reused as a display model: navigation, selection sprite, health bar
		// and most colliders are turned off, and it is parented under its spawn point.
		for (int i = 0; i < roundOverDetails.charactersInRound.Length; i++)
		{
			PlayerCharacter character = roundOverDetails.charactersInRound[i] as PlayerCharacter;
			character.GetComponent<NavMeshAgent>().enabled = false;
			character.selectedSprite.gameObject.SetActive(false);

			// Fix Position
			if (charSpawnPoints.Length > i)
			{
				character.transform.SetParent(charSpawnPoints[i], false);
			}
			else
			{
				// With more characters than spawn points, every extra character shares spawn point
				// 0.
				character.transform.SetParent(charSpawnPoints[0], false);
			}

			character.transform.localPosition = Vector3.zero;
			character.transform.localRotation = Quaternion.identity;
			character.transform.localScale = _modelSpawnSize[i]*GameManager.MODEL_MAIN_SCALE;
			
			// So walk animation isn't scaled very high (mainly for Animal Max in this case)
			character.animControl.transform.localScale = Vector3.one;

			// Remove handle collider for hero select
			GameObject handleColliderObj = GameManager.FindRecursively(character.gameObject, "HandleCollider");
			if (handleColliderObj != null)
			{
				handleColliderObj.GetComponent<Collider>().enabled = false;
			}

			// Disable other colliders
			var colliders = roundOverDetails.charactersInRound[i].gameObject.GetComponentsInChildren<Collider>();
			// Only CapsuleColliders stay enabled, and every other collider on the character or its
			// children is switched off.
			for (int j = 0; j < colliders.Length; j++)
			{
				if (colliders[j] as CapsuleCollider == null)
				{
					colliders[j].enabled = false;
				}
			}

			// Deactivate runs first and the object is then forced active, so the model stays
			// visible.
			character.Deactivate();
			character.healthBarSlider.gameObject.SetActive(false);
			character.gameObject.SetActive(true);

			float leScale = 1.0f;

			// get the canvas on the item preview for
			// reordering character effects
			Canvas mainCanvas = GetComponent<Canvas>();

			ParticleSystem[] particleSystems = character.GetComponentsInChildren<ParticleSystem>();
			for (int j = 0; j < particleSystems.Length; j++)
			{
				// The particles draw one step above this panel's canvas, for example at 11 when
				// the canvas sorting order is 10.
				particleSystems[j].GetComponent<Renderer>().sortingOrder = mainCanvas.sortingOrder + 1;
				particleSystems[j].startSize = leScale;
			}

			character.ignorePause = true;

			// Living heroes play WinLoop after a win or Idle after a loss, and defeated heroes
			// play HitCooldown.
			if (character.Health > 0f)
			{
				if (_didWin)
				{
					character.animControl.PlayCrossfadeAnim("WinLoop");
				}
				else
				{
					character.animControl.PlayCrossfadeAnim("Idle");
				}
			} else
			{
				character.animControl.PlayCrossfadeAnim("HitCooldown");
			}

			character
				.gameObject
				.AddComponent<RotateThrow>();

			// The character takes this panel's layer so the panel's cameras render it.
			GameManager.SetLayerRecursively(character.gameObject, gameObject.layer);
		}

		// Started without waiting, so this coroutine ends while the rewards are still animating.
		StartCoroutine(__AnimateRoundRewards());
	}

    void OnDisable()
    {
        if (Singleton<AdManager>.Instance != null && _iAdsActiveOnOpen)
        {
            Singleton<AdManager>.Instance.HideBanner();
        }
    }

	/// <summary>
	/// The buttons are locked again here because nothing may leave the screen before the payout and
	/// the badge check are done.
	/// </summary>
	IEnumerator __AnimateRoundRewards()
	{
		btnNext.interactable = false;
		btnReturn.interactable = false;

		labelTotalRewardGold.text = DEFAULT_LOOT_VALUE;
		labelTotalRewardWood.text = DEFAULT_LOOT_VALUE;
		labelTotalRewardIron.text = DEFAULT_LOOT_VALUE;
		labelTotalRewardElixir.text = DEFAULT_LOOT_VALUE;

		// Each total is the round reward plus the pickups, for example 120 reward gold and 30
		// picked up gives 150.
		int levelGoldAward = _roundOverDetails.rewardSoftCash + _roundOverDetails.pickupGold;
		int levelWoodAward = _roundOverDetails.rewardWood + _roundOverDetails.pickupWood;
		int levelIronAward = _roundOverDetails.rewardIron + _roundOverDetails.pickupIron;
		int levelElixirAward = _roundOverDetails.rewardElixir + _roundOverDetails.pickupElixir;

		// The resources are granted before any animation runs, and the labels below only show the
		// result.
		Singleton<GameManager>.Instance.AwardSoftCash(levelGoldAward, true);
		Singleton<GameManager>.Instance.AwardWood(levelWoodAward, true);
		Singleton<GameManager>.Instance.AwardIron(levelIronAward, true);
		Singleton<GameManager>.Instance.AwardElixir(levelElixirAward, true);

		labelTotalRewardGold.text = "0";
		labelTotalRewardWood.text = "0";
		labelTotalRewardIron.text = "0";
		labelTotalRewardElixir.text = "0";

		// Waits for the length of the playing loot-reveal animation before counting starts.
		_animatorComponent.Play("ShowCollectedLoot");
		float length = GetPlayingAnimationTime();
		yield return new WaitForSeconds(length);

		// Resources count up one after another, and any resource with a total of zero or less is
		// skipped.
		if (levelGoldAward > 0)
		{
			yield return StartCoroutine(__AnimateResoureAward(levelGoldAward, labelTotalRewardGold));
		}

		if (levelWoodAward > 0)
		{
			yield return StartCoroutine(__AnimateResoureAward(levelWoodAward, labelTotalRewardWood));
		}

		if (levelIronAward > 0)
		{
			yield return StartCoroutine(__AnimateResoureAward(levelIronAward, labelTotalRewardIron));
		}

		if (levelElixirAward > 0)
		{
			yield return StartCoroutine(__AnimateResoureAward(levelElixirAward, labelTotalRewardElixir));
		}

		yield return StartCoroutine(pvpRotationInfo.AnimatePointsRollup(_roundOverDetails.pvpPointsTotalBefore, _roundOverDetails.pvpPointsTotalAfter, .73f));
		BadgeData beforeBadge = Singleton<GameManager>.Instance.playerData.GetBadgeFromScore(_roundOverDetails.pvpPointsTotalBefore);
		BadgeData afterBadge = Singleton<GameManager>.Instance.playerData.GetBadgeFromScore(_roundOverDetails.pvpPointsTotalAfter);
		// The new-rotation popup opens when the post-round score has a badge that differs from the
		// one before, including the case where there was no badge before.
		if (afterBadge != null)
		{
			if (beforeBadge == null || beforeBadge.id != afterBadge.id)
			{
				Singleton<MenuManager>.Instance.DisplayNewPVPRotationPopup();
			}
		}

		btnNext.interactable = true;
		btnReturn.interactable = true;
	}

	IEnumerator __AnimateResoureAward(int amount, Text labelToAnimate)
	{
		string amountString = amount.ToString();
		// Callers pass only positive amounts while the label reads "0", so the scramble tween
		// runs. It then takes 0.5 s to reach the currency-formatted amount.
		if (labelToAnimate.text != amountString)
		{
			labelToAnimate.DOText(amount.ToCurrencyString(), .5f, true, ScrambleMode.Numerals);
			Singleton<MenuManager>.Instance.BloopObject(labelToAnimate.gameObject);
			yield return new WaitForEndOfFrame();
		}

		// The label's position is projected through the UI camera to the screen and back out
		// through the image-effect camera, so the particle appears over the label on that camera's
		// layer.
		Vector3 worldPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(labelToAnimate.transform.position);
		Vector3 screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
		Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StartMastery_Small", screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));

		// Allow time for particle effect...
		yield return new WaitForSeconds(.5f);
	}

	public override IEnumerator ScreenWillGainFocus()
	{
		// The hero preview stage is loaded only when it is not already showing.
		if (!Singleton<MenuManager>.Instance.IsCharPreviewStageShowing)
		{
			Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
		}

		cliffAnimator.Play("Show_Heroes");
		// The base transition runs on MenuManager's coroutine runner, and the canvas becomes
		// interactable only after it finishes.
		yield return Singleton<MenuManager>.Instance.StartCoroutine(base.ScreenWillGainFocus());
		canvasGroupComponent.interactable = true;
	}

	public override IEnumerator ScreenLostFocus()
	{
		// The heroes are hidden on the cliff before the base focus-loss transition runs.
		cliffAnimator.Play("Hide_Heroes");

		yield return Singleton<MenuManager>.Instance.StartCoroutine(base.ScreenLostFocus());
	}
}

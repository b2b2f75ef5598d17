/*
 * Shows the end-of-round result: the time left, the defenses destroyed out of the total, a message
 * and colour chosen by the share destroyed, and the surviving heroes posed on spawn points.
 * Initialize fills the texts from RoundOverDetails, shows a banner ad and starts a short coroutine
 * that enables the Next button after half a second. ScreenDidAppear runs when the panel appears;
 * it moves the living characters from the round onto this panel and destroys the dead ones. The
 * buttons restart the round, leave the battlefield for the castle builder, or close the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Timers;

using Holoville.HOTween;
using DG.Tweening;

public class ValidationWin : Panel {

		public GameObject				timerGO;
		public TextMeshProUGUI 			textYourTime;
		public TextMeshProUGUI 			textDefensesDestroyed;
		public TextMeshProUGUI 			textDefensesSlash;
		public TextMeshProUGUI 			textTotalDefenses;
		public TextMeshProUGUI 			textInformation;
		public TextMeshProUGUI 			textExtraInformation;


		public Button					btnNext;

		public string 					allDestroyedString;
		public string 					mostDestroyedString;
		public string  					someDestroyedString;
		public string					fewDestroyedString;
		public string					noneDestroyedString;

		public Color					mostDestroyedColour = Color.green;
		public Color					someDestroyedColour = Color.yellow;
		public Color					fewDestroyedColour = Color.red;

		public Transform[]				charSpawnPoints;
		public RoundOverDetails			roundOverDetails;

		/// <summary>
		/// Scale for each posed hero, indexed by the character's position in the round; three
		/// positions have an entry.
		/// </summary>
		private Vector3[] _modelSpawnSize = new Vector3[3] { new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f) };

		/// <summary>
		/// Set when Initialize shows the banner, so OnDisable hides the banner only if this window
		/// showed it.
		/// </summary>
		private bool _iAdsActiveOnOpen = false;
		private RotateThrow _curRotatingChar;


	public void BtnAction_ContinueLevel() {
		// Switches to the round GUI before restarting the round, then closes this window through
		// MenuManager.
		Singleton<MenuManager>.Instance.DisplayGameRoundGUI();
		GameRoundControl grc = UnityEngine.Object.FindObjectOfType<GameRoundControl>();
		grc.RestartGameRound(true);

		Singleton<MenuManager>.Instance.BtnAction_CloseWindow();
	}

	public void BtnAction_NextLevel() {
			Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.CastleBuilder, 0, false, true);
			PopScreen();
	}

	public void BtnAction_CloseWindow() {
			Singleton<AdManager>.Instance.HideBanner();
			Singleton<MenuManager>.Instance.BtnAction_CloseWindow();
	}


	public void Initialize(RoundOverDetails pRoundOverDetails)
	{
		roundOverDetails = pRoundOverDetails;

		Singleton<AdManager>.Instance.ShowBanner(true);
		_iAdsActiveOnOpen = true;

		btnNext.interactable = false;

		timerGO.SetActive(true);
		// The seconds left become a DateTime so they can be formatted as minutes and seconds, e.g.
		// 75 gives 01:15; hours are not shown.
		textYourTime.text = new DateTime(TimeSpan.FromSeconds(pRoundOverDetails.timeLeft).Ticks).ToString("mm':'ss");
		textDefensesDestroyed.text = pRoundOverDetails.defensesDestroyed.ToString();
		textTotalDefenses.text = pRoundOverDetails.totalDefenses.ToString();

		Color defenseColour = Color.red;
		// With zero total defenses the share stays at 1, so the all-destroyed message and colour
		// are used.
		float percentDestroyed = 1f;
		if (pRoundOverDetails.totalDefenses > 0)
		{
			percentDestroyed = (float)pRoundOverDetails.defensesDestroyed / (float)pRoundOverDetails.totalDefenses;
		}


		// The bands are: 1 or more is all, above 0.75 is most, above 0.5 is some, above 0 is few,
		// and anything else is none; e.g. 6 of 8 is exactly 0.75, which falls in some, not most.
		if (percentDestroyed >= 1)
		{
			textInformation.text = allDestroyedString;
			textExtraInformation.gameObject.SetActive(true);
			defenseColour = mostDestroyedColour;
		}
		else if (percentDestroyed > 0.75f)
		{
			textInformation.text = mostDestroyedString;
			textExtraInformation.gameObject.SetActive(true);
			defenseColour = mostDestroyedColour;
		}
		else if (percentDestroyed > 0.5f)
		{
			textInformation.text = someDestroyedString;
			textExtraInformation.gameObject.SetActive(true);
			defenseColour = someDestroyedColour;
		}
		else if (percentDestroyed > 0)
		{
			textInformation.text = fewDestroyedString;
			textExtraInformation.gameObject.SetActive(true);
			defenseColour = fewDestroyedColour;
		}
		else
		{
			textInformation.text = noneDestroyedString;
			textExtraInformation.gameObject.SetActive(true);
			// When nothing was destroyed, the few colour is used again.
			defenseColour = fewDestroyedColour;
		}


		textDefensesDestroyed.color = defenseColour;
		textDefensesSlash.color = defenseColour;
		textTotalDefenses.color = defenseColour;
		textInformation.color = defenseColour;

		StartCoroutine(__RunRoundOverInfoDisplay(pRoundOverDetails));
	}

	private void OnDisable()
	{
		if(Singleton<AdManager>.Instance != null && _iAdsActiveOnOpen)
		{
			Singleton<AdManager>.Instance.HideBanner();
		}
	}

	public override IEnumerator ScreenDidAppear()
	{
		// Loads the preview stage before the base appear routine runs.
		Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);

		yield return StartCoroutine(base.ScreenDidAppear());

		for(int i = 0; i < roundOverDetails.charactersInRound.Length; i++)
		{
			// Only characters with health left are posed; the others are destroyed in the else
			// branch.
			if(roundOverDetails.charactersInRound[i].Health > 0)
			{
				PlayerCharacter character = roundOverDetails.charactersInRound[i] as PlayerCharacter;

				// The nav agent is turned off so it no longer moves the transform once the hero is
				// parented to the spawn point.
				character.GetComponent<NavMeshAgent>().enabled = false;
				character.selectedSprite.gameObject.SetActive(false);

				// Reparented keeping its world position, then its local position and rotation are
				// reset so it sits exactly on the spawn point.
				character.transform.SetParent(charSpawnPoints[i], true);
				character.transform.localPosition = Vector3.zero;
				character.transform.localRotation = Quaternion.identity;
				character.transform.localScale =  _modelSpawnSize[i] * GameManager.MODEL_MAIN_SCALE;
				character.animControl.transform.localScale = Vector3.one;

				for(int j = 0; j < character.equips.Length; j++)
				{
					if(character.equips[j] != null)
					{
						character.equips[j].transform.localPosition = Vector3.zero;
					}
				}

				GameObject handleColliderObj = GameManager.FindRecursively(character.gameObject, "HandleCollider");
				if (handleColliderObj != null) { handleColliderObj.GetComponent<Collider>().enabled = false; }

				// Every collider on the character and its children is disabled except capsule
				// colliders.
				Collider[] colliders = roundOverDetails.charactersInRound[i].gameObject.GetComponentsInChildren<Collider>();
				for (int j = 0; j < colliders.Length; j++)
				{
					if (colliders[j] as CapsuleCollider == null)
					{
						colliders[j].enabled = false;
					}
				}
				character.enabled = false;
				character.healthBarSlider.gameObject.SetActive(false);

				character.gameObject.SetActive(true);

				float leScale = 1;

				Canvas mainCanvas = GetComponent<Canvas>();
			
				ParticleSystem[] particleSystems = character.GetComponentsInChildren<ParticleSystem>();
				for(int j = 0; j < particleSystems.Length; j++)
				{
					// Particles are drawn one sorting order above this panel's canvas so they
					// appear over the UI, and their start size is fixed at 1.
					particleSystems[j].GetComponent<Renderer>().sortingOrder = mainCanvas.sortingOrder + 1;
					particleSystems[j].startSize = leScale;
				}

				character.animControl.PlayCrossfadeAnim("WinLoop", false, null, 0, -1.0f);

				character.gameObject.AddComponent<RotateThrow>();

				// Moves the hero and all its children to this panel's layer.
				GameManager.SetLayerRecursively(character.gameObject, gameObject.layer);
			}
			else
			{
				Destroy(roundOverDetails.charactersInRound[i].gameObject);
			}
		}
	}


	private IEnumerator __RunRoundOverInfoDisplay(RoundOverDetails pRoundOverDetails)
	{
		int totalSoftCashAwarded = pRoundOverDetails.rewardSoftCash + pRoundOverDetails.survivalSoftCash;


		// Next becomes clickable only after this half-second wait.
		yield return new WaitForSeconds(0.5f);

		btnNext.interactable = true;
	}
}

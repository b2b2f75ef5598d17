/*
 * In-battle HUD panel that shows hero bars, loot counters, star objectives, a countdown and a
 * low-health vignette, all read from one shared Gameplay reference. Initialize must run first: it
 * stores that reference, builds the hero slots, subscribes to game events and picks one of three
 * layouts (PVP, validation or normal round). After that, Update fades the vignette each frame and,
 * in normal rounds only, ticks the time star. Event handlers and AddLoot refresh the stars, hero
 * slots and counters as the round progresses. DisableSelectables and EnableSelectables work as a
 * pair through a shared list, so only the controls this class switched off are switched back on.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameRoundHUD : Panel
{
	// Standard
	public HeroHUD heroHUD;
	public GameObject backToDungeonButton;
	
	public TextMeshProUGUI textGoldCollectedValue;
	public TextMeshProUGUI textWoodCollectedValue;
	public TextMeshProUGUI textIronCollectedValue;
	public TextMeshProUGUI textElixirCollectedValue;
	
	public GameObject starContainer;
	public TextMeshProUGUI defenceStarProgress;
	public TextMeshProUGUI timeStarProgress;
	public Image defenceStarImage;
	public Image timeStarImage;
	public Image castleHeartStarImage;
	public Sprite fullStarSprite;
	public Sprite emptyStarSprite;
	
	public GameObject timersGO;
	public GameObject playTooltipGO;
	public TextMeshProUGUI textTimeLeft;
	public Button btnAutoPlay;
	public Image autoPlayGlow;
	
	public GameObject lootContainer;
	
	public CanvasGroup healthVignetteCanvasGroup;
	/// <summary>
	/// Multiplied by Time.deltaTime to get the Lerp factor: at 10 and 60 fps the vignette covers
	/// about 0.167 of the remaining gap each frame, and Mathf.Lerp clamps the factor at 1, so very
	/// large values make it snap.
	/// </summary>
	public float healthVignetteFadeSpeed = 10f;
	
	/// <summary>
	/// Set only by Initialize; Update, BtnAction_BackToDungeon and BtnAction_AutoPlayToggle check
	/// it for null before use.
	/// </summary>
	private Gameplay gameplay;
	
	public void BtnAction_Pause()
	{
		// The round is paused before either pause screen is shown, in both branches.
		gameplay.PauseGameRound();
		
		if (gameplay.isValidationRound)
			Singleton<MenuManager>.Instance.DisplayValidationPauseScreen();
		else
		{
			List<CharacterData> deadCharacters = new List<CharacterData>();
			
			foreach (PlayerCharacter player in gameplay.AllPlayers)
			{
				if (player.IsDead)
					deadCharacters.Add(player.myActorData as CharacterData);
			}
			
			Singleton<MenuManager>.Instance.DisplayGamePauseScreen(gameplay.CurrentLevelDetails, deadCharacters.ToArray());
		}
	}
	
	public void BtnAction_BackToDungeon()
	{
		if (gameplay != null)
		{
			// Pausing before ExitBattlefield stops the round from running while the castle builder
			// panel is opened.
			gameplay.PauseGameRound();
			Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.CastleBuilder);
		}
	}
	
	public void BtnAction_AutoPlayToggle()
	{
		if (gameplay == null)
			return;
		
		gameplay.IsAutoPlaying = !gameplay.IsAutoPlaying;

		// The glow fades over 0.2 s to opaque or transparent to match the state just toggled.
		if (gameplay.IsAutoPlaying)
		{
			Color whiteOpaque = new Color(1,1,1,1);
			autoPlayGlow.DOColor(whiteOpaque, 0.2f);
		}
		else
		{
			Color whiteTransparent = new Color(1,1,1,0);
			autoPlayGlow.DOColor(whiteTransparent, 0.2f);
		}
	}
	
	public void Initialize(Gameplay pGameplay, bool pIsValidating)
	{
		// Restores any controls left disabled by an earlier DisableSelectables, since
		// disabledSelectables persists between rounds.
		EnableSelectables();
		
		gameplay = pGameplay;
		// Passing false here differs from event-driven rebuilds, which use the default of true;
		// gameplay must already be assigned because UpdateHeroHUD reads it.
		UpdateHeroHUD(false);

		Singleton<GameEventManager>.Instance.Subscribe(GameEventType.ActivePlayersUpdate, OnActivePlayersUpdate);
		
		Color hiddenColor = new Color(1,1,1,0);
		// A near-instant 0.01 s tween makes the glow start hidden.
		autoPlayGlow.DOColor(hiddenColor, 0.01f);
		
		textGoldCollectedValue.text = "" + 0;
		textWoodCollectedValue.text = "" + 0;
		textIronCollectedValue.text = "" + 0;
		textElixirCollectedValue.text = "" + 0;
		
		// Edits for PVP
		string learnMoreString = "";
		long pTimeLeft = 0;

		// A PVP round counts only when a defender is set (defenderID other than -1); it uses that
		// defender's validation time. Validation rounds show the timer and tooltip without loot,
		// and all other rounds show loot and stars instead of timers.
		if (pGameplay.IsPVP && pGameplay.GameRoundBattleLog.defenderID != -1)
		{
			lootContainer.SetActive(true);
			starContainer.SetActive(false);
			timersGO.SetActive(true);
			playTooltipGO.SetActive(false);
			
			pTimeLeft = Singleton<GameManager>.Instance.GetPlayer(pGameplay.GameRoundBattleLog.defenderID).ValidationTime.Ticks;
		}
		// End Edits for PVP
		else if (pIsValidating)
		{
			lootContainer.SetActive(false);
			starContainer.SetActive(false);
			timersGO.SetActive(true);
			playTooltipGO.SetActive(true);

			pTimeLeft = Singleton<GameManager>.Instance.playerData.ValidationTime.Ticks;
		}
		else
		{
			lootContainer.SetActive(true);
			starContainer.SetActive(true);
			timersGO.SetActive(false);
			playTooltipGO.SetActive(false);
			
			learnMoreString = new DateTime(Singleton<GameManager>.Instance.playerData.ValidationTime.Ticks).ToString("mm':'ss");
			
			Singleton<GameEventManager>.Instance.Subscribe(GameEventType.EnemyDied, OnEnemyDied);
			// Called once by hand so the star icons and the defence count are correct before any
			// enemy dies; the handler ignores its argument.
			OnEnemyDied(null);
		}
		
		learnMoreString = new DateTime(pTimeLeft).ToString("mm':'ss");
		textTimeLeft.text = "00:00";
		
		// The vignette is optional, so Update applies the same null check.
		if (healthVignetteCanvasGroup != null)
			healthVignetteCanvasGroup.alpha = 0f;
	}

	public void SkillButtonPress(BaseCharacter pLinkedCharacter, int pSkillNumber)
	{
		// Skill presses for dead characters are ignored.
		if (!pLinkedCharacter.IsDead)
		{
			pLinkedCharacter.StartSkill(pSkillNumber);
		}
	}
	
	public void HeroButtonPress(BaseCharacter pCharacter)
	{
		if (pCharacter == null)
			return;
		
		if (pCharacter.IsDead)
			return;

		// The cast throws if the character is not a PlayerCharacter.
		gameplay.SwitchActivePlayer((PlayerCharacter)pCharacter);
	}
	
	public void UpdateHUD()
	{
		heroHUD.UpdateBars();
	}

	private void Update()
	{
		// Vignette Fade
		if (healthVignetteCanvasGroup != null)
		{
			// The target alpha is 1 minus the first active player's health ratio: a ratio of 0.3
			// fades toward 0.7, and full health fades toward 0.
			if (gameplay != null && gameplay.ActivePlayers.Length > 0)
			{
				healthVignetteCanvasGroup.alpha = Mathf.Lerp(healthVignetteCanvasGroup.alpha,
					1 - gameplay.ActivePlayers[0].Health / gameplay.ActivePlayers[0].totalHealth, Time.deltaTime * healthVignetteFadeSpeed);
			}
			else
			{
				healthVignetteCanvasGroup.alpha = Mathf.Lerp(healthVignetteCanvasGroup.alpha,0f, Time.deltaTime * healthVignetteFadeSpeed);
			}
		}
		
		// Timer
		if (gameplay != null && !gameplay.IsPVP && !gameplay.isValidationRound)
		{
			// Remaining time is goalTime minus the elapsed time. Formatting the ticks as a
			// DateTime with "mm':'ss" shows minutes within the hour, so 90 s left shows as
			// "01:30".
			long pTimeLeft = (gameplay.CurrentLevelDetails.goalTime - gameplay.timeSinceStart).Ticks;
			
			if (pTimeLeft > 0)
			{
				timeStarProgress.text = new DateTime(pTimeLeft).ToString("mm':'ss");
				// The sprite is compared first so it is not reassigned on every frame.
				if (timeStarImage.sprite != fullStarSprite)
					timeStarImage.sprite = fullStarSprite;
			}
			else
			{
				timeStarProgress.text = new DateTime(0).ToString("mm':'ss");
				if (timeStarImage.sprite != emptyStarSprite)
					timeStarImage.sprite = emptyStarSprite;
			}
		}
	}
	
	private void OnEnemyDied(GameEventData gameEventData)
	{
		int defensesDestroyed;
		int defensesTotal;
		
		// The defence star turns full when this call returns true; the out counts become text such
		// as "3/5".
		if (gameplay.GetDefensesDestroyedStarProgress(out defensesDestroyed, out defensesTotal))
		{
			if (defenceStarImage.sprite != fullStarSprite)
				defenceStarImage.sprite = fullStarSprite;
		}
		else
		{
			if (defenceStarImage.sprite != emptyStarSprite)
				defenceStarImage.sprite = emptyStarSprite;
		}
		defenceStarProgress.text = defensesDestroyed + "/" + defensesTotal;
		
		// Survive
		if (gameplay.castleHeart == null)
		{
			if (castleHeartStarImage.sprite != fullStarSprite)
				castleHeartStarImage.sprite = fullStarSprite;
		}
		else
		{
			if (castleHeartStarImage.sprite != emptyStarSprite)
				castleHeartStarImage.sprite = emptyStarSprite;
		}
	}
	
	public void AddLoot(ResourceType pResourceType)
	{
		switch (pResourceType)
		{
			case ResourceType.Gold:
				// Killing the running tween lets a quick second pickup restart the scramble from
				// the current text toward the new total; resource types without a case, such as
				// Gem, change nothing.
				DOTween.Kill(textGoldCollectedValue);
				textGoldCollectedValue.DOText(gameplay.GoldLoot.ToCurrencyString(), 1f, true, ScrambleMode.Numerals);
				break;
			
			case ResourceType.Wood:
				DOTween.Kill(textWoodCollectedValue);
				textWoodCollectedValue.DOText(gameplay.WoodLoot.ToCurrencyString(), 1f, true, ScrambleMode.Numerals);
				break;
			
			case ResourceType.Iron:
				DOTween.Kill(textIronCollectedValue);
				textIronCollectedValue.DOText(gameplay.IronLoot.ToCurrencyString(), 1f, true, ScrambleMode.Numerals);
				break;
			
			case ResourceType.Elixir:
				DOTween.Kill(textElixirCollectedValue);
				textElixirCollectedValue.DOText(gameplay.ElixirLoot.ToCurrencyString(), 1f, true, ScrambleMode.Numerals);
				break;
		}
	}
	
	public void OnActivePlayersUpdate(GameEventData gameEventData)
	{
		UpdateHeroHUD();
	}
	
	private void UpdateHeroHUD(bool tempDisableHeroSwap = true)
	{
		// Update the hero HUD UI
		if (gameplay.ActivePlayers.Length == 0)
			return;
		
		HeroHUD.HUDCharacter heroA = new HeroHUD.HUDCharacter(gameplay.AllPlayers[0]);
		
		HeroHUD.HUDCharacter heroB;
		if (gameplay.AllPlayers.Length > 1)
			heroB = new HeroHUD.HUDCharacter(gameplay.AllPlayers[1]);
		else
			heroB = new HeroHUD.HUDCharacter();
		
		HeroHUD.HUDCharacter heroC;
		if (gameplay.AllPlayers.Length > 2)
			heroC = new HeroHUD.HUDCharacter(gameplay.AllPlayers[2]);
		else
			heroC = new HeroHUD.HUDCharacter();
		
		heroHUD.Initialize(heroA, heroB, heroC, this, tempDisableHeroSwap);
		
		// Links the first active player to the HUD that was just rebuilt.
		gameplay.ActivePlayers[0].myHeroHUD = heroHUD;
	}
	
	private void OnDestroy()
	{
		// The singleton may already be gone during teardown. EnemyDied is unsubscribed even in
		// rounds that never subscribed to it.
		if (Singleton<GameEventManager>.Instance != null)
			Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.ActivePlayersUpdate, OnActivePlayersUpdate);
		
		if (Singleton<GameEventManager>.Instance != null)
			Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.EnemyDied, OnEnemyDied);
	}
	
	/// <summary>
	/// Holds only the controls DisableSelectables turned off, so EnableSelectables restores exactly
	/// those.
	/// </summary>
	private List<Selectable> disabledSelectables = new List<Selectable>();

	public void DisableSelectables()
	{
		// Restoring first means a repeated call rebuilds the list from scratch instead of finding
		// everything already non-interactable.
		EnableSelectables(); // Flush Array
		
		// Passing true includes inactive children, so hidden controls are also disabled.
		Selectable[] ss = gameObject.GetComponentsInChildren<Selectable>(true);
		for (int i = 0; i < ss.Length; i++)
		{
			// Fix issue where pause is activated after game round loot window causes moves to get re-enabled
			if (ss[i].interactable)
			{
				ss[i].interactable = false;
				disabledSelectables.Add(ss[i]);
			}
		}

		// The glow image is hidden while controls are disabled, and EnableSelectables turns it
		// back on.
		autoPlayGlow.enabled = false;
	}

	public void EnableSelectables()
	{
		for (int i = 0; i < disabledSelectables.Count; i++)
		{
			disabledSelectables[i].interactable = true;
		}

		disabledSelectables.Clear();
		
		autoPlayGlow.enabled = true;
	}
}

/*
 * Drives the victory screen shown after a won round. Initialize must run first: it stores the
 * round results and the star state from before the round, shows the ad banner, fills in the time,
 * level name and stars already held, and spawns unlock cards for the next level. When the panel
 * appears, the round's characters are moved onto the panel's spawn points and posed.
 * __AnimateRoundRewards then reveals newly earned stars, grants and counts up resources, and only
 * after that enables the Next button. Closing sends the player through GameManager.ExitBattlefield
 * to a panel chosen by level type and tutorial state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

using TMPro;

public class RoundWinWindow : Panel
{
    #region Public Members

    /// <summary>
    /// The three star icons map in order to heart destroyed, defenses destroyed and goal time, as
    /// checked in Initialize and __ShowStarIcons.
    /// </summary>
    public Image icoStar1;
    public Image icoStar2;
    public Image icoStar3;

    public TextMeshProUGUI		textLevelName;
    
    /// <summary>
    /// Initialize replaces this with the general "gold_star" sprite, so any sprite assigned in the
    /// editor is overwritten before it is used.
    /// </summary>
    public Sprite				fullStarSprite;
    public Sprite				emptyStarSprite;
    public GameObject			timerGO;
    public TextMeshProUGUI		textYourTime;
    public TextMeshProUGUI		levelNameText;
    public Button				btnNext;

    public Transform[] charSpawnPoints;
    #endregion
    
	#region Private Members

	private string						DEFAULT_LOOT_VALUE			= string.Empty;
    /// <summary>
    /// Per-slot local scale for characters placed on charSpawnPoints. ScreenDidAppear indexes it by
    /// the character's position in charactersInRound and multiplies it by
    /// GameManager.MODEL_MAIN_SCALE.
    /// </summary>
    private readonly Vector3[]          _modelSpawnSize             = new Vector3[] { new Vector3(.5f, .5f, .5f), new Vector3(.5f, .5f, .5f), new Vector3(.5f, .5f, .5f) };
    /// <summary>
    /// Set once Initialize shows the banner, so OnDisable hides the banner only for a window that
    /// showed it.
    /// </summary>
    private bool						_iAdsActiveOnOpen;

    #endregion

    #region Local Properties

    /// <summary>
    /// Initialize assigns the same RoundOverDetails to both _roundOverDetails and roundOverDetails,
    /// so methods reading either one see the same round.
    /// </summary>
    public RoundOverDetails         _roundOverDetails;

    public bool _didUnlockNextLevel;

    public string _unlockedHeroName;

    public RoundOverDetails roundOverDetails;

    /// <summary>
    /// Star state from before this round. Comparing it with the round's cityStarLevel tells which
    /// stars are new and need the reveal animation.
    /// </summary>
    private CityStarLevel oldCityStarLevel;

    /// <summary>
    /// Holds every unlock card that SpawnUnlocks instantiates.
    /// </summary>
    private List<GameObject> 	    unlockItemsGO 				= new List<GameObject>();

    public GameObject				lootCollectedInfo;

    public TextMeshProUGUI 			labelAnimatedLootTitle;
    public TextMeshProUGUI			labelTotalRewardGold;
    public TextMeshProUGUI			labelTotalRewardWood;
    public TextMeshProUGUI          labelTotalRewardIron;
    public TextMeshProUGUI          labelTotalRewardElixir;
    public Transform                unlocksSpawnPoint;

    public Animator                 cliffAnimator;

    public GameObject               hardCashContainer;
    public TextMeshProUGUI          hardCashAmountText;

    #endregion

    #region Button Actions

    public void BtnAction_ContinueLevel()
    {
        // Switches the menu back to the in-round GUI before restarting the round through the first
        // GameRoundControl found in the scene.
        Singleton<MenuManager>.Instance.DisplayGameRoundGUI();
        GameRoundControl gameRoundControl = FindObjectOfType<GameRoundControl>();
        gameRoundControl.RestartGameRound(true);
    }

    public void BtnAction_NextLevel()
    {
        StartCoroutine(__NextLevel());
    }

    /// <summary>
    /// Runs as a coroutine from BtnAction_NextLevel; the close request happens at once, and the
    /// end-of-frame wait only follows it.
    /// </summary>
    public IEnumerator __NextLevel()
    {
        CloseWindow(true);
        yield return new WaitForEndOfFrame();
    }

    public void BtnAction_CloseWindow() {

        CloseWindow(false);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// pShowNextLevel is passed through to ExitBattlefield, but the tutorial check below can
    /// override the caller's value.
    /// </summary>
    public void CloseWindow(bool pShowNextLevel) {

        // if first tutorial and time to show next level then set to false - no more level
        if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.SinglePlayer)) {

            // successful win from first tutorial level
            if (_roundOverDetails.levelID == 1) {
                // Example: winning tutorial level 1 through BtnAction_CloseWindow still forces the
                // next level to be shown, while level 2 always suppresses it; other level IDs keep
                // the caller's choice.
                pShowNextLevel = true;
            }            
            else if (_roundOverDetails.levelID == 2) {
                pShowNextLevel = false;
            }            
        }
        
        // A story level goes to the slideshow while its win cinematic has not been viewed,
        // otherwise to the meta map; every other level goes to the multiplayer map with level ID
        // 0.
        if (_roundOverDetails.IsStoryLevel) {
        
            if (!Singleton<GameManager>.Instance.playerData.HasCinematicBeenViewed(_roundOverDetails.levelID, CinematicEventType.Win)) {
                Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.SlideShow, roundOverDetails.levelID, pShowNextLevel);
            } else {
                Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.MetaMap, roundOverDetails.levelID, pShowNextLevel);
            }
        } else {
            Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.MultiplayerMap, 0, pShowNextLevel);
        }
    }

    #endregion

    #region Local Methods

    /// <summary>
    /// Must be called before the panel appears, since ScreenDidAppear and the reward coroutines
    /// read the round details and old star level stored here.
    /// </summary>
    public void Initialize(RoundOverDetails pRoundOverDetails, CityStarLevel pOldCityStarLevel, bool pDidUnlockNextLevel, string pUnlockedHeroName)
    {
        roundOverDetails = pRoundOverDetails;
        oldCityStarLevel = pOldCityStarLevel;


        Singleton<AdManager>.Instance.ShowBanner();
        _iAdsActiveOnOpen = true;

        _roundOverDetails = pRoundOverDetails;
        _didUnlockNextLevel = pDidUnlockNextLevel;
        _unlockedHeroName = pUnlockedHeroName;
        // Stays disabled until __AnimateRoundRewards has granted and animated every reward.
        btnNext.interactable = false;

        if (pRoundOverDetails.IsStoryLevel) {
            timerGO.SetActive(false);
        }
        else {
            timerGO.SetActive(true);
            // totalTime is in seconds and is turned into a DateTime so that only minutes and
            // seconds print; for example, 125 seconds gives "02:05".
            textYourTime.text = new DateTime(TimeSpan.FromSeconds(pRoundOverDetails.totalTime).Ticks).ToString("mm':'ss");
        }
        
        levelNameText.text = Singleton<GameManager>.Instance.GetLevelDetails(roundOverDetails.levelID).levelName;

        lootCollectedInfo.gameObject.SetActive(false);

        labelTotalRewardGold.text 		= DEFAULT_LOOT_VALUE;
        labelTotalRewardWood.text 		= DEFAULT_LOOT_VALUE;
        labelTotalRewardIron.text       = DEFAULT_LOOT_VALUE;
        labelTotalRewardElixir.text     = DEFAULT_LOOT_VALUE;

        fullStarSprite = Singleton<SpriteUtils>.Instance.GetGeneralSprite("gold_star");

        // Only stars held before the round are filled here; __ShowStarIcons fills stars newly
        // earned this round later, with effects.
        if (oldCityStarLevel.heartDestroyedStar)
            icoStar1.sprite = fullStarSprite;
        if (oldCityStarLevel.defensesDestroyedStar)
            icoStar2.sprite = fullStarSprite;
        if (oldCityStarLevel.goalTimeStar)
            icoStar3.sprite = fullStarSprite;

        // Hard Cash
        if (pDidUnlockNextLevel) {
            hardCashContainer.SetActive(true);
            // The hard-cash panel appears only when this win unlocked the next level, and it shows
            // the fixed GameManager.LEVEL_UP_REWARD_HARD_CASH amount.
            hardCashAmountText.text = string.Empty + GameManager.LEVEL_UP_REWARD_HARD_CASH;
        } else {
            hardCashContainer.SetActive(false);
        }

        SpawnUnlocks();
    }

    /// <summary>
    /// Waits for the base appear sequence, then stages every character from the round on this panel
    /// and starts the reward sequence without waiting for it.
    /// </summary>
    public override IEnumerator ScreenDidAppear()
    {
        yield return StartCoroutine(base.ScreenDidAppear());

        // show heroes and play win anim
        for (int i = 0; i < roundOverDetails.charactersInRound.Length; i++)
        {
            PlayerCharacter character = roundOverDetails.charactersInRound[i] as PlayerCharacter;

            // Navigation is switched off before the character is reparented and repositioned on
            // the panel.
            character.GetComponent<UnityEngine.NavMeshAgent>().enabled = false;
            character.selectedSprite.gameObject.SetActive(false);

            // Characters beyond the number of spawn points all share the first point; with two
            // points, for example, the third character stands on point 0.
            if (charSpawnPoints.Length > i)
            {
                character.transform.SetParent(charSpawnPoints[i], false);
            } else {
                character.transform.SetParent(charSpawnPoints[0], false);
            }

            // The local transform is reset so the model sits exactly on its spawn point at the
            // panel scale.
            character.transform.localPosition = Vector3.zero;
            character.transform.localRotation = Quaternion.identity;
            character.transform.localScale = _modelSpawnSize[i] * GameManager.MODEL_MAIN_SCALE;
            character.animControl.transform.localScale = Vector3.one;

            GameObject handleColliderObj = GameManager.FindRecursively(character.gameObject, "HandleCollider");
            if (handleColliderObj != null)
            {
                handleColliderObj.GetComponent<Collider>().enabled = false;
            }

            // turn off all colliders except capsule colliders
            Collider[] colliders = roundOverDetails.charactersInRound[i].gameObject.GetComponentsInChildren<Collider>();
            for (int j = 0; j < colliders.Length; j++)
            {
                // The as-cast gives null for any collider that is not a CapsuleCollider, and Unity
                // treats a null object as false, so only those colliders are disabled.
                if (!(colliders[j] as CapsuleCollider))
                {
                    colliders[j].enabled = false;
                }
            }

            character.Deactivate();

            character.healthBarSlider.gameObject.SetActive(false);

            // Reactivated after Deactivate so the model is visible, with its health bar already
            // hidden.
            character.gameObject.SetActive(true);

            float leScale = 1f;
    			
            Canvas mainCanvas = GetComponent<Canvas>();
            ParticleSystem[] particleSystems = character.GetComponentsInChildren<ParticleSystem>();
            for (int j = 0; j < particleSystems.Length; j++) {

                // Particle renderers draw one sorting order above this panel's Canvas so the
                // effects appear in front of the UI.
                particleSystems[j].GetComponent<Renderer>().sortingOrder = mainCanvas.sortingOrder + 1;
                particleSystems[j].startSize = leScale;
            }

            character.ignorePause = true;

            // Characters that died in the round show the HitCooldown pose instead of the win loop.
            if (character.IsDead)
            {
                character.animControl.PlayCrossfadeAnim("HitCooldown");
            }
            else {
                character.animControl.PlayCrossfadeAnim("WinLoop");
            }

            RotateThrow rotator = character.gameObject.AddComponent<RotateThrow>();

            // Puts the whole model hierarchy on the same layer as this panel.
            GameManager.SetLayerRecursively(character.gameObject, gameObject.layer);
        }

        // Started rather than yielded, so ScreenDidAppear finishes while the stars and rewards
        // keep animating.
        StartCoroutine(__AnimateRoundRewards());
    }

    public override IEnumerator ScreenWillGainFocus() {
        
        // The cliff animation starts before the base focus sequence runs; ScreenLostFocus mirrors
        // this with Hide_Heroes.
        cliffAnimator.Play("Show_Heroes");

        yield return StartCoroutine(base.ScreenWillGainFocus());
    }

    public override IEnumerator ScreenLostFocus() {
        
        cliffAnimator.Play("Hide_Heroes");

        yield return base.ScreenLostFocus();
    }

    private void OnDisable() {
        
        // The null check covers AdManager no longer existing, and the flag limits hiding to
        // windows that showed the banner in Initialize.
        if ((Singleton<AdManager>.Instance != null) && (_iAdsActiveOnOpen)) {
            Singleton<AdManager>.Instance.HideBanner();
        }
    }

    #endregion

    #region Animation Methods

    /// <summary>
    /// Plays the stars first, then grants and counts up each resource in turn, and re-enables
    /// btnNext only after the last step.
    /// </summary>
    private IEnumerator __AnimateRoundRewards() {
        
        btnNext.interactable = false;

        this.labelTotalRewardGold.text 		= DEFAULT_LOOT_VALUE;
        this.labelTotalRewardWood.text 		= DEFAULT_LOOT_VALUE;
        this.labelTotalRewardIron.text      = DEFAULT_LOOT_VALUE;
        this.labelTotalRewardElixir.text    = DEFAULT_LOOT_VALUE;

        // Show star awards
        yield return StartCoroutine(__ShowStarIcons());

        lootCollectedInfo.gameObject.SetActive(true);

        // Each total is the level reward plus what was picked up in the round; for example,
        // rewardSoftCash 100 and pickupGold 25 give 125 gold.
        int levelGoldAward   = _roundOverDetails.rewardSoftCash + _roundOverDetails.pickupGold;
        int levelWoodAward   = _roundOverDetails.rewardWood + _roundOverDetails.pickupWood;
        int levelIronAward   = _roundOverDetails.rewardIron + _roundOverDetails.pickupIron;
        int levelElixirAward = _roundOverDetails.rewardElixir + _roundOverDetails.pickupElixir;

        // award resources, but do not save until the animations are done
        Singleton<GameManager>.Instance.AwardSoftCash(levelGoldAward, true);
        Singleton<GameManager>.Instance.AwardWood(levelWoodAward, true);
        Singleton<GameManager>.Instance.AwardIron(levelIronAward, true);
        Singleton<GameManager>.Instance.AwardElixir(levelElixirAward, true);

        labelAnimatedLootTitle.text = "TOTAL REWARDS:";

        // The labels start at "0" so the count-up tween has a visible starting value.
        this.labelTotalRewardGold.text 		= "0";
        this.labelTotalRewardWood.text 		= "0";
        this.labelTotalRewardIron.text      = "0";
        this.labelTotalRewardElixir.text    = "0";

        this._animatorComponent.Play("ShowCollectedLoot");
        // Waits for the full length of the ShowCollectedLoot animation so the labels are on screen
        // before counting starts.
        float length = this.GetPlayingAnimationTime();
        yield return new WaitForSeconds(length);

        // A zero award is skipped and its label stays at "0". The awards animate one after another
        // because each one is yielded.
        if (levelGoldAward > 0) {
            yield return StartCoroutine(__AnimateResoureAward(levelGoldAward, labelTotalRewardGold));
        }
        
        if (levelWoodAward > 0) {
            yield return StartCoroutine(__AnimateResoureAward(levelWoodAward, labelTotalRewardWood));
        }

        if (levelIronAward > 0) {
            yield return StartCoroutine(__AnimateResoureAward(levelIronAward, labelTotalRewardIron));
        }

        if (levelElixirAward > 0) {
            yield return StartCoroutine(__AnimateResoureAward(levelElixirAward, labelTotalRewardElixir));
        }

        // Enabling the button only here means the player cannot move on before every award has
        // been granted and shown.
        btnNext.interactable = true;
    }

    #endregion

    #region Animation Helpers

    /// <summary>
    /// Animates one label to its final amount, spawns a small particle effect on the label, then
    /// waits half a second so consecutive awards do not overlap.
    /// </summary>
    private IEnumerator __AnimateResoureAward(int amount, TextMeshProUGUI labelToAnimate) {
        
        // particle effects for resource stuff..
        string amountString = amount.ToString();

        // The label was set to "0" beforehand and only positive amounts reach this method, so the
        // comparison with the plain ToString form always differs here.
        if (labelToAnimate.text != amountString) {
            
            // The DOTween text tween scrambles numerals for 0.5 seconds while it reveals the
            // currency-formatted amount.
            labelToAnimate.DOText(amount.ToCurrencyString(), 0.5f, scrambleMode: ScrambleMode.Numerals);
            
            Singleton<MenuManager>.Instance.BloopObject(labelToAnimate.gameObject, 1.15f);
            
            yield return new WaitForEndOfFrame();
        }
        
        // The label's position is projected to screen space through the UI camera, then back into
        // world space through the image-effect camera, so the particle spawns where the label
        // shows on screen.
        Vector3 worldPos = CameraManager.Instance.uiCamera.WorldToScreenPoint(labelToAnimate.transform.position);
        Vector3 screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);

        Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StartMastery_Small", screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
        
        yield return new WaitForSeconds(0.5f);

    }

    /// <summary>
    /// Reveals only stars that this round earned and the player did not hold before. Each one comes
    /// after a 0.25 second delay, with a bloop, a particle burst and a sound.
    /// </summary>
    private IEnumerator __ShowStarIcons()
    {
        float starIconDelay = 0.25f;

        AudioClip positiveFeedbackClip = Singleton<GameManager>.Instance.sfxContainer.GetClip("SFX_PositiveFeedbackGeneric");

        yield return new WaitForSeconds(starIconDelay);

		Vector3 worldPos, screenPos;
		
        // Example: if the old level already had the heart star, nothing plays here even when this
        // round earned it again, because Initialize already filled icoStar1.
        if (_roundOverDetails.cityStarLevel.heartDestroyedStar && oldCityStarLevel.heartDestroyedStar == false) {

            yield return new WaitForSeconds(starIconDelay);
            icoStar1.sprite = fullStarSprite;
            yield return new WaitForEndOfFrame();

            Singleton<MenuManager>.Instance.BloopObject(icoStar1.gameObject, 1.15f);

            worldPos = CameraManager.Instance.uiCamera.WorldToScreenPoint(this.icoStar1.transform.position);
			screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
			Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarMastery", screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
            Singleton<AudioManager>.Instance.PlaySFXClip(positiveFeedbackClip, AudioPriority.Menu);
        }

        if (_roundOverDetails.cityStarLevel.defensesDestroyedStar && oldCityStarLevel.defensesDestroyedStar == false) {

            yield return new WaitForSeconds(starIconDelay);
            icoStar2.sprite = fullStarSprite;
            yield return new WaitForEndOfFrame();

            Singleton<MenuManager>.Instance.BloopObject(icoStar2.gameObject, 1.15f);

            worldPos = CameraManager.Instance.uiCamera.WorldToScreenPoint(this.icoStar2.transform.position);
			screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
			Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarMastery", screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
            Singleton<AudioManager>.Instance.PlaySFXClip(positiveFeedbackClip, AudioPriority.Menu);
        }

        if (_roundOverDetails.cityStarLevel.goalTimeStar && oldCityStarLevel.goalTimeStar == false) {

            yield return new WaitForSeconds(starIconDelay);
            icoStar3.sprite = fullStarSprite;
            yield return new WaitForEndOfFrame();

            Singleton<MenuManager>.Instance.BloopObject(icoStar3.gameObject, 1.15f);

            worldPos = CameraManager.Instance.uiCamera.WorldToScreenPoint(this.icoStar3.transform.position);
			screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
			Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarMastery", screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
            Singleton<AudioManager>.Instance.PlaySFXClip(positiveFeedbackClip, AudioPriority.Menu);
        }

        // A final delay leaves a pause before the loot panel is shown.
        yield return new WaitForSeconds(starIconDelay);
    }

    #endregion

    #region Unlocks

    /// <summary>
    /// Looks up unlocks for levelID + 1, the level after the one just won, so winning level 4 shows
    /// what level 5 unlocks. Hero cards are parented under unlocksSpawnPoint before equipment
    /// cards, so they come first in sibling order.
    /// </summary>
    private void SpawnUnlocks() {
        
        List<CharacterData> heroUnlocks = Singleton<DataManager>.Instance.GetHeroUnlocksForLevel(roundOverDetails.levelID + 1);

        GameObject prefab = Resources.Load("InterfaceObjects_New/RoundWinHeroUnlock") as GameObject;
        GameObject go = null;

        for (int i = 0; i < heroUnlocks.Count; i++) {
            go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.SetParent(unlocksSpawnPoint, false);
            go.GetComponent<RoundWinHeroUnlock>().Initialize(heroUnlocks[i]);
            
            unlockItemsGO.Add(go);
        }

        List<BaseEquipmentData> equipmentUnlocks = Singleton<DataManager>.Instance.GetEquipmentUnlocksForLevel(roundOverDetails.levelID + 1);
        
        prefab = Resources.Load("InterfaceObjects_New/RoundWinUnlock") as GameObject;
        go = null;

        for (int i = 0; i < equipmentUnlocks.Count; i++) {
            go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.SetParent(unlocksSpawnPoint, false);
            go.GetComponent<RoundWinUnlock>().Initialize(equipmentUnlocks[i]);
            
            unlockItemsGO.Add(go);
        }
    }

    #endregion
}

/*
 * Shows one hero in a popup panel. The name, description and element icon are always set. The
 * panel then shows either a full stat block or, for a Locked or Unlocked hero when recruiting is
 * allowed, a recruit view with a price. Initialize fills the labels, disables the raycaster and
 * the next/previous buttons, and asks GameManager to spawn the hero model with SetCharacter as the
 * callback. SetCharacter stores the model, fills the stats and re-enables input. Next and previous
 * delegates supplied by the opener pick the hero to show, and the recruit buttons spend currency,
 * recruit, notify OnHeroRecruited and close the panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using ExtensionMethods;

/// <summary>
/// Shows the hero in a 3d render, and creates stat block for the hero.
/// </summary>
public class UIHeroInfoPopupInterface : Panel
{

    // What is the scale of the Character Preview on the Hero Info / Recruitment Window
    public static Vector3 CHAR_SPAWN_SIZE = new Vector3( 0.8f, 0.8f, 0.8f );

    public TextMeshProUGUI lblCharName;
    public TextMeshProUGUI lblHealthValue;
    public Image icoElementType;
    public TextMeshProUGUI lblDamageVal;
    public TextMeshProUGUI lblPhysicalDefVal;
    public TextMeshProUGUI lblPoisonDefVal;
    public TextMeshProUGUI lblFireDefVal;
    public TextMeshProUGUI lblIceDefVal;
    public TextMeshProUGUI lblWhiteDefVal;
    public TextMeshProUGUI lblBlackDefVal;
    public TextMeshProUGUI lblHeroDescription;
    public Transform charSpawnPoint;

    public HeroMenuInterface heroMenuInterface;

    public Button btnNext;
    public Button btnPrevious;

    public Button btnInstantUnlockAndRecruit;
    public GameObject statsGO;
    public GameObject recruitGO;
    public GameObject recoveryGO;
    public GameObject lockGO;

    public Button btnUnlockInstant;
    public Button btnRecruitHero;
    public TextMeshProUGUI lblInstantUnlockAndRecruiteCost;
    public TextMeshProUGUI lblRecruitCost;

    /// <summary>
    /// Model currently displayed. Initialize and SetCharacter both destroy it before replacing it,
    /// so only one hero model stays on the panel.
    /// </summary>
    private BaseCharacter playerModel;
    private PlayerData playerData;
    private CharacterData characterData;

    public delegate void WindowClosed();

    /// <summary>
    /// Raised from ScreenWillDisappear each time the panel starts to disappear.
    /// </summary>
    public event WindowClosed OnWindowClosed;

    /// <summary>
    /// Supplied by the opener; each returns the hero to show next. A null return leaves the current
    /// hero in place, and a null delegate hides the matching button in Initialize.
    /// </summary>
    public Func<CharacterData> OnSelectNextHero;
    public Func<CharacterData> OnSelectPreviousHero;
    public Action<CharacterData> OnHeroRecruited;

    /// <summary>
    /// Checked by BtnAction_CloseWindow before it re-selects the hero and pops the panel.
    /// </summary>
    private bool canClickPreviousNext = true;
    /// <summary>
    /// Kept from the last Initialize call so next and previous reuse the same display mode.
    /// </summary>
    private bool onlyShowStats = true;

    /// <summary>
    /// Prices for the two recruit paths. Initialize leaves the price that does not fit the hero's
    /// state at zero, and a negative price makes its button handler return without spending.
    /// </summary>
    private int instantUnlockAndRecruitCost = 0;
    private int recruitCost = 0;

    public void BtnAction_CloseWindow()
    {
        if( canClickPreviousNext )
        {
            // Make sure we always switch back to the proper display hero when closing this window,
            // so the heroes are refreshed every time this window closes
            if ( heroMenuInterface != null )
            {
                heroMenuInterface.BtnAction_SelectHero(heroMenuInterface.heroMugshots[heroMenuInterface._curDisplayListIndex]);
            }

            PopScreen();
        }
    }

    public void BtnAction_NextHero()
    {
        if( OnSelectNextHero == null )
        {
            return;
        }
        // The hero comes from the opener's delegate; a null result ends the call without touching
        // the current display.
        CharacterData nextHero = OnSelectNextHero();
        if( nextHero == null )
        {
            return;
        }
        // Runs full initialization again with the stored player data and mode, which also destroys
        // the old model and starts spawning the new one.
        Initialize( playerData, nextHero, onlyShowStats );
    }

    public void BtnAction_PreviousHero()
    {
        if( OnSelectPreviousHero == null )
        {
            return;
        }
        CharacterData prevHero = OnSelectPreviousHero();
        if( prevHero == null )
        {
            return;
        }
        Initialize( playerData, prevHero, onlyShowStats );
    }

    public void BtnAction_InstantUnlockAndRecruit()
    {
        // Only negative prices are rejected; a zero price still goes on to the spend call.
        if( instantUnlockAndRecruitCost < 0 )
        {
            return;
        }

        // Premium currency is spent first, and the hero is recruited, reported and the panel
        // closed only if that spend returns true. The text names the purchase for the spend call.
        if( GameManager.Instance.SpendHardCash( instantUnlockAndRecruitCost, true, "Instant Unlock And Recruit " + characterData.displayName ) )
        {
            GameManager.Instance.RecruitCharacter( characterData, false, true );
            if( OnHeroRecruited != null )
            {
                OnHeroRecruited( characterData );
            }
            PopScreen();
        }
    }

    public void BtnAction_Recruit()
    {
        if( recruitCost < 0 )
        {
            return;
        }

        // The && short-circuits, so recruitment is tried only after the soft-currency spend
        // returns true. The achievement, callback and close happen only when both calls return
        // true.
        if( GameManager.Instance.SpendSoftCash( recruitCost ) && GameManager.Instance.RecruitCharacter( characterData, false, true ) )
        {
            // Only this path records a hire-hero achievement action; the instant path does not.
            AchievementManager.Instance.TrackAction( AchievementActionType.HireHero, characterData.id );
            if( OnHeroRecruited != null )
            {
                OnHeroRecruited( characterData );
            }
            PopScreen();
        }
    }


    /// <summary>
    /// The recruit view appears only when pOnlyShowStats is false and the hero is Locked or
    /// Unlocked; every other case shows the stat view. For example, a Locked hero with
    /// pOnlyShowStats false takes the instant cost from the character data and shows only the
    /// instant unlock button.
    /// </summary>
    public void Initialize( PlayerData pPlayerData, CharacterData pCharData, bool pOnlyShowStats = true )
    {
        onlyShowStats = pOnlyShowStats;

        // Navigation buttons are shown only when the opener supplied the matching delegate.
        btnNext.gameObject.SetActive( OnSelectNextHero != null );
        btnPrevious.gameObject.SetActive( OnSelectPreviousHero != null );

        // Destroy the last hero's model
        if( playerModel != null )
        {
            Destroy( playerModel.gameObject );
        }

        playerData = pPlayerData;
        characterData = pCharData;

        // Set the name of the Hero
        lblCharName.text = pCharData.displayName;

        // Set Hero Description
        lblHeroDescription.text = pCharData.description;

        // Replace the old icon of the element of the current hero
        icoElementType.sprite = SpriteUtils.Instance.GetGeneralSprite( "StrengthElement_" + pCharData.elementType );

        if( !onlyShowStats && ( characterData.charState == RecruitState.Locked || characterData.charState == RecruitState.Unlocked ) )
        {
            statsGO.SetActive( false );
            recruitGO.SetActive( true );
            recoveryGO.SetActive( false );

            // Both prices are reset so the switch below sets only the one that applies. The unused
            // label then shows a formatted zero.
            instantUnlockAndRecruitCost = 0;
            recruitCost = 0;

            switch( characterData.charState )
            {
                case RecruitState.Locked:

                    instantUnlockAndRecruitCost = characterData.InstantUnlockAndRecruitCost;

                    lockGO.SetActive( true );
                    btnInstantUnlockAndRecruit.gameObject.SetActive( true );
                    btnRecruitHero.gameObject.SetActive( false );

                    // Besides hiding the other button's object, the Button components themselves
                    // are toggled so only the visible path accepts clicks.
                    btnInstantUnlockAndRecruit.enabled = true;
                    btnRecruitHero.enabled = false;
                    break;

                case RecruitState.Unlocked:

                    recruitCost = characterData.RecruitHeroCost;

                    lockGO.SetActive( false );
                    btnInstantUnlockAndRecruit.gameObject.SetActive( false );
                    btnRecruitHero.gameObject.SetActive( true );

                    btnInstantUnlockAndRecruit.enabled = false;
                    btnRecruitHero.enabled = true;
                    break;
            }

            // Update the cost text of both buttons
            lblInstantUnlockAndRecruiteCost.text = instantUnlockAndRecruitCost.ToCurrencyString();

            lblRecruitCost.text = recruitCost.ToCurrencyString();
        }
        else
        {
            statsGO.SetActive( true );
            recruitGO.SetActive( false );
            recoveryGO.SetActive( false );

            // Hero stats
            lblHealthValue.text = "-";
            // Stats show dashes until SetCharacter receives the spawned model and UpdateStats
            // fills them in.
            lblDamageVal.text = "-";
            lblPhysicalDefVal.text = "-";
            lblPoisonDefVal.text = "-";
            lblFireDefVal.text = "-";
            lblIceDefVal.text = "-";
            lblWhiteDefVal.text = "-";
            lblBlackDefVal.text = "-";

            instantUnlockAndRecruitCost = 0;

            // In stat mode both recruit Button components are disabled, so neither purchase
            // handler can be clicked from this view.
            btnInstantUnlockAndRecruit.enabled = false;
            btnRecruitHero.enabled = false;            
        }

        // Raycasting and navigation stay off until SetCharacter turns them back on, so no other
        // hero can be picked while this model is loading.
        graphicRaycaster.enabled = false;

        // Spawn scale is 0.8 on each axis times GameManager.MODEL_MAIN_SCALE; SetCharacter is
        // passed as the callback that receives the spawned model.
        GameManager.Instance.SpawnCharacterForMenu( pPlayerData, pCharData, charSpawnPoint, Quaternion.identity, CHAR_SPAWN_SIZE * GameManager.MODEL_MAIN_SCALE, SetCharacter );

        btnNext.interactable = false;
        btnPrevious.interactable = false;
    }
    
    /// <summary>
    /// Fills the stat labels from the character's totals, rounded to whole numbers. Defenses get a
    /// percent sign, so a defense of 12.6 shows as 13%.
    /// </summary>
    public void UpdateStats( BaseCharacter pChar )
    {
        icoElementType.sprite = SpriteUtils.Instance.GetGeneralSprite( "StrengthElement_" + pChar.myActorData.elementType );

        lblHealthValue.text = pChar.totalHealth.ToString( "0" );
        lblDamageVal.text = pChar.totalAttackDamage.ToString( "0" );
        lblPhysicalDefVal.text = pChar.totalPhysicalDefense.ToString( "0" ) + "%";
        lblPoisonDefVal.text = pChar.totalPoisonDefense.ToString( "0" ) + "%";
        lblFireDefVal.text = pChar.totalFireDefense.ToString( "0" ) + "%";
        lblIceDefVal.text = pChar.totalIceDefense.ToString( "0" ) + "%";
        // The White and Black labels show light and shadow defense.
        lblWhiteDefVal.text = pChar.totalLightDefense.ToString( "0" ) + "%";
        lblBlackDefVal.text = pChar.totalShadowDefense.ToString( "0" ) + "%";
    }

    public void SetCharacter( BaseCharacter pCharacter )
    {
        // Hide alert for loading character
        AlertText.Hide();

        // The player can select another character while this one is still pending,
        // so destroy the existing playerModel to keep only one hero on the Hero Info Window.
        if( playerModel != null )
        {
            Destroy( playerModel.gameObject );
        }

        // Unity's overloaded equality makes this true once the panel has been destroyed. The newly
        // spawned model is then destroyed so it is not left in the scene.
        if( this == null )
        {
            Debug.LogError( "This is already destroyed so we shouldn't be here" );
            if( pCharacter != null )
            {
                Destroy( pCharacter.gameObject );
            }
            return;
        }

        playerModel = pCharacter;

        // Push them back into the right draw layer after Instantiating them
        GameManager.SetLayerRecursively( playerModel.gameObject, gameObject.layer );

        // Update the UI
        UpdateStats( playerModel );

        // Re-enables the raycaster and navigation buttons that Initialize switched off.
        graphicRaycaster.enabled = true;

        btnNext.interactable = true;
        btnPrevious.interactable = true;
    }

    public override IEnumerator ScreenWillAppear()
    {
        // Loads the preview stage if none exists yet, before the base appear sequence runs.
        if( MenuManager.Instance.heroPreviewStage == null )
        {
            MenuManager.Instance.LoadHeroPreviewStage( false );
        }

        yield return StartCoroutine( base.ScreenWillAppear() );
    }

    public override IEnumerator ScreenDidAppear()
    {
        // A display time of 0 keeps the alert up until it is hidden, which SetCharacter does when
        // the model arrives.
        if( playerModel == null )
        {
            AlertText.Show( "Retrieving Hero...", 0.0f );
        }

        yield return StartCoroutine( base.ScreenDidAppear() );
    }

    public override IEnumerator ScreenWillDisappear()
    {
        if ( OnWindowClosed != null )
        {
            OnWindowClosed();
        }

        yield return StartCoroutine( base.ScreenWillDisappear() );
    }
}

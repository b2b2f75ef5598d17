/*
 * Fills the level-up panel with the awarded hard cash, an optional unlocked character and an
 * optional unlocked city. It also starts a celebratory narrative animation, hides the banner ad
 * and runs the game manager's rating checks. Initialize must run before BtnAction_CloseWindow,
 * because closing reads the level ID from the round details stored there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpInterface : Panel
{
	// TEXT LABELS
	public Text lblAwardedHardCashValue, lblHoorayText, lblUnlockedCityName, lblUnlockedCharPhrase;
	
	private int __something;

	//ICON IMAGES
	public Image icoUnlockedChar;
	public Image icoDiamondSprite; // the daimond sprite

	public Image citySprite; // the city sprite
	public GameObject cityObject; //the cityObject

	Panel.PanelNames __panelName;
	
	public NarrativeModelControl narAnimControl;
	
	public int playerLevel = 0;

	RoundOverDetails roundOverDetails;
	
	public void BtnAction_CloseWindow()
	{
		Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.SlideShow, roundOverDetails.levelID, false, true);		
	}
	
	/// <summary>
	/// Empty strings mean nothing was unlocked. A city ID above GameManager.MAX_LEVELS counts as no
	/// city, and its name is blanked so the city branch below hides the sprite; e.g. with
	/// MAX_LEVELS 20, ID 21 becomes -1 with an empty name.
	/// </summary>
	public void Initialize(int pPlayerLevel, int pHardCashAward, string pUnlockedCityName, int pUnlockedCityID, string pUnlockedCharName, Panel.PanelNames panelName, RoundOverDetails pRoundOverDetails)
	{
		__panelName = panelName;
		roundOverDetails = pRoundOverDetails;
		
		playerLevel = pPlayerLevel;
		if(pUnlockedCityID > GameManager.MAX_LEVELS)
		{
			pUnlockedCityID = -1;
			pUnlockedCityName = string.Empty;
		}
		lblAwardedHardCashValue.text = pHardCashAward.ToString();
		
		narAnimControl.Initialize();
		narAnimControl.PlayRandomCelebatoryAnim();
		
		// update the unlocked character
		if(pUnlockedCharName != string.Empty)
		{
			lblUnlockedCharPhrase.enabled = true;
			icoUnlockedChar.enabled = true;
			// Spaces are removed from the character name to form the sprite key, so "Ice Mage"
			// looks up "Mugshot_IceMage".
			icoUnlockedChar.sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_" + pUnlockedCharName.Replace(" ", string.Empty));
		}
		else
		{
			lblUnlockedCharPhrase.enabled = false;
			icoUnlockedChar.enabled = false;
		}
		
		// update the unlocked city
		if(pUnlockedCityName != string.Empty)
		{
			lblUnlockedCityName.text = pUnlockedCityName;
			citySprite.enabled = true;
			citySprite.sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_L"  + pUnlockedCityID);
		}
		else
		{
			lblUnlockedCityName.text = string.Empty;
			citySprite.enabled = false;
		}
		
		// check if there wasnt anything to unlock
		if(pUnlockedCharName == string.Empty && pUnlockedCityName == string.Empty)
		{
			// The hooray text is set only when neither a character nor a city was unlocked;
			// otherwise the label keeps whatever text it already had.
			lblHoorayText.text = "Hooray!";
		}

		Singleton<AdManager>.Instance.HideBanner();
		
		// Two rating checks run one after the other, with arguments 5 and 8, each time the panel
		// is initialized.
		Singleton<GameManager>.Instance.CheckAndPromptUserForRating(5);
		Singleton<GameManager>.Instance.CheckAndPromptUserForRating(8);
	}
	
	public void OnDisable()
	{
	}

	public void PlayLevelUpParticleEffect()
	{
		Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.LevelUpDiamonds, icoDiamondSprite.transform, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
	}
}

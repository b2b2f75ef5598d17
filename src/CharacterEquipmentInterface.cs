/*
 * Drives an equipment screen that shows one party hero as a 3D preview model. DisplayCharacter
 * decides whether to keep the current model, swap it for another or load a fresh one. Loading and
 * unloading run as coroutines that share the _isCharUnloaded flag, and a new load waits on it so
 * the old model is destroyed first. MenuManager.LoadPreviewCharacter builds the model and returns
 * it through SetCharacter, which scales it to full size and enables the back button again.
 * Initialize resets the stat labels and finds the character's party slot.
 */
using UnityEngine;
using System.Collections;

using Holoville.HOTween;

public class CharacterEquipmentInterface : MonoBehaviour
{
	public static Vector3 			CHAR_SPAWN_SIZE								= new Vector3(0.03f, 0.03f, 0.03f);

	public static int				MAX_EQUIPS									= 6;


	public UIButtonMessageEx		btnBack;
	
	public UILabel					lblCurCharName;
	public UILabel					lblCurEquipType;
	public UILabel					lblCurEquipName;
	public UILabel					lblUpgradeDescription;
	public UILabel					lblHealthBoost;
	public UILabel					lblHealthStatWithBoost;
	public UILabel					lblShotPowerBoost;
	public UILabel					lblShotPowerStatWithBoost;
	public UILabel					lblRangeBoost;
	public UILabel					lblRangeStatWithBoost;
	public UILabel					lblReloadSpeedBoost;
	public UILabel					lblReloadSpeedStatWithBoost;
	public UILabel					lblAOEDOTDurationBoost;
	public UILabel					lblAOEDOTDurationStatWithBoost;
	public UILabel					lblAOERadiusBoost;
	public UILabel					lblAOERadiusStatWithBoost;
	public GameObject				upgradeTypeDisplay;
	
	public UIButtonScaleEx[]		icoUpgradesScale;
	public UISprite[]				icoUpgradesBkg;
	public UICenterOnScrollObjectEx[] icoUpgradesCenter;

	public UIEquipItemButton[]		pnlEquipItems;

	public AudioClip				sfxUpgradeAdded;

	private int						_curFocalBtnIndex;
	private int						_curPartyMemberIndex;
	private BaseCharacter			_selectedCharacter;
	private CharUpgradesData		_selectedCharUpgradeData;
	private CharacterData			_selectedCharData;
	private UpgradeData				_selectedUpgrade;
	private int						_curEquipIndex;

	/// <summary>
	/// Set true by __SetCharacter once a preview model is in place, and set false when a new load
	/// begins.
	/// </summary>
	private bool					_isCharLoaded								= false;
	/// <summary>
	/// __LoadHero waits frame by frame until this is true; __UnloadCurrentHero sets it true after
	/// destroying the old model, and __SetCharacter sets it false once a new model is in place.
	/// </summary>
	private bool					_isCharUnloaded								= true;
	

	public void BtnAction_EquipItem(float[] pParams)
	{
		// The first message parameter is the index of the equip slot button; an index at or beyond
		// the length of pnlEquipItems is ignored.
		int index = (int)pParams[0];

		if(index < pnlEquipItems.Length)
		{
			EquipItemOnCurrentCharacter(_selectedCharacter, pnlEquipItems[index].EquipData);
		}
	}
	public void Initialize(int pCharID)
	{
		_isCharLoaded = false;

		// Defaults to slot 0 when pCharID is not in the party, because the loop below overwrites
		// it only on a match.
		_curPartyMemberIndex = 0;

		for(int i = 0; i < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; i++)
		{
			if(Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i] == pCharID) 
			{ 
				_curPartyMemberIndex = i; 
				break;
			}
		}

		// Resets every stat value to "0" and clears the boost labels, so nothing shown for a
		// previous character remains.
		lblHealthStatWithBoost.text 		= "0";
		lblShotPowerStatWithBoost.text 		= "0";
		lblRangeStatWithBoost.text 			= "0";
		lblReloadSpeedStatWithBoost.text 	= "0";
		lblAOEDOTDurationStatWithBoost.text = "0";
		lblAOERadiusStatWithBoost.text 		= "0";

		lblHealthBoost.text 									= string.Empty;
		lblShotPowerBoost.text 								= string.Empty;
		lblRangeBoost.text 										= string.Empty;
		lblReloadSpeedBoost.text 							= string.Empty;
		lblAOEDOTDurationBoost.text 						= string.Empty;
		lblAOERadiusBoost.text 									= string.Empty;

		_curFocalBtnIndex = 3;
		CharacterData data = Singleton<GameManager>.Instance.GetPlayerCharacterData(pCharID);
	}

	public void SetEquipName(int pEquipTypeIndex)
	{
	}
	
	/// <summary>
	/// With pTweenOnStage the model starts at scale 0.0001 and grows to 1 in __SetCharacter;
	/// without it, the model starts at full size.
	/// </summary>
	public void LoadHero(CharacterData pCharData, bool pTweenOnStage = true)
	{
		StartCoroutine(__LoadHero(pCharData, pTweenOnStage));
	}
	private IEnumerator __LoadHero(CharacterData pCharData, bool pTweenOnStage)
	{
		// Waits for any unload in progress to destroy the old model before requesting the new one.
		while(_isCharUnloaded == false) { yield return new WaitForEndOfFrame(); }

        _isCharLoaded = false;
		
		Vector3 startScale = Vector3.zero;
		
		if(pTweenOnStage)
		{
			startScale = Vector3.one * 0.0001f;
		}
		else
		{
			startScale = Vector3.one;
		}

		// SetCharacter is the callback that receives the spawned model.
		Singleton<MenuManager>.Instance.LoadPreviewCharacter(Singleton<GameManager>.Instance.playerData, pCharData, Quaternion.identity, startScale, SetCharacter);
	}

	public void SetCharacter(BaseCharacter pChar)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so if
		// this interface was destroyed during the load, the model that arrives is destroyed
		// instead of being left in the scene.
		if (this != null)
        {
            StartCoroutine(__SetCharacter(pChar));
        }
		else
		{
			Destroy(pChar.gameObject);
		}
	}
	private IEnumerator __SetCharacter(BaseCharacter pChar)
	{
		_selectedCharacter = pChar;

        // Tweens the model to full scale over 0.15 s; for a model that already started at scale
        // one, nothing visibly changes.
        HOTween.To(pChar.transform, 0.15f, new TweenParms()
				.Prop("localScale", Vector3.one));

        _selectedCharacter = pChar;
        btnBack.enabled = true;
        _isCharLoaded = true;
        _isCharUnloaded = false;

        yield return new WaitForEndOfFrame();
	}

	public void UnloadCurrentHero(bool pTweenOffStage = true)
	{
        if (_selectedCharacter)
        {
            // Marks an unload as in progress, so a LoadHero started right afterwards waits for it;
            // with no current model nothing happens and the flag keeps its value.
            _isCharUnloaded = false;
            StartCoroutine(__UnloadCurrentHero(pTweenOffStage));
        }
	}
	private IEnumerator __UnloadCurrentHero(bool pTweenOffStage)
	{
		GameObject oldHero = _selectedCharacter.gameObject;
		// Cleared at once, so later calls see no current model while the old one is tweening out.
		_selectedCharacter = null;

		if(pTweenOffStage)
		{
			// Shrinks the old model to 0.001 over 0.15 s, then waits another 0.2 s before
			// destroying it.
			yield return StartCoroutine(HOTween.To(oldHero.transform, 0.15f, new TweenParms()
				.Prop("localScale", Vector3.one * 0.001f)).WaitForCompletion());

            yield return new WaitForSeconds(0.2f);
		}

		Destroy(oldHero);
        _isCharUnloaded = true;
	}

	public void SetCurrentEquipType(int pType)
	{
		_curFocalBtnIndex = pType;
		_curEquipIndex = pType;
	}
	
	
	/// <summary>
	/// There are three paths. pForceReload unloads and reloads without tweens. Otherwise a model
	/// with a different id is swapped using tweens, a model with the same id is kept and only the
	/// back button is enabled again, and when there is no model a new one is loaded. The back
	/// button stays disabled while a load is pending.
	/// </summary>
	public void DisplayCharacter(CharacterData pCharData, bool pForceReload = false)
	{
		Quaternion savedHeroRotation = Quaternion.identity;
		if(_selectedCharacter != null && _selectedCharacter.myActorData == pCharData) 
		{
			savedHeroRotation = _selectedCharacter.transform.localRotation;
		}
		
		lblCurCharName.text = pCharData.displayName;
		_selectedCharData = pCharData;
		
		if(pForceReload)
		{
			_isCharLoaded = true;
			// Marks the unload as already done when there is no model, so the load below does not
			// wait for an unload that UnloadCurrentHero will not start.
			_isCharUnloaded = (_selectedCharacter == null);

			btnBack.enabled = false;
			
			UnloadCurrentHero(false);
			
			LoadHero(pCharData, false);
		}
		else 
		{

			// When the shared preview stage is showing, its hero becomes the current model, so the
			// id comparison below is made against it.
			if(Singleton<MenuManager>.Instance.IsCharPreviewStageShowing)
			{
				_selectedCharacter = Singleton<MenuManager>.Instance.heroPreviewStage.GetPreviewHero();
			}
			
			bool reloadTween = true;
			
			if(_selectedCharacter != null)
			{
				if(_selectedCharacter.myActorData.id != pCharData.id)
				{
					_isCharLoaded = true;
					// Set false before UnloadCurrentHero, so the LoadHero that follows waits for
					// the old model to be destroyed.
					_isCharUnloaded = false;

					btnBack.enabled = false;	
					
					UnloadCurrentHero(true);
					
					LoadHero(pCharData, reloadTween);
				}
				else
				{
		    		btnBack.enabled = true;
					_isCharLoaded = true;
					_isCharUnloaded = false;
				}
			}
			else
			{
				_isCharLoaded = false;
				_isCharUnloaded = true;

				btnBack.enabled = false;
				
				LoadHero(pCharData, true);
				
				return;
			}
		}
	}
	
	public void EquipItemOnCurrentCharacter(BaseCharacter pCharModel, BaseEquipmentData pEquipData)
	{
	}
}

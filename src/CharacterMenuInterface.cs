/*
 * Runs the party screen, with one select button per party slot showing that slot's hero. Tapping
 * an occupied slot opens a small popup for its hero, and tapping an empty slot opens the hero
 * menu. Membership lives in playerData.PlayerPartyMembersID, where -1 marks an empty slot and each
 * index matches the same index in btnCharSelect. Initialize starts loading each member and
 * disables the three navigation buttons. Update then polls the slot buttons every frame and
 * enables navigation once every occupied slot reports its character loaded.
 */
using UnityEngine;

using Holoville.HOTween;

public class CharacterMenuInterface : MonoBehaviour
{
	public UIButtonMessageEx		btnHireHeroes;
	public UIButtonMessageEx		btnUpgradeHeroes;
	public UIButtonMessageEx		btnMetaMap;

    public UIButtonCharacterSelect[] btnCharSelect;
    public GameObject charPopup;
    public UILabel lblPopupCharName;

	private bool					_isInited						= false;

	/// <summary>
	/// Holds -1 while no popup is open; the remove action reads it.
	/// </summary>
	public int						_curPopupCharID;
	private CharacterData			_selectedChar;
	private UILabel					_lblModelName;


	public void BtnAction_OpenMenu_Upgrades()
	{
	}

	public void BtnAction_OpenMenu_HireHeroes(float[] pParams)
	{
		Singleton<MenuManager>.Instance.DisplayHeroMenu(-1);
	}

	public void BtnAction_OpenMenu_MetaMap()
	{
			Singleton<MenuManager>.Instance.DisplayMetaMap();
	}

	public void BtnAction_OpenPopup(float[] pParams)
	{
        int slotIndex = (int)pParams[0]; // character slot index of the ui button
        // The button's message parameter gives the slot index, which also indexes
        // PlayerPartyMembersID.
        int charID = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[slotIndex];
		
        if(charID > -1)
        {
            OpenCharacterPopup(charID);
        }
		else
		{
			Singleton<MenuManager>.Instance.DisplayHeroMenu(-1);
		}
	}
	
	public void BtnAction_Popup_ClosePopup()
	{
		CloseCharacterPopup();
	}
	
	public void BtnAction_Popup_RemoveFromParty()
	{
        int selectedCharID = _curPopupCharID;
        // Stays 0 when the id is not in the party, because the loop overwrites it only on a match.
        int slotIndex = 0; // slot index to remove
		
        // Does nothing when no popup character is set, that is, when the id is -1.
        if(selectedCharID > -1 )
        {
            for(int i=0; i< Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; i++)
            {
                if(selectedCharID == Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i])
                {
                    slotIndex = i;
                    break;
                }
            }

            btnCharSelect[slotIndex].UnloadCharacter();
            // Writing -1 empties the slot in the shared player data, which Initialize and Update
            // then treat as having no member.
            Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[slotIndex] = -1;
            CloseCharacterPopup();
        }
	}
	
	public void BtnAction_Popup_SwapHero()
	{
		Singleton<MenuManager>.Instance.DisplayHeroMenu(-1);
	}
	
	public void Initialize()
	{
		_isInited = false;
		_selectedChar = null;

		Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);

		CharacterData data = null;

		int[] partyIDs = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
		//load the chars
		for (int i = 0; i < partyIDs.Length; i++)
		{
			if (partyIDs[i] > -1)
			{
				data = Singleton<GameManager>.Instance.GetPlayerCharacterData(partyIDs[i]);
				btnCharSelect[i].LoadCharacter(data);
			}
		}

		CloseCharacterPopup();

		// Navigation stays off until Update sees that every party model has loaded.
		btnHireHeroes.enabled = false;
		btnUpgradeHeroes.enabled = false;
		btnMetaMap.enabled = false;

		// The banner ad is not shown while the tutorial is active; OnDisable hides it again.
		if(!Singleton<GameManager>.Instance.isTutorialActive){
			Singleton<AdManager>.Instance.ShowBanner(true);
		}
	}

	private void OnDisable()
	{
			// Only asks for the banner to be hidden when an AdManager instance exists.
			if(Singleton<AdManager>.Instance != null)
			{
				Singleton<AdManager>.Instance.HideBanner();
			}
	}

	public void Update()
	{
		if (!_isInited)
		{
			bool sumLoaded = true;

			int[] charIDs = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
			for (int i = 0; i < charIDs.Length; i++)
			{
                // Empty slots (-1) are skipped; the first occupied slot that is still loading ends
                // the check for this frame.
                if(charIDs[i] > -1 && !btnCharSelect[i].IsCharacterLoaded)
                {
                    sumLoaded = false;
                    break;
                }
			}


			if (sumLoaded)
			{
				// Once set, the check is not run again until Initialize clears the flag.
				_isInited = true;

				btnHireHeroes.enabled = true;
				btnUpgradeHeroes.enabled = true;
				btnMetaMap.enabled = true;
			}
			else
			{
				return;
			}
		}
	}
	
	public void OpenCharacterPopup(int pCharID)
	{
		_curPopupCharID = pCharID;
		charPopup.SetActive(true);
		
		CharacterData charData = Singleton<GameManager>.Instance.GetPlayerCharacterData(pCharID);
		
		if(charData != null)
		{
			lblPopupCharName.text = charData.displayName;
		}
	}
	
	public void CloseCharacterPopup()
	{
		charPopup.SetActive(false);
		_curPopupCharID = -1;
	}

}

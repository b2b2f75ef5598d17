/*
 * Header view whose party buttons and resource displays are set by a PartyButtonType mode.
 * Initialize applies a mode and stores an optional HeroInterface that receives mugshot clicks.
 * Start falls back to SingleButton when no mode has been applied yet, and the end of the tutorial
 * reapplies the stored mode.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HeaderView : View
{
	public enum PartyButtonType
	{
		SingleButton,
		IndividualHeroButtons,
		NoButtons,
		NoResourcesSingleButton,
		DisableAllButtons,
		HeroInterface,
		Undefined
	}
	
	public Button partySingleButton;
	public Button[] partyHeroButtons;
	public GameObject currenciesParent;
	public GameObject resourcesParent;
	
	private HeroInterface heroMenuInterface;
	
	/// <summary>
	/// Undefined means no mode has been applied yet; Start uses this to decide on the default.
	/// </summary>
	private PartyButtonType partyButtonType = PartyButtonType.Undefined;
	
	private void Start()
	{
		// A mode set by Initialize before Start runs is kept.
		if (partyButtonType == PartyButtonType.Undefined)
		{
			SetPartyButtonType(PartyButtonType.SingleButton);
		}
		
		Singleton<GameEventManager>.Instance.Subscribe(GameEventType.TutorialEnded, OnTutorialEnded);
	}
	
	private void OnDestroy()
	{
		if (Singleton<GameEventManager>.Instance != null)
			Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.TutorialEnded, OnTutorialEnded);
	}
	
	public void OnTutorialEnded(GameEventData gameEventData)
	{
		// Reapplies the stored mode so the enabled flags are set again.
		SetPartyButtonType(partyButtonType);
	}
	
	public void BtnAction_PartyMugshot(int index)
	{
		// Clicks are forwarded only when Initialize received a hero interface.
		if (heroMenuInterface != null)
		{
			heroMenuInterface.BtnAction_PartyMugshot(index);
		}
	}
	
	public void Initialize( PartyButtonType pPartyButtonType, HeroInterface pHeroMenuInterface = null )
	{
		SetPartyButtonType(pPartyButtonType);
		heroMenuInterface = pHeroMenuInterface;
	}
	
	/// <summary>
	/// Setting enabled switches the Button component only, so the objects stay visible. No case
	/// reactivates currenciesParent, resourcesParent or resource bars, so anything hidden here
	/// stays hidden after later mode changes.
	/// </summary>
	private void SetPartyButtonType(PartyButtonType pPartyButtonType)
	{
		partyButtonType = pPartyButtonType;
		
		switch(partyButtonType)
		{
		case PartyButtonType.SingleButton:
			partySingleButton.enabled = true;
			
			for (int i = 0; i < partyHeroButtons.Length; i++)
			{
				partyHeroButtons[i].enabled = false;
			}
			break;
		case PartyButtonType.IndividualHeroButtons:
			partySingleButton.enabled = false;
			
			for (int i = 0; i < partyHeroButtons.Length; i++)
			{
				partyHeroButtons[i].enabled = true;
			}
			break;
		case PartyButtonType.NoButtons:
			partySingleButton.enabled = false;
			
			for (int i = 0; i < partyHeroButtons.Length; i++)
			{
				partyHeroButtons[i].enabled = false;
			}
			break;
		case PartyButtonType.NoResourcesSingleButton:
			partySingleButton.enabled = true;
			
			currenciesParent.SetActive( false );
			resourcesParent.SetActive( false );
			
			for (int i = 0; i < partyHeroButtons.Length; i++)
			{
				partyHeroButtons[i].enabled = false;
			}
			break;
		case PartyButtonType.DisableAllButtons:
			// Without includeInactive, only buttons on active objects are found; this includes the
			// party buttons when they are active.
			Button[] buttons = GetComponentsInChildren<Button>();
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].enabled = false;
			}
			break;
		case PartyButtonType.HeroInterface:
			partySingleButton.enabled = false;
			
			for (int i = 0; i < partyHeroButtons.Length; i++)
			{
				partyHeroButtons[i].enabled = false;
			}
			
			ResourceBar[] resources = resourcesParent.GetComponentsInChildren<ResourceBar>();
			for (int i = 0; i < resources.Length; i++)
			{
				// Only the Gem and Gold bars stay visible in this mode.
				if (resources[i].resourceType != ResourceType.Gem && resources[i].resourceType != ResourceType.Gold)
				{
					resources[i].gameObject.SetActive(false);
				}
			}
			
			break;
		}
	}
}

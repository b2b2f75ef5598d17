/*
 * Shows one player resource, chosen by resourceType, as a number, an optional capacity number and
 * a non-interactive slider. Start reads the current amount and cap for that type, subscribes to
 * its update event and draws the bar; OnDestroy unsubscribes from the same event. Each update
 * handler rereads player data, plays a particle, bounce and sound effect when the event asks for
 * it and the amount went up, then redraws. UpdateUI hides a bar whose capacity is zero or less,
 * except the gem bar, which has no cap.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResourceBar : MonoBehaviour
{
	//---------------------------------------------------------------------------------------------------
	// PUBLIC VARS
	//---------------------------------------------------------------------------------------------------
	public ResourceType resourceType;
	public TMPro.TextMeshProUGUI text;
	public TMPro.TextMeshProUGUI capacityText;
    public Slider slider;
	/// <summary>
	/// Overwritten in Start; between updates it holds the last shown amount, which the handlers
	/// compare against to detect a gain.
	/// </summary>
	public int resourceAmount;
	public int resourceCapacity;

	//---------------------------------------------------------------------------------------------------
	// PRIVATE VARS
	//---------------------------------------------------------------------------------------------------
	private ResourceType _resourceType;

	//---------------------------------------------------------------------------------------------------
	// PUBLIC FUNCTIONS
	//---------------------------------------------------------------------------------------------------

	void Start()
	{
	    // The slider is only a fill display; players cannot drag it.
	    slider.interactable = false;

        _resourceType = resourceType;

		switch( _resourceType )
		{
			case ResourceType.Gold:
				resourceAmount = Singleton<GameManager>.Instance.playerData.SoftCash;
				resourceCapacity = Singleton<GameManager>.Instance.playerData.SoftCashCap;
				GameEventManager.Instance.Subscribe( GameEventType.SoftCashUpdate, OnGoldResourceUpdate );
				break;
			case ResourceType.Gem:
				resourceAmount = Singleton<GameManager>.Instance.playerData.HardCash;
				// Gems have no cap, so capacity is zero and UpdateUI keeps this bar visible as an
				// exception.
				resourceCapacity = 0;
				GameEventManager.Instance.Subscribe( GameEventType.HardCashUpdate, OnGemResourceUpdate );
				break;
			case ResourceType.Iron:
				resourceAmount = Singleton<GameManager>.Instance.playerData.Iron;
				resourceCapacity = Singleton<GameManager>.Instance.playerData.IronCap;
				GameEventManager.Instance.Subscribe( GameEventType.IronResourceUpdate, OnIronResourceUpdate );
				break;
			case ResourceType.Wood:
				resourceAmount = Singleton<GameManager>.Instance.playerData.Wood;
				resourceCapacity = Singleton<GameManager>.Instance.playerData.WoodCap;
				GameEventManager.Instance.Subscribe( GameEventType.WoodResourceUpdate, OnWoodResourceUpdate );
				break;
			case ResourceType.Elixir:
				resourceAmount = Singleton<GameManager>.Instance.playerData.Elixir;
				resourceCapacity = Singleton<GameManager>.Instance.playerData.ElixirCap;
				GameEventManager.Instance.Subscribe( GameEventType.ElixirResourceUpdate, OnElixirResourceUpdate );
				break;
		}

		UpdateUI();
	}

	private void OnDestroy()
	{
		// The event manager may already be gone while objects are torn down, so unsubscribing is
		// skipped.
		if( GameEventManager.Instance == null )
			return;
		
		switch( _resourceType )
		{
			case ResourceType.Gold:
			GameEventManager.Instance.Unsubscribe( GameEventType.SoftCashUpdate, OnGoldResourceUpdate );
			break;
			case ResourceType.Gem:
				GameEventManager.Instance.Unsubscribe( GameEventType.HardCashUpdate, OnGemResourceUpdate );
				break;
			case ResourceType.Iron:
				GameEventManager.Instance.Unsubscribe( GameEventType.IronResourceUpdate, OnIronResourceUpdate );
				break;
			case ResourceType.Wood:
				GameEventManager.Instance.Unsubscribe( GameEventType.WoodResourceUpdate, OnWoodResourceUpdate );
				break;
			case ResourceType.Elixir:
				GameEventManager.Instance.Unsubscribe( GameEventType.ElixirResourceUpdate, OnElixirResourceUpdate );
				break;
		}
	}

	public void OnGoldResourceUpdate( GameEventData gameEventData )
	{
		// Despite its name this is the amount after the change, read from player data;
		// resourceAmount still holds the previously shown value.
		int resourceBeforeUpdate = Singleton<GameManager>.Instance.playerData.SoftCash;

		ResourceGameEventData resourceGameEventData = gameEventData as ResourceGameEventData;
		// With 100 shown and 150 now held, the effect plays if the event requests it; a drop to 80
		// updates silently.
		if( resourceGameEventData != null && resourceGameEventData.playAudioAndParticleEffect && resourceBeforeUpdate > resourceAmount )
		{
			PlayAudioAndParticleEffects( ParticleEffectType.StarExplosion_Small, "SFX_UpgradeAdded" );
		}

		// Stored after the comparison, so the next event compares against this value.
		resourceAmount = resourceBeforeUpdate;
		resourceCapacity = Singleton<GameManager>.Instance.playerData.SoftCashCap;
		UpdateUI();
	}

	public void OnGemResourceUpdate( GameEventData gameEventData )
	{
		// Same flow as the gold handler, reading hard cash and keeping capacity at zero.
		int resourceBeforeUpdate = Singleton<GameManager>.Instance.playerData.HardCash;

        ResourceGameEventData resourceGameEventData = gameEventData as ResourceGameEventData;
		if( resourceGameEventData != null && resourceGameEventData.playAudioAndParticleEffect && resourceBeforeUpdate > resourceAmount )
		{
			PlayAudioAndParticleEffects( ParticleEffectType.StarExplosion_Small, "SFX_UpgradeAdded" );
		}

		resourceAmount = resourceBeforeUpdate;
		resourceCapacity = 0;
		UpdateUI();
	}

	/// <summary>
	/// Same flow as the gold handler, for iron and its cap.
	/// </summary>
	public void OnIronResourceUpdate( GameEventData gameEventData )
	{
		int resourceBeforeUpdate = Singleton<GameManager>.Instance.playerData.Iron;

		ResourceGameEventData resourceGameEventData = gameEventData as ResourceGameEventData;
		if( resourceGameEventData != null && resourceGameEventData.playAudioAndParticleEffect && resourceBeforeUpdate > resourceAmount )
		{
			PlayAudioAndParticleEffects( ParticleEffectType.StarExplosion_Small, "SFX_UpgradeAdded" );
		}

		resourceAmount = resourceBeforeUpdate;
		resourceCapacity = Singleton<GameManager>.Instance.playerData.IronCap;
		UpdateUI();
	}

	/// <summary>
	/// Same flow as the gold handler, for wood and its cap.
	/// </summary>
	public void OnWoodResourceUpdate( GameEventData gameEventData )
	{
		int resourceBeforeUpdate = Singleton<GameManager>.Instance.playerData.Wood;

        ResourceGameEventData resourceGameEventData = gameEventData as ResourceGameEventData;
		if( resourceGameEventData != null && resourceGameEventData.playAudioAndParticleEffect && resourceBeforeUpdate > resourceAmount )
		{
			PlayAudioAndParticleEffects( ParticleEffectType.StarExplosion_Small, "SFX_UpgradeAdded" );
		}

		resourceAmount = resourceBeforeUpdate;
		resourceCapacity = Singleton<GameManager>.Instance.playerData.WoodCap;
		UpdateUI();
	}

	/// <summary>
	/// Same flow as the gold handler, for elixir and its cap.
	/// </summary>
	public void OnElixirResourceUpdate( GameEventData gameEventData )
	{
		int resourceBeforeUpdate = Singleton<GameManager>.Instance.playerData.Elixir;

        ResourceGameEventData resourceGameEventData = gameEventData as ResourceGameEventData;
		if( resourceGameEventData != null && resourceGameEventData.playAudioAndParticleEffect && resourceBeforeUpdate > resourceAmount )
		{
			PlayAudioAndParticleEffects( ParticleEffectType.StarExplosion_Small, "SFX_UpgradeAdded" );
		}

		resourceAmount = resourceBeforeUpdate;
		resourceCapacity = Singleton<GameManager>.Instance.playerData.ElixirCap;
		UpdateUI();
	}

	public void UpdateUI()
	{
		// A wood cap of 0 hides the wood bar; the gem bar stays active with capacity 0.
		if( resourceCapacity <= 0 && resourceType != ResourceType.Gem )
		{
			gameObject.SetActive( false );
        }
		else
		{
			gameObject.SetActive( true );
		}

		text.text = resourceAmount.ToString();

        // The capacity label is optional on the prefab, so it is written only when assigned.
        if (capacityText != null) {
            capacityText.text = resourceCapacity.ToString();
        }

        slider.minValue = 0;
        // The slider range runs from zero to the cap, so 300 of 1000 fills it to 30 percent.
        slider.maxValue = resourceCapacity;
        slider.value = resourceAmount;
    }

	public void PlayAudioAndParticleEffects( ParticleEffectType particleEffectType, string soundEffectName )
	{  
		// A bar that is hidden, itself or through a parent, plays no effects.
		if( gameObject.activeInHierarchy )
		{
			//convert local ui anchor position to screenspace point for particle
			Vector3 screenSpacePos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint( text.transform.position );
			//convert screenspace point to worldspace point for particle system
			Vector3 worldSpacePos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint( screenSpacePos );
			// The particle position comes from projecting the amount text through the UI camera to
			// a screen point, then back into the world through the image-effect camera, so the
			// effect appears over the number.
			Singleton<ParticleManager>.Instance.StartParticleEffect( particleEffectType, worldSpacePos, LayerMask.NameToLayer( GlobalGUIValues.LAYER_IMAGE_EFFECT ), 0f );

			Singleton<MenuManager>.Instance.BloopObject( text.gameObject, 1.15f );

			Singleton<AudioManager>.Instance.PlaySFXClip( Singleton<GameManager>.Instance.sfxContainer.GetClip( soundEffectName ), AudioPriority.Menu, 0f, false );
		}
	}

	public void BtnAction_OpenIAPWinCurrency()
	{
		// Opens the currency shop for this bar's resource type.
		Singleton<MenuManager>.Instance.DisplayCurrencyShopWindow(resourceType);
	}
}

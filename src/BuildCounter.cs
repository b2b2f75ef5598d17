/*
 * Shows how many castle objects are upgrading against the player's builder count, as in "2/4", and
 * refreshes on every castle-object-upgrading event. Initialize must run first: it stores the map
 * editor used for the count and subscribes to the event. OnDestroy unsubscribes only when
 * Initialize has run.
 */
using UnityEngine;
using TMPro;

public class BuildCounter : MonoBehaviour
{
	public TextMeshProUGUI buildCountText;
	
	private MapEditorInterface mapEditorInterface;
	private bool isInitialize;
	private int maxBuilders;
	
	public void Initialize(MapEditorInterface pMapEditorInterface)
	{
		mapEditorInterface = pMapEditorInterface;
		maxBuilders = Singleton<GameManager>.Instance.playerData.BuilderCount;
		buildCountText.text = "0/" + maxBuilders;

		Singleton<GameEventManager>.Instance.Subscribe(GameEventType.CastleObjectUpgrading, OnCastleObjectUpgrading);
		// Fills the text right away; since maxBuilders was just set, this first call plays no
		// effects.
		OnCastleObjectUpgrading(null);

		isInitialize = true;
	}

	private void OnDestroy()
	{
		if(isInitialize)
		{
			if(Singleton<GameEventManager>.Instance != null) // check in case the Singleton is already being destroyed
			{
				Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.CastleObjectUpgrading, OnCastleObjectUpgrading);
			}
		}
	}
	
	public void OnCastleObjectUpgrading(GameEventData gameEventData)
	{
		//play sfx if the number of number of builders you have increases
		if (maxBuilders < Singleton<GameManager>.Instance.playerData.BuilderCount) 
		{
			PlayAudioAndParticleEffects(ParticleEffectType.StarExplosion_Small, "SFX_UpgradeAdded");
		}
		maxBuilders = Singleton<GameManager>.Instance.playerData.BuilderCount;
		buildCountText.text = mapEditorInterface.NumberOfObjectsUpgrading().ToString () + "/" + maxBuilders;
	}

	public void PlayAudioAndParticleEffects(ParticleEffectType particleEffectType, string soundEffectName)
	{
		if (gameObject.activeInHierarchy)
		{
			// Converts the label's position through the UI camera to a screen point, then into the
			// image-effect camera's world, so the particles appear over the label.
			Vector3 targetPointUIScreenPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(buildCountText.transform.position);
			Vector3 convertedWorldPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(targetPointUIScreenPos);
			Singleton<ParticleManager>.Instance.StartParticleEffect(particleEffectType, convertedWorldPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
			Singleton<MenuManager>.Instance.BloopObject(buildCountText.gameObject, 1.15f);
			Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip(soundEffectName), AudioPriority.Menu);
		}
	}
}

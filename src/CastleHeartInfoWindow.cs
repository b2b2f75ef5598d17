/*
 * Shows the castle heart's stats together with the player's own battle record and resource caps,
 * then loads and displays the heart's 3D model. Initialize fills the text from the given actor
 * data and the current player data. It must run first, because ScreenDidAppear uses the stored
 * actor data to fetch the model from an asset bundle. ScreenDidAppear then places the model under
 * castleHeartSpawnPoint and attaches a Structure wired to named children, and ScreenWillDisappear
 * hides the model again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ExtensionMethods;

/// <summary>
/// Castle Heart Info Page Controller
/// </summary>

public class CastleHeartInfoWindow : Panel
{
	public TextMeshProUGUI textName;

	public TextMeshProUGUI textHPValue;
	public TextMeshProUGUI textCapacityValue;
	public TextMeshProUGUI textRooms;
	public TextMeshProUGUI textWins;
	public TextMeshProUGUI textLosses;
	public TextMeshProUGUI textPhysicalDefense;
	public TextMeshProUGUI textPoisonDefense;
	public TextMeshProUGUI textFireDefense;
	public TextMeshProUGUI textIceDefense;
	public TextMeshProUGUI textLightDefense;
	public TextMeshProUGUI textShadowDefense;
	public TextMeshProUGUI textCashCap;
	public TextMeshProUGUI textWoodCap;
	public TextMeshProUGUI textIronCap;
	public TextMeshProUGUI textElixirCap;
	
	
	public Transform castleHeartSpawnPoint;
	public Transform castleSpawnPoint;

	public TextMeshProUGUI textCastleTime;

	private GameObject castleHeartGO;
	private GameObject castleGO;
	private ActorData myActorData;

	public void Initialize( ActorData pData)
	{
		myActorData = pData;

		textName.text = pData.displayName;


		textHPValue.text = "" + pData.health.ToString("0");
		textWins.text = GameManager.Instance.playerData.TotalPVPBattleWins.ToString();
		textLosses.text = GameManager.Instance.playerData.TotalPVPBattleLoses.ToString();

		// The theOtherRooms count is shown plus one, so an empty list shows 1.
		textRooms.text = (GameManager.Instance.playerData.MyCastleLayout.theOtherRooms.Count + 1).ToString();

		textCashCap.text = GameManager.Instance.playerData.SoftCashCap.ToString();
		textWoodCap.text = GameManager.Instance.playerData.WoodCap.ToString();
		textIronCap.text = GameManager.Instance.playerData.IronCap.ToString();
		textElixirCap.text = GameManager.Instance.playerData.ElixirCap.ToString();
		// The time limit is formatted through a DateTime, so 150 seconds reads 02:30; the data
		// passed in must be a CastleHeartData for the cast to give a value.
		textCastleTime.text = new DateTime(TimeSpan.FromSeconds((pData as CastleHeartData).TimeLimitSeconds).Ticks).ToString("mm':'ss");
	}

	public override IEnumerator ScreenDidAppear()
	{
		yield return StartCoroutine(base.ScreenDidAppear());

		// Stays false, so the model comes from the asset bundle branch.
		bool loadFromResources = false;

		GameObject itemPrefab = null;

		if (loadFromResources)
		{
			string resPath = string.Empty;
			resPath = "CastleBuilder/CastleHeart/" + myActorData.internalName;

			itemPrefab = Resources.Load<GameObject>(resPath);
		}
		else
		{
			string objectType = myActorData.actorType.ToString() + "s";
			string assetName = myActorData.internalName.Replace(" ", string.Empty);;
			string assetPath = objectType.ToLower() + "/";

			int assetVersion = (int)Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(objectType, assetName);

			assetName = assetName.Replace(" ", string.Empty);
		
			bool loadDone = false;
			// The callback marks the load done on success and on error alike, so the loop below
			// ends once it fires; on error the prefab stays null and the coroutine stops without a
			// model.
			AssetBundleManager.Instance.GetAssetBundle(assetName, assetPath, assetVersion, (error, loadedObject) =>
				{
					if (error == null)
					{
						itemPrefab = loadedObject;
					}
					loadDone = true;
				});

			while (!loadDone)
			{
				yield return new WaitForEndOfFrame();
			}

			if (itemPrefab == null)
			{
				yield break;
			}
		}
	
		castleHeartGO = (GameObject)Instantiate( itemPrefab );
		castleHeartGO.transform.SetParent(castleHeartSpawnPoint, false);

		castleHeartGO.transform.localPosition = Vector3.zero;
		castleHeartGO.transform.localScale = Vector3.one * GameManager.MODEL_MAIN_SCALE * 0.32f;
		castleHeartGO.transform.localEulerAngles = Vector3.zero;
	
		// Puts the model and all its children on this window's layer.
		GameManager.SetLayerRecursively( castleHeartGO , gameObject.layer);
		
		// Adding the needed script to the castle objects
		Structure struc = castleHeartGO.AddComponent<Structure>();
		// These references are looked up by child name or type in the prefab, and the HealthBar
		// object must exist, since its transform is used directly below.
		struc.animControl		= GameManager.FindObjectTypeRecursively<ModelAnimationControl>( castleHeartGO );
		struc.shadowGO			= GameManager.FindRecursively( castleHeartGO, "Shadow");
		struc.targetedSprite	= GameManager.FindRecursively( castleHeartGO, "TargetSprite");
		struc.targetedHighlight	= GameManager.FindRecursively( castleHeartGO, "Highlight" );
		
		struc.placeableObjectID = 0;
		struc.placeableObjectUpgradeLvl = myActorData.upgradeLvl;
		struc.myActorData = myActorData;
		struc.team = Team.Enemy;
		
		GameObject barObj		= GameManager.FindRecursively( castleHeartGO, "HealthBar" );
		struc.healthBarSlider	= GameManager.FindObjectTypeRecursively<Slider>( barObj );
		struc.healthBarObject	= GameManager.FindObjectTypeRecursively<CanvasGroup>( barObj.transform.parent.gameObject );
		
		struc.rubblePrefab = Resources.Load<GameObject>("CastleBuilder/Rubble/" + myActorData.strRubblePrefab);
		
		//adjustment
		if( struc.animControl != null )
		{
			struc.animControl.transform.eulerAngles = new Vector3(0, 180,0);
		}
		
		// set it up...
		struc.healthBarObject.gameObject.SetActive(false);
		struc.targetedSprite.gameObject.SetActive(false);
		
		// ensure that ParticleSystems are disabled until initial setup is done
		ParticleSystem[] psys = castleHeartGO.GetComponentsInChildren<ParticleSystem>();
		for(int i = 0; i < psys.Length; i++)
		{
			psys[i].enableEmission = false;
			psys[i].Clear();
		}

		MenuManager.Instance.LoadHeroPreviewStage(false);
	}

	public override IEnumerator ScreenWillDisappear()
	{
		// Null when the model never loaded, so there is nothing to hide.
		if (castleHeartGO != null)
		{
			castleHeartGO.SetActive(false);
		}

		yield return StartCoroutine(base.ScreenWillDisappear());
	}
}

/*
 * Shows a popup for one object of a reviewed castle. The popup classifies the object from the
 * Actor's current health against its maximum as untouched, damaged but alive, or destroyed. It
 * also shows the object's name, picture, remaining health and the resource its destruction yields.
 * Initialize must be called before the screen appears, because ScreenDidAppear checks the stored
 * object. For a castle heart it loads the heart model from an asset bundle and places it under
 * castleHeartSpawnPoint, and ScreenWillDisappear hides that model again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ExtensionMethods;

/// <summary>
/// Battle Log Details for PVP Revenge
/// </summary>
public class BattleReviewItemWindow : Panel
{
	private const string TOOLTIP_NOT_TOUCHED = "This defense remained unharmed during battle. Make sure you place it where it will engage the enemy!";
	private const string TOOLTIP_SURVIVOR = "This defense engaged in an epic battle and took some damage, but was able to survive.";
	private const string TOOLTIP_DESTROYED = "This defense engaged in an epic battle and was destroyed!";

	public GameObject goNotTouched;
	public GameObject goSurvivor;
	public GameObject goDestroyed;

	public TextMeshProUGUI textItemName;

	public Image imgMugshot;

	public GameObject goDeadIcon;

	public Transform castleHeartSpawnPoint;

	public TextMeshProUGUI textHPLeft;

	public Image imgResourceLostIcon;
	public TextMeshProUGUI textResourceLost;

	public TextMeshProUGUI textTooltip;

	private CastleObject _castleObject;
	private Actor _item;

	private GameObject _castleHeartGO;

	public void Initialize(CastleObject pCastleObject)
	{
		base.Initialize();

		_castleObject = pCastleObject;
		_item = pCastleObject.GetComponent<Actor>();

		// For a positive HealthMax the three ranges do not overlap, so exactly one badge is
		// active: with HealthMax 100, health 100 shows untouched, 40 shows survivor, and 0 or -5
		// shows destroyed.
		goNotTouched.SetActive(_item.Health >= _item.HealthMax);
		goSurvivor.SetActive((_item.Health > 0) && (_item.Health < _item.HealthMax));
		goDestroyed.SetActive(_item.Health <= 0);

		textItemName.text = _item.myActorData.displayName;

		// The heart has no mugshot; its 3D model is shown in ScreenDidAppear instead.
		if (pCastleObject is CastleHeart)
		{
			imgMugshot.gameObject.SetActive(false);
		}
		else
		{
			imgMugshot.sprite = SpriteUtils.Instance.GetMapEditorSprite(_item.myActorData);
		}

		goDeadIcon.SetActive(_item.Health <= 0);

		textHPLeft.text = _item.Health.ToCurrencyString() + "/" + _item.totalHealth.ToCurrencyString();

		imgResourceLostIcon.sprite = SpriteUtils.Instance.GetResourceIcon(_item.myActorData.destroyRewardType);
		textResourceLost.text = _item.myActorData.destroyReward.ToCurrencyString();

		// Uses the same thresholds as the badges above, so the tooltip and the badge agree.
		textTooltip.text = _item.Health >= _item.HealthMax ? TOOLTIP_NOT_TOUCHED : (_item.Health > 0) ? TOOLTIP_SURVIVOR : TOOLTIP_DESTROYED;
	}

	public void BtnAction_Close()
	{
		MenuManager.Instance.PopScreen(true);
	}

	public override IEnumerator ScreenDidAppear()
	{
		yield return StartCoroutine(base.ScreenDidAppear());

		if (_castleObject is CastleHeart)
		{
			yield return StartCoroutine(LoadCastleHeart());
		}
	}

	public override IEnumerator ScreenWillDisappear()
	{
		// Set only when the heart model actually loaded.
		if (_castleHeartGO != null)
		{
			_castleHeartGO.SetActive(false);
		}

		yield return StartCoroutine(base.ScreenWillDisappear());
	}

	private IEnumerator LoadCastleHeart()
	{
		// With this false, the asset bundle branch below is the one taken.
		bool loadFromResources = false;

		GameObject itemPrefab = null;

		if (loadFromResources)
		{
			itemPrefab = Resources.Load<GameObject>("CastleBuilder/CastleHeart/" + _item.myActorData.internalName);
		}
		else
		{
			// The bundle path is the actor type's name plus 's', lowercased, and the asset name is
			// the internal name without spaces; a type named Tower with internal name 'Stone
			// Tower' would give path 'towers/' and asset 'StoneTower'.
			string objectType = _item.myActorData.actorType.ToString() + "s";
			string assetName = _item.myActorData.internalName.Replace(" ", string.Empty); ;
			string assetPath = objectType.ToLower() + "/";

			int assetVersion = (int)Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(objectType, assetName);

			assetName = assetName.Replace(" ", string.Empty);

			bool loadDone = false;

			// The callback sets loadDone on success and on error alike, so the wait below ends in
			// both cases; on error the prefab stays null.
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
		}

		// Without a prefab the window shows no model and _castleHeartGO stays null.
		if (itemPrefab == null)
		{
			yield break;
		}

		_castleHeartGO = (GameObject)Instantiate(itemPrefab);
		_castleHeartGO.transform.SetParent(castleHeartSpawnPoint, false);

		_castleHeartGO.transform.localPosition = Vector3.zero;
		_castleHeartGO.transform.localScale = Vector3.one * GameManager.MODEL_MAIN_SCALE * 0.32f;
		_castleHeartGO.transform.localEulerAngles = Vector3.zero;

		// Moves the model and every child onto the same layer as this window's object.
		GameManager.SetLayerRecursively(_castleHeartGO, gameObject.layer);

		// A Structure is attached by hand and wired to children found by name or type, so the
		// prefab must contain 'Shadow', 'TargetSprite', 'Highlight' and 'HealthBar' children for
		// the setup below.
		Structure struc = _castleHeartGO.AddComponent<Structure>();
		struc.animControl = GameManager.FindObjectTypeRecursively<ModelAnimationControl>(_castleHeartGO);
		struc.shadowGO = GameManager.FindRecursively(_castleHeartGO, "Shadow");
		struc.targetedSprite = GameManager.FindRecursively(_castleHeartGO, "TargetSprite");
		struc.targetedHighlight = GameManager.FindRecursively(_castleHeartGO, "Highlight");

		struc.placeableObjectID = 0;
		struc.placeableObjectUpgradeLvl = _item.myActorData.upgradeLvl;
		struc.myActorData = _item.myActorData;
		struc.team = Team.Enemy;

		GameObject barObj = GameManager.FindRecursively(_castleHeartGO, "HealthBar");
		struc.healthBarSlider = GameManager.FindObjectTypeRecursively<Slider>(barObj);
		struc.healthBarObject = GameManager.FindObjectTypeRecursively<CanvasGroup>(barObj.transform.parent.gameObject);
		struc.rubblePrefab = Resources.Load<GameObject>("CastleBuilder/Rubble/" + _item.myActorData.strRubblePrefab);

		// Adjustment
		if (struc.animControl != null)
		{
			struc.animControl.transform.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
		}

		// The health bar and target marker are hidden so the preview shows only the model.
		struc.healthBarObject.gameObject.SetActive(false);
		struc.targetedSprite.gameObject.SetActive(false);

		#region Initialization of particles
		// Emission is turned off and already spawned particles are cleared, so the preview shows
		// the model without effects.
		ParticleSystem[] psys = _castleHeartGO.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < psys.Length; i++)
		{
			psys[i].enableEmission = false;
			psys[i].Clear();
		}
		#endregion

		MenuManager.Instance.LoadHeroPreviewStage(false);
	}
}

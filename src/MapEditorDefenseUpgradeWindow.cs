/*
 * Extends the defence info panel into an upgrade dialog. Initialize shows the upgraded actor's
 * stats, its level step and its positive resource costs. When a comparison ActorData is supplied,
 * it also shows coloured per-stat differences. BtnAction_Upgrade checks the Castle Heart level,
 * asks the map editor interface whether an upgrade may start, spends the costs, plays feedback and
 * starts the upgrade before closing the panel. Initialize must run before the button is used,
 * since it reads upgradeData and myActorData.
 */
using UnityEngine;
using TMPro;

public class MapEditorDefenseUpgradeWindow : MapEditorDefenseInfoWindow {
	
	public GameObject goldCostGO;
	public GameObject woodCostGO;
	public GameObject ironCostGO;
	public GameObject elixirCostGO;
	
	public TextMeshProUGUI textGoldUpgradeCost;
	public TextMeshProUGUI textWoodUpgradeCost;
	public TextMeshProUGUI textIronUpgradeCost;
	public TextMeshProUGUI textElixirUpgradeCost;
	
	public TextMeshProUGUI textObjectHPChange;
	public TextMeshProUGUI textObjectDamageChange;
	public TextMeshProUGUI textObjectRangeChange;
	public TextMeshProUGUI textObjectSpeedChange;
	public TextMeshProUGUI textPhysicalDefenseChange;
	public TextMeshProUGUI textPoisonDefenseChange;
	public TextMeshProUGUI textFireDefenseChange;
	public TextMeshProUGUI textIceDefenseChange;
	public TextMeshProUGUI textLightDefenseChange;
	public TextMeshProUGUI textShadowDefenseChange;
	
	public TextMeshProUGUI currentUpgradeLvlText;
	public TextMeshProUGUI nextUpgradeLvlText;
	
	public UnityEngine.UI.Button upgradeButton;
	
	/// <summary>
	/// Same ActorData as myActorData; its cost fields are both displayed and charged.
	/// </summary>
	private ActorData upgradeData;
	/// <summary>
	/// Baseline for the change labels; null hides them all.
	/// </summary>
	private ActorData compareData;

	/// <summary>
	/// Green for gains and red for losses in SetChangedTextValue.
	/// </summary>
	private static Color COLOR_POSITIVE_CHANGE = new Color(0f,1f,0.24f);
	private static Color COLOR_NEGATIVE_CHANGE = new Color(1f,0f,0f);
	
	public void BtnAction_Upgrade()
	{
		MapEditorInterface editorInterface = FindObjectOfType<MapEditorInterface>();
		if(GameManager.Instance.playerData.CastleHeartLevel >= myActorData.unlockLvl)
		{
			// The && short-circuits, so resources are spent only after the interface allows a new
			// upgrade or build; a failed spend leaves the panel open.
			if(editorInterface.CanUpgradeOrBuildNewObject() && GameManager.Instance.SpendResources(upgradeData.costSC, 
				                                 upgradeData.costHC, 
				                                 upgradeData.costWood, 
				                                 upgradeData.costIron, 
				                                 upgradeData.costElixir, 
				                                 myActorData.displayName))
			{
				if(editorInterface != null)
				{
					// Maps the button's position to screen space with the UI camera, then back
					// into the image-effect camera's world space so the star burst appears over
					// the button.
					Vector3 uiButtonPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(upgradeButton.transform.position);
					Vector3 spawnPos =  ImageEffectManager.Instance.imageEffectCam.ScreenToWorldPoint(uiButtonPos);
					ParticleManager.Instance.StartParticleEffect(ParticleEffectType.StarExplosion_Medium,spawnPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT),0);
					AudioManager.Instance.PlaySFXClip(GameManager.Instance.sfxContainer.GetClip("SFX_PositiveFeedbackGeneric"), AudioPriority.Player, 0, false);
					
					editorInterface.StartUpgradingSelectedObject();
				}
				// The panel closes after any successful spend.
				PopScreen();
			}
			
		}
		else
		{
			AlertText.Show("Requires level "+myActorData.unlockLvl+" Castle Heart",2);
		}
	}
	
	public override void Initialize(ActorData pData)
	{
		// Routes the base signature to the two-argument form with no comparison, so every change
		// label is hidden.
		Initialize(pData, null);
	}
	
	public void Initialize (ActorData pData, ActorData pCompareData)
	{
		base.Initialize (pData);
		upgradeData = pData;
		compareData = pCompareData;
		// The data describes the target level, so upgradeLvl 3 reads as Level 2 to Level 3.
		currentUpgradeLvlText.text = "Level "+(pData.upgradeLvl-1);
		nextUpgradeLvlText.text = "Level "+pData.upgradeLvl;
		
		// Each cost row appears only for a positive cost; zero or negative hides it.
		if(upgradeData.costSC > 0)
		{
			goldCostGO.SetActive(true);
			textGoldUpgradeCost.text = ""+upgradeData.costSC;
		}
		else
		{
			goldCostGO.SetActive(false);
		}
		
		if(upgradeData.costWood > 0)
		{
			woodCostGO.SetActive(true);
			textWoodUpgradeCost.text = ""+upgradeData.costWood;
		}
		else
		{
			woodCostGO.SetActive(false);
		}
		
		if(upgradeData.costIron > 0)
		{
			ironCostGO.SetActive(true);
			textIronUpgradeCost.text = ""+upgradeData.costIron;
		}
		else
		{
			ironCostGO.SetActive(false);
		}
		
		if(upgradeData.costElixir > 0)
		{
			elixirCostGO.SetActive(true);
			textElixirUpgradeCost.text = ""+upgradeData.costElixir;
		}
		else
		{
			elixirCostGO.SetActive(false);
		}
		
		if(compareData != null)
		{
			// Differences are target minus baseline; for example, health 120 against 100 gives
			// +20.
			SetChangedTextValue(textObjectHPChange,upgradeData.health - compareData.health);
			SetChangedTextValue(textObjectDamageChange,upgradeData.baseDamage - compareData.baseDamage);
			SetChangedTextValue(textObjectRangeChange,upgradeData.detectRange - compareData.detectRange);
			SetChangedTextValue(textObjectSpeedChange,upgradeData.baseAttackSpeed - compareData.baseAttackSpeed);
			SetChangedTextValue(textPhysicalDefenseChange,upgradeData.physicalDefence - compareData.physicalDefence);
			SetChangedTextValue(textPoisonDefenseChange,upgradeData.poisonDefence - compareData.poisonDefence);
			SetChangedTextValue(textFireDefenseChange,upgradeData.fireDefence - compareData.fireDefence);
			SetChangedTextValue(textIceDefenseChange,upgradeData.iceDefence - compareData.iceDefence);
			SetChangedTextValue(textLightDefenseChange,upgradeData.lightDefence - compareData.lightDefence);
			SetChangedTextValue(textShadowDefenseChange,upgradeData.shadowDefence - compareData.shadowDefence);
		}
		else
		{
			SetChangedTextValue(textObjectHPChange,0);
			SetChangedTextValue(textObjectDamageChange,0);
			SetChangedTextValue(textObjectRangeChange,0);
			SetChangedTextValue(textObjectSpeedChange,0);
			SetChangedTextValue(textPhysicalDefenseChange,0);
			SetChangedTextValue(textPoisonDefenseChange,0);
			SetChangedTextValue(textFireDefenseChange,0);
			SetChangedTextValue(textIceDefenseChange,0);
			SetChangedTextValue(textLightDefenseChange,0);
			SetChangedTextValue(textShadowDefenseChange,0);
		}
	}
	
	void SetChangedTextValue(TextMeshProUGUI textChanged, float difference)
	{
		if(difference != 0)
		{
			// The two format sections supply the sign themselves, so 2.5 shows as (+2.5) and -1 as
			// (-1); zero never reaches here and hides the label instead.
			textChanged.text = difference.ToString("(+0.#);(-0.#)");
			textChanged.color = (difference >= 0) ? COLOR_POSITIVE_CHANGE : COLOR_NEGATIVE_CHANGE;
			textChanged.gameObject.SetActive(true);
		}
		else
		{
			textChanged.gameObject.SetActive(false);
		}
	}
}

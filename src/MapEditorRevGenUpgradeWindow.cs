/*
 * Extends the generator info window into an upgrade screen. It shows the stats of the next level,
 * the resource costs of reaching it and the change in each stat against the current level's data.
 * Initialize(pData, pCompareData) must run before the button is used; the one-argument override
 * passes no comparison, which hides every change label. BtnAction_Upgrade checks the Castle Heart
 * level, asks the map editor whether an upgrade can start and spends the resources. It then plays
 * a feedback effect at the button, starts the upgrade on the selected object and closes the
 * screen.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorRevGenUpgradeWindow : MapEditorRevGenInfoWindow 
{
	public GameObject goldCostGO;
	public GameObject woodCostGO;
	public GameObject ironCostGO;
	public GameObject elixirCostGO;

	public TextMeshProUGUI textGoldUpgradeCost;
	public TextMeshProUGUI textWoodUpgradeCost;
	public TextMeshProUGUI textIronUpgradeCost;
	public TextMeshProUGUI textElixirUpgradeCost;

	public TextMeshProUGUI textObjectHPChange;
	public TextMeshProUGUI textCapacityChange;
	public TextMeshProUGUI textProductionChange;

	public TextMeshProUGUI textPhysicalDefenseChange;
	public TextMeshProUGUI textPoisonDefenseChange;
	public TextMeshProUGUI textFireDefenseChange;
	public TextMeshProUGUI textIceDefenseChange;
	public TextMeshProUGUI textLightDefenseChange;
	public TextMeshProUGUI textShadowDefenseChange;

	public TextMeshProUGUI currentUpgradeLvlText;
	public TextMeshProUGUI nextUpgradeLvlText;

	public Button upgradeButton;

	/// <summary>
	/// The next level's data, which is the same object as myRevGenData in the base class since
	/// Initialize passes pData to both.
	/// </summary>
	private RevGenData upgradeData;
	/// <summary>
	/// The current level's data, or null when nothing is compared.
	/// </summary>
	private RevGenData compareData;

	/// <summary>
	/// Green for a gain and red for a loss, both used by SetChangedTextValue.
	/// </summary>
	private static Color COLOR_POSITIVE_CHANGE = new Color(0.0f, 1.0f, 61.0f / 255.0f);
	private static Color COLOR_NEGATIVE_CHANGE = new Color(1.0f, 0.0f, 0.0f);

	public void BtnAction_Upgrade()
	{
        MapEditorInterface mapEditorInterface = UnityEngine.Object.FindObjectOfType<MapEditorInterface>();

        // The required level is the unlock level of the data being shown.
        if (Singleton<GameManager>.Instance.playerData.CastleHeartLevel >= myRevGenData.unlockLvl)
		{
            // The && short-circuits, so resources are spent only when the map editor allows
            // another upgrade or build; a failed spend leaves the screen open.
            if (mapEditorInterface.CanUpgradeOrBuildNewObject() && Singleton<GameManager>.Instance.SpendResources(upgradeData.costSC, upgradeData.costHC, upgradeData.costWood, upgradeData.costIron, upgradeData.costElixir, "upgrade " + upgradeData.displayName))
            {
                if (mapEditorInterface != null)
                {
                    // The button's position goes from the UI camera into screen space and back
                    // into the world of the image-effect camera, so the particles appear over the
                    // button on that camera's layer.
                    Vector3 buttonPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(upgradeButton.transform.position);
                    Vector3 effectWorldPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(buttonPos);

                    Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.StarExplosion_Medium, effectWorldPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
                    Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("SFX_PositiveFeedbackGeneric"), AudioPriority.Player, 0.0f);

                    mapEditorInterface.StartUpgradingSelectedObject();
                }
                
                this.PopScreen();
            }
        }
		else
		{
			AlertText.Show("Requires level " + myRevGenData.unlockLvl  + " Castle Heart", 2.0f);
		}
	}

	public override void Initialize(RevGenData pData)
    {
		Initialize(pData, null);
	}

    public void Initialize(RevGenData pData, RevGenData pCompareData)
	{
        base.Initialize(pData);

		upgradeData = pData;
		compareData = pCompareData;

		// pData describes the level being reached, so the current level is one less; an upgradeLvl
		// of 3 reads Level 2 and Level 3.
		currentUpgradeLvlText.text = "Level " + (pData.upgradeLvl - 1);
		nextUpgradeLvlText.text = "Level " + pData.upgradeLvl;

        //set prices, tree, ore, etc
        if (upgradeData.costSC > 0)
        {
            // Each of the four cost rows is shown only when its cost is above zero; the hard-cash
            // cost is spent in BtnAction_Upgrade but has no row here.
            goldCostGO.SetActive(true);
            textGoldUpgradeCost.text = string.Empty + upgradeData.costSC;
        } else
			goldCostGO.SetActive(false);


        if (upgradeData.costWood > 0)
        {
            woodCostGO.SetActive(true);
            textWoodUpgradeCost.text = string.Empty + upgradeData.costWood;
        }
		else
			woodCostGO.SetActive(false);


        if (upgradeData.costIron > 0)
        {
            ironCostGO.SetActive(true);
            textIronUpgradeCost.text = string.Empty + upgradeData.costIron;
        }
		else
			ironCostGO.SetActive(false);


        if (upgradeData.costElixir > 0)
        {
            elixirCostGO.SetActive(true);
            textElixirUpgradeCost.text = string.Empty + upgradeData.costElixir;
        }
		else
			elixirCostGO.SetActive(false);

		// The base class hides the production row when the new level produces nothing. It is
		// turned back on when the current level produces, so a loss of production is still shown.
		if(compareData != null && compareData.prodPerSecond > 0)
		{
			productionGameObject.SetActive(true);
		}

        // set changed values
        if (compareData != null)
        {
	        // Each change is the new value minus the current one; e.g. a health of 500 against 420
	        // gives +80.
	        SetChangedTextValue(textObjectHPChange, upgradeData.health - compareData.health);
            SetChangedTextValue(textCapacityChange, upgradeData.maxStorage - compareData.maxStorage);
            SetChangedTextValue(textProductionChange, upgradeData.ProductionPerHour - compareData.ProductionPerHour);

            SetChangedTextValue(textPhysicalDefenseChange, upgradeData.physicalDefence - compareData.physicalDefence);
            SetChangedTextValue(textPoisonDefenseChange, upgradeData.poisonDefence - compareData.poisonDefence);
            SetChangedTextValue(textFireDefenseChange, upgradeData.fireDefence - compareData.fireDefence);
            SetChangedTextValue(textIceDefenseChange, upgradeData.iceDefence - compareData.iceDefence);
            SetChangedTextValue(textLightDefenseChange, upgradeData.lightDefence - compareData.lightDefence);
            SetChangedTextValue(textShadowDefenseChange, upgradeData.shadowDefence - compareData.shadowDefence);
        }
        else
		{
            // Without comparison data, every change label is hidden by passing a zero difference.
            SetChangedTextValue(textObjectHPChange, 0);
            SetChangedTextValue(textCapacityChange, 0);
            SetChangedTextValue(textProductionChange, 0);

            SetChangedTextValue(textPhysicalDefenseChange, 0);
            SetChangedTextValue(textPoisonDefenseChange, 0);
            SetChangedTextValue(textFireDefenseChange, 0);
            SetChangedTextValue(textIceDefenseChange, 0);
            SetChangedTextValue(textLightDefenseChange, 0);
            SetChangedTextValue(textShadowDefenseChange, 0);
        }
	}

	/// <summary>
	/// Hides the label on a zero difference. Otherwise the section format writes a positive value
	/// as (+12.5) and a negative one as (-3), with at most one decimal, so 2.0 shows as (+2).
	/// </summary>
	private void SetChangedTextValue(TextMeshProUGUI textChanged, float difference)
	{
		if(difference != 0)
		{
			textChanged.text = difference.ToString("(+0.#);(-0.#)");
			// Only non-zero differences reach this line, so the >= test colours every positive
			// value green.
			textChanged.color = (difference >= 0) ? COLOR_POSITIVE_CHANGE : COLOR_NEGATIVE_CHANGE;
			textChanged.gameObject.SetActive(true);
		}
		else
		{
			textChanged.gameObject.SetActive(false);
		}
	}
}

using UnityEngine;
using TMPro;

/// <summary>
/// Upgrade window of the Castle Heart (in the style of the defense and resource generator upgrade windows):
/// the next level's cost and health change; the upgrade pays and starts upgrading the selected heart.
/// </summary>
public class CastleHeartUpgrade : Panel
{
	public TextMeshProUGUI currentUpgradeLvlText;
	public TextMeshProUGUI nextUpgradeLvlText;
	public TextMeshProUGUI textHPChange;

	public GameObject goldCostGO;
	public GameObject woodCostGO;
	public GameObject ironCostGO;
	public GameObject elixirCostGO;
	public TextMeshProUGUI textGoldUpgradeCost;
	public TextMeshProUGUI textWoodUpgradeCost;
	public TextMeshProUGUI textIronUpgradeCost;
	public TextMeshProUGUI textElixirUpgradeCost;

	// Set once the window starts closing (the castle upgrade tutorial waits for it).
	public bool isClosing;

	private ActorData upgradeData;

	public void Initialize(ActorData pData, ActorData pCompareData)
	{
		base.Initialize();
		upgradeData = pData;
		isClosing = false;

		currentUpgradeLvlText.text = "Level " + (pData.upgradeLvl - 1);
		nextUpgradeLvlText.text = "Level " + pData.upgradeLvl;
		textHPChange.text = (pCompareData != null ? pData.health - pCompareData.health : 0f).ToString("(+0.#);(-0.#)");

		SetCost(goldCostGO, textGoldUpgradeCost, pData.costSC);
		SetCost(woodCostGO, textWoodUpgradeCost, pData.costWood);
		SetCost(ironCostGO, textIronUpgradeCost, pData.costIron);
		SetCost(elixirCostGO, textElixirUpgradeCost, pData.costElixir);
	}

	void SetCost(GameObject pCostGO, TextMeshProUGUI pCostText, int pCost)
	{
		pCostGO.SetActive(pCost > 0);
		pCostText.text = "" + pCost;
	}

	public void BtnAction_Upgrade()
	{
		if (isClosing)
			return;

		MapEditorInterface editorInterface = FindObjectOfType<MapEditorInterface>();
		if (editorInterface != null && editorInterface.CanUpgradeOrBuildNewObject() &&
			GameManager.Instance.SpendResources(upgradeData.costSC, upgradeData.costHC, upgradeData.costWood,
			                                     upgradeData.costIron, upgradeData.costElixir, upgradeData.displayName))
		{
			editorInterface.StartUpgradingSelectedObject();
			BtnAction_CloseWindow();
		}
	}

	public void BtnAction_CloseWindow()
	{
		isClosing = true;
		PopScreen();
	}
}

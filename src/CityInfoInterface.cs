/*
 * Fills a level info panel from LevelDetails: its name and four reward amounts, plus the required
 * class and its element icon when a class is set. It also spawns one prefab item per hero unlock
 * and per equipment unlock under the spawn point.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CityInfoInterface : Panel
{
	public TextMeshProUGUI title;

	public GameObject requiredClassGO;

	public TextMeshProUGUI textRequiredClass;

	public Image classIcon;

	public TextMeshProUGUI lblRewardGoldValue;

	public TextMeshProUGUI lblRewardWoodValue;

	public TextMeshProUGUI lblRewardIronValue;

	public TextMeshProUGUI lblRewardElixirValue;

	public GameObject rewardWoodGO;

	public GameObject rewardIronGO;

	public GameObject rewardElixirGO;

	public Transform unlocksSpawnPoint;

	/// <summary>
	/// Collects every spawned unlock item. Initialize only appends to this list and to the spawn
	/// point.
	/// </summary>
	public List<GameObject> unlockItemsGO;

	public void Initialize(LevelDetails levelDetails)
	{
		title.text = levelDetails.levelName;
		lblRewardGoldValue.text = string.Empty + levelDetails.softCashReward;
		lblRewardWoodValue.text = string.Empty + levelDetails.woodReward;
		lblRewardIronValue.text = string.Empty + levelDetails.ironReward;
		lblRewardElixirValue.text = string.Empty + levelDetails.elixirReward;
		if (levelDetails.requiredClass == ClassType.None)
		{
			requiredClassGO.SetActive(false);
		}
		else
		{
			requiredClassGO.SetActive(true);
			textRequiredClass.text = levelDetails.requiredClass.ToString();
			// The icon name is "StrengthElement_" followed by the element type of the player's
			// character data for the required class.
			classIcon.sprite = Singleton<SpriteUtils>.Instance.GetGeneralSprite("StrengthElement_" + Singleton<GameManager>.Instance.GetPlayerCharacterData(levelDetails.requiredClass).elementType);
		}
		// Unlocks are looked up for levelID + 1, so level ID 3 lists the unlocks for 4.
		List<CharacterData> characterUnlocks = Singleton<DataManager>.Instance.GetHeroUnlocksForLevel(levelDetails.levelID + 1);
		GameObject itemRes = Resources.Load("InterfaceObjects_New/RoundWinHeroUnlock") as GameObject;
		GameObject itemGO = null;
		for (int i = 0; i < characterUnlocks.Count; i++)
		{
			itemGO = (UnityEngine.Object.Instantiate(itemRes, Vector3.zero, Quaternion.identity) as GameObject);
			// Passing false keeps each item's local layout under the spawn point.
			itemGO.transform.SetParent(unlocksSpawnPoint, false);
			itemGO.GetComponent<RoundWinHeroUnlock>().Initialize(characterUnlocks[i]);
			unlockItemsGO.Add(itemGO);
		}
		List<BaseEquipmentData> itemUnlocks = Singleton<DataManager>.Instance.GetEquipmentUnlocksForLevel(levelDetails.levelID + 1);
		itemRes = Resources.Load("InterfaceObjects_New/RoundWinUnlock") as GameObject;
		itemGO = null;
		for (int j = 0; j < itemUnlocks.Count; j++)
		{
			itemGO = (UnityEngine.Object.Instantiate(itemRes, Vector3.zero, Quaternion.identity) as GameObject);
			itemGO.transform.SetParent(unlocksSpawnPoint, false);
			itemGO.GetComponent<RoundWinUnlock>().Initialize(itemUnlocks[j]);
			unlockItemsGO.Add(itemGO);
		}
	}
}

/*
 * One entry in the inventory list for a piece of equipment. It holds references to the state
 * panels, buttons and labels, plus the BaseEquipmentData it shows. Initialize stores that data and
 * gives every child button a click sound. OnEventUnlockItem spends premium currency to unlock the
 * item and then runs Initialize again on success.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryObject : MonoBehaviour
{
	public GameObject unlockedGO;

	public GameObject freeBuyGO;

	public GameObject lockedGO;

	public GameObject ownedGO;

	[Space(10f)]
	public Button itemIconButton;

	public Button infoButton;

	public TextMeshProUGUI itemName;

	public TextMeshProUGUI itemUpgradeLvl;

	[Space(10f)]
	public Button equipButton;

	public Button unequipButton;

	public Button sellButton;

	public Button buyButton;

	public Button freeBuyButton;

	public Button unlockButton;

	public Button upgradeButton;

	public Button previewButton;

	public TextMeshProUGUI sellValue;

	public Image equippedIcon;

	[Space(10f)]
	public TextMeshProUGUI textUnlockLvl;

	public TextMeshProUGUI textUnlockLvlName;

	[Space(10f)]
	public TextMeshProUGUI textBuyValue;

	public Image goldBuyIcon;

	public Image gemBuyIcon;

	[Space(10f)]
	public TextMeshProUGUI textPurchaseInShops;

	public BaseEquipmentData equipData;

	public bool isFree;

	private InventoryInterface myInterface;

	public void OnEventUnlockItem(object pData)
	{
		// The price is unlockLvl times InventoryStore.ITEM_UNLOCK_COST_MOD, so a level-5 item
		// costs five times the modifier. The item is marked unlocked only if SpendHardCash returns
		// true.
		if (GameManager.Instance.SpendHardCash(equipData.unlockLvl * InventoryStore.ITEM_UNLOCK_COST_MOD, false, equipData.displayName, true))
		{
			GameManager.Instance.playerData.SetItemIsUnlocked(equipData.equipType, equipData.id);
			Initialize(equipData, myInterface);
		}
	}

	public void Initialize(BaseEquipmentData pEquipData, InventoryInterface pInterface)
	{
		equipData = pEquipData;
		myInterface = pInterface;
		// Buttons are collected from the whole child hierarchy, including inactive ones, so every
		// button on the entry gets the menu click sound.
		Button[] componentsInChildren = base.gameObject.GetComponentsInChildren<Button>();
		foreach (Button button in componentsInChildren)
		{
			button.onClick.RemoveListener(PlayButtonClickSound);
			button.onClick.AddListener(PlayButtonClickSound);
		}
	}

	private void PlayButtonClickSound()
	{
		AudioManager.Instance.PlaySFXClip(GameManager.Instance.sfxContainer.GetClip("SFX_ButtonClick"), AudioPriority.Menu, 0f, false);
	}

	public void UpdateSellButton()
	{
		if (equipData == null)
		{
			return;
		}
		Debug.LogError("Update sell button");
	}

	public void UpdateEquipButton()
	{
		// An id of 0 always hides the equipped icon.
		if (equipData.id == 0)
		{
			equippedIcon.enabled = false;
			return;
		}
		Debug.LogError("FIX THIS");
	}
}

/*
 * Fills a shop entry's UI from a ShieldData and forwards its buy button to the CurrencyShop it was
 * given. Initialize must run first, because UpdateUI reads myData and BtnAction_Buy uses
 * myCurrencyShop. ShieldData holds the shield's display text, sprite name, cost and duration.
 */
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

/// <summary>
/// A data object representation of our ShieldData
/// </summary>
public class ShieldShopObject : MonoBehaviour
{
    public TextMeshProUGUI textTitle;
    public TextMeshProUGUI textDescription;
    public Image imgIcon;
    public TextMeshProUGUI textMostPopular;
    public Button buttonBuy;
    public Image imgResourceCostType;
    public TextMeshProUGUI textResourceCostValue;
    public TextMeshProUGUI textCooldownTime;

    public ShieldData myData;

    private CurrencyShop myCurrencyShop;

    /// <summary>
    /// Initialize the specified pData and pCurrencyShop.
    /// </summary>
    /// <param name="pData">P data.</param>
    /// <param name="pCurrencyShop">P currency shop.</param>
    public void Initialize(ShieldData pData, CurrencyShop pCurrencyShop)
    {
        myData = pData;
        this.myCurrencyShop = pCurrencyShop;

        UpdateUI();
    }

    public void UpdateUI()
    {
        // Spaces are stripped, so "Fire Wall" gives ShieldShopObject_FireWall.
        gameObject.name = "ShieldShopObject_" + myData.displayName.Replace(" ", string.Empty);

        textTitle.text = myData.displayName;
        textDescription.text = myData.description;
        textCooldownTime.text = myData.durationHours + "hrs";
        textMostPopular.enabled = false;

        // The sprite is looked up by name under a Resources folder, so spriteName must match an
        // asset there.
        imgIcon.sprite = Resources.Load<Sprite>("Sprites/Shields/" + myData.spriteName);

        imgResourceCostType.sprite = Singleton<SpriteUtils>.Instance.GetResourceIcon(myData.resourceCostType);
        // The cost is truncated, not rounded, before formatting: 49.9 shows as 49.
        textResourceCostValue.text = ((int)myData.resourceCostValue).ToCurrencyString();
    }

    /// <summary>
    /// Buy the item
    /// </summary>
    public void BtnAction_Buy()
    {
        myCurrencyShop.PurshaseShield(myData);
    }


}

/// <summary>
/// Data object for a purchasable shield
/// </summary>
[System.Serializable]
public class ShieldData
{
    public int shieldID;
    public string displayName;
    public string description;
    public string spriteName;
    public ResourceType resourceCostType;
    public float resourceCostValue;
    public float durationHours;

    /// <summary>
    /// A fresh entry is a free, zero-hour shield priced in gems until its fields are set.
    /// </summary>
    public ShieldData()
    {
        this.shieldID = 0;
        this.spriteName = string.Empty;
        this.displayName = string.Empty;
        this.description = string.Empty;
        this.resourceCostType = ResourceType.Gem;
        this.resourceCostValue = 0;
        this.durationHours = 0;
    }
}

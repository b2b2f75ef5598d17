/*
 * Hosts one of three shops (currency, map editor or room skin) in a shared tabbed panel. Each
 * Initialize method runs only once per panel. It sets the panel path, resets the common state,
 * then adds the matching shop component and hands it this interface. Tab selection goes through
 * ChangeSelectedTab, which notifies the shop and then swaps the front and back halves of the old
 * and new tabs.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UniversalShopInterface : Panel
{
    public ScrollRect scrollRect;
    public Transform objectPoolTransform;
    public GameObject narratorMessageGO;
    public TextMeshProUGUI narratorMessageText;
    public Button closeButton;

    public UniversalShopTab[] shopTabs;

    private UniversalShop universalShop;
    public List<Sprite> shopTabIcons = new List<Sprite>();
    /// <summary>
    /// Tabs at or above this index are ignored by ChangeSelectedTab.
    /// </summary>
    private int numActiveTabs = 5;

    public int selectedTabIndex { get; private set; }

    public void InitializeCurrencyShop(ResourceType pResourceTypeToSelectByDefault, bool showShieldTab)
    {
        // A shop component is already attached, so later calls do nothing.
        if (universalShop != null)
        {
            return;
        }

        path = "currency_shop";

        InitializeForAllShops();

        var currencyShop = this.gameObject.AddComponent<CurrencyShop>();
        universalShop = currencyShop;
        currencyShop.Initialize(this, pResourceTypeToSelectByDefault, showShieldTab);
    }

    public void InitializeMapEditorShop(MapEditorInterface pMapEditorInterface)
    {
        if (universalShop != null)
        {
            return;
        }

        path = "map_editor_shop";

        InitializeForAllShops();

        var mapShop = this.gameObject.AddComponent<MapEditorShop>();
        universalShop = mapShop;
        mapShop.Initialize(this, pMapEditorInterface);
    }

    public void InitializeRoomSkinShop(MapEditorInterface pMapEditorInterface)
    {
        if(universalShop != null)
        {
            return;
        }

		path = "room_skin_shop";

		InitializeForAllShops();

        var skinShop = this.gameObject.AddComponent<RoomSkinShop>();
        universalShop = skinShop;
        skinShop.Initialize(this, pMapEditorInterface);
    }

    private void InitializeForAllShops()
    {
        var header = GameManager.FindObjectTypeRecursively<HeaderView>(this.gameObject);
        if (header != null)
        {
            header.Initialize(HeaderView.PartyButtonType.DisableAllButtons);
        }
        // -1 means no tab is selected, so the first ChangeSelectedTab call has nothing to
        // deselect.
        selectedTabIndex = -1;
        for (int i = 0; i < shopTabs.Length; i++) 
        {
            shopTabs[i].SetSelected(false);
        }

        // Every tab counts as active until SetActiveTabs lowers the number.
        numActiveTabs = shopTabs.Length;

        SetNarratorMessageText(null);
    }

    public void SetActiveTabs(int pNumActiveTabs)
    {
        // A count above the number of tabs is ignored and changes nothing.
        if(pNumActiveTabs > shopTabs.Length)
        {
            return;
        }

        numActiveTabs = pNumActiveTabs;

        // Tabs from the new count upward are hidden; e.g. 3 out of 5 hides tabs 3 and 4. Lower
        // tabs are not re-enabled here.
        for(int i = numActiveTabs; i < shopTabs.Length; ++i)
        {
            shopTabs[i].Disable();
        }
    }

    public void ChangeSelectedTab(int tabIndex)
    {
        if (tabIndex >= numActiveTabs)
        {
            return;
        }

        // The shop is notified before selectedTabIndex changes, so during its callback the
        // property still holds the previous tab.
        if (universalShop != null)
            universalShop.OnTabSelectedChange(tabIndex);

        if (selectedTabIndex >= 0)
            shopTabs[selectedTabIndex].SetSelected(false);

        selectedTabIndex = tabIndex;

        shopTabs[selectedTabIndex].SetSelected(true);
    }

    public void BtnAction_Close()
    {
        Close();
    }

    public void Close()
    {
        this.PopScreen();
    }

    public void BtnAction_TabSelected(int tabIndex)
    {
        ChangeSelectedTab(tabIndex);
    }

    public Sprite GetIconSprite(string name)
    {
        // Matches by sprite name and returns null when no icon has that name.
        return shopTabIcons.Find( x => x.name == name );
    }

    public void SetNarratorMessageText(string text)
    {
        // Null or empty text hides the narrator bubble instead of showing an empty one.
        if (text == null || text == String.Empty)
        {
            narratorMessageGO.SetActive(false);
            return;
        }

        narratorMessageText.text = text;
        narratorMessageGO.SetActive(true);
    }
}

/// <summary>
/// One tab drawn as two objects: the front shown when the tab is selected and the back shown
/// otherwise.
/// </summary>
[Serializable]
public struct UniversalShopTab
{
    public GameObject frontGameObject;
    public Button frontButton;
    public TextMeshProUGUI frontNameText;
    public Image frontIconImage;

    public GameObject backGameObject;
    public Button backButton;
    public TextMeshProUGUI backNameText;
    public Image backIconImage;

    public void SetTabNameAndIcon(string tabName, Sprite tabIcon)
    {
        frontNameText.text = tabName;
        backNameText.text = tabName;

        // Without an icon, both images are disabled rather than left showing an earlier sprite.
        if (tabIcon != null)
        {
            frontIconImage.sprite = tabIcon;
            backIconImage.sprite = tabIcon;
            frontIconImage.enabled = true;
            backIconImage.enabled = true;
        }
        else
        {
            frontIconImage.enabled = false;
            backIconImage.enabled = false;
        }
    }

    public void Disable()
    {
        frontGameObject.SetActive(false);
        backGameObject.SetActive(false);
    }

    /// <summary>
    /// Selection shows exactly one of the two halves.
    /// </summary>
    public void SetSelected(bool selected)
    {
        frontGameObject.SetActive(selected);
        backGameObject.SetActive(!selected);
    }
}

/*
 * Runs an equipment screen for one hero. It fills five scrolling lists (weapons, head, top, bottom
 * and pets) with item rows, shows one list at a time, equips the chosen item and displays the
 * resulting stats. Initialize() must run first, because it creates the lists.
 * Initialize(PlayerCharacter) then binds the hero model and its CharacterData, rebuilds every row
 * through ClearInventory and SpawnShop, and shows stats for the "skill3" category. BtnAction_Item
 * writes the item id into the hero's charEquips slot, replays the model's equip change, and then
 * refreshes rows and stats. The currentCategory string links category switching to UpdateStats,
 * which shows either one skill's stats or the hero's totals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class InventoryInterface : Panel 
{    
    /// <summary>
    /// These lists hold the rows spawned for each category, in the order they were added; when
    /// SpawnShop fills them, owned items come before unowned ones. ClearInventory destroys the
    /// rows' GameObjects and empties the lists.
    /// </summary>
    private List<InventoryObject> helmets;
    private List<InventoryObject> tops;
    private List<InventoryObject> bottoms;
    private List<InventoryObject> weapons;
    private List<InventoryObject> pets;

    /// <summary>
    /// The content transform of each scroll view is the parent of the rows in the matching list.
    /// </summary>
    public ScrollRect helmetsScroll;
    public ScrollRect topsScroll;
    public ScrollRect bottomsScroll;
    public ScrollRect weaponsScroll;
    public ScrollRect petsScroll;
    
    /// <summary>
    /// These are the hero model being edited and its CharacterData. The charEquips array holds one
    /// equipped item id per slot: 0 weapon, 1 head, 2 top, 3 bottom, 4 pet.
    /// </summary>
    public PlayerCharacter _curCharModel;
    public CharacterData _curPCData;

    [Space(10)]
    public Text textClassType;
    [Space(10)]
    public Text textEquipmentType;
    [Space(10)]

    public GameObject goHP;
    public GameObject goDamage;
    public GameObject goRange;
    public GameObject goSpeed;
    public GameObject goDuration;
    public GameObject goRadius;
    public GameObject goManaRegen;
    public GameObject goCritChance;

    [Space(10)]

    public Text textHP;
    public Text textDamage;
    public Text textRange;
    public Text textSpeed;
    public Text textDuration;
    public Text textRadius;
    public Text textManaRegen;
    public Text textCritChance;

    [Space(10)]

    public Toggle firstToggle;
    /// <summary>
    /// The views are indexed as BtnAction_ChangeCategory uses them: 0 weapon, 1 head, 2 top, 3
    /// bottom, 4 pet. The chosen view is moved to last sibling so it draws above the others.
    /// </summary>
    public GameObject[] categoryScrollViews;

    /// <summary>
    /// This group is made non-interactable while an equip change plays, so rows cannot be pressed
    /// again mid-change.
    /// </summary>
    public CanvasGroup scrollViewCanvasGroup;

    public Image imgSkill1;
    public Image imgSkill2;
    public Image imgSkill3;

    /// <summary>
    /// Each flag is set once its category has been opened, so that category's intro scroll plays
    /// only on the first visit. They are private and nothing in this class clears them, so they
    /// stay set across later Initialize calls.
    /// </summary>
    private bool hasSeenWeapons = false;
    private bool hasSeenHelmets = false;
    private bool hasSeenTops = false;
    private bool hasSeenBottoms = false;
    private bool hasSeenPets = false;

    /// <summary>
    /// Holds one of "weapon", "pet", "skill1", "skill2" or "skill3", or stays empty until the first
    /// Initialize or category switch; UpdateStats switches on it.
    /// </summary>
    private string currentCategory = "";


    /// <summary>
    /// The coroutine started by EquipItemOnCharacter runs synchronously up to its first yield, so
    /// the charEquips slot is already written when UpdateSellButtons runs. Equip buttons and stats
    /// refresh later, after the model's equip change finishes.
    /// </summary>
    public void BtnAction_Item(BaseEquipmentData pEquipData)
    {
        EquipItemOnCharacter(_curCharModel, pEquipData);
        UpdateSellButtons();
    }

    public void BtnAction_ChangeCategory(string pCategoryName)
    {
        // Turns the category name into an index into EquipableItemType's values. A negative result
        // skips the switch and leaves the current view unchanged, but stats are still refreshed at
        // the end.
        var index = GameManager.GetEnumIndex(System.Enum.GetValues(typeof(EquipableItemType)), pCategoryName);
        if (index >= 0)
        {
            // Head, Top and Bottom select skill 3, 2 and 1, and the header shows that skill's
            // display name. Weapon and Pet show the hero's general stats under the header Hero.
            switch ((EquipableItemType)index)
            {
                case EquipableItemType.Weapon:
                {
                    currentCategory = "weapon";
                    textEquipmentType.text = "Hero";
                    // Every view is hidden first, then only the chosen one is shown.
                    EnableScrollViews(false);
                    categoryScrollViews[0].transform.SetAsLastSibling();
                    categoryScrollViews[0].SetActive(true);
                    if(hasSeenWeapons == false)
                    {
                        // On the first visit only, the view starts partway down and tweens to the
                        // top over one second. With 8 weapons it starts at 4/8 = 0.5 and moves to
                        // 1. With none it starts at 1, so nothing visibly moves.
                        weaponsScroll.verticalNormalizedPosition = (weapons.Count > 0) ? (4f / weapons.Count) : 1f;
                        DOTween.To(()=> weaponsScroll.verticalNormalizedPosition, x=> weaponsScroll.verticalNormalizedPosition = x, 1, 1f);
                    }
                    hasSeenWeapons = true;
                    break;
                }
                // This case plays no intro scroll. SpawnShop plays the helmet intro during setup
                // instead, when there are at least four helmet rows.
                case EquipableItemType.Head:
                {
                    currentCategory = "skill3";
                    if (_curCharModel != null && _curCharModel.SkillData3 != null)
                    {
                        textEquipmentType.text = _curCharModel.SkillData3.displayName;
                    }
                    EnableScrollViews(false);
                    categoryScrollViews[1].transform.SetAsLastSibling();
                    categoryScrollViews[1].SetActive(true);
                    hasSeenHelmets = true;
                    break;
                }
                case EquipableItemType.Top:
                {
                    currentCategory = "skill2";
                    if (_curCharModel != null && _curCharModel.SkillData2 != null)
                    {
                        textEquipmentType.text = _curCharModel.SkillData2.displayName;
                    }
                    EnableScrollViews(false);
                    categoryScrollViews[2].transform.SetAsLastSibling();
                    categoryScrollViews[2].SetActive(true);
                    if(hasSeenTops == false)
                    {
                        topsScroll.verticalNormalizedPosition = (tops.Count > 0) ? (4f / tops.Count) : 1f;
                        DOTween.To(()=> topsScroll.verticalNormalizedPosition, x=> topsScroll.verticalNormalizedPosition = x, 1, 1f);
                    }
                    hasSeenTops = true;
                    break;
                }
                case EquipableItemType.Bottom:
                {
                    currentCategory = "skill1";
                    if (_curCharModel != null && _curCharModel.SkillData1 != null)
                    {
                        textEquipmentType.text = _curCharModel.SkillData1.displayName;
                    }
                    EnableScrollViews(false);
                    categoryScrollViews[3].transform.SetAsLastSibling();
                    categoryScrollViews[3].SetActive(true);
                    if(hasSeenBottoms == false)
                    {
                        bottomsScroll.verticalNormalizedPosition = (bottoms.Count > 0) ? (4f / bottoms.Count) : 1f;
                        DOTween.To(()=> bottomsScroll.verticalNormalizedPosition, x=> bottomsScroll.verticalNormalizedPosition = x, 1, 1f);
                    }
                    hasSeenBottoms = true;
                    break;
                }
                case EquipableItemType.Pet:
                {
                    currentCategory = "pet";
                    textEquipmentType.text = "Hero";
                    EnableScrollViews(false);
                    categoryScrollViews[4].transform.SetAsLastSibling();
                    categoryScrollViews[4].SetActive(true);
                    if(hasSeenPets == false)
                    {
                        petsScroll.verticalNormalizedPosition = (pets.Count > 0) ? (4f / pets.Count) : 1f;
                        DOTween.To(()=> petsScroll.verticalNormalizedPosition, x=> petsScroll.verticalNormalizedPosition = x, 1, 1f);
                    }
                    hasSeenPets = true;
                    break;
                }
            }
        }
        
        
        // This runs on every call, including one with an unknown name, so the stat panel matches
        // whatever currentCategory now holds.
        UpdateStats();
    }

    public void BtnAction_Exit()
    {
        // The hero's data is saved before leaving; then the preview hero moves back to character
        // select and this screen is popped.
        Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely(_curPCData);
        Singleton<MenuManager>.Instance.heroPreviewStage.MoveHeroToCharacterSelect();
        // Once the pop completes, the new top screen's ScreenDidAppear runs as a coroutine on
        // MenuManager rather than on this panel, so it does not depend on this panel staying
        // active.
        Singleton<MenuManager>.Instance.PopScreen(()=>{
            Panel p = Singleton<MenuManager>.Instance.TopMostScreen;
            Singleton<MenuManager>.Instance.StartCoroutine(p.ScreenDidAppear());
        });
    }

    /// <summary>
    /// Button indexes run opposite to the SkillData numbers: 1 shows SkillData3, 2 shows SkillData2
    /// and 3 shows SkillData1. Any other index falls back to SkillData3, and no window opens when
    /// the chosen skill is null.
    /// </summary>
    public void BtnAction_SkillInfo(int pIndex)
    {
        SkillData sd = null;
        switch(pIndex)
        {
            case 1:
            {sd = _curCharModel.SkillData3;break;}
            case 2:
            {sd = _curCharModel.SkillData2;break;}
            case 3:
            {sd = _curCharModel.SkillData1;break;}
            default:
            {sd = _curCharModel.SkillData3;break;}
        }
        if(sd != null)
        {
            Singleton<MenuManager>.Instance.DisplaySkillInfoWindow(sd);
        }
    }

    #region, Logic, etc

    /// <summary>
    /// Creates the five row lists. This must run before Initialize(PlayerCharacter), ClearInventory
    /// or SpawnShop, which all use the lists.
    /// </summary>
    public override void Initialize ()
    {
        base.Initialize ();
        weapons = new List<InventoryObject>();
        tops = new List<InventoryObject>();
        bottoms = new List<InventoryObject>();
        helmets = new List<InventoryObject>();
        pets = new List<InventoryObject>();
        
        // A header found anywhere under this panel is set up without party buttons; if none is
        // found, this step is skipped.
        HeaderView hv = GameManager.FindObjectTypeRecursively<HeaderView>(gameObject);
        if(hv != null)
        {
            hv.Initialize(HeaderView.PartyButtonType.NoButtons);
        }
    }

    /// <summary>
    /// Shows the panel and picks the starting category by simulating a click on firstToggle. It
    /// then activates the ember effect on the existing preview stage, or asks MenuManager to load a
    /// stage if there is none.
    /// </summary>
    public override void Show (bool pImmediate, int pLayer)
    {
        base.Show (pImmediate, pLayer);
        // Trigger first Toggle, to establish correct category...
        ExecuteEvents.Execute(firstToggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        // Do whatever else is neccessary for this panel to appear
        if(Singleton<MenuManager>.Instance.heroPreviewStage != null)
        {
            Singleton<MenuManager>.Instance.heroPreviewStage.ActivateFloatingEmber();
        }
        else
        {
            Singleton<MenuManager>.Instance.LoadHeroPreviewStage();
        }
    }

    /// <summary>
    /// Runs when this screen becomes the top screen again. It prepares the preview stage as Show
    /// does and waits for the base appearance to finish. Then it re-selects the first category,
    /// sets the shared menu background to this panel's sprite and fades it to full opacity over one
    /// second.
    /// </summary>
    public override IEnumerator ScreenDidAppear()
    {
        if(Singleton<MenuManager>.Instance.heroPreviewStage != null)
        {
            Singleton<MenuManager>.Instance.heroPreviewStage.ActivateFloatingEmber();
        }
        else
        {
            Singleton<MenuManager>.Instance.LoadHeroPreviewStage();
        }
        yield return StartCoroutine(base.ScreenDidAppear());

        // Trigger first Toggle, to establish correct category...
        ExecuteEvents.Execute(firstToggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        Singleton<MenuManager>.Instance.backgroundObject.sprite = background;
        Singleton<MenuManager>.Instance.backgroundObject.DOFade(1f, 1f);
    }

    /// <summary>
    /// Binds the panel to a hero: it looks up the hero's CharacterData by id, rebuilds every row
    /// for the hero's class, and shows skill3 stats. The lists must already exist from
    /// Initialize(), and SkillData3 must be non-null because its display name is read directly.
    /// </summary>
    public void Initialize(PlayerCharacter pCharModel)
    {
        _curCharModel = pCharModel;
        _curPCData = Singleton<DataManager>.Instance.GetPlayerCharacterData(_curCharModel.myCharacterData.id);
        currentCategory = "skill3";
        
        // Old rows are removed before new ones are spawned; otherwise rows from a previous hero
        // would stay in the lists.
        ClearInventory();
        SpawnShop();

        UpdateStats();

        textEquipmentType.text = _curCharModel.SkillData3.displayName;
        textClassType.text = _curPCData.classType.ToString();
    }

    private void EnableScrollViews(bool pEnable)
    {
        for(int i = 0; i < categoryScrollViews.Length; i++)
        {
            categoryScrollViews[i].SetActive(pEnable);
        }
    }

    /// <summary>
    /// Fills all five lists. For each category it first adds owned items whose classRequired equals
    /// the hero's class. It then adds catalog entries with unlockLvl of 0 or more, the same class,
    /// and not owned, so owned rows sit above unowned ones. It never clears the lists itself, so
    /// ClearInventory must run first.
    /// </summary>
    public void SpawnShop()
    {
        InventoryObject temp;
        
        for(int i = 0; i < InventoryManager.Instance.weaponsOwned.Count; i++)
        {
            if(InventoryManager.Instance.weaponsOwned[i].classRequired == _curPCData.classType)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(InventoryManager.Instance.weaponsOwned[i], this);
                // Passing worldPositionStays as false keeps the prefab's local transform, so the
                // row follows the scroll content's layout instead of holding its spawn position at
                // the origin.
                temp.transform.SetParent(weaponsScroll.content, false);
                weapons.Add(temp);
            }
        }

        for(int i = 0; i < Singleton<GameManager>.Instance.WeaponDataList.Count; i++)
        {
            // The nested ifs act as one condition: unlock level not negative, matching class, and
            // not already owned. This keeps the owned items added above from being listed twice.
            if(Singleton<GameManager>.Instance.WeaponDataList[i].unlockLvl >= 0)
            if(Singleton<GameManager>.Instance.WeaponDataList[i].classRequired == _curPCData.classType)
            if(InventoryManager.Instance.DoesOwnItem(Singleton<GameManager>.Instance.WeaponDataList[i], false) == false)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(Singleton<GameManager>.Instance.WeaponDataList[i], this);
                temp.transform.SetParent(weaponsScroll.content, false);
                weapons.Add(temp);
            }
        }

        // A vertical normalized position of 1 is the top of the scroll view.
        weaponsScroll.verticalNormalizedPosition = 1;

        for(int i = 0; i < InventoryManager.Instance.headArmoursOwned.Count; i++)
        {
            if(InventoryManager.Instance.headArmoursOwned[i].classRequired == _curPCData.classType)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(InventoryManager.Instance.headArmoursOwned[i], this);
                temp.transform.SetParent(helmetsScroll.content, false);
                helmets.Add(temp);
            }
        }
        
        for(int i = 0; i < Singleton<GameManager>.Instance.HeadArmourDataList.Count; i++)
        {
            if(Singleton<GameManager>.Instance.HeadArmourDataList[i].unlockLvl >= 0)
            if(Singleton<GameManager>.Instance.HeadArmourDataList[i].classRequired == _curPCData.classType)
            if(InventoryManager.Instance.DoesOwnItem(Singleton<GameManager>.Instance.HeadArmourDataList[i], false) == false)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(Singleton<GameManager>.Instance.HeadArmourDataList[i], this);
                temp.transform.SetParent(helmetsScroll.content, false);
                helmets.Add(temp);
            }
        }
        // Only the head list plays its intro scroll during setup, and only with at least four
        // rows. Marking it seen means the category switch treats it as already visited. With 5
        // helmets the view starts at 4/5 = 0.8 and tweens to 1.
        if(helmets.Count >= 4)
        {
            helmetsScroll.verticalNormalizedPosition = 4f / helmets.Count;
            DOTween.To(()=> helmetsScroll.verticalNormalizedPosition, x=> helmetsScroll.verticalNormalizedPosition = x, 1, 1f);
            hasSeenHelmets = true;
        }

        for(int i = 0; i < InventoryManager.Instance.topArmoursOwned.Count; i++)
        {
            if(InventoryManager.Instance.topArmoursOwned[i].classRequired == _curPCData.classType)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(InventoryManager.Instance.topArmoursOwned[i], this);
                temp.transform.SetParent(topsScroll.content, false);
                tops.Add(temp);
            }
        }
        
        for(int i = 0; i < Singleton<GameManager>.Instance.TopArmourDataList.Count; i++)
        {
            if(Singleton<GameManager>.Instance.TopArmourDataList[i].unlockLvl >= 0)
            if(Singleton<GameManager>.Instance.TopArmourDataList[i].classRequired == _curPCData.classType)
            if(InventoryManager.Instance.DoesOwnItem(Singleton<GameManager>.Instance.TopArmourDataList[i], false) == false)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(Singleton<GameManager>.Instance.TopArmourDataList[i], this);
                temp.transform.SetParent(topsScroll.content, false);
                tops.Add(temp);
            }
        }
        topsScroll.verticalNormalizedPosition = 1;

        for(int i = 0; i < InventoryManager.Instance.bottomArmoursOwned.Count; i++)
        {
            if(InventoryManager.Instance.bottomArmoursOwned[i].classRequired == _curPCData.classType)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(InventoryManager.Instance.bottomArmoursOwned[i], this);
                temp.transform.SetParent(bottomsScroll.content, false);
                bottoms.Add(temp);
            }
        }
        
        for(int i = 0; i < Singleton<GameManager>.Instance.BottomArmourDataList.Count; i++)
        {
            if(Singleton<GameManager>.Instance.BottomArmourDataList[i].unlockLvl >= 0)
            if(Singleton<GameManager>.Instance.BottomArmourDataList[i].classRequired == _curPCData.classType)
            if(InventoryManager.Instance.DoesOwnItem(Singleton<GameManager>.Instance.BottomArmourDataList[i], false) == false)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(Singleton<GameManager>.Instance.BottomArmourDataList[i], this);
                temp.transform.SetParent(bottomsScroll.content, false);
                bottoms.Add(temp);
            }
        }

        bottomsScroll.verticalNormalizedPosition = 1;

        for(int i = 0; i < InventoryManager.Instance.petsOwned.Count; i++)
        {
            // Pets also accept items with no class requirement. A pet that InventoryManager
            // reports as equipped is skipped unless this hero's data also reports it equipped.
            if(InventoryManager.Instance.petsOwned[i].classRequired == _curPCData.classType
                || InventoryManager.Instance.petsOwned[i].classRequired == ClassType.None)
            {
                if((InventoryManager.Instance.IsEquipmentEquipped(InventoryManager.Instance.petsOwned[i]) == false)
                    || _curPCData.IsEquipmentEquipped(InventoryManager.Instance.petsOwned[i]))
                {
                    temp = SpawnInventoryObject();
                    temp.Initialize(InventoryManager.Instance.petsOwned[i], this);
                    temp.transform.SetParent(petsScroll.content, false);
                    if(pets.Contains(temp) == false)
                    pets.Add(temp);
                }
            }
        }
        for(int i = 0; i < Singleton<GameManager>.Instance.PetDataList.Count; i++)
        {
            if(Singleton<GameManager>.Instance.PetDataList[i].unlockLvl >= 0)
            if(Singleton<GameManager>.Instance.PetDataList[i].classRequired == _curPCData.classType
                || Singleton<GameManager>.Instance.PetDataList[i].classRequired == ClassType.None)
            if(InventoryManager.Instance.DoesOwnItem(Singleton<GameManager>.Instance.PetDataList[i], false) == false)
            {
                if((InventoryManager.Instance.IsEquipmentEquipped(Singleton<GameManager>.Instance.PetDataList[i]) == false)
                    || _curPCData.IsEquipmentEquipped(Singleton<GameManager>.Instance.PetDataList[i]))
                {
                    temp = SpawnInventoryObject();
                    temp.Initialize(Singleton<GameManager>.Instance.PetDataList[i], this);
                    temp.transform.SetParent(petsScroll.content, false);
                    if(pets.Contains(temp) == false)
                    pets.Add(temp);
                }
            }
        }

        petsScroll.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Lists only the owned items of the hero's class, with no catalog entries. Each category is
    /// padded to at least three rows with slots initialized with null data. Each row's equip button
    /// is refreshed once its list is complete, and, as in SpawnShop, rows are appended without
    /// clearing the lists.
    /// </summary>
    public void SpawnInventory()
    {
        InventoryObject temp;
        for(int i = 0; i < InventoryManager.Instance.weaponsOwned.Count; i++)
        {
            if(InventoryManager.Instance.weaponsOwned[i].classRequired == _curPCData.classType)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(InventoryManager.Instance.weaponsOwned[i], this);
                temp.transform.SetParent(weaponsScroll.content, false);
                weapons.Add(temp);
            }
        }

        // For example, with one owned weapon the loop adds rows while the count is 1 and 2, ending
        // with three rows.
        if(weapons.Count < 3)
        {
            for(int i = (int)weapons.Count; i < 3; i++)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(null, this);
                temp.transform.SetParent(weaponsScroll.content, false);
                weapons.Add(temp);
            }
        }
        weaponsScroll.verticalNormalizedPosition = 1;

        foreach(InventoryObject item in weapons)
        {
            item.UpdateEquipButton();
        }

        for(int i = 0; i < InventoryManager.Instance.headArmoursOwned.Count; i++)
        {
            if(InventoryManager.Instance.headArmoursOwned[i].classRequired == _curPCData.classType)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(InventoryManager.Instance.headArmoursOwned[i], this);
                temp.transform.SetParent(helmetsScroll.content, false);
                helmets.Add(temp);
            }
        }

        if(helmets.Count < 3)
        {
            for(int i = (int)helmets.Count; i < 3; i++)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(null, this);
                temp.transform.SetParent(helmetsScroll.content, false);
                helmets.Add(temp);
            }
        }

        // The padding above guarantees at least three helmet rows, so this intro scroll plays only
        // when there are four or more.
        if(helmets.Count >= 4)
        {
            helmetsScroll.verticalNormalizedPosition = 4f / helmets.Count;
            DOTween.To(()=> helmetsScroll.verticalNormalizedPosition, x=> helmetsScroll.verticalNormalizedPosition = x, 1, 1f);
        }

        foreach(InventoryObject item in helmets)
        {
            item.UpdateEquipButton();
        }

        for(int i = 0; i < InventoryManager.Instance.topArmoursOwned.Count; i++)
        {
            if(InventoryManager.Instance.topArmoursOwned[i].classRequired == _curPCData.classType)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(InventoryManager.Instance.topArmoursOwned[i], this);
                temp.transform.SetParent(topsScroll.content, false);
                tops.Add(temp);
            }
        }

        if(tops.Count < 3)
        {
            for(int i = (int)tops.Count; i < 3; i++)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(null, this);
                temp.transform.SetParent(topsScroll.content, false);
                tops.Add(temp);
            }
        }
        topsScroll.verticalNormalizedPosition = 1;

        foreach(InventoryObject item in tops)
        {
            item.UpdateEquipButton();
        }

        for(int i = 0; i < InventoryManager.Instance.bottomArmoursOwned.Count; i++)
        {
            if(InventoryManager.Instance.bottomArmoursOwned[i].classRequired == _curPCData.classType)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(InventoryManager.Instance.bottomArmoursOwned[i], this);
                temp.transform.SetParent(bottomsScroll.content, false);
                bottoms.Add(temp);
            }
        }

        if(bottoms.Count < 3)
        {
            for(int i = (int)bottoms.Count; i < 3; i++)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(null, this);
                temp.transform.SetParent(bottomsScroll.content, false);
                bottoms.Add(temp);
            }
        }
        bottomsScroll.verticalNormalizedPosition = 1;

        foreach(InventoryObject item in bottoms)
        {
            item.UpdateEquipButton();
        }

        // Uses the same pet filter as SpawnShop: class match or no class, and not equipped by
        // anyone except this hero.
        for(int i = 0; i < InventoryManager.Instance.petsOwned.Count; i++)
        {
            if(InventoryManager.Instance.petsOwned[i].classRequired == _curPCData.classType
                || InventoryManager.Instance.petsOwned[i].classRequired == ClassType.None)
            {
                if((InventoryManager.Instance.IsEquipmentEquipped(InventoryManager.Instance.petsOwned[i]) == false)
                    || _curPCData.IsEquipmentEquipped(InventoryManager.Instance.petsOwned[i]))
                {
                    temp = SpawnInventoryObject();
                    temp.Initialize(InventoryManager.Instance.petsOwned[i], this);
                    temp.transform.SetParent(petsScroll.content, false);
                    pets.Add(temp);
                }
            }
        }

        if(pets.Count < 3)
        {
            for(int i = (int)pets.Count; i < 3; i++)
            {
                temp = SpawnInventoryObject();
                temp.Initialize(null, this);
                temp.transform.SetParent(petsScroll.content, false);
                pets.Add(temp);
            }
        }
        petsScroll.verticalNormalizedPosition = 1;

        foreach(InventoryObject item in pets)
        {
            item.UpdateEquipButton();
        }
    }            

    /// <summary>
    /// Destroys each row's GameObject, then empties all five lists. Unity removes destroyed objects
    /// at the end of the frame, so old rows can remain on screen briefly while new ones are added.
    /// </summary>
    public void ClearInventory()
    {
        for(int i = 0; i < weapons.Count; i++)
        {
            Destroy(weapons[i].gameObject);
        }
        for(int i = 0; i < helmets.Count; i++)
        {
            Destroy(helmets[i].gameObject);
        }
        for(int i = 0; i < tops.Count; i++)
        {
            Destroy(tops[i].gameObject);
        }
        for(int i = 0; i < bottoms.Count; i++)
        {
            Destroy(bottoms[i].gameObject);
        }
        for(int i = 0; i < pets.Count; i++)
        {
            Destroy(pets[i].gameObject);
        }
        weapons.Clear();
        helmets.Clear();
        tops.Clear();
        bottoms.Clear();
        pets.Clear();
    }

    /// <summary>
    /// Loads the row prefab from Resources on every call and instantiates it at the origin; callers
    /// then reparent it into a scroll view. GetComponent returns null if the prefab has no
    /// InventoryObject component.
    /// </summary>
    public InventoryObject SpawnInventoryObject()
    {
        GameObject obj = Instantiate(Resources.Load("InterfaceObjects_New/InventoryItem"), Vector3.zero, Quaternion.identity) as GameObject;
        InventoryObject thisInvenObject = obj.GetComponent<InventoryObject>();
        return thisInvenObject;
    }

    /// <summary>
    /// Shows the stats for currentCategory, and does nothing if there is no model. Skill categories
    /// show the skill's damage, range, speed, duration and crit chance, with the bonus from one
    /// equipped item added. Any other value, including empty, shows the hero's totals.
    /// </summary>
    public void UpdateStats()
    {
        if(_curCharModel == null)
        {return;}

        switch(currentCategory)
        {
            case "skill1":
            {
                goHP.SetActive(false);
                goDamage.SetActive(true);
                goRange.SetActive(true);
                goSpeed.SetActive(true);
                goDuration.SetActive(true);
                goRadius.SetActive(false);
                goManaRegen.SetActive(false);
                goCritChance.SetActive(true);
                // skill1 takes its bonus from equips slot 3, skill2 from slot 2 and skill3 from
                // slot 1, matching the bottom, top and head views that select them. The bonus is
                // applied to the value returned by ReturnCopy, not to SkillData1 itself.
                SkillData skillData = _curCharModel.SkillData1.ReturnCopy();
                skillData.AddEquipmentBonusStats(_curCharModel.equips[3].equipData);
                // Casting to int truncates, so 99.9 damage shows as 99. The format 0.# keeps at
                // most one decimal, so 3 shows as 3 and 2.46 shows as 2.5.
                textDamage.text = string.Empty + (int)skillData.totalDamage.TotalDamage;
                textRange.text = string.Empty + skillData.range.ToString("0.#");
                textSpeed.text = string.Empty + skillData.speed.ToString("0.#");
                textDuration.text = string.Empty + skillData.lifeTime.ToString("0.#") + "s";
                textCritChance.text = string.Empty + skillData.totalCritChance.ToString("0.#") + "%";
                break;
            }
            case "skill2":
            {
                goHP.SetActive(false);
                goDamage.SetActive(true);
                goRange.SetActive(true);
                goSpeed.SetActive(true);
                goDuration.SetActive(true);
                goRadius.SetActive(false);
                goManaRegen.SetActive(false);
                goCritChance.SetActive(true);
                SkillData skillData = _curCharModel.SkillData2.ReturnCopy();
                skillData.AddEquipmentBonusStats(_curCharModel.equips[2].equipData);
                textDamage.text = string.Empty + (int)skillData.totalDamage.TotalDamage;
                textRange.text = string.Empty + skillData.range.ToString("0.#");
                textSpeed.text = string.Empty + skillData.speed.ToString("0.#");
                textDuration.text = string.Empty + skillData.lifeTime.ToString("0.#") + "s";
                textCritChance.text = string.Empty + skillData.totalCritChance.ToString("0.#") + "%";
                break;
            }
            case "skill3":
            {
                goHP.SetActive(false);
                goDamage.SetActive(true);
                goRange.SetActive(true);
                goSpeed.SetActive(true);
                goDuration.SetActive(true);
                goRadius.SetActive(false);
                goManaRegen.SetActive(false);
                goCritChance.SetActive(true);
                SkillData skillData = _curCharModel.SkillData3.ReturnCopy();
                skillData.AddEquipmentBonusStats(_curCharModel.equips[1].equipData);
                textDamage.text = string.Empty + (int)skillData.totalDamage.TotalDamage;
                textRange.text = string.Empty + skillData.range.ToString("0.#");
                textSpeed.text = string.Empty + skillData.speed.ToString("0.#");
                textDuration.text = string.Empty + skillData.lifeTime.ToString("0.#") + "s";
                textCritChance.text = string.Empty + skillData.totalCritChance.ToString("0.#") + "%";
                break;
            }
            // Weapon, pet and any unknown category show the hero's totals: HP, radius and mana
            // regen are shown and crit chance is hidden.
            case "weapon":
            case "pet":
            default:
            {
                goHP.SetActive(true);
                goDamage.SetActive(true);
                goRange.SetActive(true);
                goSpeed.SetActive(true);
                goDuration.SetActive(true);
                goRadius.SetActive(true);
                goManaRegen.SetActive(true);
                goCritChance.SetActive(false);
                textHP.text = string.Empty + (int)_curCharModel.totalHealth;
                textDamage.text = string.Empty + _curCharModel.totalAttackDamage.ToString("0.#");
                textRange.text = string.Empty + _curCharModel.totalAttackRange.ToString("0.#");
                textSpeed.text = string.Empty + _curCharModel.totalAttackSpeed.ToString("0.#");
                textDuration.text = string.Empty + _curCharModel.totalAOEDOTLength.ToString("0.#") + "s";
                textRadius.text = string.Empty + _curCharModel.totalAOERadius.ToString("0.#");
                textManaRegen.text = string.Empty + (int)_curCharModel.totalManaRegen + "/s";
                break;
            }
        }
    }

    /// <summary>
    /// Compares the item's id with the matching charEquips slot of the current hero. An item type
    /// outside the five cases returns false.
    /// </summary>
    public bool IsEquipmentEquipped(BaseEquipmentData pEquipData)
    {
        bool returnValue = false;
        switch(pEquipData.equipType)
        {
            case EquipableItemType.Weapon:
            {
                if(pEquipData.id == _curPCData.charEquips[0])
                {
                    returnValue = true;
                }
                break;
            }
            case EquipableItemType.Head:
            {
                if(pEquipData.id == _curPCData.charEquips[1])
                {
                    returnValue = true;
                }
                break;
            }
            case EquipableItemType.Top:
            {
                if(pEquipData.id == _curPCData.charEquips[2])
                {
                    returnValue = true;
                }
                break;
            }
            case EquipableItemType.Bottom:
            {
                if(pEquipData.id == _curPCData.charEquips[3])
                {
                    returnValue = true;
                }
                break;
            }
            case EquipableItemType.Pet:
            {
                if(pEquipData.id == _curPCData.charEquips[4])
                {
                    returnValue = true;
                }
                break;
            }
        }

        return returnValue;
    }
    /// <summary>
    /// Runs the equip change as a coroutine owned by this panel.
    /// </summary>
    public void EquipItemOnCharacter(BaseCharacter pCharModel, BaseEquipmentData pEquipData)
    {
        StartCoroutine(__EquipItemOnChar(pCharModel, pEquipData));
    }
    /// <summary>
    /// Records the item in the hero's CharacterData slot, copies that data onto the model, and
    /// plays an effect and a sound. It then waits for the model's equip change, refreshes the equip
    /// buttons of the affected list, and updates the stats at the end of the frame.
    /// </summary>
    private IEnumerator __EquipItemOnChar(BaseCharacter pCharModel, BaseEquipmentData pEquipData)
    {
        CharacterData myData = Singleton<GameManager>.Instance.GetPlayerCharacterData(pCharModel.myCharacterData.id);
        switch(pEquipData.equipType)
        {
            case EquipableItemType.Weapon:
            {
                myData.charEquips[0] = pEquipData.id;
                break;
            }
            case EquipableItemType.Pet:
            {
                myData.charEquips[4] = pEquipData.id;
                break;
            }
            case EquipableItemType.Head:
            {
                myData.charEquips[1] = pEquipData.id;
                break;
            }
            case EquipableItemType.Top:
            {
                myData.charEquips[2] = pEquipData.id;
                break;
            }
            case EquipableItemType.Bottom:
            {
                myData.charEquips[3] = pEquipData.id;
                break;
            }
        }
        // The model receives the result of ReturnCopy on the updated data, so __ChangeEquips sees
        // the new slot value.
        pCharModel.myCharacterData = myData.ReturnCopy();

        // The effect is placed half a unit above the current model, on the player menu layer, with
        // the last argument 0.
        Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionWhite", _curCharModel.transform.position + (Vector3.up * 0.5f), LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU) ,0);
        Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Equip"), AudioPriority.Player, 0f, false);

        // Rows cannot be clicked while the model changes equips, so a second equip cannot start
        // mid-change; interactable is restored once the change finishes.
        scrollViewCanvasGroup.interactable = false;
        yield return StartCoroutine(pCharModel.__ChangeEquips(pCharModel));
        scrollViewCanvasGroup.interactable = true;

        // Only the list matching the equipped item's type refreshes its equip buttons; the other
        // lists are left as they are.
        switch(pEquipData.equipType)
        {
            case EquipableItemType.Bottom:
            {
                foreach(InventoryObject obj in bottoms)
                {
                    obj.UpdateEquipButton();
                }
                break;
            }
            case EquipableItemType.Head:
            {
                foreach(InventoryObject obj in helmets)
                {
                    obj.UpdateEquipButton();
                }
                break;
            }
            case EquipableItemType.Pet:
            {
                foreach(InventoryObject obj in pets)
                {
                    obj.UpdateEquipButton();
                }
                break;
            }
            case EquipableItemType.Top:
            {
                foreach(InventoryObject obj in tops)
                {
                    obj.UpdateEquipButton();
                }
                break;
            }
            case EquipableItemType.Weapon:
            {
                foreach(InventoryObject obj in weapons)
                {
                    obj.UpdateEquipButton();
                }
                break;
            }
        }
        yield return new WaitForEndOfFrame();
        UpdateStats();
    }
    /// <summary>
    /// Scans the list from its end and equips the first row whose item is owned, through
    /// BtnAction_Item. With SpawnShop's ordering (owned rows first, then unowned) this picks the
    /// last owned item. Nothing is equipped if no row is owned.
    /// </summary>
    public void SelectFirstAvailableEquipment(EquipableItemType pType)
    {
        switch(pType)
        {
            case EquipableItemType.Bottom:
            {
                for(int i = (bottoms.Count - 1); i >= 0; i--)
                {
                    if(InventoryManager.Instance.DoesOwnItem(bottoms[i].equipData, false))
                    {
                        BtnAction_Item(bottoms[i].equipData);
                        break;
                    }
                }
                break;
            }
            case EquipableItemType.Head:
            {
                for(int i = (helmets.Count - 1); i >= 0; i--)
                {
                    if(InventoryManager.Instance.DoesOwnItem(helmets[i].equipData, false))
                    {
                        BtnAction_Item(helmets[i].equipData);
                        break;
                    }
                }
                break;
            }
            case EquipableItemType.Pet:
            {
                for(int i = (pets.Count - 1); i >= 0; i--)
                {
                    if(InventoryManager.Instance.DoesOwnItem(pets[i].equipData, false))
                    {
                        BtnAction_Item(pets[i].equipData);
                        break;
                    }
                }
                break;
            }
            case EquipableItemType.Top:
            {
                for(int i = (tops.Count - 1); i >= 0; i--)
                {
                    if(InventoryManager.Instance.DoesOwnItem(tops[i].equipData, false))
                    {
                        BtnAction_Item(tops[i].equipData);
                        break;
                    }
                }
                break;
            }
            case EquipableItemType.Weapon:
            {
                for(int i = (weapons.Count - 1); i >= 0; i--)
                {
                    if(InventoryManager.Instance.DoesOwnItem(weapons[i].equipData, false))
                    {
                        BtnAction_Item(weapons[i].equipData);
                        break;
                    }
                }
                break;
            }
        }
    }
    /// <summary>
    /// Refreshes the sell button on every row in all five lists, whichever category is currently
    /// showing.
    /// </summary>
    public void UpdateSellButtons()
    {
        for(int i = 0; i < helmets.Count; i++)
        {
            helmets[i].UpdateSellButton();
        }
        for(int i = 0; i < tops.Count; i++)
        {
            tops[i].UpdateSellButton();
        }
        for(int i = 0; i < bottoms.Count; i++)
        {
            bottoms[i].UpdateSellButton();
        }
        for(int i = 0; i < weapons.Count; i++)
        {
            weapons[i].UpdateSellButton();
        }
        for(int i = 0; i < pets.Count; i++)
        {
            pets[i].UpdateSellButton();
        }
    }
    #endregion
}

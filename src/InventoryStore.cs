/*
 * Drives a scrolling equipment store for one hero and one slot type, such as head, chest, legs,
 * weapon or pet. DisplayStoreItems fills the list with pooled cells, one per item ID, and
 * __CustomizeCell wires each cell's buttons to the private buy, equip, preview, sell, unlock,
 * upgrade and info handlers. Each handler changes inventory or character data. Most of them then
 * restart the hero's __ChangeEquips coroutine, which raises OnItemAction when it finishes, and
 * call __UpdateCells so every cell shows the new owned, equipped or locked state.
 * GetEquipmentFromID reads storeEquipmentType, so DisplayStoreItems must run before any handler or
 * refresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using Utilities;
using DG.Tweening;
using TMPro;

public class InventoryStore : MonoBehaviour
{
    public static int ITEM_UNLOCK_COST_MOD = 2; // Multiplies equipment unlock level by this number to arrive at gem cost

    public TextMeshProUGUI equipmentTypeText;
    public UnityEngine.UI.ScrollRect scrollRect;
    public GameObject cellPoolContainer;
    public GameObject contentContainer;
    public GameObject cellPrefab;
    /// <summary>
    /// Assigned from outside and hidden in the Inspector. The equipped checks, the sell limit and
    /// the info comparison all read this data, while storeHero is the visible model whose data the
    /// handlers replace and whose equipment they rebuild.
    /// </summary>
    [HideInInspector] public CharacterData storeCharacter;
    [HideInInspector] public PlayerCharacter storeHero;

    /// <summary>
    /// Raised from the completion callback of each __ChangeEquips coroutine started here, so
    /// listeners run after the hero's equipment has been rebuilt rather than when the button is
    /// pressed.
    /// </summary>
    public System.Action OnItemAction;

    public WeaponStats weaponStats;

    /// <summary>
    /// Inactive cells parked under cellPoolContainer for reuse. Cells move between this list and
    /// __displayedCells and are never destroyed here.
    /// </summary>
    private List<InventoryObject> __cellPool = new List<InventoryObject>();
    /// <summary>
    /// Kept in the same order as __equipmentIDs: index i holds the cell for __equipmentIDs[i].
    /// __UpdateCells depends on this to pair items with cells.
    /// </summary>
    private List<InventoryObject> __displayedCells = new List<InventoryObject>();
    private List<int> __equipmentIDs;
    private EquipableItemType storeEquipmentType;

    /// <summary>
    /// Rebuilds the list for one equipment type. It sets the header label, returns every shown cell
    /// to the pool, takes one cell per ID in order and customises it, then scrolls back to the top.
    /// A type not matched by the switch leaves the previous label text in place.
    /// </summary>
    public void DisplayStoreItems(List<int> itemIDsToDisplay, EquipableItemType pStoreEquipmentType)
    {
        storeEquipmentType = pStoreEquipmentType;
        switch (storeEquipmentType)
        {
            case EquipableItemType.Head:
                equipmentTypeText.text = "Head";
                break;
            case EquipableItemType.Top:
                equipmentTypeText.text = "Chest";
                break;
            case EquipableItemType.Bottom:
                equipmentTypeText.text = "Legs";
                break;
            case EquipableItemType.Weapon:
                equipmentTypeText.text = "Weapon";
                break;
            case EquipableItemType.Pet:
                equipmentTypeText.text = "Pet";
                break;
        }
        // Takes a copy so that later changes to the caller's list cannot break the pairing between
        // IDs and displayed cells.
        __equipmentIDs = new List<int>(itemIDsToDisplay);

        // Store cells for reuse then clear
        for (int i = 0; i < __displayedCells.Count; i++)
        {
            InventoryObject currentCell = __displayedCells[i];
            // Passing false keeps the cell's local position, rotation and scale rather than its
            // world values. Deactivating the cell hides it until it is reused.
            currentCell.transform.SetParent(cellPoolContainer.transform, false);
            currentCell.gameObject.SetActive(false);
            __cellPool.Add(currentCell);
        }
        __displayedCells.Clear();

        for (int i = 0; i < __equipmentIDs.Count; i++)
        {
            // This must follow the storeEquipmentType assignment above, because the lookup uses
            // that type.
            BaseEquipmentData currentItemData = GetEquipmentFromID(__equipmentIDs[i]);
            InventoryObject currentCell = __GetInventoryObjectCell();
            currentCell.transform.SetParent(contentContainer.transform, false);
            currentCell.gameObject.SetActive(true);
            // Reset after reparenting, since a fresh instance or a cell parked under the pool
            // container may arrive with another scale.
            currentCell.transform.localScale = Vector3.one;
            // Initialize runs before __CustomizeCell, as the pool accessor requires for every cell
            // it hands out.
            currentCell.Initialize(currentItemData, null);
            __CustomizeCell(currentCell, currentItemData);

            __displayedCells.Add(currentCell);
        }

        ResetScrollPosition();
    }

    public void ResetScrollPosition()
    {
        // Kills any running scroll tween with the same ID first, so repeated calls do not leave
        // two tweens fighting over the scroll position. The false argument stops the old tween
        // where it is instead of jumping it to its end.
        DOTween.Kill("inventoryStoreAutoScroll", false);
        // Tweens the ScrollRect's vertical normalized position to 1, which is the top of the
        // content, over one second.
        DOTween.To(() => scrollRect.verticalNormalizedPosition,
            x => scrollRect.verticalNormalizedPosition = x, 1, 1).SetId("inventoryStoreAutoScroll");
    }

    /// <summary>
    /// Ends any preview. If the hero's data uses equip overrides, it plays the same burst and sound
    /// a preview plays and clears the overrides. It then always rebuilds the hero's equipment and
    /// refreshes the cells, even when no preview was active.
    /// </summary>
    public void RemovePreviewItems()
    {
        if (storeHero.myCharacterData.HasEquipOverrides())
        {
            // Particle was played when the preview item was generated so play it on unpreviewing
            Singleton<ParticleManager>.Instance.LoadParticleFromResources(
                "Particles_StarExplosionWhite",
                storeHero.transform.position + (Vector3.up * 0.5f),
                LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU),
                0);
            Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Equip"), AudioPriority.Player);

            storeHero.myCharacterData.ResetEquipOverrides();
        }
        StartCoroutine(storeHero.__ChangeEquips(storeHero, true, true, () =>
        {
            if (OnItemAction != null)
            {
                OnItemAction();
            }
        }));

        __UpdateCells();
    }

    // Object pool access
    // ALWAYS call InventoryObject.Initialize after you call this!
    private InventoryObject __GetInventoryObjectCell()
    {
        InventoryObject returnCell = null;

        if (__cellPool.Count > 0)
        {
            int indexOfLastElement = __cellPool.Count - 1;
            returnCell = __cellPool[indexOfLastElement];
            __cellPool.RemoveAt(indexOfLastElement);
        }
        else
        {
            GameObject cell = Instantiate(cellPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            returnCell = cell.GetComponent<InventoryObject>();
        }
        return returnCell;
    }

    /// <summary>
    /// Unequipping a pet clears both of its IDs to 0 and saves, which leaves no pet equipped. Every
    /// other type cannot be left empty. The loop equips the first owned item in the list that is
    /// not the current object, and if no other owned item exists the method does nothing.
    /// </summary>
    private void __UnequipItem(InventoryObject cell, BaseEquipmentData equipmentData)
    {
        // Different way to unequip pets since they're tied to the character, not the inventory
        // Pet for this character still exists in the inventory, it's just not equipped, so switch them to unequipped
        if (equipmentData.equipType == EquipableItemType.Pet)
        {
            CharacterData ownedCharacterData = Singleton<GameManager>.Instance.GetPlayerCharacterData(storeCharacter.id);
            ownedCharacterData.PetOwnedEquipID = 0;
            ownedCharacterData.PetOverrideEquipID = 0;
            // The hero receives a ReturnCopy of the edited data, so later preview edits to the
            // hero's data stay apart from the object that was saved.
            storeHero.myCharacterData = ownedCharacterData.ReturnCopy();
            StartCoroutine(storeHero.__ChangeEquips(storeHero, true, true, () =>
            {
                if (OnItemAction != null)
                {
                    OnItemAction();
                }
            }));
            Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely(storeHero.myCharacterData);
            __UpdateCells();
            return;
        }

        // equip the first owned equipment of this type
        for (int i = 0; i < __equipmentIDs.Count; i++)
        {
            BaseEquipmentData currentItemData = GetEquipmentFromID(__equipmentIDs[i]);
            // This compares object references, so it relies on GetEquipmentFromID returning the
            // same instance for the same ID.
            if (currentItemData != equipmentData &&
                InventoryManager.Instance.DoesOwnItem(currentItemData, false))
            {
                __EquipItem(cell, currentItemData);
                break;
            }
        }
    }

    /// <summary>
    /// Makes the item the owned choice for its slot and clears that slot's override to 0, so an
    /// active preview of this slot is dropped. It edits the object GetPlayerCharacterData returns,
    /// gives the hero a copy, saves remotely, plays feedback, sends an analytics event, then
    /// rebuilds the hero and refreshes the cells. Buying, free buying, unequipping and selling all
    /// end up here.
    /// </summary>
    private void __EquipItem(InventoryObject cell, BaseEquipmentData equipmentData)
    {
        CharacterData ownedCharacterData = Singleton<GameManager>.Instance.GetPlayerCharacterData(storeCharacter.id);
        switch (equipmentData.equipType)
        {
            case EquipableItemType.Weapon:
                ownedCharacterData.WeaponOwnedEquipID = equipmentData.id;
                ownedCharacterData.WeaponOverrideEquipID = 0;
                break;
            case EquipableItemType.Head:
                ownedCharacterData.HeadArmourOwnedEquipID = equipmentData.id;
                ownedCharacterData.HeadArmourOverrideEquipID = 0;
                break;
            case EquipableItemType.Top:
                ownedCharacterData.TopArmourOwnedEquipID = equipmentData.id;
                ownedCharacterData.TopArmourOverrideEquipID = 0;
                break;
            case EquipableItemType.Bottom:
                ownedCharacterData.BottomArmourOwnedEquipID = equipmentData.id;
                ownedCharacterData.BottomArmourOverrideEquipID = 0;
                break;
            case EquipableItemType.Pet:
                ownedCharacterData.PetOwnedEquipID = equipmentData.id;
                ownedCharacterData.PetOverrideEquipID = 0;
                break;
        }

        // Server swap the equipment
        storeHero.myCharacterData = ownedCharacterData.ReturnCopy();
        Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely(storeHero.myCharacterData);

        Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionWhite", storeHero.transform.position + (Vector3.up * 0.5f),
            LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU), 0);
        Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Equip"), AudioPriority.Player);

        // Sends an item equipped analytics event with the slot type name and the item's display
        // name.
        LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_ITEM_EQUIPPED, new Dictionary<string, string>() {
            {"equipment_type", equipmentData.equipType.ToString()},
            {"equipment_name", equipmentData.displayName}
        });

        // Refresh equipment
        StartCoroutine(storeHero.__ChangeEquips(storeHero, true, true, () =>
        {
            if (OnItemAction != null)
            {
                OnItemAction();
            }
        }));

        __UpdateCells();
    }

    /// <summary>
    /// Shows an item on the hero without owning or saving it. It edits a copy of the character
    /// data, sets only the override ID for the slot, and turns on useEquipOverrides. Nothing is
    /// saved remotely. RemovePreviewItems clears the overrides later, and equipping resets the
    /// override for that slot.
    /// </summary>
    private void __PreviewItem(InventoryObject cell, BaseEquipmentData equipmentData)
    {
        CharacterData ownedCharacterData = Singleton<GameManager>.Instance.GetPlayerCharacterData(storeCharacter.id).ReturnCopy();
        switch (equipmentData.equipType)
        {
            case EquipableItemType.Weapon:
                ownedCharacterData.WeaponOverrideEquipID = equipmentData.id;
                break;
            case EquipableItemType.Pet:
                ownedCharacterData.PetOverrideEquipID = equipmentData.id;
                break;
            case EquipableItemType.Head:
                ownedCharacterData.HeadArmourOverrideEquipID = equipmentData.id;
                break;
            case EquipableItemType.Top:
                ownedCharacterData.TopArmourOverrideEquipID = equipmentData.id;
                break;
            case EquipableItemType.Bottom:
                ownedCharacterData.BottomArmourOverrideEquipID = equipmentData.id;
                break;
        }
        ownedCharacterData.useEquipOverrides = true;
        storeHero.myCharacterData = ownedCharacterData.ReturnCopy();

        Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionWhite", storeHero.transform.position + (Vector3.up * 0.5f),
            LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU), 0);
        Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Equip"), AudioPriority.Player);

        // Refresh equipment
        StartCoroutine(storeHero.__ChangeEquips(storeHero, true, true, () =>
        {
            if (OnItemAction != null)
            {
                OnItemAction();
            }
        }));

        __UpdateCells();
    }

    /// <summary>
    /// Pays the item's sellValue in soft cash and removes it from the inventory. Then, for each
    /// hero equip slot that shows the sold item, it equips the first owned item of this type. A pet
    /// that has no owned replacement is cleared instead. It ends with smoke and coin effects and a
    /// cell refresh.
    /// </summary>
    private void __SellEquipment(InventoryObject cell, BaseEquipmentData equipmentData)
    {
        Singleton<GameManager>.Instance.AwardSoftCash(equipmentData.sellValue);
        InventoryManager.Instance.RemoveEquipmentItem(equipmentData);

        for (int i = 0; i < storeHero.equips.Length; i++)
        {
            Equipment hero = storeHero.equips[i];
            if (hero != null)
            {
                // A slot matches only when both type and ID match the sold item, because IDs alone
                // may repeat across types.
                if (hero.equipData.equipType == equipmentData.equipType && hero.equipData.id == equipmentData.id)
                {
                    bool foundNew = false;
                    // Equip something else
                    for (int k = 0; k < __equipmentIDs.Count; k++)
                    {
                        BaseEquipmentData currentItemData = GetEquipmentFromID(__equipmentIDs[k]);
                        // This check runs after RemoveEquipmentItem above, so it tests ownership
                        // against the inventory as it is after the sale.
                        if (InventoryManager.Instance.DoesOwnItem(currentItemData, false))
                        {
                            __EquipItem(cell, currentItemData);
                            // A replacement was found, so the pet clearing below is skipped.
                            // Without this flag, a sold pet with an owned replacement would be
                            // equipped and then cleared again.
                            foundNew = true; // Don't unequip!
                            break;
                        }
                    }
                    // Unequip it, if we need to
                    if (!foundNew && equipmentData.equipType == EquipableItemType.Pet)
                    {
                        CharacterData ownedCharacterData = Singleton<GameManager>.Instance.GetPlayerCharacterData(storeCharacter.id);
                        // charEquips is indexed by the enum's integer value. The slot is zeroed
                        // only if it still holds the sold pet's ID.
                        if (equipmentData.id == ownedCharacterData.charEquips[(int)EquipableItemType.Pet])
                        {
                            ownedCharacterData.charEquips[(int)EquipableItemType.Pet] = 0;
                        }
                        storeHero.myCharacterData = ownedCharacterData.ReturnCopy();
                        Singleton<GameManager>.Instance.playerData.SaveCharacterDataRemotely(storeHero.myCharacterData);
                        StartCoroutine(storeHero.__ChangeEquips(storeHero, true, true, () =>
                        {
                            if (OnItemAction != null)
                            {
                                OnItemAction();
                            }
                        }));
                    }
                }
            }
        }

        Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_SmokePoofWhite", storeHero.transform.position,
            LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU), 0);
        // Converts the cell's position from the UI camera to screen space, then into the image
        // effect camera's world, so the coin effect appears over the sold cell on the image effect
        // layer.
        Vector3 uiScreenPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(cell.transform.position);
        Vector3 imageEffectPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(uiScreenPos);
        BaseParticleEffect collectionParticleEffect = Singleton<ParticleManager>.Instance.LoadParticleFromResources("Collect_Gold", imageEffectPos,
            LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), 0);
        // This is a hard cast, so an effect that is not a CoinFountain throws InvalidCastException
        // here.
        CoinFountain cf = (CoinFountain)collectionParticleEffect;
        // Shrinks the fountain to a quarter in every respect: scale, start speed, start size and
        // gravity. A start speed of 8 becomes 2.
        collectionParticleEffect.transform.localScale = Vector3.one * 0.25f;
        cf.primarySystem.startSpeed = cf.primarySystem.startSpeed * 0.25f;
        cf.primarySystem.startSize = cf.primarySystem.startSize * 0.25f;
        cf.primarySystem.gravityModifier = cf.primarySystem.gravityModifier * 0.25f;
        Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Remove_Asset_1"), AudioPriority.Player);

        __UpdateCells();
    }

    /// <summary>
    /// Opens a confirm window that offers to unlock the item early for hard cash. The price is
    /// unlockLvl times ITEM_UNLOCK_COST_MOD, so an item with unlockLvl 5 costs 10. The delegate
    /// runs only after the player confirms in the window.
    /// </summary>
    private void __UnlockItem(InventoryObject cell, BaseEquipmentData equipmentData)
    {
        int unlockLevel = equipmentData.unlockLvl;
        string levelName = Singleton<GameManager>.Instance.GetLevelDetails(unlockLevel).levelName;
        string confirmMessage = "You must reclaim\n<color=#FACC2E>" + levelName + "</color>\nto unlock this Hero!";

        Singleton<MenuManager>.Instance.DisplayInventoryItemUnlockConfirmWindow(
            confirmMessage,
            "HardCash", equipmentData.unlockLvl * ITEM_UNLOCK_COST_MOD,
            delegate (object pData)
            {
                // Unlocking happens only if the spend succeeds. The amount is calculated again
                // here with the same formula as the displayed price, so the two stay equal.
                if (Singleton<GameManager>.Instance.SpendHardCash(equipmentData.unlockLvl * ITEM_UNLOCK_COST_MOD, false, "unlock" + equipmentData.displayName))
                {
                    StartCoroutine(__DownloadEquip(equipmentData));

                    // This flag makes the unlock test in __CustomizeCell pass even while
                    // PlayerLevel is below unlockLvl. That is why __UpdateCells runs right after
                    // it.
                    Singleton<GameManager>.Instance.playerData.SetItemIsUnlocked(equipmentData.equipType, equipmentData.id);
                    __UpdateCells();
                }
            });
    }

    /// <summary>
    /// Opens the info modal for the item type. It compares the item against the character's current
    /// equipment in that slot. Head, Top and Bottom pass hero skill data 3, 2 and 1 respectively.
    /// Weapon and pet windows get null skill data, and any other type opens nothing.
    /// </summary>
    private void __DisplayItemInfo(InventoryObject cell, BaseEquipmentData equipmentData)
    {
        BaseEquipmentData itemToCompareTo = storeCharacter.GetEquipment(equipmentData.equipType);
        switch (equipmentData.equipType)
        {
            case EquipableItemType.Head:
                Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_ArmorInfoWindow", (Panel loadedPanel) =>
                {
                    ArmorInfoWindow window = (ArmorInfoWindow)loadedPanel;
                    window.Initialize(equipmentData, storeHero.SkillData3, itemToCompareTo);
                });
                break;
            case EquipableItemType.Top:
                Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_ArmorInfoWindow", (Panel loadedPanel) =>
                {
                    ArmorInfoWindow window = (ArmorInfoWindow)loadedPanel;
                    window.Initialize(equipmentData, storeHero.SkillData2, itemToCompareTo);
                });
                break;
            case EquipableItemType.Bottom:
                Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_ArmorInfoWindow", (Panel loadedPanel) =>
                {
                    ArmorInfoWindow window = (ArmorInfoWindow)loadedPanel;
                    window.Initialize(equipmentData, storeHero.SkillData1, itemToCompareTo);
                });
                break;
            case EquipableItemType.Weapon:
                Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_WeaponInfoWindow", (Panel loadedPanel) =>
                {
                    WeaponInfoWindow window = (WeaponInfoWindow)loadedPanel;
                    window.Initialize(equipmentData, (SkillData)null, itemToCompareTo);
                });
                break;
            case EquipableItemType.Pet:
                Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_PetInfoWindow", (Panel loadedPanel) =>
                {
                    PetInfoWindow window = (PetInfoWindow)loadedPanel;
                    window.Initialize(equipmentData, (SkillData)null, itemToCompareTo);
                });
                break;
        }
    }

    /// <summary>
    /// Re-customises every displayed cell from the current item data. It relies on __displayedCells
    /// lining up index for index with __equipmentIDs, as DisplayStoreItems builds them. It always
    /// passes isFreeBuy as false, so any refresh turns a cell set up by SetFreeBuyInventoryObject
    /// back into a normal cell.
    /// </summary>
    private void __UpdateCells()
    {
        for (int i = 0; i < __equipmentIDs.Count; i++)
        {
            BaseEquipmentData currentItemData = GetEquipmentFromID(__equipmentIDs[i]);
            InventoryObject currentCell = __displayedCells[i];
            // Update whether the player owns it or not
            __CustomizeCell(currentCell, currentItemData);
        }
    }

    /// <summary>
    /// Hands payment to SpendResourcesForEquipment. The work inside the callback adds the item,
    /// plays a burst over the cell's equip button and a positive sound, then equips the item right
    /// away, so a purchase is also an equip.
    /// </summary>
    private void __BuyItem(InventoryObject cell, BaseEquipmentData equipmentData)
    {
        Singleton<GameManager>.Instance.SpendResourcesForEquipment(equipmentData, () =>
        {
            InventoryManager.Instance.AddEquipmentItem(equipmentData, true);

            // Uses the same UI to image effect camera conversion as selling, but anchors on the
            // equip button instead of the whole cell.
            Vector3 uiScreenPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(cell.equipButton.transform.position);
            Vector3 imageEffectPos = Singleton<ImageEffectManager>.Instance
                .imageEffectCam.ScreenToWorldPoint(uiScreenPos);
            Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.StarExplosion_Medium, imageEffectPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), 0);

            Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("SFX_PositiveFeedbackGeneric"), AudioPriority.Player);

            __EquipItem(cell, equipmentData);
        });
    }

    /// <summary>
    /// Grants the item at no cost, then plays the same effects and equip as a paid purchase. The
    /// tutorial check runs again at click time, so a listener added while the tutorial was active
    /// does nothing once the tutorial has ended.
    /// </summary>
    private void __FreeBuyItem(InventoryObject cell, BaseEquipmentData equipmentData)
    {
        if (!Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.Inventory))
        {
            return; // no free buys outside of tutorial
        }

        InventoryManager.Instance.AddEquipmentItem(equipmentData, true);

        Vector3 uiScreenPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(cell.equipButton.transform.position);
        Vector3 imageEffectPos = Singleton<ImageEffectManager>.Instance
            .imageEffectCam.ScreenToWorldPoint(uiScreenPos);
        Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.StarExplosion_Medium,
         imageEffectPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), 0);

        Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("SFX_PositiveFeedbackGeneric"), AudioPriority.Player);

        __EquipItem(cell, equipmentData);
    }

    /// <summary>
    /// Callback for the upgrade window. It upgrades the item through InventoryManager and passes
    /// the upgraded data back to the window. It rebuilds the hero only if the item is equipped,
    /// refreshes the cells, and records an achievement action for the slot using the new upgrade
    /// level.
    /// </summary>
    private void __UpgradeItem(BaseEquipmentData equipmentData, System.Action<BaseEquipmentData> upgradeWindowCallBack)
    {
        BaseEquipmentData updatedEquipmentData = InventoryManager.Instance.UpgradeEquipment(equipmentData);
        if (upgradeWindowCallBack != null)
        {
            upgradeWindowCallBack(updatedEquipmentData);
        }
        // This check uses the original data object, which is captured before the upgrade call.
        if (storeHero.myCharacterData.IsEquipmentEquipped(equipmentData))
        {
            StartCoroutine(storeHero.__ChangeEquips(storeHero, true, true, () =>
            {
                if (OnItemAction != null)
                {
                    OnItemAction();
                }
            }));
        }

        __UpdateCells();

        // Defaults to UpgradeWeapon, so a type the switch does not cover is recorded as a weapon
        // upgrade.
        var achievementActionType = AchievementActionType.UpgradeWeapon;
        switch (equipmentData.equipType)
        {
            case EquipableItemType.Weapon:
                achievementActionType = AchievementActionType.UpgradeWeapon;
                break;
            case EquipableItemType.Head:
                achievementActionType = AchievementActionType.UpgradeHead;
                break;
            case EquipableItemType.Top:
                achievementActionType = AchievementActionType.UpgradeTop;
                break;
            case EquipableItemType.Bottom:
                achievementActionType = AchievementActionType.UpgradeBottom;
                break;
            case EquipableItemType.Pet:
                achievementActionType = AchievementActionType.UpgradePet;
                break;
        }

        Singleton<AchievementManager>.Instance.TrackAction(achievementActionType, updatedEquipmentData.upgradeLvl.ToString(), updatedEquipmentData.id, 1);
    }

    private void __OpenUpgradeWindow(InventoryObject cell, BaseEquipmentData equipmentData)
    {
        // __UpgradeItem is passed as the window's upgrade action, so this store's __UpgradeItem
        // runs every upgrade made from that window.
        Singleton<MenuManager>.Instance.DisplayEquipmentUpgradeWindow(equipmentData, __UpgradeItem);
    }

    /// <summary>
    /// Sets up one cell completely from its item data, so it works on a fresh or reused cell alike.
    /// It sets labels and icons, the equipped icon and which buttons can be pressed, then replaces
    /// all button listeners. Finally it shows exactly one of the locked, unlocked, free buy or
    /// owned panels.
    /// </summary>
    private void __CustomizeCell(InventoryObject cell, BaseEquipmentData equipmentData, bool isFreeBuy = false)
    {
        // A free buy is only honoured while the inventory tutorial is active. Otherwise the cell
        // is set up as a normal purchase.
        if (isFreeBuy && !Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.Inventory))
        {
            isFreeBuy = false; // no free buys outside of tutorial
        }

        cell.gameObject.name = "InventoryObject_" + equipmentData.internalName;

        cell.itemIconButton.image.sprite = Singleton<SpriteUtils>.Instance.GetInventorySprite(equipmentData.internalName);

        cell.itemName.text = equipmentData.displayName;
        cell.itemUpgradeLvl.text = "Level " + equipmentData.upgradeLvl;

        cell.textPurchaseInShops.enabled = false;
        cell.isFree = isFreeBuy;

        if (equipmentData.id == 0)
        {
            cell.equippedIcon.enabled = false;
        }

        cell.equippedIcon.enabled = __EquipmentIsEquipped(equipmentData);
        cell.unequipButton.gameObject.SetActive(false);
        cell.equipButton.gameObject.SetActive(true);

        // An item counts as equipped when its ID matches the slot's override ID. Such an item gets
        // no equip or preview action.
        cell.equipButton.interactable = !__EquipmentIsEquipped(equipmentData);
        cell.previewButton.interactable = !__EquipmentIsEquipped(equipmentData);
        // dont enable selling last item
        if (equipmentData.equipType == EquipableItemType.Pet)
        {
            cell.sellButton.interactable = true; // can sell all pets
        }
        else
        {
            // Selling a non-pet needs more than one item of this type in the character's
            // inventory. With a count of 1 the button is disabled, which keeps the slot from being
            // sold empty.
            cell.sellButton.interactable = InventoryManager.Instance.GetInventoryFromCharacter(storeCharacter, equipmentData.equipType).Count > 1;
        }

        // Cells are reused from the pool, so old listeners must be removed first. Otherwise one
        // click would also run the handlers bound to the item this cell showed before.
        cell.unequipButton.onClick.RemoveAllListeners();
        cell.buyButton.onClick.RemoveAllListeners();
        cell.equipButton.onClick.RemoveAllListeners();
        cell.sellButton.onClick.RemoveAllListeners();
        cell.unlockButton.onClick.RemoveAllListeners();
        cell.itemIconButton.onClick.RemoveAllListeners();
        cell.infoButton.onClick.RemoveAllListeners();
        cell.upgradeButton.onClick.RemoveAllListeners();
        cell.previewButton.onClick.RemoveAllListeners();
        cell.freeBuyButton.onClick.RemoveAllListeners();

        // Sets item functionality
        cell.unequipButton.onClick.AddListener(() => { __UnequipItem(cell, equipmentData); });
        cell.buyButton.onClick.AddListener(() => { __BuyItem(cell, equipmentData); });
        cell.equipButton.onClick.AddListener(() => { __EquipItem(cell, equipmentData); });
        cell.sellButton.onClick.AddListener(() => { __SellEquipment(cell, equipmentData); });
        cell.unlockButton.onClick.AddListener(() => { __UnlockItem(cell, equipmentData); });
        cell.itemIconButton.onClick.AddListener(() => { __DisplayItemInfo(cell, equipmentData); });
        cell.infoButton.onClick.AddListener(() => { __DisplayItemInfo(cell, equipmentData); });
        cell.upgradeButton.onClick.AddListener(() => { __OpenUpgradeWindow(cell, equipmentData); });
        cell.previewButton.onClick.AddListener(() => { __PreviewItem(cell, equipmentData); });
        if (cell.isFree)
        {
            cell.freeBuyButton.onClick.AddListener(() => { __FreeBuyItem(cell, equipmentData); });
        }

        // If the player has the item unlocked
        if (equipmentData.unlockLvl <= Singleton<GameManager>.Instance.playerData.PlayerLevel ||
            Singleton<GameManager>.Instance.playerData.GetItemIsUnlocked(equipmentData.equipType, equipmentData.id))
        {
            if (InventoryManager.Instance.DoesOwnItem(equipmentData, false)) // Player has this item in inventory
            {
                cell.lockedGO.SetActive(false);
                cell.unlockedGO.SetActive(false);
                cell.freeBuyGO.SetActive(false);
                cell.ownedGO.SetActive(true);
                cell.sellValue.text = equipmentData.sellValue.ToCurrencyString();
                cell.upgradeButton.interactable = InventoryManager.Instance.CanUpgradeEquipment(equipmentData);
                // This branches on the store's type rather than the item's type, since every item
                // listed belongs to the store's type.
                if (storeEquipmentType == EquipableItemType.Pet)
                {
                    cell.sellButton.gameObject.SetActive(false);
                    cell.upgradeButton.gameObject.SetActive(false);
                    cell.itemUpgradeLvl.gameObject.SetActive(false);
                }
                else
                {
                    cell.sellButton.gameObject.SetActive(false);
                    cell.upgradeButton.gameObject.SetActive(true);
                    cell.itemUpgradeLvl.gameObject.SetActive(true);
                }
            }
            else // Player doesn't have this, but is the right level
            {
                // Unlocked, but not owned items also for freebuy tutorial portraits
                if (cell.isFree)
                {
                    cell.lockedGO.SetActive(false);
                    cell.unlockedGO.SetActive(false);
                    cell.freeBuyGO.SetActive(true);
                    cell.ownedGO.SetActive(false);
                }
                else
                {
                    cell.lockedGO.SetActive(false);
                    cell.unlockedGO.SetActive(true);
                    cell.freeBuyGO.SetActive(false);
                    cell.ownedGO.SetActive(false);
                }
                // Items with any hard cash cost are priced and shown with the gem icon. Only items
                // with a hard cash cost of 0 show their soft cash price with the gold icon.
                if (equipmentData.hardCashCost > 0)
                {
                    cell.textBuyValue.text = equipmentData.hardCashCost.ToCurrencyString();
                    cell.goldBuyIcon.gameObject.SetActive(false);
                    cell.gemBuyIcon.gameObject.SetActive(true);
                }
                else
                {
                    cell.textBuyValue.text = equipmentData.softCashCost.ToCurrencyString();
                    cell.goldBuyIcon.gameObject.SetActive(true);
                    cell.gemBuyIcon.gameObject.SetActive(false);
                }
            }
        }
        else // Player hasn't reached right level to unlock the item
        {
            cell.lockedGO.SetActive(true);
            cell.unlockedGO.SetActive(false);
            cell.freeBuyGO.SetActive(false);
            cell.ownedGO.SetActive(false);
            cell.textUnlockLvl.text = "Lvl " + equipmentData.unlockLvl;
            cell.textUnlockLvlName.text = Singleton<GameManager>.Instance.GetLevelDetails(equipmentData.unlockLvl).levelName;
        }
    }

    /// <summary>
    /// Returns true when the item's ID equals the store character's override ID for the item's
    /// slot. It returns false when charEquips is null or the type is not one of the five slots.
    /// </summary>
    private bool __EquipmentIsEquipped(BaseEquipmentData equipmentToCheck)
    {
        if (storeCharacter.charEquips == null)
        {
            return false;
        }

        switch (equipmentToCheck.equipType)
        {
            case EquipableItemType.Weapon:
                if (equipmentToCheck.id == storeCharacter.WeaponOverrideEquipID)
                {
                    return true;
                }
                break;
            case EquipableItemType.Head:
                if (equipmentToCheck.id == storeCharacter.HeadArmourOverrideEquipID)
                {
                    return true;
                }
                break;
            case EquipableItemType.Top:
                if (equipmentToCheck.id == storeCharacter.TopArmourOverrideEquipID)
                {
                    return true;
                }
                break;
            case EquipableItemType.Bottom:
                if (equipmentToCheck.id == storeCharacter.BottomArmourOverrideEquipID)
                {
                    return true;
                }
                break;
            case EquipableItemType.Pet:
                if (equipmentToCheck.id == storeCharacter.PetOverrideEquipID)
                {
                    return true;
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// Coroutine that asks for the item's asset bundle after an unlock. It looks up the bundle
    /// version under a category such as "Equipment_Weapons" and stops if the version is 0.
    /// Otherwise it requests the bundle from a lowercase folder such as "equipment_weapons/", using
    /// the lowercased name with spaces removed. A success callback marks the item data as loaded.
    /// </summary>
    private IEnumerator __DownloadEquip(BaseEquipmentData pEquipData)
    {
        string remoteRootFolder = NetworkUpdateManager.AssetBundlesURI;
        string assetName = string.Empty;
        int assetVersion = 0;
        string assetPath = string.Empty;
        string equipType = ("Equipment_" + pEquipData.equipType.ToString()) + "s";

        assetName = pEquipData.internalName;
        assetVersion = (int)Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(equipType, assetName);

        if (assetVersion == 0) yield break;

        // The bundle name is lowercased and has its spaces removed, so "Iron Helm" is requested as
        // "ironhelm". The version lookup above uses the name before this change.
        assetName = assetName.ToLower().Replace(" ", string.Empty);
        assetPath = ("equipment_" + pEquipData.equipType.ToString().ToLower()) + "s/";

        Debug.LogError("Supposed to call " + remoteRootFolder + assetPath);

        Log.Instance.Add("Loading: " + assetPath + assetName + " v:" + assetVersion.ToString());
        // The coroutine does not wait for the request. The callback sets isLoaded only when the
        // error is null, and a failed download changes nothing.
        AssetBundleManager.Instance.GetAssetBundle(assetName, assetPath, assetVersion, (string error, GameObject loadedObject) =>
        {
            if (error == null)
            {
                Debug.LogError("Success");
                pEquipData.isLoaded = true;
            }
        });
    }

    /// <summary>
    /// Finds the data for an ID within the current store type, so the same ID can give different
    /// items in different stores.
    /// </summary>
    public BaseEquipmentData GetEquipmentFromID(int id)
    {
        return InventoryManager.Instance.GetOwnedEquipmentOrLvl1(storeEquipmentType, id);
    }

    /// <summary>
    /// Marks the displayed cell whose item has the given internal name as a free buy while the
    /// tutorial is active, and returns that cell. It returns null when no displayed cell matches.
    /// The next __UpdateCells clears the free buy state again.
    /// </summary>
    public InventoryObject SetFreeBuyInventoryObject(string internalName)
    {
        InventoryObject cell = __displayedCells.Find(x => x.equipData.internalName == internalName);
        if (cell != null)
        {
            __CustomizeCell(cell, cell.equipData, true);
        }
        return cell;
    }
}

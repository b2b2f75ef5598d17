/*
 * Shows what a weapon's next upgrade level would change compared with its current level.
 * Initialize looks up the next and maxed versions and falls back to HeroInterface when no next
 * level exists. It then runs the base weapon window with the upgraded weapon as the main item and
 * the current one as the comparison, so the change labels show the gain. The upgrade button spends
 * resources, plays a particle burst and a sound, and hands the current weapon to the caller's
 * callback. The caller then reports back through OnUpgradeComplete, which re-initializes the
 * window so upgrades can be chained.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ExtensionMethods;

public class WeaponUpgradeWindow : WeaponInfoWindow
{
    [Space(10)]
    public TextMeshProUGUI textCurrentLevel;
    public TextMeshProUGUI textNextLevel;
    public Button upgradeButton;
    public TextMeshProUGUI textUpgradeCost;

    public UIValueChange valueChangeRange;
    public UIValueChange valueChangeDamage;
    public UIValueChange valueChangeSpeed;
    public UIValueChange valueChangeCrit;

    public UIUpgradeSlider upgradeSliderRange;
    public UIUpgradeSlider upgradeSliderDamage;
    public UIUpgradeSlider upgradeSliderSpeed;
    public UIUpgradeSlider upgradeSliderCrit;

    /// <summary>
    /// Kept so that OnUpgradeComplete can re-initialize the window with the same callback.
    /// </summary>
    private Action<BaseEquipmentData, Action<BaseEquipmentData>> onUpgrade;

    public void Initialize(BaseEquipmentData pCurrentEquipData, SkillData pSkillData, Action<BaseEquipmentData, Action<BaseEquipmentData>> pOnUpgrade)
    {
        WeaponData currentWeapon = pCurrentEquipData as WeaponData;
        WeaponData upgradedWeapon = InventoryManager.Instance.GetNextUpgradeEquipment(pCurrentEquipData) as WeaponData;
        WeaponData maxedWeapon = Singleton<DataManager>.Instance.GetMaxedEquipmentData(pCurrentEquipData) as WeaponData;

        // No next upgrade means the weapon is at its top level. The window pops back without
        // touching any of its fields.
        if (upgradedWeapon == null)
        {
            Singleton<MenuManager>.Instance.PopToScreen(typeof(HeroInterface), false, false);
            return;
        }

        onUpgrade = pOnUpgrade;
        textCurrentLevel.text = "Level " + currentWeapon.upgradeLvl;
        textNextLevel.text = "Level " + upgradedWeapon.upgradeLvl;
        textUpgradeCost.text = upgradedWeapon.softCashCost.ToCurrencyString();

        // After this call, myWeapon holds the upgraded level and compareWeapon holds the current
        // one. The upgrade button depends on both.
        Initialize(upgradedWeapon, pSkillData, currentWeapon);

        valueChangeRange.Initialize(upgradedWeapon.attackRangeBonus, currentWeapon.attackRangeBonus, string.Empty);
        valueChangeDamage.Initialize(upgradedWeapon.attackDamageBonus, currentWeapon.attackDamageBonus, string.Empty);
        valueChangeSpeed.Initialize(upgradedWeapon.attackFrequency, currentWeapon.attackFrequency, "/s");
        valueChangeCrit.Initialize(upgradedWeapon.attackCritChanceBonus, currentWeapon.attackCritChanceBonus, string.Empty);

        // Each slider receives the maxed value, the current value and the next value, in that
        // order.
        upgradeSliderDamage.Initialize(maxedWeapon.attackDamageBonus, currentWeapon.attackDamageBonus, upgradedWeapon.attackDamageBonus);
        upgradeSliderSpeed.Initialize(maxedWeapon.attackSpeedBonus, currentWeapon.attackSpeedBonus, upgradedWeapon.attackSpeedBonus);
        upgradeSliderRange.Initialize(maxedWeapon.attackRangeBonus, currentWeapon.attackRangeBonus, upgradedWeapon.attackRangeBonus);
        upgradeSliderCrit.Initialize(maxedWeapon.attackCritChanceBonus, currentWeapon.attackCritChanceBonus, upgradedWeapon.attackCritChanceBonus);
    }

    public void BtnAction_Upgrade()
    {
        // Spending uses the upgraded level's data, the same data whose softCashCost appears in the
        // cost label.
        GameManager.Instance.SpendResourcesForEquipment(myWeapon, () =>
        {
            if (onUpgrade != null)
            {
                // Converts the button's position from the UI camera to screen space, then into the
                // image-effect camera's world space. This places the particles over the button on
                // the image-effect layer.
                var screenStarPosition = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(upgradeButton.transform.position);
                var worldPosition = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(screenStarPosition);
                ParticleManager.Instance.StartParticleEffect(ParticleEffectType.StarExplosion_Medium, worldPosition, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
                AudioManager.Instance.PlaySFXClip(GameManager.Instance.sfxContainer.GetClip("SFX_PositiveFeedbackGeneric"), AudioPriority.Player);
                onUpgrade(compareWeapon, OnUpgradeComplete);
            }
        });
    }

    public void OnUpgradeComplete(BaseEquipmentData newCurrentEquipData)
    {
        // A null result leaves the window showing what it showed before.
        if (newCurrentEquipData != null)
            Initialize(newCurrentEquipData, mySkillData, onUpgrade);
    }
}

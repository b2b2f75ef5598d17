/*
 * Shows what upgrading an armour piece to its next level would change, and performs the upgrade.
 * Initialize looks up the next and maxed versions of the current piece. It reuses the info
 * window's layout, with the next level as the shown armour and the current level as the
 * comparison, and fills the value-change and slider widgets. After a successful purchase the
 * caller's upgrade handler reports the new current piece, and the window redraws itself from it.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using Utilities;
using ExtensionMethods;

public class ArmorUpgradeWindow : ArmorInfoWindow
{
	[Space(10)]
	public TextMeshProUGUI textCurrentLevel;
	public TextMeshProUGUI textNextLevel;

	public UIValueChange valueChangeHPBonus;
	public UIValueChange valueChangeDamage;
	public UIValueChange valueChangeSpeed;
	public UIValueChange valueChangeRange;

	public UIUpgradeSlider upgradeSliderHPBonus;
	public UIUpgradeSlider upgradeSliderDamage;
	public UIUpgradeSlider upgradeSliderSpeed;
	public UIUpgradeSlider upgradeSliderRange;

	public UIValueChange valueChangeResistPhysical;
	public UIValueChange valueChangeResistPoison;
	public UIValueChange valueChangeResistFire;
	public UIValueChange valueChangeResistIce;
	public UIValueChange valueChangeResistLight;
	public UIValueChange valueChangeResistDark;

	public Button upgradeButton;
	public TextMeshProUGUI textUpgradeCost;

	/// <summary>
	/// The caller's upgrade handler; it receives the current piece and a callback to call with the
	/// piece that becomes current.
	/// </summary>
	private Action<BaseEquipmentData, Action<BaseEquipmentData>> onUpgrade;

	public void Initialize(BaseEquipmentData pCurrentEquipData, SkillData pSkillData, Action<BaseEquipmentData, Action<BaseEquipmentData>> pOnUpgrade)
	{
		BaseEquipmentData eqD = pCurrentEquipData;
		BaseEquipmentData nextEqD = InventoryManager.Instance.GetNextUpgradeEquipment (pCurrentEquipData);
		BaseEquipmentData maxEqD = Singleton<DataManager>.Instance.GetMaxedEquipmentData(pCurrentEquipData);
		// With no next level there is nothing to upgrade, so the window returns to the hero screen
		// before setting anything.
		if(nextEqD == null)
		{
			Singleton<MenuManager>.Instance.PopToScreen(typeof(HeroInterface), false, false);
			return;
		}
		onUpgrade = pOnUpgrade;

		textCurrentLevel.text = "Level " + eqD.upgradeLvl;
		textNextLevel.text = "Level " + nextEqD.upgradeLvl;

		textUpgradeCost.text = nextEqD.softCashCost.ToCurrencyString ();

		// eqD is not an Action, so this call resolves to the inherited three-argument Initialize,
		// which sets myArmor to the next level and compareArmor to the current one.
		Initialize(nextEqD, pSkillData, eqD);

		valueChangeHPBonus.Initialize (nextEqD.healthBonus, eqD.healthBonus);
		valueChangeDamage.Initialize (nextEqD.attackDamageBonus, eqD.attackDamageBonus);
		valueChangeSpeed.Initialize (nextEqD.attackSpeedBonus, eqD.attackSpeedBonus, "s");
		valueChangeRange.Initialize (nextEqD.attackRangeBonus, eqD.attackRangeBonus);

		// Sliders take the maxed value, the current value and the next value, in that order.
		upgradeSliderHPBonus.Initialize (maxEqD.healthBonus, eqD.healthBonus, nextEqD.healthBonus);
		upgradeSliderDamage.Initialize (maxEqD.attackDamageBonus, eqD.attackDamageBonus, nextEqD.attackDamageBonus);
		upgradeSliderSpeed.Initialize (maxEqD.attackSpeedBonus, eqD.attackSpeedBonus, nextEqD.attackSpeedBonus);
		upgradeSliderRange.Initialize (maxEqD.attackRangeBonus, eqD.attackRangeBonus, nextEqD.attackRangeBonus);

		valueChangeResistPhysical.Initialize (nextEqD.physicalAttackBonus, eqD.physicalAttackBonus, "%");
		valueChangeResistPoison.Initialize (nextEqD.poisonAttackBonus, eqD.poisonAttackBonus, "%");
		valueChangeResistFire.Initialize (nextEqD.fireAttackBonus, eqD.fireAttackBonus, "%");
		valueChangeResistIce.Initialize (nextEqD.iceAttackBonus, eqD.iceAttackBonus, "%");
		valueChangeResistLight.Initialize (nextEqD.lightAttackBonus, eqD.lightAttackBonus, "%");
		valueChangeResistDark.Initialize (nextEqD.shadowAttackBonus, eqD.shadowAttackBonus, "%");
	}

	public void BtnAction_Upgrade()
	{
		// Resources are charged for myArmor, which here is the next level. The effects and the
		// upgrade handler run only inside the callback passed to SpendResourcesForEquipment, and
		// only when a handler was set.
		Singleton<GameManager>.Instance.SpendResourcesForEquipment (myArmor, () => 
			{
				if (onUpgrade != null)
				{
					Vector3 targetPointUIScreenPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(upgradeButton.transform.position);
					Vector3 convertedWorldPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(targetPointUIScreenPos);
					Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.StarExplosion_Medium, convertedWorldPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
					Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("SFX_PositiveFeedbackGeneric"), AudioPriority.Player);
					onUpgrade(compareArmor, OnUpgradeComplete);
				}
			});
	}

	public void OnUpgradeComplete(BaseEquipmentData newCurrentEquipData)
	{
		// A null result leaves the window as it is; otherwise the window redraws with the new
		// piece as the current level.
		if (newCurrentEquipData != null)
		{
			Initialize (newCurrentEquipData, mySkillData, onUpgrade);
		}
	}
}

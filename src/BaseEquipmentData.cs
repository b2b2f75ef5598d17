/*
 * Serializable stat sheet shared by equipment items such as armour. It holds identity and text,
 * slot and class requirements, resource costs, timing and upgrade levels, flat bonuses,
 * per-element attack bonuses and defences, attack modifiers, and damage-over-time and area values.
 * SkillData.AddEquipmentBonusStats reads the attack, crit, health, speed, range and
 * damage-over-time values and folds them into a skill.
 */
using UnityEngine;

[System.Serializable]
public class BaseEquipmentData : BaseAssetBundleData
{
	public int id;
	
	public string internalName;
	public string displayName;
	public string description;

    public EquipableItemType equipType;
    public ClassType classRequired;
	
	public int softCashCost;
	public int hardCashCost;
    public int woodCost;
	public int ironCost;
	public int elixirCost;

	public int prepTime;
	public int instantPrepCost;
    public int sellValue;

	public int upgradeLvl;
	public int unlockLvl;
	
	public float healthBonus;
    public float healthRegenBonus;
	public float manaBonus;
	public float manaRegenBonus;
	public float movementSpeedBonus;

	public float physicalAttackBonus;
	public float magicalAttackBonus;
	public float poisonAttackBonus;
	public float fireAttackBonus;
	public float iceAttackBonus;
	public float shadowAttackBonus;
	public float lightAttackBonus;

	public float physicalDef;
	public float magicalDef;
	public float poisonDef;
	public float fireDef;
	public float iceDef;
	public float shadowDef;
	public float lightDef;
	
	/// <summary>
	/// Goes to whichever damage element matches the skill's elementType, on top of that element's
	/// own attack bonus.
	/// </summary>
	public float attackDamageBonus;
    public float attackRangeBonus;
	public float attackSpeedBonus;
	public float attackCritChanceBonus;

	/// <summary>
	/// In SkillData, dotLength lengthens damageDuration and dotInterval shortens damageInterval,
	/// but not below 0.05 seconds.
	/// </summary>
	public float dotDamage;
    public float dotLength;
	public float dotInterval;

	public float aoeRadius;
	public float aoeDamage;
	public float aoeDotLength;
    public float aoeDotInterval;

	public bool isLoaded;
}

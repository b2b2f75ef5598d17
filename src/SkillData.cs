/*
 * Serializable skill definition. It holds base values such as damage, range, speed and timing,
 * plus the totals totalDamage and totalCritChance that include equipment. Copy and ReturnCopy
 * duplicate each field and build a new DamageData, so copies do not share damage totals.
 * AddEquipmentBonusStats folds an equipment item's bonuses into the totals, range, speed, health
 * bonus and damage timing, changing this object in place.
 */
using UnityEngine;

[System.Serializable]
public class SkillData
{
	public int id;
	
	public string displayName;
	public string fileName;
	public string description;
	public float healthBonus;
	
	public float damage;
	public float range;
	public float critChance;
	public float speed;
	public float lifeTime;
	
	public float damageInterval;
	public float damageDuration;
	public int spawnCount;
	public bool isPenetrating;

	public ElementType elementType;
	public string animName;
	public string strSkillPrefab;
	
	public float cooldownTime;
	public float manaCost;
	public float animationOffset;
	public float animationCrossfadeTime;

	/// <summary>
	/// Damage the area skills pass to ApplyDamage; it starts as a fresh DamageData and gains the
	/// equipment bonuses.
	/// </summary>
	public DamageData totalDamage;
	public float totalCritChance;

	public SkillSpecialEffect specialEffect;
	public float specialEffectDuration;


	//
	//	Methods
	//
	public SkillData()
	{
		id = 0;
		
		displayName = string.Empty;
		fileName = string.Empty;
		description = string.Empty;
		healthBonus = 0;
		damage = 0;
		range = 0;
		critChance = 0;
		speed = 0;
		lifeTime = 0;
		
		damageInterval = 0;
		isPenetrating = false;

		elementType = ElementType.Physical;
		animName = string.Empty;
		strSkillPrefab = string.Empty;

		cooldownTime = 0;
		totalDamage = new DamageData();
		totalCritChance = 0;
		
		animationOffset = 0;
		// animationCrossfadeTime starts at -1 rather than 0; damageDuration, spawnCount and
		// manaCost are left at the field default of 0.
		animationCrossfadeTime = -1;

		specialEffect = SkillSpecialEffect.None;
		specialEffectDuration = 0;
	}

	public void Copy(SkillData pSkillData)
	{
		id = pSkillData.id;

		displayName = pSkillData.displayName;
		fileName = pSkillData.fileName;
		description = pSkillData.description;
		healthBonus = pSkillData.healthBonus;

		damage = pSkillData.damage;
		range = pSkillData.range;
		critChance = pSkillData.critChance;
		speed = pSkillData.speed;
		lifeTime = pSkillData.lifeTime;

		damageInterval = pSkillData.damageInterval;
		damageDuration = pSkillData.damageDuration;
		isPenetrating = pSkillData.isPenetrating;

		elementType = pSkillData.elementType;
		animName = pSkillData.animName;
		strSkillPrefab = pSkillData.strSkillPrefab;
		spawnCount = pSkillData.spawnCount;
		
		cooldownTime = pSkillData.cooldownTime;
		manaCost = pSkillData.manaCost;
		totalDamage = new DamageData(pSkillData.totalDamage.physicalDamage,
		                             pSkillData.totalDamage.magicalDamage,
		                             pSkillData.totalDamage.poisonDamage,
		                             pSkillData.totalDamage.fireDamage,
		                             pSkillData.totalDamage.iceDamage,
		                             pSkillData.totalDamage.lightDamage,
		                             pSkillData.totalDamage.shadowDamage);
		totalCritChance = pSkillData.totalCritChance;

		animationOffset = pSkillData.animationOffset;
		animationCrossfadeTime = pSkillData.animationCrossfadeTime;

		specialEffect = pSkillData.specialEffect;
		specialEffectDuration = pSkillData.specialEffectDuration;
	}

	/// <summary>
	/// AddEquipmentBonusStats changes the object it is called on, so calling it on a ReturnCopy
	/// leaves the source definition untouched.
	/// </summary>
	public SkillData ReturnCopy()
	{
		SkillData _tmpSkillData = new SkillData();
		_tmpSkillData.Copy(this);
		
		return _tmpSkillData;
	}

	/// <summary>
	/// Each call adds the bonuses again, so two calls double them; only totalCritChance is reset
	/// first, from critChance. A null equipment changes nothing.
	/// </summary>
	public void AddEquipmentBonusStats(BaseEquipmentData pEquipment)
	{
		if(pEquipment != null)
		{
			totalCritChance = critChance;

			//Additional damage if have equipment
			totalDamage.physicalDamage += pEquipment.physicalAttackBonus;
			totalDamage.poisonDamage += pEquipment.poisonAttackBonus;
			totalDamage.fireDamage += pEquipment.fireAttackBonus;
			totalDamage.iceDamage += pEquipment.iceAttackBonus;
			totalDamage.lightDamage += pEquipment.lightAttackBonus;
			totalDamage.shadowDamage += pEquipment.shadowAttackBonus;
			
			// For example, a Fire skill with fireAttackBonus 2 and attackDamageBonus 3 gains 5
			// fire damage; an element with no case here gets no attackDamageBonus.
			switch(elementType)
			{
			case ElementType.Physical:
				totalDamage.physicalDamage += pEquipment.attackDamageBonus;
				break;
			case ElementType.Poison:
				totalDamage.poisonDamage += pEquipment.attackDamageBonus;
				break;
			case ElementType.Fire:
				totalDamage.fireDamage += pEquipment.attackDamageBonus;
				break;
			case ElementType.Ice:
				totalDamage.iceDamage += pEquipment.attackDamageBonus;
				break;
			case ElementType.Light:
				totalDamage.lightDamage += pEquipment.attackDamageBonus;
				break;
			case ElementType.Shadow:
				totalDamage.shadowDamage += pEquipment.attackDamageBonus;
				break;
			}
			
			totalCritChance += pEquipment.attackCritChanceBonus;
			
			healthBonus += pEquipment.healthBonus;
			
            speed += pEquipment.attackSpeedBonus;
            range += pEquipment.attackRangeBonus;
            damageDuration += pEquipment.dotLength;

			// The interval shrinks by dotInterval but not below 0.05: 0.5 - 0.3 gives 0.2, and 0.5
			// - 0.6 is raised to 0.05. An interval already under 0.05, such as 0, is left as it
			// is.
			if(damageInterval >= 0.05f)
			{
                damageInterval -= pEquipment.dotInterval;
				if(damageInterval < 0.05f) 
                    damageInterval = 0.05f;
            }
		}
	}
	
}

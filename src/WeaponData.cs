using System;
using UnityEngine;

[System.Serializable]
public class WeaponData : BaseEquipmentData
{
    public WeaponType						weaponType;					// bow, wand, or sword type weapon
    public ElementType						elementType;				// element type

    public string strProjectilePrefab;

    //Inherits: id, title, description, levelRequired, iconName, rarity, statMods[],

    public WeaponData()
    {
        //Defaults
        id = 0;
        displayName = string.Empty;
        description = string.Empty;
        weaponType = WeaponType.Bow;
        elementType = ElementType.Physical;
	    classRequired = ClassType.Archer;

        dotLength = 0;
        dotInterval = 0;
        aoeRadius = 0;
        aoeDamage = 0;
        aoeDotLength = 0;
        aoeDotInterval = 0;
    }

    //what the auto attack of this weapon will occur in seconds
    //unified seconds to attack tower timer 
    public float attackFrequency
    {
        get
        {
            return 1f / attackSpeedBonus;
        }
    }

    public virtual void Copy(WeaponData pWeaponData)
    {
        weaponType = pWeaponData.weaponType;
        elementType = pWeaponData.elementType;

        healthBonus = pWeaponData.healthBonus;

        //We don't need to set any instance data at the moment

        dotLength = pWeaponData.dotLength;
        dotInterval = pWeaponData.dotInterval;
        aoeRadius = pWeaponData.aoeRadius;
        aoeDamage = pWeaponData.aoeDamage;
        aoeDotLength = pWeaponData.aoeDotLength;
        aoeDotInterval = pWeaponData.aoeDotInterval;
    }

    public virtual WeaponData ReturnCopy()
    {
        WeaponData tmpWeaponData = new WeaponData();
        tmpWeaponData.Copy(this);
        return tmpWeaponData;
    }

    public void SetStatsWithCharData(CharacterData pCharData)
    {
        elementType = pCharData.elementType;
        dotLength = pCharData.baseDOTLength;
        dotInterval = pCharData.baseDOTIntervalDelay;
        aoeRadius = pCharData.baseAOERadius;
        aoeDamage = pCharData.baseAOEDamage;
        aoeDotLength = pCharData.baseAOEDOTLength;
        aoeDotInterval = pCharData.baseAOEDOTIntervalDelay;
    }

    public void SetStatsWithActorData(ActorData pCharData)
    {
        elementType = pCharData.elementType;
    }

    //Redundant with the SetStats methods,
    //but avoids passing references all over the place just to use one method.
    public void UpdateStatsWithActor(Actor pActor)
    {
        dotLength = pActor.totalDOTLength;
        dotInterval = pActor.totalDOTIntervalDelay;
        aoeRadius = pActor.totalAOERadius;
        aoeDamage = pActor.totalAOEDamage;
        aoeDotLength = pActor.totalAOEDOTLength;
        aoeDotInterval = pActor.totalAOEDOTIntervalDelay;
    }
}

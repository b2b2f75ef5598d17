/*
 * Holds one amount for each of seven damage types. Constructors build all zeros, one value copied
 * into every type, or each type given separately; TotalDamage adds the seven, and Multiply and
 * Copy return new instances, leaving the original unchanged.
 */
using UnityEngine;

[System.Serializable]
public class DamageData
{
	public float physicalDamage, magicalDamage, poisonDamage, fireDamage, iceDamage, lightDamage, shadowDamage;

	public DamageData()
	{
		physicalDamage = 0;
		magicalDamage = 0;
		poisonDamage = 0;
		fireDamage = 0;
		iceDamage = 0;
		lightDamage = 0;
		shadowDamage = 0;

	}

	/// <summary>
	/// Sets every type to the same value, so new DamageData(2) has a TotalDamage of 14.
	/// </summary>
	public DamageData(float pDamageValue)
	{
		physicalDamage = pDamageValue;
		magicalDamage = pDamageValue;
		poisonDamage = pDamageValue;
		fireDamage = pDamageValue;
		iceDamage = pDamageValue;
		lightDamage = pDamageValue;
		shadowDamage = pDamageValue;
	}

	public DamageData(float pPhysicalDamage, float pMagicalDamage, float pPoisonDamage, float pFireDamage, float pIceDamage, float pLightDamage, float pShadowDamage)
	{
		physicalDamage = pPhysicalDamage;
		magicalDamage = pMagicalDamage;
		poisonDamage = pPoisonDamage;
		fireDamage = pFireDamage;
		iceDamage = pIceDamage;
		lightDamage = pLightDamage;
		shadowDamage = pShadowDamage;
	}

	public float TotalDamage
	{
		get
		{
			return physicalDamage + magicalDamage + poisonDamage + fireDamage + iceDamage + lightDamage + shadowDamage;
		}
	}

	/// <summary>
	/// Scales a copy, so all 2s times 1.5 gives 3 in each type and a total of 21.
	/// </summary>
	public DamageData Multiply(float pValue)
	{
		DamageData returnValue = new DamageData(physicalDamage, magicalDamage, poisonDamage, fireDamage, iceDamage, lightDamage, shadowDamage);

		returnValue.physicalDamage *= pValue;
		returnValue.magicalDamage *= pValue;
		returnValue.poisonDamage *= pValue;
		returnValue.fireDamage *= pValue;
		returnValue.iceDamage *= pValue;
		returnValue.lightDamage *= pValue;
		returnValue.shadowDamage *= pValue;


		return returnValue;

	}

	public DamageData Copy()
	{
		return new DamageData(physicalDamage, magicalDamage, poisonDamage, fireDamage, iceDamage, lightDamage, shadowDamage);
	}
}

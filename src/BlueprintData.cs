/*
 * Serializable recipe record naming a weapon it produces and a weapon it consumes, with an unlock
 * level and resource costs; its Initialize, Start and Update methods do nothing.
 */
using UnityEngine;

[System.Serializable]
public class BlueprintData
{
	public int id;

	public string internalName;
	public string displayName;
	public string description;
	public string apparatus;
	public int unlockLevel;

	public WeaponType weaponType;
	public WeaponData resultWeapon;
	public WeaponData consumedWeapon;

	public int softCashCost;
	public int hardCashCost;
	public int woodCost;
	public int ironCost;
	public int elixirCost;

	public bool isLoaded;

	public BlueprintData()
	{

	}

	public void Initialize()
	{

	}

	public void Start()
	{

	}

	public void Update()
	{

	}
}

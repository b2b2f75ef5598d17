/*
 * Defines a serializable skin record; the constructor zeroes the numbers and blanks the strings,
 * including the inherited fileName and expansionPackID.
 */
using UnityEngine;

[System.Serializable]
public class SkinData : BaseAssetBundleData
{
	public int id;
	public string displayName;
	public string description;
	public int hardcost;
	public int unlockLvl;

	public SkinData()
	{
		id = 0;
		fileName = string.Empty;
		displayName = string.Empty;
		expansionPackID = 0;
		description = string.Empty;
		hardcost = 0;
		unlockLvl = 0;
	}
}

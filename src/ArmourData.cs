/*
 * Armour item record that adds nothing to the shared equipment fields it inherits.
 */
using UnityEngine;

[System.Serializable]
public class ArmourData : BaseEquipmentData
{
	public ArmourData()
	{
		
	}
}

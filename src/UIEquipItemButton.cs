using UnityEngine;

/// <summary>An equipment slot's button on the character equipment screen: the item it holds.</summary>
public class UIEquipItemButton : MonoBehaviour
{
	public BaseEquipmentData EquipData;
}

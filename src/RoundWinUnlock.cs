/*
 * Shows one unlocked equipment item: Initialize stores the data and sets the icon from its
 * internalName, and the info button later opens the equipment window for that stored data.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RoundWinUnlock : MonoBehaviour
{
	public BaseEquipmentData myEquipmentData;

	public Image itemIcon;

	public void BtnAction_Info( )
	{
		Singleton<MenuManager>.Instance.DisplayEquipmentInfoWindow( myEquipmentData );
	}

	public void Initialize( BaseEquipmentData pEquipmentData )
	{
		myEquipmentData = pEquipmentData;

		itemIcon.sprite = Singleton<SpriteUtils>.Instance.GetInventorySprite(myEquipmentData.internalName);

	}
}

/*
 * Fills the name, the optional description and the inventory icon from the equipment data. The
 * method is virtual so subclasses can extend it.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipmentInfoWindow : Panel
{
	public TMPro.TextMeshProUGUI itemName;

	public TMPro.TextMeshProUGUI itemDescription;

	public Image itemIcon;

	public virtual void Initialize(BaseEquipmentData pEquipData, SkillData pSkillData)
	{
		this.itemName.text = pEquipData.displayName;
		// The description label is optional on this window, while the name and icon fields are
		// required.
		if (this.itemDescription != null)
		{
			this.itemDescription.text = pEquipData.description;
		}
		this.itemIcon.sprite = Singleton<SpriteUtils>.Instance.GetInventorySprite(pEquipData.internalName);
	}
}

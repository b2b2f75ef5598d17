/*
 * A panel that shows a skill's name, description and icon, taken from the SkillData passed to
 * Initialize.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class SkillInfoWindow : Panel{

		#region public members
		public TextMeshProUGUI textSkillName;
		public TextMeshProUGUI textSkillDescription;
		public Image skillSprite;
		public Image imgSkillPower1;
		public Image imgSkillPower2;
		public Image imgSkillPower3;
		public Image imgSkillPower4;
		public Image imgSkillPower5;
		#endregion
		
		#region private members
		private SkillData mySkillData;
		#endregion
		
		#region public methods
		public void Initialize(SkillData pSkillData)
		{
			mySkillData = pSkillData;
			// A null skill leaves the labels and icon as they were.
			if(mySkillData != null)
			{
				textSkillName.text = mySkillData.displayName;
				textSkillDescription.text = mySkillData.description;
				skillSprite.sprite = Singleton<SpriteUtils>.Instance.GetSkillSprite(pSkillData.fileName);
			}
			
		}
    	#endregion

}

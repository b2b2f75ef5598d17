using System;
using UnityEngine;


[System.Serializable]
public class SabotageBundleData
{
	public int id;						//Identifier of the SabotageBundle
	public string title; 				//Title of the SabotageBundle
	public string description;			//Description of what the SabotageBundle does.
	public int requiredLevel;			//min amount that tells us the SabotageBundle is accessable to at certain levels
	public string iconName;		//Name of the icon representing the SabotageBundle
	public SabotageBundleType sabotageBundleType;	//type of the sabotage bundle
	public int healAmount;	//how much heal the sabotage bundle gives (0 if none)
	public int autoFireAmount; //how much autofire the sabotage bundle gives (0 if none)
	public int shieldAmount; //how much shield the sabotage bundle gives (0 if none)
	public int rageAmount; //how much rage the sabotage bundle gives (0 if none)
	public int rainOfFireAmount; //how much rain of fire the sabotage bundle gives (0 if none)
	public int rallyAmount; //how much rally the sabotage bundle gives (0 if none)
	public float cost;

	public bool isLoaded;



	public SabotageBundleData()
	{

	}


	public SabotageBundleData(int pID)
	{
		id = pID;
		title = "Name";
		description = "Description";
		iconName = "DefaultIcon";
		requiredLevel = 0;
		healAmount = 0; 
		autoFireAmount = 0;
		shieldAmount = 0;
		rageAmount = 0;
		rainOfFireAmount = 0;
		rallyAmount = 0;
		isLoaded = false;
	}

	public SabotageBundleData Clone()
	{
		return new SabotageBundleData()
		{
			id = id,
			title = title,
			description = description,
			requiredLevel = requiredLevel,
			iconName = iconName,
			sabotageBundleType = sabotageBundleType,
			healAmount = healAmount,
			autoFireAmount = autoFireAmount,
			shieldAmount = shieldAmount,
			rageAmount = rageAmount,
			rainOfFireAmount=rainOfFireAmount,
			rallyAmount= rallyAmount,
			cost = cost,
			isLoaded = isLoaded
		};
	}
}

using System;
using UnityEngine;


[System.Serializable]
public class SabotageData
{
	public int id;						//Identifier of the Sabotage
	public string title; 				//Title of the Sabotage
	public string description;			//Description of what the Sabotage does.
	public int requiredLevel;			//min amount that tells us the sabotage is accessable to at certain levels
	public string iconName;		//Name of the icon representing the Sabotage
	public SabotageType sabotageType;	//type of the sabotage
	public int quantity;	//how much the sabotage gives (0 if none)
	public float cost;
	public int pointsMin; //the lowest amount expected for this sabotage (used for bots to help know when they should choose this sabotage)
	public int pointsMax;//the highest amount expected for this sabotage (bots)
	public bool isLoaded;



	public SabotageData()
	{

	}


	public SabotageData(int pID)
	{
		id = pID;
		title = "Name";
		description = "Description";
		iconName = "DefaultIcon";
		requiredLevel = 0;
		sabotageType = SabotageType.None;
		quantity = 0;
		pointsMin = 0;
		pointsMax = 0;
		isLoaded = false;
	}

	public SabotageData Clone()
	{
		return new SabotageData()
		{
			id = id,
			title = title,
			description = description,
			requiredLevel = requiredLevel,
			iconName = iconName,
			sabotageType = sabotageType,
			quantity = quantity,
			cost = cost,
			pointsMin = pointsMin,
			pointsMax = pointsMax,
			isLoaded = isLoaded
		};
	}
}

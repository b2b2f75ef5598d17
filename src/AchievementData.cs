using UnityEngine;
using System;
using System.Xml.Serialization;

[System.Serializable]
public class AchievementData
{
	//- Members -//
	public int id;
	public int prerequisiteID;
	public int nextAchievementID;
    public string title;
	public string description;
	public string instructions;
	public int requiredLevel;

	public string iconName; //Name of the texture to show, not used by the code just for loading in json

	public AchievementActionType action;
	public string optionalValue;
	public int objectID; //Used for achievements that track specific objects such as chests, weapons
	public int amount;

	public int rewardExp;
	public int rewardHC;
    public int rewardSC;
	public int rewardWood;
	public int rewardIron;
	public int rewardElixir;

	public bool isTimed;
	public TimeSpan timer;

    public bool isLoaded;    // Flag used for maintaining the state of this achievement; when searching for all achievements that have been loaded 

	//- Constructors -//
	public AchievementData()
	{
	}

	public AchievementData(int pID)
	{
		id = pID;
		prerequisiteID = 0;
		nextAchievementID = 0;
        title = "Name";
		description = "Description";
		instructions = "Instructions";
        iconName = "DefaultIcon";
		requiredLevel = 0;
		
		action = AchievementActionType.None;
		optionalValue = string.Empty;
		objectID = 0;
		amount = 0;

		rewardExp = 0;
		rewardHC = 0;
		rewardSC = 0;
		rewardWood = 0;
		rewardIron = 0;
		rewardElixir = 0;

        isLoaded = false;
	}


    public AchievementData Clone()
    {
        AchievementData clone = new AchievementData();
        clone.id                = this.id;
        clone.prerequisiteID    = this.prerequisiteID;
        clone.nextAchievementID = this.nextAchievementID;
        clone.title             = this.title;
        clone.description       = this.description;
        clone.instructions      = this.instructions;
        clone.requiredLevel     = this.requiredLevel;
        clone.iconName          = this.iconName;
        clone.action            = this.action;
        clone.optionalValue     = this.optionalValue;
        clone.objectID          = this.objectID;
        clone.amount            = this.amount;
        clone.rewardExp         = this.rewardExp;
        clone.rewardHC          = this.rewardHC;
        clone.rewardSC          = this.rewardSC;
        clone.rewardWood        = this.rewardWood;
        clone.rewardIron        = this.rewardIron;
        clone.rewardElixir      = this.rewardElixir;     
        clone.isTimed           = this.isTimed;
        clone.timer             = this.timer;
        clone.isLoaded          = this.isLoaded;

        return clone;
    }

	//- Functions -//
	/// <summary>
	/// Gets the status of the achievement, loads from the player's local save file.
	/// </summary>	
	/// <returns>The status of the achievement.</returns>
	public AchievementStatus GetPlayerAchievementStatus()
	{
		return Singleton<GameManager>.Instance.playerData.LoadPlayerAchievementStatus(this.id);
	}

	/// <summary>
	/// Sets the status of the achievement in the player's data.
	/// </summary>	
	public void SetPlayerAchievementStatus(AchievementStatus status)
	{
		Singleton<GameManager>.Instance.playerData.AchievementsStatus[this.id] = (int) status;
	}

	public AchievementStatus GetPrerequisitePlayerAchievementStatus()
	{
		return Singleton<GameManager>.Instance.playerData.LoadPlayerAchievementStatus(prerequisiteID);
	}

	/// <summary>
	/// Recursive function that walks back through the prerequisites to see if
	/// player may start this achievement.
	/// </summary>
	/// <returns>True if all prerequisites are completed, false otherwise.</returns>
	public bool MeetsPreReq()
	{
		return __MeetsPreReq(0);
	}

	/// <summary>
	/// Recursive function that walks back through the prerequisites to see if
	/// player may start this achievement.
	/// </summary>
	/// <param name="callCount">Number of layers already looked at.</param>
	/// <returns>True if all prerequisites are completed, false otherwise.</returns>
	private bool __MeetsPreReq(int callCount)
	{
		callCount++;
		// if you try to call this function too many times,
		// most likely there is a continous loop.
		if (callCount > 10)
		{
			Debug.LogError("Function MeetsPreReq() ran too many times, could have been stuck in infinte loop due to cycle in quest prerequisites");
			return false;
		}

		int preReqID = this.prerequisiteID;
		if (preReqID < 0 || preReqID == this.id)
		{
			return true;
		}
		AchievementData a = Singleton<GameManager>.Instance.AchievementDataList.Find(delegate(AchievementData el) { return el.id == preReqID;});
		//Check that the prereq exists in the quest data
		if (a == null)
		{
			return false;	
		}
	
		AchievementStatus state = Singleton<GameManager>.Instance.playerData.LoadPlayerAchievementStatus(preReqID);
	
		//- If you satisfy the prereq or could satisfy the prereq -//
		if (state == AchievementStatus.Completed)
		{
			return true;
		}
		//- If quest is incomplete, check quest that prereq ID points to -//
		else if (state == AchievementStatus.ReadyToPassIn)
		{
			//look back in
			if (a.__MeetsPreReq(callCount))
			{
				return true;
			}
		}
		
		return false;
	}
}

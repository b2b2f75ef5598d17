using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// This is the most important Asset Bundle data class.  Holds the stats and data about each level.
/// </summary>
[Serializable]
public class LevelDetails : BaseAssetBundleData
{
    public int levelID;
    public int zoneID;
    public int battlefieldID;

    //Scoring Data
    public int playerSurvivalPoints;
    public int playerKillPoints;
    public int enemyKillPoints;

    //Reward Data
    public int softCashReward;
    public int hardCashReward;
    public int woodReward;
    public int ironReward;
    public int elixirReward;
    public int softCashStoragePVPRewardDrop;
    public int woodStoragePVPRewardDrop;
    public int ironStoragePVPRewardDrop;
    public int elixerStoragePVPRewardDrop;

    public ClassType requiredClass;

    public int scoreGoal_Star1;
    public int scoreGoal_Star2;
    public int scoreGoal_Star3;

    public TimeSpan goalTime;

    public string levelDescription;
    public string levelTip;

    public string winRequirements;
    public string levelWinDescription;
    public string levelLoseDescription;

    //How many total waves are there?
    public int waveTotal;

    //Holds the data for the spawning
    public WaveData[] waves;

    //How in-between do the groups spawn?
    public int waveInterval;

    //For naming purposes, this is what is stored in the database.
    public string levelName;
    public int energyCost;

    //NEW
    public bool isOwnPlayerCastle;
    public bool isLoaded;

    //Keeping within the AssetBundle defined class of things, this is a default constructor.
    //We actually want this to not allow the caller to either make a "new" one with all of the AssetBundle Clases, or
    //  to do it with <T>.
    public LevelDetails()
    {
        levelID = -1;
        zoneID = 0;
        battlefieldID = 0;
        playerSurvivalPoints = 0;
        playerKillPoints = 0;
        enemyKillPoints = 0;
        softCashReward = 0;
        hardCashReward = 0;
        woodReward = 0;
        ironReward = 0;
        elixirReward = 0;
        scoreGoal_Star1 = 0;
        scoreGoal_Star2 = 0;
        scoreGoal_Star3 = 0;
        levelDescription = string.Empty;
        levelTip = string.Empty;
        winRequirements = string.Empty;
        levelWinDescription = string.Empty;
        levelLoseDescription = string.Empty;
        waveTotal = 0;
        waves = new WaveData[0];
        levelName = string.Empty;
        energyCost = 0;
        isOwnPlayerCastle = false;
        isLoaded = false;
    } //end Constructor

    /// <summary>
    /// Use this Constructor when loading from the AssetBundle Dictionaries.
    /// </summary>
    public LevelDetails(LevelDetails pLevelDetailsToCopy)
    {
        levelID = pLevelDetailsToCopy.levelID;
        zoneID = pLevelDetailsToCopy.zoneID;
        battlefieldID = pLevelDetailsToCopy.battlefieldID;
        playerSurvivalPoints = pLevelDetailsToCopy.playerSurvivalPoints;
        playerKillPoints = pLevelDetailsToCopy.playerKillPoints;
        enemyKillPoints = pLevelDetailsToCopy.enemyKillPoints;
        softCashReward = pLevelDetailsToCopy.softCashReward;
        hardCashReward = pLevelDetailsToCopy.hardCashReward;
        woodReward = pLevelDetailsToCopy.woodReward;
        ironReward = pLevelDetailsToCopy.ironReward;
        elixirReward = pLevelDetailsToCopy.elixirReward;
        softCashStoragePVPRewardDrop = pLevelDetailsToCopy.softCashStoragePVPRewardDrop;
        woodStoragePVPRewardDrop = pLevelDetailsToCopy.woodStoragePVPRewardDrop;
        ironStoragePVPRewardDrop = pLevelDetailsToCopy.ironStoragePVPRewardDrop;
        elixerStoragePVPRewardDrop = pLevelDetailsToCopy.elixerStoragePVPRewardDrop;
        requiredClass = pLevelDetailsToCopy.requiredClass;
        scoreGoal_Star1 = pLevelDetailsToCopy.scoreGoal_Star1;
        scoreGoal_Star2 = pLevelDetailsToCopy.scoreGoal_Star2;
        scoreGoal_Star3 = pLevelDetailsToCopy.scoreGoal_Star3;
        goalTime = pLevelDetailsToCopy.goalTime;
        levelDescription = pLevelDetailsToCopy.levelDescription;
        levelTip = pLevelDetailsToCopy.levelTip;
        winRequirements = pLevelDetailsToCopy.winRequirements;
        levelWinDescription = pLevelDetailsToCopy.levelWinDescription;
        levelLoseDescription = pLevelDetailsToCopy.levelLoseDescription;
        waveTotal = pLevelDetailsToCopy.waveTotal;
        waves = pLevelDetailsToCopy.waves;
        waveInterval = pLevelDetailsToCopy.waveInterval;
        levelName = pLevelDetailsToCopy.levelName;
        energyCost = pLevelDetailsToCopy.energyCost;
        isOwnPlayerCastle = false;
        isLoaded = false;
    } //end Constructor

    /// <summary>
    /// Is this level a PvP castle, not a PvE one?
    /// </summary>
    public bool IsPVPCastle { get { return !IsStoryLevelID(levelID); } }
    public bool IsStoryLevel { get { return IsStoryLevelID(levelID); } }

    public static bool IsStoryLevelID(int levelID)
    {
        return  levelID >= 0;
    }

	/// <summary>
	/// Get a list of all the character IDs that to spawn in this level.
	/// </summary>
	public int[] GetAllCharIDsInLevel()
	{
		System.Collections.Generic.List<int> charIDs = new System.Collections.Generic.List<int>(0);

		for( int i = 0; i < waves.Length; i++ )
		{
			for( int j = 0; j < waves[i].waveCharacters.Length; j++ )
			{
				if (waves[i].waveCharacters[j] != null && !charIDs.Contains(waves[i].waveCharacters[j].charID))
				{
					charIDs.Add(waves[i].waveCharacters[j].charID);
				} //end if
			} //end for
		} //end for

		return charIDs.ToArray();
	} //end GetAllCharIDsInLevel

    public void MultiplyWinnings(float pMultiplier)
    {
        softCashReward = Mathf.CeilToInt(softCashReward * pMultiplier);
        hardCashReward = Mathf.CeilToInt(hardCashReward * pMultiplier);
        woodReward = Mathf.CeilToInt(woodReward * pMultiplier);
        ironReward = Mathf.CeilToInt(ironReward * pMultiplier);
        elixirReward = Mathf.CeilToInt(elixirReward* pMultiplier);
    } //end MultiplyWinnings

    public int getPVPDestroyReward( ActorType pActorType, ResourceType pResourceType ){
        int retVal = 0;
        if (pActorType == ActorType.RevGen)
        {
            switch (pResourceType)
            {
                case ResourceType.Gold: { retVal = softCashStoragePVPRewardDrop; break; }
                case ResourceType.Wood: { retVal = woodStoragePVPRewardDrop; break; }
                case ResourceType.Iron: { retVal = ironStoragePVPRewardDrop; break; }
                case ResourceType.Elixir: { retVal = elixerStoragePVPRewardDrop; break; }
            } //end switch
        } else {
            return 0;
        }

        return retVal;
    }

} //end LevelDetails

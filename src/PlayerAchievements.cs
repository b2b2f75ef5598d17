/*
 * Serializable record of a player's active and completed achievement IDs plus lifetime counters,
 * each set to an empty list or zero by the constructor.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerAchievements 
{
	//- Members -//
	public List<int> achievementIDsActive; //All the achievements the user is currently tracking
	public List<int> achievementsIDsCompleted;
	public int coinsCollected;
	public int coinsSpent;
	public int playerEnergyRestores;
	public int friendEnergyRestores;
	public int totalHarvests;
	public int totalCollectionsPassedIn;
	public int totalQuestsCompleted;
	public int totalAchievementsCompleted;
    //Copper/tin/iron/steel/silver
    public int copperCollected;
    public int tinCollected;
	public int ironCollected;
    public int steelCollected;
    public int silverCollected;

	public PlayerAchievements()
	{	
		// Both lists start empty with zero capacity rather than null, so IDs can be added straight
		// away.
		achievementIDsActive		= new List<int>(0);
		achievementsIDsCompleted	= new List<int>(0);
		coinsCollected 				= 0;
		coinsSpent 					= 0;
		playerEnergyRestores 		= 0;
		friendEnergyRestores		= 0;
		totalHarvests 				= 0;
		totalCollectionsPassedIn 	= 0;
		totalQuestsCompleted 		= 0;
		totalAchievementsCompleted 	= 0;
		copperCollected				= 0;
		tinCollected				= 0;
		ironCollected				= 0;
		steelCollected				= 0;
		silverCollected				= 0;
	}
}

using UnityEngine;

[System.Serializable]
public class TimedAchievementData
{
	public AchievementData achievementData;
	public bool isStarted;		//Has this timer started
	public int currentAmount;	//Current amount the player has

	//- Constructors -//
	public TimedAchievementData()
	{
	}
}

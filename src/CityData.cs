using System;

/// <summary>
/// This class holds the Ui city buttons Star mastery level.
/// We are just setting the stars as players win levels and are not saving the city rewards.
/// </summary>
[Serializable]
public class CityData
{
	#region Members
	public int playerID = 0;
	public int playerCityID = 0;
	public int cityID = 0;
	public int masteryLvl = -1;
	public int upgradeLvl = -1;
	public int isUnderAttack = 0;
	public bool isDoubleCoins = false;
	public string doubleCashStartTime = "N/A";
	public string lastSoloWinTime = "N/A";
	public string lastAttackTime = "N/A";
	public string lastDefendTime = "N/A";
	public string lastPVPClaimTime = "N/A";
	public string lastCollectTime = "N/A";
	public string lastUpgradeTime = "N/A";
	public bool isDataLoaded = true;
	#endregion
}

using UnityEngine;
using System.Linq;

[System.Serializable]
public class ZoneDetails : BaseAssetBundleData
{
	public int			zoneID;					//zoneID cooresponds to zoneID in DataManager.zoneDetailsList[]
	public int			starRequirement;		//When you have this many stars, you can unlock this zone
	public string		zoneName;
	public string		zoneDescription;
	public bool			isLoaded;


	public ZoneDetails()
	{
		zoneID = 0;
		starRequirement = 0;
		zoneName = string.Empty;
		zoneDescription = string.Empty;
		isLoaded = false;
	}


	public ZoneDetails(ZoneDetails pLevelDetailsToCopy)
	{
		zoneID = pLevelDetailsToCopy.zoneID;
		starRequirement = pLevelDetailsToCopy.starRequirement;
		zoneName = pLevelDetailsToCopy.zoneName;
		zoneDescription = pLevelDetailsToCopy.zoneDescription;
		isLoaded = false;
	}

    /// <summary>
    /// The first level in this zone.
    /// </summary>
	public int FirstLevelID
	{
		get
		{
			return	Singleton<DataManager>.Instance._levelDetailsList
				.FindAll(x => x.zoneID == zoneID)	//Find all with this zoneID.
				.Min(x => x.levelID);				//Find the lowest levelID.
		}
	}

    /// <summary>
    /// Determines whether or not this zone is locked from the player.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            //Locked if zone ID is greater than max zones set in map 2d, or if the debug unlock variable is false and the star or level requirement is not met.
            if (zoneID > MetaMap2dInterface.MAX_ZONES)
            {
                return true;
            }
            if (Singleton<GameManager>.Instance.unlockZones) { return false; }
            return !MeetsStarRequirement || !MeetsLevelRequirement;
        }
		}

	/// <summary>
	/// Meets the star requirement.
	/// </summary>
	public bool MeetsStarRequirement
	{
		get
		{
			return (starRequirement <= Singleton<GameManager>.Instance.playerData.GetTotalStarCount());
		}
	}

	/// <summary>
	/// Meets the player level requirement.
	/// </summary>
	public bool MeetsLevelRequirement
	{
		get
		{
			return (FirstLevelID <= Singleton<GameManager>.Instance.playerData.PlayerLevel);
		}
	}
}

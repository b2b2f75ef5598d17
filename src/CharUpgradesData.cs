using System;

[Serializable]
public class CharUpgradesData
{
	public string characterName;
	public UpgradeData[] health;
	public UpgradeData[] shotPower;
	public UpgradeData[] range;
	public UpgradeData[] reloadSpeed;
	public UpgradeData[] aoeDOTDuration;
	public UpgradeData[] aoeRadius;
	public UpgradeData[] blitzPower;

	public CharUpgradesData()
	{
		characterName = string.Empty;
		health = new UpgradeData[0];
		shotPower = new UpgradeData[0];
		range = new UpgradeData[0];
		reloadSpeed = new UpgradeData[0];
		aoeDOTDuration = new UpgradeData[0];
		aoeRadius = new UpgradeData[0];
		blitzPower = new UpgradeData[0];
	} //Constructor

	public int GetUpgradeRank(UpgradeType pUpgradeType)
	{
		int rank = 0;

		switch (pUpgradeType)
		{

			case UpgradeType.Health:
				rank = health.Length;
				break;
			case UpgradeType.ShotPower:
				rank = shotPower.Length;
				break;
			case UpgradeType.Range:
				rank = range.Length;
				break;
			case UpgradeType.ReloadSpeed:
				rank = reloadSpeed.Length;
				break;
			case UpgradeType.AOEDOTDuration:
				rank = aoeDOTDuration.Length;
				break;
			case UpgradeType.AOERadius:
				rank = aoeRadius.Length;
				break;
			case UpgradeType.BlitzPower:
				rank = blitzPower.Length;
				break; //end case
		}//end switch

		return rank;
	} //end GetUpgradeRank

	public UpgradeData GetUpgradeDataByType(UpgradeType pUpgradeType, int pRank)
	{
		UpgradeData returnData = new UpgradeData();
		UpgradeData[] dataArray = new UpgradeData[0];

		switch (pUpgradeType)
		{
			case UpgradeType.Health:
				dataArray = health;
				break;
			case UpgradeType.ShotPower:
				dataArray = shotPower;
				break;
			case UpgradeType.Range:
				dataArray = range;
				break;
			case UpgradeType.ReloadSpeed:
				dataArray = reloadSpeed;
				break;
			case UpgradeType.AOEDOTDuration:
				dataArray = aoeDOTDuration;
				break;
			case UpgradeType.AOERadius:
				dataArray = aoeRadius;
				break;
			case UpgradeType.BlitzPower:
				dataArray = blitzPower;
				break; //end case
		}//end switch

		for (int i = 0; i < dataArray.Length; i++ )
		{
			if( dataArray[i].rank == pRank)
			{
				returnData = dataArray[i];
				break;
			}//end if
		}//end for

		return returnData;
	} //end GetUpgradeDataByType

	public void ApplyUpgrade(UpgradeData pUpgradeData)
	{
		UpgradeData[] dataArray = new UpgradeData[0];
		UpgradeData[] writeArray = new UpgradeData[0];

		switch (pUpgradeData.type)
		{
			case UpgradeType.Health:
				dataArray = health;
				break;
			case UpgradeType.ShotPower:
				dataArray = shotPower;
				break;
			case UpgradeType.Range:
				dataArray = range;
				break;
			case UpgradeType.ReloadSpeed:
				dataArray = reloadSpeed;
				break;
			case UpgradeType.AOEDOTDuration:
				dataArray = aoeDOTDuration;
				break;
			case UpgradeType.AOERadius:
				dataArray = aoeRadius;
				break;
			case UpgradeType.BlitzPower:
				dataArray = blitzPower;
				break; //end case
		}//end switch

		writeArray = new UpgradeData[pUpgradeData.rank];

		//Make an array of pUpgradeData.rank
		for (int i = 0; i < writeArray.Length; i++)
		{
			//If this rank of upgrade coming in already exists, then just copy the existing values
			if (i < dataArray.Length)
			{
				writeArray[i] = dataArray[i];
			}//end if
			else//Else there is no upgrade of this rank, so instantiate a new one
			{
				writeArray[i] = new UpgradeData(pUpgradeData.forCharacter);
			}//end if
		} //end for

		//Write the new upgrade into the writeArray
		writeArray[pUpgradeData.rank - 1] = pUpgradeData;

		//Assign writeArray to the correct array
		switch (pUpgradeData.type)
		{
			case UpgradeType.Health:
				health = writeArray;
				break;
			case UpgradeType.ShotPower:
				shotPower = writeArray;
				break;
			case UpgradeType.Range:
				range = writeArray;
				break;
			case UpgradeType.ReloadSpeed:
				reloadSpeed = writeArray;
				break;
			case UpgradeType.AOEDOTDuration:
				aoeDOTDuration = writeArray;
				break;
			case UpgradeType.AOERadius:
				aoeRadius = writeArray;
				break;
			case UpgradeType.BlitzPower:
				blitzPower = writeArray;
				break; //end case
		}//end switch
	} //end ApplyUpgrade

	public bool[][] ToMatrix()
	{
		bool[][] results = new bool[5][];

		return results;
	}//end ToMatrix
} //end CharUpgradesData

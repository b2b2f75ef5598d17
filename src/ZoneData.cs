using ExtensionMethods;
using UnityEngine;

/// <summary>
/// Object that represents a zone. A zone is the head collection that has a list of cities and BATTLEFIELDS within itself.
/// </summary>
public class ZoneData : BaseAssetBundleData
{
    public int zoneID;                  //int representation of the zone.
    public int[] cityIDs;               //all CITIES we are able to find and storbed in the zone - also known as regions
    public int[] battlefieldIDs;        // all BATTLEFIELDSwe can find and stored - these are normally special LEVELS for players to beat and obtainn ITEMS
    public CharacterData[] dragonData;  // all ENEMIES that will be loaded into the zone. Can be assigned by server or the client can generate their own

    public ZoneData()
    {
        zoneID = 0;
        cityIDs = new int[0];
        battlefieldIDs = new int[0];
        dragonData = new CharacterData[0];
    }

    public ZoneData(int pZoneID, int [] pCityIDs , int [] pBattlefieldIDs , CharacterData [] pDragonsData)
    {
        this.zoneID = pZoneID;
        this.cityIDs = pCityIDs;
        this.battlefieldIDs = pBattlefieldIDs;
        this.dragonData = pDragonsData;
    }

    /// <summary>
    /// Used to debug ZoneData object for identifications purposes
    /// </summary>
    /// <returns>The string.</returns>
    public override string ToString()
    {
        string strZone = string.Empty;
        strZone += ("ID: \t" + zoneID.ToString() + "\n");

        strZone += "Cities: \t";
        for(int i = 0; i < cityIDs.Length; i++)
        {
            strZone += (cityIDs[i].ToString() + ":");
        }
        strZone += "\n";

        strZone += "Battlefields: \t";
        for (int i = 0; i < battlefieldIDs.Length; i++)
        {
            strZone += (battlefieldIDs[i].ToString() + ":");
        }
        strZone += "\n";

        strZone += "Enemies: \t";
        for (int i = 0; i < dragonData.Length; i++)
        {
            strZone += (dragonData[i].id.ToString() + ":");
        }
        strZone += "\n";

        return strZone;
    }
}

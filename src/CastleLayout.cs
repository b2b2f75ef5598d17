using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CastleLayout
{
    public int playerID;
    public int castleID;
    public string castleName;

    //Will either exist now in the local info, or when the output out of CastleCreator's SaveCastleData().
    public int castleHeartLvl;

    //The Dock should always be present, and should always be there.  No need to null check it when opening/editing someone's Castle.
    public RoomLayout dockRoomLayout;

    //A castle can only have 1 of these, but can have 0.  If the player has one, it is definitely in their castle.  It cannot be elsewhere.
    //  That being said, guests will not have this.  It will be null, if it is a guest layout.
    public RoomLayout heartRoomLayout;

    //This also has all the placeableObjects inside of the RoomLayout's.  This is for quick access on the Heros.
    public List<RoomLayout> theOtherRooms;

    public bool isValidated;

    public CastleLayout()
    {
        playerID = -1;
        castleID = -1;
        castleName = string.Empty;
        isValidated = false;
        heartRoomLayout = new RoomLayout();
        dockRoomLayout = new RoomLayout();
        theOtherRooms = new List<RoomLayout>(0);
    } //end Constructor

    public List<PlaceableData> allPlacedObjects
    {
        get
        {
            List<PlaceableData> returnList = new List<PlaceableData>();

            for (int i = 0; i < dockRoomLayout.roomObjects.Count; i++)
            {
                returnList.Add(dockRoomLayout.roomObjects[i]);
            } //end for

            for (int i = 0; i < heartRoomLayout.roomObjects.Count; i++)
            {
                returnList.Add(heartRoomLayout.roomObjects[i]);
            } //end for

            for (int i = 0; i < theOtherRooms.Count; i++)
            {
                RoomLayout roomLayout = theOtherRooms[i];
                for (int j = 0; j < roomLayout.roomObjects.Count; j++)
                {
                    returnList.Add(roomLayout.roomObjects[j]);
                } //end for
            }//end for

            return returnList;
        } //end get
    } //end allPlacedObjects

    public bool IsDefencesSleeping()
    {
        bool isSleeping = false;

        if (heartRoomLayout.roomObjects.Find(el => !el.isValidated) != null)
        {
            isSleeping = true;
        }
        else if (dockRoomLayout.roomObjects.Find(el => !el.isValidated) != null)
        {
            isSleeping = true;
        }
        else
        {
            for (int i = 0; i < theOtherRooms.Count; i++)
            {
                if (theOtherRooms[i].roomObjects.Find(el => !el.isValidated) != null)
                {
                    isSleeping = true;
                    break;
                } //end if
            } //end for
        } //end if-elseif-else

        return isSleeping;
    } //end IsDefencesSleeping

    public RoomLayout GetRoomLayout(int pPlayerRoomID)
    {
        if (heartRoomLayout.roomData.playerRoomID == pPlayerRoomID)
        {
            return heartRoomLayout;
        } //end if
        else if (dockRoomLayout.roomData.playerRoomID == pPlayerRoomID)
        {
            return dockRoomLayout;
        } //end if
        else //search the other rooms
        {
            return theOtherRooms.Find(el => el.roomData.playerRoomID == pPlayerRoomID);
        } //end if
    } //end GetRoomLayout

    public List<PlaceableData> GetObjectsOfTypeAndID(ActorType pType, int pID)
    {
        List<PlaceableData> returnList = new List<PlaceableData>(0);
        Predicate<PlaceableData> isTypeAndID = el => el.objectType == pType && el.objectID == pID;

        returnList.AddRange(heartRoomLayout.roomObjects.FindAll(isTypeAndID));
        returnList.AddRange(dockRoomLayout.roomObjects.FindAll(isTypeAndID));
        for (int i = 0; i < theOtherRooms.Count; i++)
        {
            returnList.AddRange(theOtherRooms[i].roomObjects.FindAll(isTypeAndID));
        } //end for

        return returnList;
    } //end GetObjectsOfTypeAndID

    public PlaceableData GetPlaceableData(int pPlaceableID)
    {
        PlaceableData returnData = null;

        returnData = heartRoomLayout.roomObjects.Find(el => el.placeableID == pPlaceableID);
        if (returnData != null)
        {
            return returnData;
        } //end if
        else
        {
            returnData = dockRoomLayout.roomObjects.Find(el => el.placeableID == pPlaceableID);
            if (returnData != null)
            {
                return returnData;
            } //end if
            else
            {
                for (int i = 0; i < theOtherRooms.Count; i++)
                {
                    returnData = theOtherRooms[i].roomObjects.Find(el => el.placeableID == pPlaceableID);
                    if (returnData != null)
                    {
                        break;
                    } //end if-elseif-else
                } //end for
            } //end if-elseif-else
        } //end if-elseif-else

        return returnData;
    } //end GetPlaceableData

    /// <summary>
    /// Remove the PlaceableData from this Layout, either by using pData's ID or a search.
    /// </summary>
    /// <param name="pID">The placeableID of the object to remove.</param>
    public bool RemovePlaceableData(int pID)
    {
        bool isSuccess = false;
        int i = 0;
        PlaceableData tempData = null;

        if ((tempData = heartRoomLayout.roomObjects.Find(el => el.placeableID == pID)) != null)
        {
            heartRoomLayout.roomObjects.Remove(tempData);
            isSuccess = true;
        } //end if
        else if ((tempData = dockRoomLayout.roomObjects.Find(el => el.placeableID == pID)) != null)
        {
            dockRoomLayout.roomObjects.Remove(tempData);
            isSuccess = true;
        } //end if
        else
        {
            for (i = 0; i < theOtherRooms.Count; i++)
            {
                if ((tempData = theOtherRooms[i].roomObjects.Find(el => el.placeableID == pID)) != null)
                {
                    theOtherRooms[i].roomObjects.Remove(tempData);
                    isSuccess = true;
                } //end if
            } //end for
        } //end if-elseif-else

        return isSuccess;
    } //end RemovePlaceableData

    public bool RemovePlaceableData(PlaceableData pPlaceableData)
    {
        bool isSuccess = false;
        int i = 0;

        if (heartRoomLayout.roomObjects.Contains(pPlaceableData))
        {
            heartRoomLayout.roomObjects.Remove(pPlaceableData);
            isSuccess = true;
        } //end if
        else if (dockRoomLayout.roomObjects.Contains(pPlaceableData))
        {
            dockRoomLayout.roomObjects.Remove(pPlaceableData);
            isSuccess = true;
        } //end if
        else
        {
            for (i = 0; i < theOtherRooms.Count; i++)
            {
                if (theOtherRooms[i].roomObjects.Contains(pPlaceableData))
                {
                    theOtherRooms[i].roomObjects.Remove(pPlaceableData);
                    isSuccess = true;
                } //end if
            } //end for
        } //end if-elseif-else

        return isSuccess;
    } //end RemovePlaceableData

    public int[] CalcResourceCapacities()
    {
        int[] capacities = new int[4];
        
        //(gold, wood, iron, elixir)
        CastleHeartData chd = Singleton<DataManager>.Instance.GetCastleHeartData(castleHeartLvl) as CastleHeartData;
        if (chd == null)
        {
            Debug.LogError("Missing castle heart data for castleHeartLvl:" + castleHeartLvl);
        }
        else
        {
            capacities[0] += chd.goldStorageMax;
            capacities[1] += chd.woodStorageMax;
            capacities[2] += chd.ironStorageMax;
            capacities[3] += chd.elixirStorageMax;
        }

        //Search the heart room
        List<PlaceableData> revGenList = heartRoomLayout.roomObjects.FindAll(el => el.objectType == ActorType.RevGen);
        for (int i = 0; i < revGenList.Count; i++)
        {
            RevGenData revGenData = Singleton<DataManager>.Instance.GetRevGenData(revGenList[i].objectID, revGenList[i].upgradeLvl);
            if (revGenData != null)
            {
                switch (revGenData.generatedResource)
                {
                    case ResourceType.Gold:     { capacities[0] += (int)revGenData.maxStorage; break; }
                    case ResourceType.Wood:     { capacities[1] += (int)revGenData.maxStorage; break; }
                    case ResourceType.Iron:     { capacities[2] += (int)revGenData.maxStorage; break; }
                    case ResourceType.Elixir:   { capacities[3] += (int)revGenData.maxStorage; break; }
                } //end switch
            } //end if
        } //end for

        
        for(int i = 0; i < theOtherRooms.Count; i++)
        {
            //Search the other rooms
            revGenList = theOtherRooms[i].roomObjects.FindAll(el => el.objectType == ActorType.RevGen);
            for (int j = 0; j < revGenList.Count; j++)
            {
                RevGenData revGenData = Singleton<DataManager>.Instance.GetRevGenData(revGenList[j].objectID, revGenList[j].upgradeLvl);
                if (revGenData != null)
                {
                    switch (revGenData.generatedResource)
                    {
                        case ResourceType.Gold: { capacities[0] += (int)revGenData.maxStorage; break; }
                        case ResourceType.Wood: { capacities[1] += (int)revGenData.maxStorage; break; }
                        case ResourceType.Iron: { capacities[2] += (int)revGenData.maxStorage; break; }
                        case ResourceType.Elixir: { capacities[3] += (int)revGenData.maxStorage; break; }
                    } //end switch
                } //end if
            } //end for
        } //end for

        return capacities;
    }//end CalcResourceCapacities
    
} //end CastleLayout

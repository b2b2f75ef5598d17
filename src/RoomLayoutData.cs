using System;
using UnityEngine;

/// <summary>
/// This is the class to store information about the Room that is loaded in the castle. This class is the Business logic for the Map Editor object class.
/// </summary>
[Serializable]
public class RoomLayoutData
{
    public string roomName;
    public int playerRoomID; //The playerRoomTableID.
    public int roomID; //The TableID for the roomTileID.
    public int playerID;
    public SkinData skinData;

    public int publishRoomTileID;
    public int roomTileID;
    public int upgradeLevel;
    public RotationIteration rotIteration;
    public bool isValidated; //Set to false if something under it gets destroyed.

    public bool isDBDataLoaded;

    //Empty Constructor
    public RoomLayoutData()
    {
        playerRoomID = 0;
        roomID = 0;
        playerID = 0;
        skinData = new SkinData();
        publishRoomTileID = 0;
        roomTileID = 0;
        upgradeLevel = 0;
        rotIteration = RotationIteration.None;
        isValidated = false;
        isDBDataLoaded = false;
    }//end Constructor
} //end RoomData

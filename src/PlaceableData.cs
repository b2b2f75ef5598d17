using UnityEngine;
using System;

[System.Serializable]
public class PlaceableData : IGameNotificationInterface{
    public int   playerID;             // PlayerID of the player who created this object
	public int	  placeableID;		   // ID number for specific placeable;
    public ActorType objectType;       // Class the object is a part of
    public int   objectID;             // ID of the item based on Class Type
    public int   playerRoomID;         // PlayerRoomID this object belongs to
    public int   roomID;               // RoomID of the room this object belongs to
    public int   currentTileID;        // TileID (based on the tiles in the room) that this object is occupying
    public int   publishTileID;        // TileID (based on the tiles in the room) that this object is attempting to publish to
    public int   upgradeLvl;           // The current level/upgrade level of this object
    public string lastCollectTime;     // The time at which this object was last collected
    public string lastUpgradeTime;     // The time at which this object was last upgraded
    public RotationIteration rotIteration; // The direction the object is facing (4 ways to point)
    public bool  isValidated;          // Whether or not this object has been layed out properly within the default castle
    public bool  isDBDataLoaded;       // If already loaded, make sure we dont load again
    public DateTime  repairStartTime   = new DateTime();

    public PlaceableData() {
        playerID         = 0;
        placeableID		 = -1;
        objectType       = ActorType.Defense;
        objectID         = -1;
        playerRoomID     = 0;
        roomID           = 0;
        currentTileID    = -1;
        publishTileID    = -1;
        upgradeLvl       = 0;
        lastCollectTime  = "N/A";
        lastUpgradeTime  = "N/A";
        rotIteration     = RotationIteration.None;
        isValidated      = false;
        isDBDataLoaded   = false;
    }

    public PlaceableData(int pPlayerID, ActorData pActorData) {
        playerID         = pPlayerID;
        placeableID		 = -1;
        objectType       = pActorData.actorType;
        objectID         = pActorData.id;
        playerRoomID     = 1;
        roomID           = 1;
        currentTileID    = -1;
        publishTileID    = -1;
        upgradeLvl       = 0;
        lastCollectTime  = "N/A";
        lastUpgradeTime  = "N/A";
        rotIteration     = RotationIteration.None;
        isValidated      = false;
        isDBDataLoaded = false;
    }

    public string notificationId {
        get {
            return placeableID.ToString();
        }
    }
    public string notificationText {
        get {
            ActorData data = Singleton<DataManager>.Instance.GetDefenseData(objectID, upgradeLvl + 1);
            return data.displayName;
        }
    }
    public int deliverTimeInSeconds {
        get {
            ActorData data = Singleton<DataManager>.Instance.GetDefenseData(objectID, upgradeLvl + 1);
            return (int)(data.deliverTime * 60);
        }
    }

    // Keeping this here for quick access in different scripts
    public int NextUpgradeLevel {
        get {
            return (
                Singleton<DataManager>.Instance.GetActorDataFromNextUpgradedPlaceableData(this) != null
                ? upgradeLvl + 1
                : upgradeLvl
            );
        }
    }

    public int CurrentDeliveryCost(ActorData actorData) {
        return CurrentDeliveryCost(actorData.deliverTime, actorData.deliverCost);
    }
    public int CurrentDeliveryCost(float deliverTime, float deliverCost) {
        DateTime start = GameManager.StringToDateTime(lastUpgradeTime);
        DateTime finish = start.AddMinutes(deliverTime);

        int totalDeliverySecs = (int)(deliverTime * 60);
        int secondsLeft = (int)(finish - Singleton<GameManager>.Instance.netSyncClock.NowTime).TotalSeconds;

        float percentLeft = ((float)secondsLeft / totalDeliverySecs);
        return Mathf.CeilToInt(percentLeft * deliverCost);
    }

    public void CopyValues(PlaceableData pData) {
        playerID        = pData.playerID;
		placeableID		= pData.placeableID;
        objectType      = pData.objectType;
        objectID        = pData.objectID;
        playerRoomID    = pData.playerRoomID;
        roomID          = pData.roomID;
        currentTileID  	= pData.currentTileID;
        publishTileID   = pData.publishTileID;
        upgradeLvl      = pData.upgradeLvl;
        lastCollectTime = pData.lastCollectTime;
        lastUpgradeTime = pData.lastUpgradeTime;
        rotIteration    = pData.rotIteration;
        isValidated     = pData.isValidated;
        isDBDataLoaded  = pData.isDBDataLoaded;
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RoomLayout
{
    public RoomLayoutData roomData;
    public List<PlaceableData> roomObjects; //SubClasses of ActorParentData holding all data.

    //No real default values.
    public RoomLayout()
    {
        roomData = new RoomLayoutData();
        roomObjects = new List<PlaceableData>(0); //Cause maybe sometimes not every room has something placed.
    } //end Constructor
} //end RoomLayout

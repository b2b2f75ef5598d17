using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GridTileList
{
    //To JSON in Unity ya have to make a class to hold the array :(
    public List<GridTile> tileArray;

    //We need a constructor to initialize the list.
    public GridTileList()
    {
        tileArray = new List<GridTile>(0);
    }
}

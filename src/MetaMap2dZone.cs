/*
 * Holds one map zone's settings and moves the map interface to the neighbouring zone by ID.
 */
using UnityEngine;

public class MetaMap2dZone : MonoBehaviour
{
    #region Members

    public bool showPlayerCastle;

    public float scrollHeight = 1000f;

    /// <summary>
    /// Hidden from the inspector, so zoneID and metaMap2dInterface must be assigned from code
    /// before a button is pressed.
    /// </summary>
    [HideInInspector]
    public int zoneID;

    [HideInInspector]
    public MetaMap2dInterface metaMap2dInterface;

    #endregion

    #region Methods

    public void BtnAction_GoToNextZone()
    {
        // No bounds check here; ChangeZones receives zoneID plus or minus one.
        metaMap2dInterface.ChangeZones(zoneID + 1);
    }

    public void BtnAction_GoToPreviousZone()
    {
        metaMap2dInterface.ChangeZones(zoneID - 1);
    }
    
    #endregion
}

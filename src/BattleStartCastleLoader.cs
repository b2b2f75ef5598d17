/*
 * Extends the gameplay castle loader so each placed object, after base setup, is reparented under
 * actorsParent.
 */
using UnityEngine;
using System.Xml.Serialization;

public class BattleStartCastleLoader : GameplayCastleLoader
{
    public BoxCollider zonesBounds;
    public Transform actorsParent;

    public override void SetPlaceable( PlaceableObject pPlaceable )
    {
        base.SetPlaceable( pPlaceable );
        // Passing true keeps its world position unchanged.
        pPlaceable.transform.SetParent( actorsParent, true );
    }
}

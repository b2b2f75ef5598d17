/*
 * A castle object that fills in missing collider and handle references on initialization, hides
 * its actor's health bar and target markers, and opts out of snapping, tile highlighting and
 * occupancy.
 */
using UnityEngine;

public class CastleHeart : CastleObject
{
    /// <summary>
    /// Throws if ObjectData is not CastleHeartData, because the as cast then yields null.
    /// </summary>
    public float TimeLimitSeconds { get { return ( ObjectData as CastleHeartData ).TimeLimitSeconds; } }

    public Actor myActor;

    public CastleHeart oldUpgradedObject;

    public override void Initialize()
    {
        if( boxCollider == null )
        {
            boxCollider = GetComponent<BoxCollider>();
        }

        if( placeableHandleObj == null )
        {
            placeableHandleObj = GameManager.FindRecursively( gameObject, "Handle" );
        }

        if( targetHandleObj == null )
        {
            targetHandleObj = GameManager.FindRecursively( gameObject, "Handle_Target" );
        }

        // The target handle is hidden even when it was already assigned.
        if( targetHandleObj != null )
        {
            targetHandleObj.SetActive( false );
        }

        // Make sure health bar and target indicator start hidden
        myActor = GetComponent<Actor>();
        if( myActor )
        {
            myActor.healthBarSlider.gameObject.SetActive( false );
            myActor.ShowTarget( false );
            if( myActor.targetedSprite != null )
            {
                myActor.targetedSprite.SetActive( false );
            }
        }
    }

    /// <summary>
    /// Empty on purpose, so the heart ignores snap requests and stays where it is.
    /// </summary>
    public override void SnapToPosition( Vector3 pPosition )
    {
    }

    public override void HighlightCurrentTouchingTiles( Color pColor, bool pHighlightAllTiles = true )
    {
        // Do nothing
    }

    public override void SetTilesAsOccupied( bool pIsOccupied )
    {
        // Do nothing
    }
}

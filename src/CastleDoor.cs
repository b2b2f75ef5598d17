/*
 * Checks once, on initialization, whether another object with the same tag lies within one unit,
 * and opens or closes the door by deactivating or activating its game object.
 */
using UnityEngine;

public class CastleDoor : MonoBehaviour
{
    public Animator myAnimator;

    Collider myCollider;
    bool isColliding;

    public bool IsColliding { get { return isColliding; } }

    public void Initialize()
    {
        bool collisionDetected = false;
        myCollider = GetComponent<Collider>();
        myAnimator = GetComponent<Animator>();

        // Radius 1 around the pivot; colliders on the door's own transform are skipped below.
        var collidingObjects = Physics.OverlapSphere( transform.position, 1f );

        for( int i = 0; i < collidingObjects.Length; i++ )
        {
            if( collidingObjects[ i ].gameObject.tag == gameObject.tag &&
                collidingObjects[ i ].transform != transform )
            {
                collisionDetected = true;
            }
        }

        isColliding = collisionDetected;
    }

    public void Open()
    {
        gameObject.SetActive( false );
    }

    public void Close()
    {
        gameObject.SetActive( true );
    }
}

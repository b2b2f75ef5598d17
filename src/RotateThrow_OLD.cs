/*
 * Spins a model from mouse or first-touch horizontal movement while a press is held, and lets it
 * coast after release. OnMousePressDown and OnMousePressUp are the entry points that switch
 * between the manual and coasting modes. LateUpdate times the press and drives ObjRotate every
 * frame.
 */
using UnityEngine;

/// <summary>
/// Swipe to rotate the object about the Y axis and have the models ease out once released
/// Single Finger Tap will trigger and animation
/// Once the object has been rotated, it will slerp back
/// </summary>
public class RotateThrow_OLD : MonoBehaviour
{
    public float rotateSpeed = 10;
    public float rotationDamping = 0.8f;
    public Vector3 rotationDirection = new Vector3(0, 1, 0);
    public static float CLICK_TIME = 0.5f;
    

    bool isClickDown;
    bool isManualRotate;
    bool isAutoRotate;

    CharacterAnimationControl animControl;

    Quaternion oldRotation;
    Quaternion newRotation;

    float throwSpeed;

    float tmrClick;//for calculating click time
    Quaternion clickStartRotation;//only used for a single click
    Quaternion clickEndRotation;

    void Start()
    {
        isClickDown = false;
        isAutoRotate = false;
        isManualRotate = false;
        tmrClick = 0;

        animControl = gameObject.GetComponent<CharacterAnimationControl>();
    }

    public void LateUpdate()
    {
        if (isClickDown)
        {
            tmrClick += Time.deltaTime;
        }
        ObjRotate();
    }

    public void OnMousePressDown()
    {
        isManualRotate = true;

        isClickDown = true;
        tmrClick = 0;
        clickStartRotation = transform.localRotation;        
    }
    public void OnMousePressUp()
    {
        // Only a press shorter than CLICK_TIME with no rotation during it counts as a click; any
        // drag turns the model and fails the equality check.
        if (tmrClick < CLICK_TIME)
        {
            clickEndRotation = transform.localRotation;
            if (clickStartRotation == clickEndRotation)
            {
                OnMouseClicked();
            }
        }
        
        isClickDown = false;
        isAutoRotate = true;
        isManualRotate = false;
        
        tmrClick = 0;
    }
    public void OnMouseClicked()
    {
        if (animControl != null)
        {
           
        }
    }
    
    public void ObjRotate()
    {
        if (isManualRotate)
        {
            float xAxis = 0.0f;
            if ( Input.touchCount > 0 )
            {
                if (Input.touches[0].phase == TouchPhase.Moved)
                {
                    // Touch movement is scaled by frame time, while the mouse axis is used as is.
                    // Without a moved touch, xAxis stays zero.
                    xAxis = Input.touches[0].deltaPosition.x * Time.deltaTime;
                }
            }
            else
            {
                xAxis = Input.GetAxis("Mouse X");
            }

            transform.Rotate(rotationDirection * -xAxis * rotateSpeed);

            newRotation = transform.rotation;

            // Quaternion.Angle is never negative, so the sign comes from the drag direction. It
            // matches the negated xAxis used for the turn, so the coast continues the same way.
            if (xAxis < 0)
            {
                throwSpeed = Quaternion.Angle(newRotation, oldRotation);
            }
            else
            {
                throwSpeed = -Quaternion.Angle(newRotation, oldRotation);      
            }
            oldRotation = newRotation;
        }
        else if (isAutoRotate)
        {
            // Each frame multiplies the speed by rotationDamping and turns by it; once the speed
            // is within 0.01 of zero the model stops. Auto mode stays set, but the manual branch
            // above takes priority once a new press starts.
            if (throwSpeed > 0.01 || throwSpeed < -0.01)
            {
                throwSpeed *= rotationDamping;
                transform.Rotate(rotationDirection * throwSpeed);  
            }
        }   
    }

}

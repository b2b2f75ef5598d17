/*
 * Spins the object by rotation times speed each second, using unscaled time so a zero time scale
 * doesn't stop it.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public Vector3 rotation;
    public float speed;

    public void Initialize()
    {
        
    }

    public void Update()
    {        
        transform.localEulerAngles += rotation * speed * Time.unscaledDeltaTime;
    }
}

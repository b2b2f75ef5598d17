/*
 * Rocks the object about its local z axis. It adds wobbleSpeed degrees every frame and reverses
 * when the accumulated turn passes half of wobbleAngleRange.
 */
using UnityEngine;

public class WobbleObject : MonoBehaviour 
{
	private float _curAngleDist;
	private float _halfWobbleAngle;

	public float wobbleAngleRange = 10f;
	public float wobbleSpeed = 1f;
	
	Vector3 _startEulerAngles = Vector3.zero;
	
	// Use this for initialization
	void Start () 
	{
		_curAngleDist = 0;
		_halfWobbleAngle = wobbleAngleRange * 0.5f;
		_startEulerAngles = transform.localEulerAngles;
	}
	
	// Update is called once per frame
	void Update () 
	{
		_curAngleDist += wobbleSpeed;

		transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, transform.localEulerAngles.z + wobbleSpeed);

		// With range 10 and speed 1, half is 5. The turn reaches 6 before flipping, then falls to
		// -6, so the object swings between +6 and -6 degrees per-frame.
		if(_curAngleDist > _halfWobbleAngle || _curAngleDist < -_halfWobbleAngle)
		{
			wobbleSpeed = -wobbleSpeed;
		}
	}
}

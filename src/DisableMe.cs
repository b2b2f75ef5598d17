/*
 * Unity calls both handlers when this object's renderer enters or leaves any camera's view.
 */
using UnityEngine;

/// <summary>
/// Logs when the object becomes visible or invisible
/// </summary>
public class DisableMe : MonoBehaviour
{
	void OnBecameVisible()
	{
		Debug.Log("Became Visible");
	}

	void OnBecameInvisible()
	{
		Debug.Log("Became Invisible");
	}

	void Start()
	{
	}

	void Update()
	{
	}
}

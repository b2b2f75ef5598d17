/*
 * Moves this object to a random point within 1.5 units per axis of its start position and turns
 * every eye toward it. It then waits 0.1 to 1.4 seconds and repeats, so the eyes glance around.
 */
using UnityEngine;
using System.Collections;

public class EyesLookAtRandomPosition : MonoBehaviour 
{
	public Transform[] eyes;

	Vector3 defaultPosition;

	// Use this for initialization
	public void Start () 
	{
		defaultPosition = transform.position;
		StartCoroutine (__MoveRandomly ());
	}

	IEnumerator __MoveRandomly()
	{
		while (true)
		{
			transform.position = defaultPosition + new Vector3 (Random.Range (-1.5f, 1.5f), Random.Range (-1.5f, 1.5f), Random.Range (-1.5f, 1.5f));

			for (int i = 0; i < eyes.Length; i++)
			{
				eyes [i].LookAt (transform.position);
			}

			yield return new WaitForSeconds (Random.Range (0.1f, 1.4f));

			// Unity's null check is true once this component is destroyed, which ends the loop
			// after the wait.
			if (this == null)
			{
				break;
			}
		}
	}
}

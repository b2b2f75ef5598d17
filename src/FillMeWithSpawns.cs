/*
 * Editor helper: setting fillMeUp in the inspector makes the next Update parent one copy of
 * prefabToSpawn to each direct child, placed at that child's origin with no rotation and the given
 * scale. Setting unloadMe destroys the copies recorded so far. Each flag resets itself after one
 * run.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FillMeWithSpawns : MonoBehaviour
{
	public GameObject prefabToSpawn;
	public bool fillMeUp;
	public bool unloadMe;
	public Vector3 scale = Vector3.one * 10;

	/// <summary>
	/// This list is not serialized, so copies made before a reload are forgotten and UnloadMe
	/// leaves them in place.
	/// </summary>
	private List<GameObject> allSpawns = new List<GameObject>();

	// Use this for initialization
	void Start ()
	{
		fillMeUp = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Used for editor testing
		if(fillMeUp)
		{
			FillMeUp();
			fillMeUp = false;
		}

		// Used for editor testing
		if(unloadMe)
		{
			UnloadMe();
			unloadMe = false;
		}
	}

	private void FillMeUp()
	{
		for(int i = 0; i < this.transform.childCount; i++)
		{
			GameObject spawn = GameObject.Instantiate(prefabToSpawn) as GameObject;
			spawn.transform.parent = this.transform.GetChild(i).transform;
			spawn.transform.localPosition = Vector3.zero;
			spawn.transform.localRotation = Quaternion.identity;
			spawn.transform.localScale = scale;
			allSpawns.Add(spawn);
		}
	}

	private void UnloadMe()
	{
		for(int i = 0; i < allSpawns.Count; i++)
		{
			GameObject.DestroyImmediate(allSpawns[i]);
		}
		
		allSpawns.Clear();
	}
}

/*
 * Soft restart: RestartNow starts a coroutine, ignored while one is already running, that loads
 * the "Empty" scene and sets AssetBundleManager's shouldClearCachedAssetBundles. It then
 * deactivates and destroys every object not named like this one, kills and clears all DOTween
 * tweens, reloads "Root", unloads unused assets and finally destroys its own object. Initialze
 * must have been called first so that this object outlives the scene loads the coroutine waits
 * through.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Handles getting the entire application restarted without actually restarting the application
/// </summary>
public class RestartApplication : MonoBehaviour
{
	public GameObject[] allObjects;
	
	private bool _isRestarting;
	
	public void Initialze()
	{
		// Dont need to do anything, just a formality of a component
		DontDestroyOnLoad (gameObject);
	}

	public void RestartNow()
	{
		if (!_isRestarting)
		{
			StartCoroutine ("__RestartNow");
		}
	}
	
	private System.Collections.IEnumerator __RestartNow()
	{
		_isRestarting = true;

		// Remove the root scene
		Application.LoadLevel("Empty");
		while (Application.isLoadingLevel)
		{
			yield return new WaitForEndOfFrame ();
		}

		AssetBundleManager.Instance.shouldClearCachedAssetBundles = true;
		// FindObjectsOfType returns only active objects, so anything already inactive is neither
		// disabled nor destroyed, and objects sharing this object's name are kept.
		allObjects = FindObjectsOfType<GameObject>();

		for (int i = 0; i < allObjects.Length; i++)
		{
			if (allObjects [i].name != gameObject.name)
			{
				allObjects [i].SetActive (false);
			}
		}

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		for (int i = 0; i < allObjects.Length; i++)
		{
			if (allObjects [i] != null)
			{
				if (allObjects [i].name != gameObject.name)
				{
					Destroy(allObjects [i]);
				}
			}
		}
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// Clear all tween shit
		DOTween.KillAll(true);
		DOTween.Clear(true);

		// Load the root scene again
		Application.LoadLevel ("Root");
		while (Application.isLoadingLevel) 
		{
			yield return new WaitForEndOfFrame ();
		}

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		Resources.UnloadUnusedAssets();

		yield return new WaitForEndOfFrame();
		
		// Now just destroy this component
		Destroy(this.gameObject);
		_isRestarting = false;
	}
}

using UnityEngine;

/// <summary>
/// Base Singleton which finds the instance of T in the scene and logs an error if there is none.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T _instance ;

	public static T Instance 
	{
		get 
		{
			if (_instance == null) 
			{
				_instance = (T) FindObjectOfType(typeof(T));

				 if (_instance == null) 
				 {
                     Debug.LogError("An instance of " + typeof(T) + 
					       " is needed in the scene, but there is none.");
				 }
			}

			return _instance;
		}
	}

	void OnDestroy () 
	{
		_instance = null;
	}
}

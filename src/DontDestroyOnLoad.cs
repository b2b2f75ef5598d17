/*
 * Keeps the attached GameObject alive across scene loads.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour {	
	
	private void Awake() {
		DontDestroyOnLoad(this.gameObject);
	}
}

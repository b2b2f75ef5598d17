/*
 * Restarts every child particle system together and deactivates the object once the longest of
 * their durations has passed.
 */
using UnityEngine;
using System.Collections;

public class EnemyDeathParticles : MonoBehaviour
{
	public bool IsActive { get; private set; }
	
	private IEnumerator coroutine;
	
	public void Activate() {
			// Stopping the previous timer keeps an earlier activation from hiding the object too
			// soon when Activate is called again.
			if (coroutine != null) {
				StopCoroutine(coroutine);
			}
			IsActive = true;
			gameObject.SetActive(true);
			float maxDuration = 0;
			ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < systems.Length; ++i) {
				systems[i].Clear();
				systems[i].Play();
				// With durations of 1.0 and 2.5 seconds, maxDuration becomes 2.5. With no child
				// systems, it stays 0.
				if (systems[i].duration > maxDuration) {
					maxDuration = systems[i].duration;
				}
			}
			coroutine = __DeactivateAfterTime(maxDuration);
			StartCoroutine(coroutine); 
	}
	
	public void Deactivate() {
		gameObject.SetActive(false);
		IsActive = false;
	}
	
	public IEnumerator __DeactivateAfterTime(float time) {
		yield return new WaitForSeconds(time);
		Deactivate();
	}
}

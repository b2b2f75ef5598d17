using System;
using System.Collections;
using UnityEngine;

/// <summary>Runs an action on a behaviour after a delay in seconds.</summary>
public static class CoroutineEx
{
	public static Coroutine StartCoroutine(MonoBehaviour pHost, Action pAction, float pDelay)
	{
		return pHost.StartCoroutine(__DelayedAction(pAction, pDelay));
	}

	private static IEnumerator __DelayedAction(Action pAction, float pDelay)
	{
		yield return new WaitForSeconds(pDelay);
		pAction();
	}
}

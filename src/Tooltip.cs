/*
 * A Button that shows a tooltip after being held: pressing starts a timer coroutine, and releasing
 * or leaving the button stops it and hides the tooltip.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Tooltip : Button 
{
	public static float TIME_TO_TOOLTIP = 1f; //1 second

	public string textToShow;

	public override void OnPointerDown( PointerEventData eventData)
	{
		base.OnPointerDown(eventData);

		// The coroutine is started by name so that StopCoroutine("__Timer") in the exit and up
		// handlers can cancel it.
		StartCoroutine("__Timer");
	}

	public override void OnPointerExit (PointerEventData eventData)
	{
		base.OnPointerExit (eventData);

		StopCoroutine("__Timer");

		Singleton<TooltipManager>.Instance.Hide();
	}

	public override void OnPointerUp( PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		
		StopCoroutine("__Timer");
		
		Singleton<TooltipManager>.Instance.Hide();
	}

	IEnumerator __Timer()
	{
		float currentT = 0f;

		while (currentT < TIME_TO_TOOLTIP)
		{
			// It counts unscaled time, so the one-second hold still elapses when Time.timeScale is
			// zero or slowed.
			currentT += Time.unscaledDeltaTime;
			yield return new WaitForEndOfFrame();
		}

		Singleton<TooltipManager>.Instance.Show(textToShow);
	}
}

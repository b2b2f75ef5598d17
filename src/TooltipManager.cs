/*
 * A singleton that places and fills the shared tooltip object, using the first touch if there is
 * one, else the mouse; with neither, Show does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TooltipManager : Singleton<TooltipManager> 
{
	public GameObject tooltipGO;
	public Text tooltipText;

	public RectTransform tooltipRectTransform;
	private RectTransform tooltipGORectTransform;

	public void Show(string pText)
	{
	    tooltipGORectTransform = tooltipGO.GetComponent<RectTransform>();

		if (Input.touchCount > 0)
		{
			tooltipGO.SetActive(true);	
			// The tooltip is shifted up by 10% of the screen width, e.g. 108 units on a 1080-wide
			// screen, so it sits above the finger or cursor.
			tooltipGORectTransform.anchoredPosition = (Input.touches[0].position + (new Vector2(0, Screen.width * 0.1f)));
			VerifyPosition();

			tooltipText.text = pText;
		} else if (Input.mousePresent == true) {
			tooltipGO.SetActive(true);	
			tooltipGORectTransform.anchoredPosition = Input.mousePosition;
            tooltipGORectTransform.anchoredPosition += new Vector2(0, Screen.width * 0.1f);
			VerifyPosition();
			
			tooltipText.text = pText;
		}
	}

	void VerifyPosition()
	{
	}

	public void Hide()
	{
		tooltipGO.SetActive(false);
	}
	
}

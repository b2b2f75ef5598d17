/*
 * Counts a UILabel up from a start number to a target with growing steps and an optional suffix;
 * an override text is shown instead and skips the count.
 */
using UnityEngine;
using System.Collections;

public class TypeWriterNumber : MonoBehaviour {
	public float delay = 0.001f;
	public UILabel labelComponent;
	public bool addRandom = false;
	
	private int startingNumber;
	private int targetNumber;
	private int lastTargetNumber;
	private string overrideText;
	private string stringAtEnd;

	public void ChangeNumber(int pStartingNumber, int pTargetNumber, string pOverrideText = "", string pStringAtEnd = "")
	{
		if (labelComponent == null)
			labelComponent = GetComponent<UILabel>();
		
		overrideText = pOverrideText;
		stringAtEnd = pStringAtEnd;

		if (overrideText != string.Empty)
		{
			labelComponent.text = pOverrideText;
		} else {
			labelComponent.text = string.Empty + pTargetNumber + " " + pStringAtEnd;		
		}

		targetNumber = pTargetNumber;
		startingNumber = pStartingNumber;

		if (overrideText == string.Empty)
		{
			StartTyping();
		}
	}
	
	public void StartTyping()
	{
		if (labelComponent == null)
			labelComponent = GetComponent<UILabel>();

		if (stringAtEnd == string.Empty)
		{
		    // With no suffix, the target is read back from the label, which ChangeNumber has just
		    // set to the target number followed by a space.
		    targetNumber = (int)CSVLoader.ParseString(labelComponent.text);
		}
		   
		labelComponent.text = string.Empty + startingNumber;
		
		StartCoroutine("__StartTyping");
	}
	
	IEnumerator __StartTyping()
	{
		while( gameObject.activeInHierarchy == false )
			yield return new WaitForSeconds(0.2f);
		
		lastTargetNumber = targetNumber;
		
		int index = 0;
		int newNumber = startingNumber;
		
		int difference = targetNumber - startingNumber;
		
		// Integer division: each step adds index + difference/99, so the steps grow. From 0 to 200
		// the increment is 2, giving 2, 5, 9, 14 and so on until the target is reached or passed.
		int increments = difference/99;
		
		while (newNumber < targetNumber )
		{

			// Ends the count early if targetNumber no longer matches the value captured when this
			// run began.
			if (lastTargetNumber != targetNumber)
				break;

			newNumber += index + increments;
			labelComponent.text = string.Empty + newNumber + " " + stringAtEnd;
			index++;
			if (addRandom) 
			{
				yield return new WaitForSeconds(delay + (Random.Range(-0.07f, 0.12f)));
			}
			else {
				yield return new WaitForSeconds(delay);
			}
		}
		
		// Snaps to the exact target after an overshooting last step, or when the target is at or
		// below the start and the loop never ran.
		labelComponent.text = string.Empty + targetNumber + " " + stringAtEnd;
	}
	
}

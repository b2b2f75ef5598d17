/*
 * Reveals a Text label's content one character at a time in a coroutine and sets done once the
 * full string shows; Initialize captures the label's current text as the target.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TypeWriter : MonoBehaviour {
	public float delay = 0.01f;
	public Text labelComponent;
	public bool addRandom = false;
	public bool done = false;
	
	string targetText;

	public void Initialize()
	{
	    if (labelComponent == null)
			labelComponent = GetComponent<Text>();

	    targetText = labelComponent.text;
	}
	
	public void ChangeText( string pNewText )
	{
		targetText = pNewText;

		StartTyping();
	}
	
	public void StartTyping()
	{
		if (labelComponent == null)
			labelComponent = GetComponent<Text>();
		
		// Stops an earlier run so only one coroutine writes the label.
		StopCoroutine("__StartTyping");
		if (this.gameObject != null && gameObject.activeInHierarchy == true)
			StartCoroutine("__StartTyping");
	}
	
	IEnumerator __StartTyping()
	{
		labelComponent.text = string.Empty;
		done = false;

		while( gameObject.activeInHierarchy == false )
			yield return new WaitForSeconds(0.2f);
		
		int index = 0;
		while ( labelComponent.text != targetText )
		{
			if (index > targetText.Length-1)
			{
				labelComponent.text = targetText;
				break;
			}
			// Remove(index) keeps the first index characters: for "abc" the label shows "", "a",
			// "ab", then index 3 passes the end and the whole text is set.
			labelComponent.text = targetText.Remove(index);
			index++;
			if (addRandom)
			{
				yield return new WaitForSeconds(delay + (Random.Range(-0.07f, 0.12f)));
			}
			else {
				yield return new WaitForSeconds(delay);
			}
			 
			
		}
		done = true;
	}
	
}

/*
 * When saveMe is ticked in the inspector, the next Update serializes myCastleLayout, logs, and
 * clears the flag; the XML string is not kept.
 */
using UnityEngine;

public class XMLTestLoader : MonoBehaviour
{
	public CastleLayout myCastleLayout;

	public bool saveMe;

	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(saveMe)
		{
			XMLCastleLayoutWriter writer = new XMLCastleLayoutWriter();
			writer.WriteCastleLayout(myCastleLayout);
			Debug.Log ("SAVED!");
			saveMe = false;
		}

	}
}

using UnityEngine;

/// <summary>The game's wrapper over the device's extra services: web pages open with the system browser.</summary>
public class EtceteraComboManager : Singleton<EtceteraComboManager>
{
	public void ShowWebPage(string pURL)
	{
		Application.OpenURL(pURL);
	}
}

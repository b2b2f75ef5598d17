/*
 * Opens an external details page and records in PlayerPrefs that the email prompt was shown.
 */
using UnityEngine;

public class EmailPromptWindow : Panel
{
	public void BtnAction_Details()
	{
		Application.OpenURL("http://www.gamestudio.example/#!games/cqsm");
		PlayerPrefs.SetInt(PlayerData.PP_EMAIL_PROMPT_SHOWN, 1);
	}
}

/*
 * Serializable announcement record whose constructor fills placeholder title, body and link values
 * with the notification turned off.
 */
using UnityEngine;

[System.Serializable]
public class AnnouncementData
{
	public bool showNotification;
	public string titleText;
	public string bodyText;
	public string url;

	public AnnouncementData()
	{
		showNotification = false;
		titleText = "Title Text";
		bodyText = "Body Text";
		url = "http://www.announcements.example";
	}

}

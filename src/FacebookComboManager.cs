/*
 * Every social-network call here has an empty body or returns a fixed value: no session is ever
 * valid, tokens and launch URLs are empty, and permissions come back null, so callers can invoke
 * it without effect.
 */
using System.Collections.Generic;

public class FacebookComboManager : Singleton<FacebookComboManager>
{
	public void Initialize()
	{
	}

	public string GetAppLaunchURL()
	{
		return string.Empty;
	}

	public void Login()
	{
		LoginWithReadPermissions(new string[0]);
	}

	public void LoginWithReadPermissions(string[] pPermissions)
	{
	}

	public void ReauthorizeWithReadPermissions(string[] pPermissions)
	{
	}

	public bool IsSessionValid()
	{
		return false;
	}

	public string GetAccessToken()
	{
		return string.Empty;
	}

	public List<object> GetSessionPermissions()
	{
		// Callers must handle null here, not an empty list.
		return null;
	}

	public void Logout()
	{
	}

	public void ShowDialog(string pDialogType, Dictionary<string, string> pOptions)
	{
	}

	public void ShowFacebookShareDialog(Dictionary<string, object> pParameters)
	{
	}

	public void SetAppVersion(string pVersion)
	{
	}

	public void LogEvent(string pEventName, Dictionary<string, object> pParameters = null)
	{
	}

	public void LogEvent(string pEventName, double pValueToSum, Dictionary<string, object> pParameters = null)
	{
	}
}

/*
 * Panel whose retry button hands the reconnect attempt to the menu manager.
 */
using UnityEngine;

public class ReconnectWindow : Panel
{
	public void BtnAction_RetryConnection()
	{
		Singleton<MenuManager>.Instance.BtnAction_RetryNetConnection();
	}
}

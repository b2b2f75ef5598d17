/*
 * The server clock behind GameManager.netSyncClock: NowTime is the server's UTC time, kept as the
 * offset between the last server reading (PHPConnectManager.onUTCNowReceive, "yyyy-MM-dd HH:mm:ss"
 * or the colon format) and the device's UTC clock, so it runs on from the last sync. Before the
 * first sync, or after a failed one, it is the device's UTC time.
 */
using System;
using UnityEngine;

[Serializable]
public class NetSyncClock
{
	private TimeSpan _serverOffset = TimeSpan.Zero;

	public DateTime NowTime {
		get { return DateTime.UtcNow + _serverOffset; }
	}

	public void OnUTCNowReceive(string pData)
	{
		DateTime serverNow = GameManager.StringToDateTime(pData, true);	// "Fail" reads as none

		if (serverNow == DateTime.MinValue)
		{
			Debug.LogWarning("NetSyncClock: no server time (" + pData + "), running on the last sync.");
			return;
		}

		_serverOffset = serverNow - DateTime.UtcNow;
		Debug.Log("NetSyncClock: synced to server UTC " + serverNow.ToString("yyyy-MM-dd HH:mm:ss"));
	}
}

using UnityEngine;

/// <summary>A castle on the PvP world map: the player who owns it (the local player or an opponent).</summary>
public class MultiplayerCity : MonoBehaviour
{
	public PlayerData thisCityOwner;

	public void Initialize(PlayerData pCityOwner)
	{
		thisCityOwner = pCityOwner;
	}
}

/*
 * Event payload that carries the CastleObject passed in when it is constructed.
 */
using UnityEngine;

public class CastleObjectReadyGameEventData : GameEventData
{
	public CastleObject castleObject;

	public CastleObjectReadyGameEventData(CastleObject pCastleObject)
	{
		castleObject = pCastleObject;
	}
}

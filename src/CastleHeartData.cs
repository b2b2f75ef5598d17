/*
 * Actor data for the castle heart that adds resource storage caps and a survival time, with a copy
 * that carries these fields when the source is also castle heart data.
 */
using UnityEngine;

public class CastleHeartData : ActorData
{
	public int goldStorageMax;
	public int woodStorageMax;
	public int ironStorageMax;
	public int elixirStorageMax;
	
	public const int DEFAULT_END_TIME_SECONDS = 180;
	public int minTimeSeconds = DEFAULT_END_TIME_SECONDS; // Time that the player must survive to win


	/// <summary>
	/// Float view of minTimeSeconds; the default 180 gives 180f.
	/// </summary>
	public float TimeLimitSeconds
	{
		get
		{
			return minTimeSeconds;
		}
	}

	/// <summary>
	/// Base fields are copied from any ActorData, but the storage caps and the time are copied only
	/// from a CastleHeartData and otherwise keep their current values.
	/// </summary>
	public override void Copy(ActorData pCharacterData)
	{
		base.Copy(pCharacterData);
		CastleHeartData _tmpCastleHeartData = pCharacterData as CastleHeartData;
		if (_tmpCastleHeartData != null)
		{
			goldStorageMax = _tmpCastleHeartData.goldStorageMax;
			woodStorageMax = _tmpCastleHeartData.woodStorageMax;
			ironStorageMax = _tmpCastleHeartData.ironStorageMax;
			elixirStorageMax = _tmpCastleHeartData.elixirStorageMax;
			
			minTimeSeconds = _tmpCastleHeartData.minTimeSeconds;
		}
	}
}

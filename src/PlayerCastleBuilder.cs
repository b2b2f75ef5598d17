/*
 * Provides the player-side DevCastleBuilder whose PHP hooks forward room and placeable changes to
 * PHPConnectManager requests. New rooms and objects return the request's action.connect_id,
 * removals are sent as sell requests, and PHPPutAllUserData does nothing.
 */
using UnityEngine;

public class PlayerCastleBuilder : DevCastleBuilder
{
	public override void Initialize(LevelDetails pLevelData)
	{
		base.Initialize(pLevelData);
	}

	public override void PHPSendRoomData(RoomLayoutData pData)
	{
		PHPConnectManager.Instance.SendRequest_PutRoomData(pData);
	}

	public override void PHPRemoveRoom(RoomLayoutData pData){
		PHPConnectManager.Instance.SendRequest_SellRoom(pData);
	}

	public override void PHPRemoveObject(PlaceableData pData){
		PHPConnectManager.Instance.SendRequest_SellPlaceable(pData);
	}
	
	public override int PHPSendNewObject(PlaceableData pData)
	{
		PHPRequest newObjReq = PHPConnectManager.Instance.SendRequest_NewPlaceableCreation(pData);

		return newObjReq.action.connect_id;
	}

	public override int PHPSendNewRoom(RoomLayoutData pData)
	{
		PHPRequest newRmReq = PHPConnectManager.Instance.SendRequest_NewRoomCreation(pData);
		
		return newRmReq.action.connect_id;
	}

	public override void PHPPutPlaceableData(PlaceableData pData)
	{
		PHPConnectManager.Instance.SendRequest_PutPlaceableData(pData);
	}

	public virtual void PHPPutAllUserData(PlayerData pData)
	{}
}

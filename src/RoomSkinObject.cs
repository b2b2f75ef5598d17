/*
 * Drives one entry of the room-skin list. It shows the skin's name and picture, and either the
 * equip and unequip buttons or the price and level requirement, depending on ownership and on the
 * skin equipped in the selected room. Each entry subscribes to the skin-update event in Start and
 * unsubscribes in OnDestroy. Every buy, sell, equip and unequip broadcasts that event, so all
 * entries refresh together after any change. Room changes are sent with the castle builder's room
 * call, and ownership changes with the owned-item request.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoomSkinObject : MonoBehaviour
{

	public MapEditorInterface mapEditorInterface;
    public TextMeshProUGUI skinNameLabel;
	public Image skinImage;

	public TextMeshProUGUI priceSoftCost;
	public TextMeshProUGUI priceHardCost;
	public TextMeshProUGUI priceWoodCost;
	public TextMeshProUGUI priceElixirCost;
	public TextMeshProUGUI priceIronCost;

	public TextMeshProUGUI unlockLevelLabel;

	public Button buyButton;
	public Button equipButton;
	public Button unequipButton;

	public GameObject pricesGameObject;
	public GameObject skinControlButtons;

    public SkinData skinData;


	private void Start()
	{
		Singleton<GameEventManager>.Instance.Subscribe(GameEventType.DidUpdateRoomSkin, UpdateState);
	}

	private void OnDestroy()
	{
		if ( Singleton<GameEventManager>.Instance != null )
		{
			Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.DidUpdateRoomSkin, UpdateState);
		}
	}

	public void UpdateState(GameEventData gameEventData = null)
	{
		// Room is null when nothing is selected or the selection has no PlaceableRoom; the
		// equipped checks below then fail.
		PlaceableRoom room = mapEditorInterface.curSelectedItem != null ? mapEditorInterface.curSelectedItem.GetComponent<PlaceableRoom>() : null;

		skinNameLabel.text = skinData.displayName;
		skinImage.sprite = Singleton<SpriteUtils>.Instance.GetSpriteForName(skinData.fileName);

		// Skin id 1 is always available and never shows a price. When it is equipped, its unequip
		// button is shown but locked, so the default skin cannot be removed.
		if(skinData.id == 1)
		{
			pricesGameObject.SetActive(false);
			skinControlButtons.SetActive(true);
			unlockLevelLabel.transform.parent.gameObject.SetActive(false);

			if(room != null && room.roomData.skinData.id == skinData.id)
			{
				unequipButton.gameObject.SetActive(true);
				unequipButton.interactable = false;
				equipButton.gameObject.SetActive(false);
			}
			else
			{
				equipButton.gameObject.SetActive(true);
				unequipButton.gameObject.SetActive(false);
			}

			return;
		}

		// An owned skin shows whichever of equip or unequip fits the selected room.
		if(Singleton<GameManager>.Instance.playerData.HasRoomSkin(skinData.id))
		{
			skinControlButtons.SetActive(true);
			pricesGameObject.SetActive(false);
			unlockLevelLabel.transform.parent.gameObject.SetActive(false);

			bool equipped = room != null && room.roomData.skinData.id == skinData.id;
			if(equipped)
			{
				equipButton.gameObject.SetActive(false);
				unequipButton.gameObject.SetActive(true);
			}
			else
			{
				equipButton.gameObject.SetActive(true);
				unequipButton.gameObject.SetActive(false);
			}
			return;
		}

		skinControlButtons.SetActive(false);
		pricesGameObject.SetActive(true);

        // Only a hard-cash price is used; the other amounts are zero, so the loop below hides
        // their rows.
        int softCashCost = 0;
        int hardCashCost = skinData.hardcost;
        int woodCost = 0;
        int ironCost = 0;
        int elixirCost = 0;

        // The two arrays must stay in the same order, since index i of prices fills label i.
        int[] prices = new int[] { softCashCost, hardCashCost, ironCost, woodCost, elixirCost };
		TextMeshProUGUI[] labels = new TextMeshProUGUI[] { priceSoftCost, priceHardCost, priceIronCost, priceWoodCost, priceElixirCost };

		for(int i = 0; i < prices.Length; ++i)
		{
			int price = prices[i];
			TextMeshProUGUI label = labels[i];
			// A row is shown only for a non-zero price; e.g. a hardcost of 50 shows only the
			// hard-cash row, reading 50.
			label.transform.parent.gameObject.SetActive(price != 0);
			label.text = price.ToString();   
		}

		bool playerHasEnoughLevel = Singleton<GameManager>.Instance.playerData.CastleHeartLevel >= skinData.unlockLvl;
		// The level requirement appears only while the Castle Heart is below the skin's unlock
		// level.
		unlockLevelLabel.transform.parent.gameObject.SetActive( !playerHasEnoughLevel );
		unlockLevelLabel.text = string.Format("LVL {0}", skinData.unlockLvl);
	}

	public void BtnAction_Equip()
	{
		// The button is locked while the skin is applied and sent.
		equipButton.interactable = false;

		PlaceableRoom room = mapEditorInterface.curSelectedItem.GetComponent<PlaceableRoom>();

		if(room == null)
		{
			return;
		}

		room.UpdateSkin(skinData);
		mapEditorInterface.castleBuilderScript.PHPSendRoomData(room.roomData);

		equipButton.interactable = true;        

        // The broadcast makes every entry run UpdateState, which swaps this entry to unequip and
        // moves other owned entries back to equip.
        Singleton<GameEventManager>.Instance.Broadcast(GameEventType.DidUpdateRoomSkin);
	}

	public void BtnAction_Buy()
	{
		if(Singleton<GameManager>.Instance.playerData.HasRoomSkin(skinData.id))
		{
			return;
		}

		// The ownership and level checks come before spending, so nothing is charged when the
		// purchase is refused.
		if(skinData.unlockLvl > Singleton<GameManager>.Instance.playerData.CastleHeartLevel)
		{
			AlertText.Show("Requires level " + skinData.unlockLvl + " Castle Heart", 2.0f);
			return;
		}

        int softCashCost = 0;
        int hardCashCost = skinData.hardcost;
        int woodCost = 0;
        int ironCost = 0;
        int elixirCost = 0;

        // A failed spend returns before ownership is recorded.
        if (!Singleton<GameManager>.Instance.SpendResources(softCashCost, hardCashCost, woodCost, ironCost, elixirCost, "purchase " + skinData.displayName))
		{
			return;
		}

		Singleton<GameManager>.Instance.playerData.BuyRoomSkin(skinData.id);

		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.DidUpdateRoomSkin);

		// The server is told of the new ownership after the local data changes.
		PHPConnectManager.Instance.SendRequest_PutUserOwnedItemData(Singleton<GameManager>.Instance.playerData.PlayerID);
	}

	public void BtnAction_Sell()
	{
        // The refund mirrors the purchase price: the full hard cost and zero of everything else.
        int softCashCost = 0;
        int hardCashCost = skinData.hardcost;
        int woodCost = 0;
        int ironCost = 0;
        int elixirCost = 0;

        Singleton<GameManager>.Instance.AwardSoftCash(softCashCost);
		Singleton<GameManager>.Instance.AwardHardCash(hardCashCost);
		Singleton<GameManager>.Instance.AwardIron(ironCost);
        Singleton<GameManager>.Instance.AwardWood(woodCost);
        Singleton<GameManager>.Instance.AwardElixir(elixirCost);

        Singleton<GameManager>.Instance.playerData.SellRoomSkin(skinData.id);

		// Every room in the castle layout, including the dock and heart rooms, is checked so that
		// no room keeps a skin the player no longer owns.
		List<RoomLayout> layouts = new List<RoomLayout>()
		{
			Singleton<GameManager>.Instance.playerData.MyCastleLayout.dockRoomLayout,
			Singleton<GameManager>.Instance.playerData.MyCastleLayout.heartRoomLayout,
		};
		layouts.AddRange(Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms);
		// The first entry in the skins list is the replacement skin, both here and in
		// BtnAction_Unequip.
		SkinData defaultSkinData = Singleton<DataManager>.Instance._skinsDataList[0];

		for(int i = 0; i < layouts.Count; ++i)
		{
			RoomLayout layout = layouts[i];
			PlaceableRoom room = mapEditorInterface.castleBuilderScript.GetPlaceableRoom(layout.roomData.playerRoomID);
			if(room.roomData.skinData.id == skinData.id)
			{
				room.UpdateSkin(defaultSkinData);
				mapEditorInterface.castleBuilderScript.PHPSendRoomData(room.roomData);
			}
		}

		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.DidUpdateRoomSkin);

		PHPConnectManager.Instance.SendRequest_PutUserOwnedItemData(Singleton<GameManager>.Instance.playerData.PlayerID);
	}

	public void BtnAction_Unequip()
	{
		unequipButton.interactable = false;

		PlaceableRoom room = mapEditorInterface.curSelectedItem.GetComponent<PlaceableRoom>();

		// A room already on skin id 1 is left alone.
		if(room == null || room.roomData.skinData.id == 1)
		{
			return;
		}

		SkinData defaultSkinData = Singleton<DataManager>.Instance._skinsDataList[0];
		room.UpdateSkin(defaultSkinData);
		mapEditorInterface.castleBuilderScript.PHPSendRoomData(room.roomData);

		unequipButton.interactable = true;

		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.DidUpdateRoomSkin);
	}
}

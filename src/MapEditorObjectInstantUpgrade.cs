/*
 * Shows the remaining delivery time and hard-cash price for a placeable object that is being
 * built, spawned or upgraded, and lets the player pay to finish it at once. Initialize must run
 * first. It stores the object and the actor data of its next upgrade, and derives the end time
 * from the last upgrade time plus the delivery minutes. Update then refreshes the countdown and
 * the price each frame until that end time passes. BtnAction_Upgrade spends the cash, restarts the
 * selected item's upgrade timer at the synced current time and sends the placeable data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorObjectInstantUpgrade : Panel
{
	public Text upgradingToText;
	public Text objectNameText;
	public Text timerText;
	public Text upgradeCost;
	public Text upgradeButtonText;
	public Button upgradeButton;
	public GameObject timerGO;

	private PlaceableData myObjectData;
	private ActorData myActorData;

	private DateTime startTime;
	private DateTime endTime;

	public void BtnAction_Upgrade()
	{
		GameManager gameManagerInstance = Singleton<GameManager>.Instance;

		if (myObjectData != null && myActorData != null && gameManagerInstance.SpendHardCash(myObjectData.CurrentDeliveryCost(myActorData), false, "upgrade " + myActorData.displayName, true))
		{
			// Clearing the object data first stops Update from touching the labels while the
			// screen closes.
			this.myObjectData = null;

			MapEditorInterface mapEditorInterface = UnityEngine.Object.FindObjectOfType<MapEditorInterface>();

			// The timer starts at the synced clock's current time, and the selected item's updated
			// data is then sent to the server.
			mapEditorInterface.curSelectedItem.InitializeUpgradeTimer(gameManagerInstance.netSyncClock.NowTime, true, true);
			
			PHPConnectManager.Instance.SendRequest_PutPlaceableData(mapEditorInterface.curSelectedItem.PlaceableObjData);
			
			this.PopScreen();
		}
	}

	public void Initialize(PlaceableData pObjectData)
	{
		if (pObjectData != null)
		{
			this.myObjectData = pObjectData;
			this.myActorData = Singleton<DataManager>.Instance.GetActorDataFromNextUpgradedPlaceableData(myObjectData);

			this.objectNameText.text = myActorData.displayName;
			this.timerGO.SetActive(true);

			this.startTime = GameManager.StringToDateTime(myObjectData.lastUpgradeTime);
			// deliverTime counts minutes; e.g. a last upgrade at 10:00 with a deliverTime of 90
			// gives an end time of 11:30.
			this.endTime = this.startTime.AddMinutes(myActorData.deliverTime);

			this.upgradeCost.text = "x" + pObjectData.CurrentDeliveryCost(myActorData);

			this.upgradeButton.interactable = true;

			// Level 0 gets spawn or build wording, with spawning for monsters and building for
			// every other type; any higher level gets upgrade wording.
			if (this.myObjectData.upgradeLvl == 0)
			{
				if (this.myObjectData.objectType == ActorType.Monster)
				{
					this.upgradingToText.text = "Spawning:";
					this.upgradeButtonText.text = "Spawn instantly";
				}
				else
				{
					this.upgradingToText.text = "Building:";
					this.upgradeButtonText.text = "Build instantly";
				}
			}
			else
			{
				this.upgradingToText.text = "Upgrading To:";
				this.upgradeButtonText.text = "Upgrade instantly";
			}
		}
	}

	public void Update()
	{
		if (this.myObjectData != null)
		{
			GameManager gameManagerInstance = Singleton<GameManager>.Instance;
			if (this.endTime > gameManagerInstance.netSyncClock.NowTime)
			{
				TimeSpan time = this.endTime - gameManagerInstance.netSyncClock.NowTime;
				this.timerText.text = GameManager.TimeSpanToString(time);
				// The price is recomputed every frame rather than kept from Initialize.
				this.upgradeCost.text = "x" + myObjectData.CurrentDeliveryCost(myActorData);
			}
			else
			{
				// Once the end time is reached, the timer hides and the button locks, so the
				// instant purchase is no longer offered.
				this.timerGO.SetActive(false);
				this.upgradeButton.interactable = false;
				this.upgradingToText.text = "Upgraded To:";
			}
		}
	}
}

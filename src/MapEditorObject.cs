/*
 * Sets up one shop tile for a placeable object: its icon and name, how many are built against the
 * limit for the current castle heart level, a locked overlay when the heart level is below the
 * unlock level, and its nonzero costs. Initialize wires the place button either to the shop's
 * object-click handler or, when the tile is locked or at its limit, to BtnAction_Lock, which
 * offers a heart upgrade or an instant upgrade. The info button opens the matching info window for
 * the actor type.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MapEditorObject : MonoBehaviour
{
	/// <summary>
	/// White at 20% alpha; tinting both the icon and the background with it greys out tiles that
	/// cannot be placed.
	/// </summary>
	public static Color lockedColor = new Color(1f, 1f, 1f, 0.2f);

	public Image itemIconImage;

	public Image itemBgImage;

	public Button placeButton;

	public TextMeshProUGUI itemName;

	public TextMeshProUGUI itemLimit;

	public GameObject lockedGO;

	public TextMeshProUGUI textUnlockLevel;

	public GameObject maxBuildingCountGO;

	public GameObject softCashGO;

	public TextMeshProUGUI softCashText;

	public GameObject hardCashGO;

	public TextMeshProUGUI hardCashText;

	public GameObject woodGO;

	public TextMeshProUGUI woodText;

	public GameObject ironGO;

	public TextMeshProUGUI ironText;

	public GameObject elixirGO;

	public TextMeshProUGUI elixirText;

	public TextMeshProUGUI freeBuyText;

	public ActorData objectData;

	public bool isFreeBuy;

	private MapEditorShop mapEditorShop;

	public void BtnAction_Info()
	{
		switch (objectData.actorType)
		{
		case ActorType.Defense:
			Singleton<MenuManager>.Instance.DisplayMapEditorDefenseInfoWindow(objectData);
			break;
		case ActorType.Monster:
			Singleton<MenuManager>.Instance.DisplayEnemyInfoPopup(objectData as CharacterData);
			break;
		case ActorType.RevGen:
			Singleton<MenuManager>.Instance.DisplayMapEditorRevGenInfoWindow(objectData as RevGenData);
			break;
		case ActorType.Room:
			Singleton<MenuManager>.Instance.DisplayRoomInfoWindow(objectData);
			break;
		}
	}

	public void BtnAction_Lock()
	{
		// If the heart is not upgrading, the upgrade window is tried, and a false result shows the
		// max-level alert. If the heart is upgrading, the instant-upgrade window for the heart is
		// offered instead.
		if (!mapEditorShop.mapEditorInterface.castleBuilderScript.Heart.IsUpgrading)
		{
			if (!Singleton<MenuManager>.Instance.DisplayMapEditorCastleHeartUpgradeWindow())
			{
				AlertText.Show("Max Castle Heart Level Reached", 2f);
			}
		}
		else
		{
			Singleton<MenuManager>.Instance.DisplayMapEditorObjectInstantUpgradeWindow(mapEditorShop.mapEditorInterface.castleBuilderScript.Heart.PlaceableObjData);
		}
	}

	public void Initialize(ActorData pMapEditorObjectData, MapEditorShop pInterface, bool pIsFreeBuy = false)
	{
		// Free buy applies only while the map-editor tutorial is active, whatever the caller
		// passes.
		isFreeBuy = (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor) && pIsFreeBuy);
		// Clearing the place button's listeners first stops place handlers from stacking when a
		// tile is re-initialized.
		placeButton.onClick.RemoveAllListeners();
		mapEditorShop = pInterface;
		if (pMapEditorObjectData != null)
		{
			objectData = pMapEditorObjectData;
			itemName.text = objectData.displayName;
			CanvasGroup component = GetComponent<CanvasGroup>();
			itemIconImage.sprite = Singleton<SpriteUtils>.Instance.GetMapEditorSprite(objectData);
			// The dev level editor bypasses the unlock level.
			if (Singleton<GameManager>.Instance.IsDevLevelEditorActive || Singleton<GameManager>.Instance.playerData.CastleHeartLevel >= pMapEditorObjectData.unlockLvl)
			{
				lockedGO.SetActive(false);
				if (component != null)
				{
					component.alpha = 1f;
				}
				int maxCount = pMapEditorObjectData.MaxBuildingCountAtLevel(Singleton<GameManager>.Instance.playerData.CastleHeartLevel);
				// A negative maximum means no limit, so the count label is blanked and the tile
				// stays placeable. Otherwise 3 built against a maximum of 3 shows 3/3, greys the
				// tile and sends clicks to BtnAction_Lock, while 2 of 3 stays placeable.
				if (maxCount >= 0)
				{
					int builtCount = pInterface.mapEditorInterface.NumberOfObjectsInCastle(pMapEditorObjectData.id, pMapEditorObjectData.actorType);
					itemLimit.text = builtCount + "/" + maxCount;
					if (builtCount >= maxCount)
					{
						maxBuildingCountGO.SetActive(true);
						itemIconImage.color = lockedColor;
						itemBgImage.color = lockedColor;
						placeButton.onClick.AddListener(delegate
						{
							BtnAction_Lock();
						});
					}
					else
					{
						maxBuildingCountGO.SetActive(false);
						itemIconImage.color = Color.white;
						itemBgImage.color = Color.white;
						placeButton.onClick.AddListener(delegate
						{
							pInterface.BtnAction_MapEditorObjectClick(this);
						});
					}
				}
				else
				{
					itemLimit.text = string.Empty;
					maxBuildingCountGO.SetActive(false);
					itemIconImage.color = Color.white;
					itemBgImage.color = Color.white;
					placeButton.onClick.AddListener(delegate
					{
						pInterface.BtnAction_MapEditorObjectClick(this);
					});
				}
			}
			else
			{
				lockedGO.SetActive(true);
				textUnlockLevel.text = "Lvl " + pMapEditorObjectData.unlockLvl;
				itemIconImage.color = lockedColor;
				itemBgImage.color = lockedColor;
				placeButton.onClick.AddListener(delegate
				{
					BtnAction_Lock();
				});
				if (component != null)
				{
					// A locked tile is dimmed twice over: the canvas group drops to 0.75 and the
					// icon and background take lockedColor.
					component.alpha = 0.75f;
				}
				itemLimit.text = string.Empty;
				maxBuildingCountGO.SetActive(false);
			}
			// Each cost badge shows only for a positive cost and never during a free buy, so a
			// free tile shows no prices.
			freeBuyText.enabled = isFreeBuy;
			if (objectData.costSC > 0 && !isFreeBuy)
			{
				softCashGO.SetActive(true);
				softCashText.text = string.Empty + objectData.costSC;
			}
			else
			{
				softCashGO.SetActive(false);
			}
			if (objectData.costHC > 0 && !isFreeBuy)
			{
				hardCashGO.SetActive(true);
				hardCashText.text = string.Empty + objectData.costHC;
			}
			else
			{
				hardCashGO.SetActive(false);
			}
			if (objectData.costWood > 0 && !isFreeBuy)
			{
				woodGO.SetActive(true);
				woodText.text = string.Empty + objectData.costWood;
			}
			else
			{
				woodGO.SetActive(false);
			}
			if (objectData.costIron > 0 && !isFreeBuy)
			{
				ironGO.SetActive(true);
				ironText.text = string.Empty + objectData.costIron;
			}
			else
			{
				ironGO.SetActive(false);
			}
			if (objectData.costElixir > 0 && !isFreeBuy)
			{
				elixirGO.SetActive(true);
				elixirText.text = string.Empty + objectData.costElixir;
			}
			else
			{
				elixirGO.SetActive(false);
			}
		}
		// Every child button, including the place and info buttons, gets a click sound. This step
		// runs even when pMapEditorObjectData is null, which leaves every other field unchanged.
		Button[] componentsInChildren = base.gameObject.GetComponentsInChildren<Button>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].onClick.RemoveListener(PlayButtonClickSound);
			componentsInChildren[i].onClick.AddListener(PlayButtonClickSound);
		}
	}

	private void PlayButtonClickSound()
	{
		Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("SFX_ButtonClick"), AudioPriority.Menu, 0f, false);
	}
}

/*
 * Drives a five-tab build shop for the map editor: defenses, resource generators, monsters, rooms
 * and decor. Selecting a tab recycles the shown item views into a pool, then spawns one view for
 * each DataManager entry that is at upgrade level 1 and not hidden, parented to the scroll
 * content. Clicking an item checks build capacity and cost, then hands the actor data to
 * MapEditorInterface for placement and closes the shop once placement starts. Initialize must run
 * first, because it creates the pool and active lists that the other methods use.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapEditorShop : UniversalShop {

	/// <summary>
	/// Holds views waiting for reuse, parked under the shop's object pool transform;
	/// SpawnMapEditorObject takes them from the front.
	/// </summary>
	List<MapEditorObject> mapEditorObjectPool;
	/// <summary>
	/// Holds the views currently shown in the scroll content; ClearShop returns all of them to the
	/// pool.
	/// </summary>
	List<MapEditorObject> activeMapEditorObjects;

	public MapEditorInterface mapEditorInterface;
	
	public static string narratorDefensesMeassageText = "Build and upgrade your defenses to protect your castle heart and resources.";
	public static string narratorResourcesMeassageText = "Collect resources to buy equipment and castle upgrades.";
	public static string narratorMonstersMeassageText = "Use powerful dragons to hold back powerful enemies!";
	public static string narratorRoomsMeassageText = "Create a complex layout with multiple rooms to fool your opponents.";
	public static string narratorDecorMeassageText = "Customize your castle and theme your rooms with unique decor!";

	public void Initialize(UniversalShopInterface pUniversalShopInterface , MapEditorInterface pMapEditorInterface)
	{
		mapEditorInterface = pMapEditorInterface;
		Initialize(pUniversalShopInterface);
		shopInterface.SetActiveTabs(5);

		shopInterface.shopTabs[0].SetTabNameAndIcon("Defenses", shopInterface.GetIconSprite("df3_icon_shop_defense"));
		shopInterface.shopTabs[1].SetTabNameAndIcon("Resources", shopInterface.GetIconSprite("df3_icon_resource_gen"));
		shopInterface.shopTabs[2].SetTabNameAndIcon("Monsters", shopInterface.GetIconSprite("df3_icon_shop_monsters"));
		shopInterface.shopTabs[3].SetTabNameAndIcon("Rooms", shopInterface.GetIconSprite("df3_icon_dungeon"));
		shopInterface.shopTabs[4].SetTabNameAndIcon("Decor", shopInterface.GetIconSprite("df3_icon_decor"));

		// The lists must exist before any tab loads, because LoadTabContents calls ClearShop,
		// which iterates activeMapEditorObjects.
		mapEditorObjectPool = new List<MapEditorObject>();
		activeMapEditorObjects = new List<MapEditorObject>();

		shopInterface.ChangeSelectedTab(0);
	}

	public override void OnTabSelectedChange(int tabIndex)
	{
		// Reselecting the tab that is already selected is ignored, so its items are not rebuilt.
		// ReloadShopItems gets around this by calling LoadTabContents directly.
		if(tabIndex == shopInterface.selectedTabIndex)
			return;

		LoadTabContents(tabIndex);
	}

	/// <summary>
	/// Rebuilds the item list for one tab: every current view goes back to the pool, then each
	/// matching data entry gets a view and the tab's narrator text is set. An index outside 0 to 4
	/// leaves the shop empty and the narrator text unchanged.
	/// </summary>
	public void LoadTabContents(int tabIndex)
	{
		ClearShop();
		
		switch(tabIndex)
		{
			case 0: // defenses
			MapEditorObject spawnedMapEditorObject;
				for(int i=0;i<Singleton<DataManager>.Instance._defensesDataList.Count;i++)
				{
					// Only the first upgrade level of each entry is offered, and hidden entries
					// are skipped; e.g. a defense with levels 1 to 3 yields one view.
					if(Singleton<DataManager>.Instance._defensesDataList[i].upgradeLvl == 1
                        && !Singleton<DataManager>.Instance._defensesDataList[i].isHidden)
					{
						spawnedMapEditorObject =  SpawnMapEditorObject();
						spawnedMapEditorObject.Initialize( Singleton<DataManager>.Instance._defensesDataList[i], this, false);
						// Passing false keeps the view's local layout values rather than its world
						// position, so the view fits the scroll content layout.
						spawnedMapEditorObject.transform.SetParent(shopInterface.scrollRect.content, false);
						activeMapEditorObjects.Add(spawnedMapEditorObject);
					}
				}
				shopInterface.SetNarratorMessageText(narratorDefensesMeassageText);
			break;
			case 1: // resource generators
				for(int i=0;i<Singleton<DataManager>.Instance._revGensDataList.Count;i++)
				{
					if(Singleton<DataManager>.Instance._revGensDataList[i].upgradeLvl == 1
                        && !Singleton<DataManager>.Instance._revGensDataList[i].isHidden)
					{
						spawnedMapEditorObject =  SpawnMapEditorObject();
						spawnedMapEditorObject.Initialize( Singleton<DataManager>.Instance._revGensDataList[i], this, false);
						spawnedMapEditorObject.transform.SetParent(shopInterface.scrollRect.content, false);
						activeMapEditorObjects.Add(spawnedMapEditorObject);
					}
				}	
				shopInterface.SetNarratorMessageText(narratorResourcesMeassageText);		
			break;
			case 2: // monsters
				for(int i=0;i<Singleton<DataManager>.Instance._monsterCharDataList.Count;i++)
				{
					if(Singleton<DataManager>.Instance._monsterCharDataList[i].upgradeLvl == 1
                        && !Singleton<DataManager>.Instance._monsterCharDataList[i].isHidden)
					{
						spawnedMapEditorObject =  SpawnMapEditorObject();
						spawnedMapEditorObject.Initialize( Singleton<DataManager>.Instance._monsterCharDataList[i], this, false);
						spawnedMapEditorObject.transform.SetParent(shopInterface.scrollRect.content, false);
						activeMapEditorObjects.Add(spawnedMapEditorObject);
					}
				}
				shopInterface.SetNarratorMessageText(narratorMonstersMeassageText);
			break;
            case 3: // rooms
				for(int i=0;i<Singleton<DataManager>.Instance._roomsDataList.Count;i++)
				{
                    if (Singleton<DataManager>.Instance._roomsDataList[i].upgradeLvl == 1
                        && !Singleton<DataManager>.Instance._roomsDataList[i].isHidden)
					{
						spawnedMapEditorObject =  SpawnMapEditorObject();
						spawnedMapEditorObject.Initialize( Singleton<DataManager>.Instance._roomsDataList[i], this, false);
						spawnedMapEditorObject.transform.SetParent(shopInterface.scrollRect.content, false);
						activeMapEditorObjects.Add(spawnedMapEditorObject);
					}
				}
				shopInterface.SetNarratorMessageText(narratorRoomsMeassageText);
			break;
            case 4: // decor
				for(int i=0;i<Singleton<DataManager>.Instance._decorDataList.Count;i++)
				{
                    if (Singleton<DataManager>.Instance._decorDataList[i].upgradeLvl == 1
                        && !Singleton<DataManager>.Instance._decorDataList[i].isHidden)
					{
						spawnedMapEditorObject =  SpawnMapEditorObject();
						spawnedMapEditorObject.Initialize( Singleton<DataManager>.Instance._decorDataList[i], this, false);
						spawnedMapEditorObject.transform.SetParent(shopInterface.scrollRect.content, false);
						activeMapEditorObjects.Add(spawnedMapEditorObject);
					}
				}
				shopInterface.SetNarratorMessageText(narratorDecorMeassageText);
			break;
		}
			
		// The scroll resets to the left edge after each rebuild.
		shopInterface.scrollRect.horizontalNormalizedPosition = 0.0f;
	}

	public void BtnAction_MapEditorObjectClick(MapEditorObject mapEditorObject)
	{
		ActorData actorData = mapEditorObject.objectData;
		
		// Three gates run in order. First the editor must allow another build or upgrade. Then one
		// of these must hold: dev editor mode, a free item during the map editor tutorial, or
		// enough resources across all five costs. Finally placement must start before the shop
		// closes.
		if(mapEditorInterface.CanUpgradeOrBuildNewObject())
		{
			if(Singleton<GameManager>.Instance.IsDevLevelEditorActive || (mapEditorObject.isFreeBuy && Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor)) || Singleton<GameManager>.Instance.CheckIfEnoughResources(actorData.costSC, actorData.costHC, actorData.costWood, actorData.costIron, actorData.costElixir, true))
			{
				if(mapEditorInterface)
				{
					if(mapEditorObject.isFreeBuy && Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor))
					{
						// Flags the placement on the interface as a free buy; only this tutorial
						// case sets the flag, and it is not cleared here.
						mapEditorInterface.isFreeBuy = true;
					}
					
					// The shop closes only when the interface reports that placement began; on
					// false it stays open.
					if(mapEditorInterface.BtnAction_StartPlaceItem(actorData))
					{
						shopInterface.Close();
					}
				}
			}
		}
	}
	
	public void ReloadShopItems()
	{
		LoadTabContents(shopInterface.selectedTabIndex);
	}

	public void ClearShop()
	{
		for(int i=0;i<activeMapEditorObjects.Count;i++)
		{
			RecycleMapEditorObject(activeMapEditorObjects[i]);
		}
		activeMapEditorObjects.Clear();
	}
	
	public MapEditorObject SpawnMapEditorObject()
	{
		// Reuses the oldest pooled view when one exists; otherwise a fresh view is created from
		// the Resources prefab path. Returned views are not parented here, so callers must set the
		// parent.
		if(mapEditorObjectPool.Count > 0)
		{
			var mapEditorObject = mapEditorObjectPool[0];
			mapEditorObjectPool.Remove(mapEditorObject);
			return mapEditorObject;
		}
		else
		{
			GameObject newObject = Instantiate(Resources.Load("InterfaceObjects_New/MapEditorObject"), Vector3.zero, Quaternion.identity) as GameObject;
			return newObject.GetComponent<MapEditorObject>();
		}
	}
	
	public void RecycleMapEditorObject(MapEditorObject mapEditorObject)
	{
		// Moves the view under the pool transform so it leaves the scroll content; Initialize runs
		// again when the view is reused.
		mapEditorObject.transform.SetParent(shopInterface.objectPoolTransform);
		mapEditorObjectPool.Add(mapEditorObject);
	}
	
	public MapEditorObject SetFreeBuyMapEditorObject(string internalName)
	{
		
		// Finds the first shown item whose internal name matches and returns null when the item is
		// not on the current tab. A match is reinitialized with its free flag set to true.
		MapEditorObject mapEditorObject = activeMapEditorObjects.Find(x => x.objectData.internalName == internalName);
		
		if(mapEditorObject != null)
		{
			mapEditorObject.Initialize(mapEditorObject.objectData, this, true);
		}
		return mapEditorObject;
	}
}

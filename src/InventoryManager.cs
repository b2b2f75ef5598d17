/*
 * Holds the player's owned equipment in five lists, one per slot type, and keeps at most one entry
 * per item id: adding an id that is already owned replaces it only when the new upgrade level is
 * higher. An upgrade looks up the same id at the next level in DataManager and goes through that
 * same add, which can also push the owned list to the server through PHPConnectManager. Lookups
 * return owned entries or fall back to level-1 catalogue data, and they can filter by character
 * class. The jagged-array properties flatten each list into [id, level] pairs. Instance finds the
 * scene component lazily, and Awake sets it directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class InventoryManager : MonoBehaviour {

	private static InventoryManager _instance = null;
	/// <summary>
	/// Returns the cached component and searches the scene only while nothing is cached. If the
	/// search finds nothing, it logs and returns null, so a caller that runs before the object
	/// exists gets null.
	/// </summary>
	public static InventoryManager Instance
	{
		get{
			if (_instance == null)
			{
				_instance = FindObjectOfType<InventoryManager>();
				if (_instance == null)
					Debug.Log("Could not locate a InventoryManager object. You must have exactly one InventoryManager in the scene.");
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// When filled through AddEquipmentItem, each list holds at most one entry per id. Replacing an
	/// entry appends the new one at the end, so list order changes after an upgrade.
	/// </summary>
	public List<WeaponData> weaponsOwned;
	public List<ArmourData> headArmoursOwned;
	public List<ArmourData> topArmoursOwned;
	public List<ArmourData> bottomArmoursOwned;
	public List<PetData> petsOwned;

	public bool isOwnedItemsLoaded;

	/// <summary>
	/// Formats data like so: [[ID,Lvl],[ID,Lvl],][][] [][]
	/// </summary>
	/// <value>The weapons owned IDs and upgrade lvls.</value>
	public int [][] WeaponsOwnedIDsAndUpgradeLvls
	{
		get
		{
			// Each row is a new two-element array {id, upgradeLvl}. Weapons id 4 at level 3 and id
			// 7 at level 1 give [[4,3],[7,1]], and an empty list gives a zero-length array. The
			// four properties below build their rows the same way from their own lists.
			int[][] returnData = new int[weaponsOwned.Count][];
			for(int i = 0; i< returnData.Length; i++)
			{
				returnData[i] = new []{weaponsOwned[i].id, weaponsOwned[i].upgradeLvl};
			}
			
			return returnData;
		}
	}


	/// <summary>
	/// Formats data like so: [[ID,Lvl],[ID,Lvl],][][] [][]
	/// </summary>
	/// <value>The head armours owned IDs and upgrade lvls.</value>
	public int [][] HeadArmoursOwnedIDsAndUpgradeLvls
	{
		get
		{
			int[][] returnData = new int[headArmoursOwned.Count][];
			for(int i = 0; i< returnData.Length; i++)
			{
				returnData[i] = new []{headArmoursOwned[i].id, headArmoursOwned[i].upgradeLvl};
			}
			
			return returnData;
		}
	}

	/// <summary>
	/// Formats data like so: [[ID,Lvl],[ID,Lvl],][][] [][]
	/// </summary>
	/// <value>The top armours owned IDs and upgrade lvls.</value>
	public int [][] TopArmoursOwnedIDsAndUpgradeLvls
	{
		get
		{
			int[][] returnData = new int[topArmoursOwned.Count][];
			for(int i = 0; i< returnData.Length; i++)
			{
				returnData[i] = new []{topArmoursOwned[i].id, topArmoursOwned[i].upgradeLvl};
			}
			
			return returnData;
		}
	}

	/// <summary>
	/// Formats data like so: [[ID,Lvl],[ID,Lvl],][][] [][]
	/// </summary>
	/// <value>The bottom armours owned IDs and upgrade lvls.</value>
	public int [][] BottomArmoursOwnedIDsAndUpgradeLvls
	{
		get
		{
			int[][] returnData = new int[bottomArmoursOwned.Count][];
			for(int i = 0; i< returnData.Length; i++)
			{
				returnData[i] = new []{bottomArmoursOwned[i].id, bottomArmoursOwned[i].upgradeLvl};
			}
			
			return returnData;
		}
	}

	/// <summary>
	/// Formats data like so: [[ID,Lvl],[ID,Lvl],][][] [][]
	/// </summary>
	/// <value>The pets owned IDs and upgrade lvls.</value>
	public int [][] PetsOwnedIDsAndUpgradeLvls
	{
		get
		{
			int[][] returnData = new int[petsOwned.Count][];
			for(int i = 0; i< returnData.Length; i++)
			{
				returnData[i] = new []{petsOwned[i].id, petsOwned[i].upgradeLvl};
			}
			
			return returnData;
		}
	}


	/// <summary>
	/// Assigning the instance here lets later Instance calls skip the scene search.
	/// </summary>
	public void Awake()
	{
		//Singleton
		_instance = this;

		isOwnedItemsLoaded = false;
	}

	//********************************
	//Equipment Owned Management
	//********************************
	/// <summary>
	/// Does the player have this "specific" equipment item.
	/// </summary>
	/// <returns><c>true</c>, if own.</returns>
	/// <param name="pEquipment">P equipment.</param>
	public bool DoesOwnItem(BaseEquipmentData pEquipment, bool sameUpgradeLvl = false)
	{
		// A null item is never owned.
		if(pEquipment == null)
			return false;

		bool doesOwnItem = false;

		// With sameUpgradeLvl, Contains compares through the element type's Equals, so the exact
		// data entry must be in the list. Otherwise any owned entry with the same id counts,
		// whatever its level. An equipType without a case is never owned.
		if( sameUpgradeLvl )
		{
			switch(pEquipment.equipType)
			{
			case EquipableItemType.Weapon:
				doesOwnItem = weaponsOwned.Contains( pEquipment as WeaponData );
				break;
			case EquipableItemType.Pet:
				doesOwnItem = petsOwned.Contains( pEquipment as PetData );
				break;
			case EquipableItemType.Head:
				doesOwnItem = headArmoursOwned.Contains( pEquipment as ArmourData );
				break;				
			case EquipableItemType.Top:
				doesOwnItem = topArmoursOwned.Contains( pEquipment as ArmourData );
				break;				
			case EquipableItemType.Bottom:
				doesOwnItem = bottomArmoursOwned.Contains( pEquipment as ArmourData );
				break;				
			default:
				doesOwnItem = false;
				break;
			}
		}
		else
		{
			switch(pEquipment.equipType)
			{
			case EquipableItemType.Weapon:
				doesOwnItem = weaponsOwned.Find(x=>x.id == pEquipment.id) != null;
				break;
			case EquipableItemType.Pet:
				doesOwnItem = petsOwned.Find(x=>x.id == pEquipment.id) != null;
				break;
			case EquipableItemType.Head:
				doesOwnItem = headArmoursOwned.Find(x=>x.id == pEquipment.id) != null;
				break;				
			case EquipableItemType.Top:
				doesOwnItem = topArmoursOwned.Find(x=>x.id == pEquipment.id) != null;
				break;				
			case EquipableItemType.Bottom:
				doesOwnItem = bottomArmoursOwned.Find(x=>x.id == pEquipment.id) != null;
				break;				
			default:
				doesOwnItem = false;
				break;
			}
		}

		return doesOwnItem;
	}

	/// <summary>
	/// Will add the equipment item. If the equipment has a different upgradeLvl than the current owned Items it
	/// will override with the new upgradeLvl. 
	/// </summary>
	/// <returns><c>true</c>, if equipment item was added, <c>false</c> otherwise.</returns>
	/// <param name="pEquipment">P equipment.</param>
	public bool AddEquipmentItem(BaseEquipmentData pEquipment, bool pUpdateDB = false)
	{
		// Ids below 1 are rejected along with null, so nothing with id 0 or less enters any list.
		if(pEquipment == null || pEquipment.id < 1)
			return false;

		bool isNewItemAdded = false;

		BaseEquipmentData foundEquip = null;

		switch(pEquipment.equipType)
		{
		case EquipableItemType.Weapon:
			foundEquip = weaponsOwned.Find(x=>x.id == pEquipment.id);
			// Example: if weapon 4 is owned at level 2, adding weapon 4 at level 3 removes the old
			// entry, appends the new one and returns true. Adding level 2 or level 1 changes
			// nothing and returns false.
			if( foundEquip == null )
			{
				weaponsOwned.Add( pEquipment as WeaponData );
				isNewItemAdded = true;
			}
			else if( pEquipment.upgradeLvl > foundEquip.upgradeLvl )
			{
				weaponsOwned.Remove( foundEquip as WeaponData );
				weaponsOwned.Add( (pEquipment as WeaponData) );
				isNewItemAdded = true;
			}

			break;
		case EquipableItemType.Head:
			foundEquip = headArmoursOwned.Find(x=>x.id == pEquipment.id);
			if( foundEquip == null )
			{
				headArmoursOwned.Add( pEquipment as ArmourData );
				isNewItemAdded = true;
			}
			else if( pEquipment.upgradeLvl > foundEquip.upgradeLvl )
			{
				headArmoursOwned.Remove( foundEquip as ArmourData );
				headArmoursOwned.Add( (pEquipment as ArmourData) );
				isNewItemAdded = true;
			}
			
			break;
		case EquipableItemType.Top:
			foundEquip = topArmoursOwned.Find(x=>x.id == pEquipment.id);
			if( foundEquip == null )
			{
				topArmoursOwned.Add( pEquipment as ArmourData );
				isNewItemAdded = true;
			}
			else if( pEquipment.upgradeLvl > foundEquip.upgradeLvl )
			{
				topArmoursOwned.Remove( foundEquip as ArmourData );
				topArmoursOwned.Add( (pEquipment as ArmourData) );
				isNewItemAdded = true;
			}
			
			break;
		case EquipableItemType.Bottom:
			foundEquip = bottomArmoursOwned.Find(x=>x.id == pEquipment.id);
			if( foundEquip == null )
			{
				bottomArmoursOwned.Add( pEquipment as ArmourData );
				isNewItemAdded = true;
			}
			else if( pEquipment.upgradeLvl > foundEquip.upgradeLvl )
			{
				bottomArmoursOwned.Remove( foundEquip as ArmourData );
				bottomArmoursOwned.Add( (pEquipment as ArmourData) );
				isNewItemAdded = true;
			}
			
			break;
		case EquipableItemType.Pet:
			foundEquip = petsOwned.Find(x=>x.id == pEquipment.id);
			if( foundEquip == null )
			{
				petsOwned.Add( pEquipment as PetData );
				isNewItemAdded = true;
			}
			else if( pEquipment.upgradeLvl > foundEquip.upgradeLvl )
			{
				petsOwned.Remove( foundEquip as PetData );
				petsOwned.Add( (pEquipment as PetData) );
				isNewItemAdded = true;
			}
			break;
		}

		// The server update is sent only when a list actually changed and the caller asked for it;
		// it uses the current player id.
		if(isNewItemAdded && pUpdateDB)
		{
			PHPConnectManager.Instance.SendRequest_PutUserOwnedItemData(GameManager.Instance.playerData.PlayerID);
		}

		return isNewItemAdded;
	}

	/// <summary>
	/// Upgrades the specific equipment, outputting the new upgraded equipment.
	/// </summary>
	public BaseEquipmentData UpgradeEquipment(BaseEquipmentData pEquipment)
	{
		// Ownership is checked by id only, so the next level comes from the passed item's level,
		// not the owned one. If level 3 is owned and level 1 data is passed, level 2 is fetched,
		// AddEquipmentItem refuses it, and the result is null.
		if( !DoesOwnItem(pEquipment) )
			return null;

		BaseEquipmentData nextEquipment = DataManager.Instance.GetEquipmentData( pEquipment.equipType, pEquipment.id, pEquipment.upgradeLvl + 1 );

		if( nextEquipment == null )
			return null;

		// Passing true makes a successful upgrade replace the owned entry and push the owned list
		// to the server. A null result means the item was not owned, has no next level, or was not
		// added.
		if( AddEquipmentItem(nextEquipment,true) )
		{
			return nextEquipment;
		}

		return null;

	}

	public bool CanUpgradeEquipment(BaseEquipmentData pEquipment)
	{
		// Unlike UpgradeEquipment, this needs the exact owned entry. It only checks that a next
		// level exists in DataManager and changes nothing.
		if( !DoesOwnItem(pEquipment, true) )
			return false;
		
		BaseEquipmentData nextEquipment = DataManager.Instance.GetEquipmentData( pEquipment.equipType, pEquipment.id, pEquipment.upgradeLvl + 1 );
		
		if( nextEquipment == null )
			return false;

		return true;
		
	}

	/// <summary>
	/// Gets the next upgrade equipment data but doesn't automatically upgrade the equipment.
	/// </summary>
	/// <returns>The next upgrade equipment.</returns>
	public BaseEquipmentData GetNextUpgradeEquipment(BaseEquipmentData pEquipment)
	{
		// Reads only the catalogue; ownership is not checked, and the owned lists are untouched.
		return DataManager.Instance.GetEquipmentData( pEquipment.equipType, pEquipment.id, pEquipment.upgradeLvl + 1 );
	}

	/// <summary>
	/// Will remove the equipItem. This will need the exact upgradeLvl data. PERIOD!
	/// </summary>
	/// <param name="pEquipment">P equipment.</param>
	public void RemoveEquipmentItem(BaseEquipmentData pEquipment, bool pUpdateDB = false, bool sameUpgradeLvl = true)
	{
		// By default the exact entry is removed through List.Remove. With sameUpgradeLvl false,
		// the first entry with the same id is removed, whatever its level. If no entry matches,
		// nothing is removed.
		if( sameUpgradeLvl )
		{
			switch(pEquipment.equipType)
			{
			case EquipableItemType.Weapon:
				weaponsOwned.Remove(pEquipment as WeaponData);
				break;
			case EquipableItemType.Pet:
				petsOwned.Remove(pEquipment as PetData);
				break;
			case EquipableItemType.Head:
				headArmoursOwned.Remove(pEquipment as ArmourData);
				break;				
			case EquipableItemType.Top:
				topArmoursOwned.Remove(pEquipment as ArmourData);
				break;				
			case EquipableItemType.Bottom:
				bottomArmoursOwned.Remove(pEquipment as ArmourData);
				break;					
			}
		}
		else
		{
			BaseEquipmentData foundEquip = null;
			
			switch(pEquipment.equipType)
			{
			case EquipableItemType.Weapon:
				foundEquip = weaponsOwned.Find(x=>x.id == pEquipment.id);
				if( foundEquip != null )
				{
					weaponsOwned.Remove(foundEquip as WeaponData);
				}
				break;
			case EquipableItemType.Pet:
				foundEquip = petsOwned.Find(x=>x.id == pEquipment.id);
				if( foundEquip != null )
				{
					petsOwned.Remove(foundEquip as PetData);
				}
				break;
			case EquipableItemType.Head:
				foundEquip = headArmoursOwned.Find(x=>x.id == pEquipment.id);
				if( foundEquip != null )
				{
					headArmoursOwned.Remove(foundEquip as ArmourData);
				}
				break;				
			case EquipableItemType.Top:
				foundEquip = topArmoursOwned.Find(x=>x.id == pEquipment.id);
				if( foundEquip != null )
				{
					topArmoursOwned.Remove(foundEquip as ArmourData);
				}				break;				
			case EquipableItemType.Bottom:
				foundEquip = bottomArmoursOwned.Find(x=>x.id == pEquipment.id);
				if( foundEquip != null )
				{
					bottomArmoursOwned.Remove(foundEquip as ArmourData);
				}				break;					
			}
		}
		
		// The owned list is sent whenever pUpdateDB is set, whether or not an entry was removed.
		if(pUpdateDB)
		{
			PHPConnectManager.Instance.SendRequest_PutUserOwnedItemData(GameManager.Instance.playerData.PlayerID);
		}
	}


	/// <summary>
	/// Gets the inventory data from a specific character class and item type (Weapon, Head, Top, Bottom).
	/// </summary>
	/// <returns>The inventory from character.</returns>
	/// <param name="pCharacter">P character data.</param>
	/// <param name="pEquipmentType">P equipment type.</param>
	public List<BaseEquipmentData> GetInventoryFromCharacter(CharacterData pCharacter, EquipableItemType pEquipmentType)
	{
		// Always returns a new list, which is empty for a slot type without a case or when nothing
		// matches. Its entries are the owned objects themselves.
		List<BaseEquipmentData> returnList = new List<BaseEquipmentData>();
		switch(pEquipmentType)
		{
		case EquipableItemType.Head:
			for(int i = 0; i < headArmoursOwned.Count; i++)
			{
				if( headArmoursOwned[i].classRequired == pCharacter.classType )
				{
					returnList.Add(headArmoursOwned[i]);
				}
			}
			break;
		case EquipableItemType.Top:
			for(int i = 0; i < topArmoursOwned.Count; i++)
			{
				if( topArmoursOwned[i].classRequired == pCharacter.classType )
				{
					returnList.Add(topArmoursOwned[i]);
				}
			}
			break;
		case EquipableItemType.Bottom:
			for(int i = 0; i < bottomArmoursOwned.Count; i++)
			{
				if( bottomArmoursOwned[i].classRequired == pCharacter.classType )
				{
					returnList.Add(bottomArmoursOwned[i]);
				}
			}
			break;
		case EquipableItemType.Weapon:
			for(int i = 0; i < weaponsOwned.Count; i++)
			{
				if( weaponsOwned[i].classRequired == pCharacter.classType )
				{
					returnList.Add(weaponsOwned[i]);
				}
			}
			break;
		case EquipableItemType.Pet:
			for(int i = 0; i < petsOwned.Count; i++)
			{
				// Pets also match any class when their classRequired is CharacterClass.All; the
				// other slots need an exact class match.
				if( petsOwned[i].classRequired == pCharacter.classType || petsOwned[i].classRequired == ClassType.None )
				{
					returnList.Add(petsOwned[i]);
				}
			}
			break;
		}


		return returnList;
	}

	public bool IsEquipmentEquipped(BaseEquipmentData pEquipment)
	{
		bool isEquipped = false;

		if( pEquipment == null )
			return isEquipped;

		// Only characters whose state is neither Locked nor Unlocked are checked, so characters in
		// those two states never count as wearing anything. The loop stops at the first character
		// that reports the item as equipped.
		List<CharacterData> charList = GameManager.Instance.PlayerCharDataList.FindAll(el=> el.charState != RecruitState.Locked
		                                                                               && el.charState != RecruitState.Unlocked );
		foreach(CharacterData charData in charList)
		{
			if( charData.IsEquipmentEquipped(pEquipment) )
			{
				isEquipped = true;
				break;
			}
		}

		return isEquipped;
	}


	/********************************
	 *GETTERS 
	 * *****************************/
	public BaseEquipmentData GetOwnedEquipment(EquipableItemType pEquipType, int pEquipmentID)
	{
		// Matches by id alone and returns the first match. Returns null when the item is not owned
		// or the slot type has no case.
		switch(pEquipType)
		{
		case EquipableItemType.Weapon:
			return weaponsOwned.Find(x=>x.id == pEquipmentID);
		case EquipableItemType.Pet:
			return petsOwned.Find(x=>x.id == pEquipmentID);
		case EquipableItemType.Head:
			return headArmoursOwned.Find(x=>x.id == pEquipmentID);
		case EquipableItemType.Top:
			return topArmoursOwned.Find(x=>x.id == pEquipmentID);
		case EquipableItemType.Bottom:
			return bottomArmoursOwned.Find(x=>x.id == pEquipmentID);
		default:
			return null;
		}
	}

	/// <summary>
	/// Returns fall all your owned equipment as well as all the other items you don't own at level 1
	/// </summary>
	/// <returns>The owned or LV1 equipment.</returns>
	public BaseEquipmentData GetOwnedEquipmentOrLvl1(EquipableItemType pEquipType, int pEquipmentID)
	{
		// An owned entry wins at its current level. Otherwise the level-1 catalogue entry is
		// returned, which is null if DataManager has no such id.
		BaseEquipmentData foundEquip = GetOwnedEquipment(pEquipType, pEquipmentID);
		if(foundEquip != null )
			return foundEquip;

		return DataManager.Instance.GetEquipmentData( pEquipType, pEquipmentID, 1 );
	}

	public WeaponData GetOwnedWeapon(int pEquipmentID)
	{
		return weaponsOwned.Find(x=>x.id == pEquipmentID);
	}
	
	public WeaponData GetOwnedWeaponOrLvl1(int pEquipmentID)
	{
		WeaponData foundData = GetOwnedWeapon(pEquipmentID);
		if(foundData != null )
			return foundData;
		
		return DataManager.Instance.GetWeaponData( pEquipmentID, 1 );
	}

	public List<WeaponData> GetAllOwnedOrLvl1Weapons()
	{
		List<WeaponData> returnList = new List<WeaponData>();

		// Distinct keeps each id once, even if the catalogue list repeats it, in order of first
		// appearance. Each id then resolves to its owned entry or its level-1 data.
		int[] weaponIDList =  DataManager.Instance._weaponDataList.Select(x=>x.id).Distinct().ToArray();
		for(int i = 0; i < weaponIDList.Length; i++)
		{
			WeaponData foundData = GetOwnedWeaponOrLvl1(weaponIDList[i]);
			// An id with no owned entry and no level-1 data is logged and left out, so the result
			// can be shorter than the id list. The head, top, bottom and pet versions below work
			// the same way on their own catalogue lists.
			if(foundData != null )
				returnList.Add( foundData );
			else
				Debug.LogError("Could not find Weapon with ID " + weaponIDList[i]);
		}

		return returnList;
	}
	
	public ArmourData GetOwnedHeadArmour(int pEquipmentID)
	{
		return headArmoursOwned.Find(x=>x.id == pEquipmentID);
	}
	
	public ArmourData GetOwnedHeadArmourOrLvl1(int pEquipmentID)
	{
		ArmourData foundData = GetOwnedHeadArmour(pEquipmentID);
		if(foundData != null )
			return foundData;
		
		return DataManager.Instance.GetHeadArmourData( pEquipmentID, 1 );
	}
	
	public List<ArmourData> GetAllOwnedOrLvl1HeadArmour()
	{
		List<ArmourData> returnList = new List<ArmourData>();

		int[] headIDList =  DataManager.Instance._headArmourList.Select(x=>x.id).Distinct().ToArray();
		for(int i = 0; i < headIDList.Length; i++)
		{
			ArmourData foundData = GetOwnedHeadArmourOrLvl1(headIDList[i]);
			if(foundData != null )
				returnList.Add( foundData );
			else
				Debug.LogError("Could not find Head with ID " + headIDList[i]);
		}
		
		return returnList;
	}
	
	public ArmourData GetOwnedTopArmour(int pEquipmentID)
	{
		return topArmoursOwned.Find(x=>x.id == pEquipmentID);
	}
	
	public ArmourData GetOwnedTopArmourOrLvl1(int pEquipmentID)
	{
		ArmourData foundData = GetOwnedTopArmour(pEquipmentID);
		if(foundData != null )
			return foundData;
		
		return DataManager.Instance.GetTopArmourData( pEquipmentID, 1 );
	}
	
	public List<ArmourData> GetAllOwnedOrLvl1TopArmour()
	{
		List<ArmourData> returnList = new List<ArmourData>();

		int[] topIDList =  DataManager.Instance._topsArmourList.Select(x=>x.id).Distinct().ToArray();
		for(int i = 0; i < topIDList.Length; i++)
		{
			ArmourData foundData = GetOwnedTopArmourOrLvl1(topIDList[i]);
			if(foundData != null )
				returnList.Add( foundData );
			else
				Debug.LogError("Could not find Top with ID " + topIDList[i]);
		}
		
		return returnList;
	}
	
	public ArmourData GetOwnedBottomArmour(int pEquipmentID)
	{
		return bottomArmoursOwned.Find(x=>x.id == pEquipmentID);
	}
	
	public ArmourData GetOwnedBottomArmourOrLvl1(int pEquipmentID)
	{
		ArmourData foundData = GetOwnedBottomArmour(pEquipmentID);
		if(foundData != null )
			return foundData;
		
		return DataManager.Instance.GetBottomArmourData( pEquipmentID, 1 );
	}
	
	public List<ArmourData> GetAllOwnedOrLvl1BottomArmour()
	{
		List<ArmourData> returnList = new List<ArmourData>();

		int[] bottomIDList =  DataManager.Instance._bottomsArmourList.Select(x=>x.id).Distinct().ToArray();
		for(int i = 0; i < bottomIDList.Length; i++)
		{
			ArmourData foundData = GetOwnedBottomArmourOrLvl1(bottomIDList[i]);
			if(foundData != null )
				returnList.Add( foundData );
			else
				Debug.LogError("Could not find Bottom with ID " + bottomIDList[i]);
		}
		
		return returnList;
	}
	
	public PetData GetOwnedPet(int pEquipmentID)
	{
		return petsOwned.Find(x=>x.id == pEquipmentID);
	}
	
	public PetData GetOwnedPetOrLvl1(int pEquipmentID)
	{
		PetData foundData = GetOwnedPet(pEquipmentID);
		if(foundData != null )
			return foundData;
		
		return DataManager.Instance.GetPetData( pEquipmentID, 1 );
	}

	public List<PetData> GetAllOwnedOrLvl1Pets()
	{
		List<PetData> returnList = new List<PetData>();
		
		// No class filter is applied here, so the result covers every pet id in the catalogue.
		int[] petIDList =  DataManager.Instance._petsDataList.Select(x=>x.id).Distinct().ToArray();
		for(int i = 0; i < petIDList.Length; i++)
		{
			PetData foundData = GetOwnedPetOrLvl1(petIDList[i]);
			if(foundData != null )
				returnList.Add( foundData );
			else
				Debug.LogError("Could not find Pet with ID " + petIDList[i]);
		}
		
		return returnList;
	}
}

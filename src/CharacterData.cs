/*
 * Holds one hero's catalog stats and per-player progress (costs, timers, equipment, level and
 * battle counters) on top of the ActorData fields, and derives costs, display names and equipment
 * lookups from them. Equipment lives in two five-slot int arrays indexed by EquipableItemType:
 * charEquips is the owned loadout, and equipOverrides replaces any slot holding a positive ID
 * while useEquipOverrides is set. The Override*EquipID properties apply that rule, GetEquipmentID
 * and IsEquipmentEquipped choose among them by slot type, and GetEquipment passes the chosen ID to
 * InventoryManager. Copy and ReturnCopy duplicate an instance field by field, and CompareTo sorts
 * heroes by unlock level.
 */
using UnityEngine;
using System;

[System.Serializable]
public class CharacterData : ActorData, IComparable<CharacterData>, IGameNotificationInterface
{
	public ClassType classType;
	public float recoveryTime;		//in hours
	public float recoveryCost;

	/// <summary>
	/// These start as default(DateTime), which is DateTime.MinValue, and Copy carries all three
	/// across.
	/// </summary>
	public DateTime curDeliveryTime;
	public DateTime curRecoveryTime;
	public DateTime curLastPlayTime;

	/// <summary>
	/// EquipStartingEquips clones this into charEquips, so later equipment changes leave the
	/// template unchanged.
	/// </summary>
	public int[] startingEquipIDs;//Ids of items that are given to player for FTUE


	//do not go throught inventory manager for game scene, equipment are loaded from here to instantiate. Set by server when queue, persist to client local only when queue completes
	public int[] charEquips = null;//5 hard coded to weapon, head, top, bottom, pet
	/// <summary>
	/// Zero or a negative value in a slot means no override, because the Override getters only
	/// honor values greater than 0.
	/// </summary>
	public int[] equipOverrides = null;//overrides charEquips
	/// <summary>
	/// Clearing this makes the Override getters fall back to charEquips, but the stored override
	/// values stay, and HasEquipOverrides does not look at this flag.
	/// </summary>
	public bool useEquipOverrides = true;


	public int charLevel;
	public int charExp;
	public int charTotalKills;
	public int charTotalDeaths;
	public int charTotalBattles;
	public RecruitState charState;


	/// <summary>
	/// Gives every stat a neutral value and allocates an empty five-slot override array, while
	/// charEquips stays null until equipment is assigned.
	/// </summary>
	public CharacterData()
	{
		internalName = string.Empty;
		id = -1;
		classType = ClassType.Archer;
		description = string.Empty;
		isHidden = true;
		unlockLvl = 0;

		costSC = 0;
		costHC = 0;

		deliverTime = 0;
		deliverCost = 0;
		recoveryTime = 0;
		recoveryCost = 0;

		destroyReward = 0;
		destroyRewardType = ResourceType.Gold;

		elementType = ElementType.Physical;

		health = 0;
		mana = 0;
		// Each instance gets its own Ref holder for current mana.
		currentMana = new Ref<float>();
		currentMana.value = 0;
		manaRegen = 0;
		detectRange = 0;

		physicalDefence    = 0;
        poisonDefence      = 0;
		fireDefence        = 0;
		iceDefence         = 0;
		lightDefence	   = 0;
		shadowDefence      = 0;

		strScriptClass     = string.Empty;
		strProjectilePrefab= string.Empty;
		strRubblePrefab = string.Empty;

		curDeliveryTime = default(DateTime);
		curRecoveryTime = default(DateTime);

		isCSVDataLoaded    = false;

		expansionPackID    = 1;

		isStoredInBinary   = false;

		gameRoundScale = 1;

		equipOverrides = new int[5];
	}
	//-----------------------------------------------------------------------------------------------------------------------
	public CharacterData(CharacterData pCharData)
	{
		// Only the fields that Copy assigns are set here; the parameterless constructor's
		// defaults, such as the fresh currentMana and the new override array, are not applied
		// first.
		Copy(pCharData);
	}

	//----------------------------------------------------------------------------------------------------
	public int ExpansionPackID
	{
		
		get { return expansionPackID;}
		set{expansionPackID = value;}
	}

	//----------------------------------------------------------------------------------------------------
	public bool IsStoredInBinary
	{
		get { return isStoredInBinary;}
		set{isStoredInBinary = value;}
	}

	/// <summary>
	/// The hard-currency price wins whenever it is positive: costHC 0 with costSC 500 gives 500,
	/// while costHC 20 gives 20 whatever costSC is.
	/// </summary>
	public int RecruitHeroCost {
		get {
			if (costHC > 0) {
				return costHC;
			} else {
				return costSC;
			}
		}
	}
	public int InstantUnlockAndRecruitCost {
		get {
			// Adds the fixed unlock price, the recruit price scaled by the conversion rate and the
			// delivery cost, then rounds up; with values 10, 500 × 0.01 and 2.5 the sum 17.5
			// becomes 18.
			return (int)Mathf.Ceil(GameManager.HERO_UNLOCK_HARD_COST + RecruitHeroCost*IAPManager.Instance.hardToSoftConversion + deliverCost);
		}
	}

	//----------------------------------------------------------------------------------------------------
	public string ClassName
	{
		get {
			// Multi-word classes get a spaced label, and every other class type falls back to its
			// enum name.
			switch(classType) {
			case ClassType.DragonRider:
				return "Dragon Rider";
			case ClassType.FireMage:
				return "Fire Mage";
			case ClassType.IceMage:
				return "Ice Mage";
			case ClassType.MusicMage:
				return "Music Mage";
			case ClassType.ShadowMage:
				return "Shadow Mage";
			default:
				return classType.ToString();
			}
		}
	}

	//------------------------------------------------
	public int WeaponOwnedEquipID {
		// The slot accessors cast EquipableItemType to an array index, so the five slot types must
		// map to indices 0 through 4 of these arrays.
		get { return charEquips[(int)EquipableItemType.Weapon]; }
		set { charEquips[(int)EquipableItemType.Weapon] = value; }
	}
	
	public int HeadArmourOwnedEquipID {
		get { return charEquips[(int)EquipableItemType.Head]; }
		set { charEquips[(int)EquipableItemType.Head] = value; }
	}
	
	public int TopArmourOwnedEquipID {
		get { return charEquips[(int)EquipableItemType.Top]; }
		set { charEquips[(int)EquipableItemType.Top] = value; }
	}
	
	public int BottomArmourOwnedEquipID {
		get { return charEquips[(int)EquipableItemType.Bottom]; }
		set { charEquips[(int)EquipableItemType.Bottom] = value; }
	}
	
	public int PetOwnedEquipID {
		get { return charEquips[(int)EquipableItemType.Pet]; }
		set { charEquips[(int)EquipableItemType.Pet] = value; }
	}

	public int WeaponOverrideEquipID {
		get { 
			// With override 0 and owned weapon 42 this returns 42; with override 57 it returns 57,
			// and with useEquipOverrides false it returns 42 again.
			if (useEquipOverrides && equipOverrides[(int)EquipableItemType.Weapon] > 0) {
				return equipOverrides[(int)EquipableItemType.Weapon];
			} else {
				return WeaponOwnedEquipID;
			}
		}
		// The setter writes the override whatever the flag says; writing 0 clears that slot's
		// override.
		set { equipOverrides[(int)EquipableItemType.Weapon] = value; }
	}
	
	public int HeadArmourOverrideEquipID {
		get { 
			if (useEquipOverrides && equipOverrides[(int)EquipableItemType.Head] > 0) {
				return equipOverrides[(int)EquipableItemType.Head];
			} else {
				return HeadArmourOwnedEquipID;
			}
		}
		set { equipOverrides[(int)EquipableItemType.Head] = value; }
	}
	
	public int TopArmourOverrideEquipID {
		get { 
			if (useEquipOverrides && equipOverrides[(int)EquipableItemType.Top] > 0) {
				return equipOverrides[(int)EquipableItemType.Top];
			} else {
				return TopArmourOwnedEquipID;
			}
		}
		set { equipOverrides[(int)EquipableItemType.Top] = value; }
	}
	
	public int BottomArmourOverrideEquipID {
		get { 
			if (useEquipOverrides && equipOverrides[(int)EquipableItemType.Bottom] > 0) {
				return equipOverrides[(int)EquipableItemType.Bottom];
			} else {
				return BottomArmourOwnedEquipID;
			}
		}
		set { equipOverrides[(int)EquipableItemType.Bottom] = value; }
	}
	
	public int PetOverrideEquipID {
		get { 
			if (useEquipOverrides && equipOverrides[(int)EquipableItemType.Pet] > 0) {
				return equipOverrides[(int)EquipableItemType.Pet];
			} else {
				return PetOwnedEquipID;
			}
		}
		set { equipOverrides[(int)EquipableItemType.Pet] = value; }
	}

	//------------------------------------------------
	public string notificationId
	{
		// Both notification members expose the display name, so the ID and the text are the same
		// string.
		get { return displayName; }
	}	
	//------------------------------------------------
	public string notificationText
	{
		get { return displayName; }
	}	
	//------------------------------------------------
	public int deliverTimeInSeconds
	{
		// Always reports zero seconds, whatever deliverTime holds.
		get { return 0; }
	}

	public int NextUpgradeLevel
	{
		get { 
			// Caps at 5: upgradeLvl 3 gives 4, while 5 or higher gives 5.
			int nextLvl = upgradeLvl + 1;
			if (nextLvl > 5) {
				nextLvl = 5;
			}
			return nextLvl;
		}
	}
    //-----------------------------------------------------------------------------------------------------------------------
	public virtual void Copy(CharacterData pCharacterData)
	{
		// Copies every shared ActorData and character field one by one; it is virtual so
		// subclasses can add their own fields.
		internalName			= pCharacterData.internalName;
		displayName				= pCharacterData.displayName;
		id						= pCharacterData.id;
		classType				= pCharacterData.classType;
		description				= pCharacterData.description;
		isHidden				= pCharacterData.isHidden;
		unlockLvl				= pCharacterData.unlockLvl;

		costSC					= pCharacterData.costSC;
		costHC					= pCharacterData.costHC;
		costWood = pCharacterData.costWood;
		costIron = pCharacterData.costIron;
		costElixir = pCharacterData.costElixir;
			 
		deliverTime			    = pCharacterData.deliverTime;
		deliverCost			    = pCharacterData.deliverCost;
		recoveryTime		    = pCharacterData.recoveryTime;
		recoveryCost		    = pCharacterData.recoveryCost;

		sellValue				= pCharacterData.sellValue;
		destroyReward           = pCharacterData.destroyReward;
    	destroyRewardType       = pCharacterData.destroyRewardType;

		actorType				= pCharacterData.actorType;
		elementType				= pCharacterData.elementType;

		health					= pCharacterData.health;
		healthRegen				= pCharacterData.healthRegen;
		mana					= pCharacterData.mana;
		
		manaRegen				= pCharacterData.manaRegen;
		moveSpeed				= pCharacterData.moveSpeed; 		//units per second
		detectRange				= pCharacterData.detectRange;		// Detection Radius

		physicalDefence			= pCharacterData.physicalDefence;
		magicalDefence			= pCharacterData.magicalDefence;
        poisonDefence           = pCharacterData.poisonDefence;
		fireDefence				= pCharacterData.fireDefence;
		iceDefence				= pCharacterData.iceDefence;
		shadowDefence		    = pCharacterData.shadowDefence;
		lightDefence			= pCharacterData.lightDefence;

		strScriptClass			= pCharacterData.strScriptClass;
		strProjectilePrefab		= pCharacterData.strProjectilePrefab;
		strRubblePrefab			= pCharacterData.strRubblePrefab;

		curDeliveryTime			= pCharacterData.curDeliveryTime;
		curRecoveryTime			= pCharacterData.curRecoveryTime;
		curLastPlayTime			= pCharacterData.curLastPlayTime;

		isCSVDataLoaded			= pCharacterData.isCSVDataLoaded;

		expansionPackID			= pCharacterData.expansionPackID;

		isStoredInBinary		= pCharacterData.isStoredInBinary;

		gameRoundScale			= pCharacterData.gameRoundScale;

		// The source's array reference is assigned, so both objects refer to the same
		// starting-equipment array.
		startingEquipIDs		= pCharacterData.startingEquipIDs;

		// The owned loadout is cloned, so equipping on the copy does not change the source.
		charEquips				= pCharacterData.charEquips == null ? null : (int[])pCharacterData.charEquips.Clone();
		// This assigns the same array reference, so an override setter called on either object
		// changes the other's overrides as well.
		equipOverrides			= pCharacterData.equipOverrides;


		charLevel				= pCharacterData.charLevel;
		charExp					= pCharacterData.charExp;
		charTotalKills			= pCharacterData.charTotalKills;
		charTotalDeaths			= pCharacterData.charTotalDeaths;
		charTotalBattles		= pCharacterData.charTotalBattles;
		charState				= pCharacterData.charState;


		isDBDataLoaded       = pCharacterData.isDBDataLoaded;
		baseDamage			= pCharacterData.baseDamage;
		baseAttackRange		= pCharacterData.baseAttackRange;
		baseAttackSpeed		= pCharacterData.baseAttackSpeed;
		baseDOTDamage		= pCharacterData.baseDOTDamage;
		baseDOTLength   	= pCharacterData.baseDOTLength;
		baseDOTIntervalDelay= pCharacterData.baseDOTIntervalDelay;
		baseAOERadius	    = pCharacterData.baseAOERadius;
		baseAOEDamage	    = pCharacterData.baseAOEDamage;
		baseAOEDOTLength	= pCharacterData.baseAOEDOTLength;
		baseAOEDOTIntervalDelay= pCharacterData.baseAOEDOTIntervalDelay;

		skillName1			= pCharacterData.skillName1;
		skillName2			= pCharacterData.skillName2;
		skillName3			= pCharacterData.skillName3;
	}

    //-----------------------------------------------------------------------------------------------------------------------
    virtual public CharacterData ReturnCopy()
	{
		// Starts from the parameterless constructor so fields Copy does not touch keep its
		// defaults, then overwrites the rest from this instance.
		CharacterData retVal= new CharacterData();
		retVal.Copy(this);
		return retVal;
	}

	//--------------------------------------------------------------------------------------------------------
	public bool IsEquipmentEquipped(BaseEquipmentData pEquipment)
	{
		// Compares against the effective slot ID, so an item that is owned but hidden by an active
		// override counts as not equipped.
		if(pEquipment == null)
		{
			return false;
		}
		
		switch (pEquipment.equipType) {
		case EquipableItemType.Weapon:
			if (pEquipment.id == WeaponOverrideEquipID) {
				return true;
			}
			break;
		case EquipableItemType.Head:
			if (pEquipment.id == HeadArmourOverrideEquipID) {
				return true;
			}
			break;
		case EquipableItemType.Top:
			if (pEquipment.id == TopArmourOverrideEquipID) {
				return true;
			}
			break;
		case EquipableItemType.Bottom:
			if (pEquipment.id == BottomArmourOverrideEquipID) {
				return true;
			}
			break;
		case EquipableItemType.Pet:
			if (pEquipment.id == PetOverrideEquipID) {
				return true;
			}
			break;
		}
		return false;

	}

	//--------------------------------------------------------------------------------------------------------
	public int GetEquipmentID (EquipableItemType pEquipType)
	{
		// Any type other than the five slots yields 0.
		switch (pEquipType) {
		case EquipableItemType.Weapon:
			return WeaponOverrideEquipID;
		case EquipableItemType.Head:
			return HeadArmourOverrideEquipID;
		case EquipableItemType.Top:
			return TopArmourOverrideEquipID;
		case EquipableItemType.Bottom:
			return BottomArmourOverrideEquipID;
		case EquipableItemType.Pet:
			return PetOverrideEquipID;
		}
		return 0;
	}

	//--------------------------------------------------------------------------------------------------------
	public BaseEquipmentData GetEquipment (EquipableItemType pEquipType)
	{
		// Resolves the effective slot ID into equipment data; what comes back for that ID is
		// decided by InventoryManager.
		return InventoryManager.Instance.GetOwnedEquipmentOrLvl1(pEquipType, GetEquipmentID(pEquipType));
	}

	public int CompareTo (CharacterData other)
	{
		// Orders ascending by unlock level, so sorting a hero list puts the earliest unlock first.
		return unlockLvl.CompareTo(other.unlockLvl);
	}

	public void EquipStartingEquips ()
	{
		// A null template leaves charEquips null, so the slot getters cannot be used until
		// equipment is assigned again.
		charEquips = startingEquipIDs == null ? null : (int[])startingEquipIDs.Clone();

	}
	public void ResetEquipOverrides ()
	{

		// Clears all five overrides but leaves useEquipOverrides as it was.
		equipOverrides[(int)EquipableItemType.Weapon] = 0;
		equipOverrides[(int)EquipableItemType.Head] = 0;
		equipOverrides[(int)EquipableItemType.Top] = 0;
		equipOverrides[(int)EquipableItemType.Bottom] = 0;
		equipOverrides[(int)EquipableItemType.Pet] = 0;
	}
	public bool HasEquipOverrides ()
	{
		// Scans every slot for a positive ID, ignoring useEquipOverrides.
		for (int i = 0; i < equipOverrides.Length; i++) {
			if (equipOverrides[i] > 0) {
				return true;
			}
		}
		return false;
	}
}

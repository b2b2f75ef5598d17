using UnityEngine;
using System;

//- Searchable field names from here must match the treasurenames.csv file -//
[System.Serializable]
public class ActorData : BaseAssetBundleData, IComparable<ActorData>
{
	//- Members -//
	public string internalName;
	public string displayName;
	public int id;
	public ActorType actorType;

	public string strScriptClass;
	public string strProjectilePrefab;
	public string strRubblePrefab;
	public string description;
	public bool isHidden;

	public int unlockLvl;		// Required level to unlock
	public int upgradeLvl;		// Upgrade path

	//- BUY/SELL -//
	public int costSC;		// Soft currency cost; don't use ushort
	public int costHC;		// Hard currency cost; don't use ushort
	public int costWood;	// Cost in wood; don't use ushort
	public int costIron;	// Cost in iron; don't use ushort
	public int costElixir;	// Cost in elixir; don't use ushort
	public float deliverTime; // Time to deliver treasure chests in seconds; don't use ushort
	public float deliverCost; // Coin cost to deliver/reduce time to deliver chests

	public int sellValue; //The amount the player gets when they sell the object back. 

	public int destroyReward;
	public ResourceType destroyRewardType;

	public int instanceLvl;	 // The level of this particular instance; updated when player loads page and gathers treasure chests
	//- END SCREEN  LVL INFO -//


	public ElementType elementType;//My element type. FIRE, ICE, SHADOW, etc...
	public float health;
	public float baseDamage; //The base damage of the character before any equipment/gear is added.


	public float detectRange;//? - meter(s) used when pursueing an enemy or when attacking is in progress.
	public float baseAttackSpeed;
    public float mana;
    public Ref<float> currentMana;
    public float healthRegen, manaRegen;
    public float moveSpeed;

	public float baseAttackRange;	// The attack range of the character in meters.
	public float baseDOTDamage;		// The base DOT damage of the character.
	public float baseDOTLength;		// The length in seconds of the DOT effect.
	public float baseDOTIntervalDelay;	// The interval in seconds of the DOT effect.
	public float baseAOERadius;		//Baseline aoe radius of the character in meters.
	public float baseAOEDamage;		// The damage of the characters countering/blocking aoe effect per hit or tick if the damage is applied or attached to another skill.
	public float baseAOEDOTLength;	//The length in seconds of the skill aoe attached DOT effect.
	public float baseAOEDOTIntervalDelay;	//The length in seconds of the skill aoe attached DOT effect.

	public float physicalDefence;	//Blunt and slash defence.
	public float magicalDefence;	//Magic attacks defence.
	public float poisonDefence;		//Item 82, Chest Punji, Trap Pit.
	public float fireDefence;	//Item 2,  Fire Trap, Trap Pit.
	public float iceDefence;	//Item 53, Ice Bomb.
	public float shadowDefence;		//Item 25, Shadow Trap.
	public float lightDefence;		//Item 7, light trap, Trap Pit.

	public DateTime curDeliveryTime;
	public DateTime curLastPlayTime;

	public float gameRoundScale;

    // Skill and tool tips used for castle screen
    public string skillName1, skillName2, skillName3;

    public int[] maxBuildingCount;


	public bool isCSVDataLoaded;
	public bool isDBDataLoaded;

    public TimeSpan repairTimeSpan;

    public int repairCost;

	//- Constructors -//
	public ActorData()
	{
		internalName		= string.Empty;
		id					= -1;
		actorType			= ActorType.Defense;
		description			= string.Empty;
		isHidden			= true;
		unlockLvl			= 0;
		upgradeLvl			= 1;
		costSC			= 0;
		costHC			= 0;
		costWood		= 0;
		costIron		= 0;
		costElixir		= 0;
		deliverTime		= 0.0f;
		deliverCost		= 0.0f;
		destroyReward	= 0;
        destroyRewardType = ResourceType.Gold;
		elementType			= ElementType.Physical;
		health				= 0;
		detectRange			= 1.0f;
		moveSpeed			= 0;
		mana				= 0;
        currentMana         = new Ref<float>();
        currentMana.value   = 0f;
		physicalDefence 	= 0;
		poisonDefence		= 0;
		fireDefence 		= 0;
		iceDefence		 	= 0;
		
		strScriptClass		= string.Empty;
		strProjectilePrefab	= string.Empty;
		strRubblePrefab = string.Empty;
		curDeliveryTime     = new DateTime();
		isCSVDataLoaded		= false;

		expansionPackID = 1;
		isStoredInBinary = false;
        gameRoundScale = 1f;
        skillName1 = string.Empty;
        skillName2 = string.Empty;
        skillName3 = string.Empty;
        maxBuildingCount = new int[] { -1 };
	}

	public ActorData(ActorData pCharData)
	{
		Copy(pCharData);
	}


    public int ExpansionPackID
    {
        get { return expansionPackID; }
        set { expansionPackID = value; }
    }


    public bool IsStoredInBinary
    {
        get { return isStoredInBinary; }
        set { isStoredInBinary = value; }
    }


    /// <summary>
    /// Returns the maximum count of buildings for a given level
    /// </summary>
    /// <param name="heartLevel">Level of the castle heart</param>
    /// <returns>Max count of buildings for current heart level</returns>
    public int MaxBuildingCountAtLevel(int heartLevel)
    {
        if (maxBuildingCount != null && maxBuildingCount.Length > 0 && heartLevel > 0)
        {
            return maxBuildingCount[Mathf.Min(heartLevel - 1, maxBuildingCount.Length - 1)];
        }
        else
        {
            return -1;
        }
    }


	/// <summary>
	/// Copies the contents of the passed data object.  Be careful!  This isn't deep enough to copy
	/// the unmanaged anim objects for example.
	/// </summary>
	/// <param name="pCharacterData"></param>
	public virtual void Copy(ActorData pCharacterData)
	{
		internalName		= pCharacterData.internalName;
		displayName			= pCharacterData.displayName;
		id					= pCharacterData.id;
		actorType			= pCharacterData.actorType;
		description			= pCharacterData.description;
		isHidden			= pCharacterData.isHidden;
		unlockLvl			= pCharacterData.unlockLvl;
		upgradeLvl			= pCharacterData.upgradeLvl;
		costSC			= pCharacterData.costSC;
		costHC			= pCharacterData.costHC;
        costWood    = pCharacterData.costWood;
        costIron = pCharacterData.costIron;
        costElixir = pCharacterData.costElixir;
		deliverTime			= pCharacterData.deliverTime;
		deliverCost			= pCharacterData.deliverCost;
		sellValue			= pCharacterData.sellValue;
		destroyReward		= pCharacterData.destroyReward;
        destroyRewardType = pCharacterData.destroyRewardType;
		strScriptClass		= pCharacterData.strScriptClass;
		strProjectilePrefab = pCharacterData.strProjectilePrefab;
		strRubblePrefab		= pCharacterData.strRubblePrefab;
		elementType			= pCharacterData.elementType;
		health				= pCharacterData.health;
		detectRange			= pCharacterData.detectRange;
		moveSpeed			= pCharacterData.moveSpeed;
		baseAttackSpeed		= pCharacterData.baseAttackSpeed;
		baseAttackRange		= pCharacterData.baseAttackRange;
		baseDamage			= pCharacterData.baseDamage;
		physicalDefence 	= pCharacterData.physicalDefence;
		magicalDefence 		= pCharacterData.magicalDefence;
		poisonDefence		= pCharacterData.poisonDefence;
		fireDefence 		= pCharacterData.fireDefence;
		iceDefence			= pCharacterData.iceDefence;
		shadowDefence		= pCharacterData.shadowDefence;
		lightDefence 		= pCharacterData.lightDefence;
		mana				= pCharacterData.mana;
		if (currentMana == null) currentMana = new Ref<float>();
		currentMana.value	= pCharacterData.currentMana != null ? pCharacterData.currentMana.value : 0f;
		healthRegen			= pCharacterData.healthRegen;
		manaRegen			= pCharacterData.manaRegen;
		baseDOTDamage		= pCharacterData.baseDOTDamage;
		baseDOTLength		= pCharacterData.baseDOTLength;
		baseDOTIntervalDelay	= pCharacterData.baseDOTIntervalDelay;
		baseAOERadius		= pCharacterData.baseAOERadius;
		baseAOEDamage		= pCharacterData.baseAOEDamage;
		baseAOEDOTLength	= pCharacterData.baseAOEDOTLength;
		baseAOEDOTIntervalDelay	= pCharacterData.baseAOEDOTIntervalDelay;
		instanceLvl			= pCharacterData.instanceLvl;
		curLastPlayTime		= pCharacterData.curLastPlayTime;
		repairTimeSpan		= pCharacterData.repairTimeSpan;
		repairCost			= pCharacterData.repairCost;

		curDeliveryTime		= pCharacterData.curDeliveryTime;
		isCSVDataLoaded		= pCharacterData.isCSVDataLoaded;
		expansionPackID		= pCharacterData.expansionPackID; 
		isStoredInBinary	= pCharacterData.isStoredInBinary;
        gameRoundScale      = pCharacterData.gameRoundScale;
        skillName1          = pCharacterData.skillName1;
        skillName2          = pCharacterData.skillName2;
        skillName3          = pCharacterData.skillName3;
        maxBuildingCount    = pCharacterData.maxBuildingCount != null ? (int[])pCharacterData.maxBuildingCount.Clone() : null;

		isDBDataLoaded			= pCharacterData.isDBDataLoaded;
	}
	
	/// <summary>
	/// Standard call of making a new object and populating it with the Copy(original) routine
	/// </summary>
	/// <returns></returns>
	public virtual ActorData ReturnCopy()
	{
		ActorData copy = new ActorData();
		copy.Copy(this);

		return copy;
	}

	public int CompareTo(ActorData other)
	{
		return unlockLvl.CompareTo(other.unlockLvl);
	}
}

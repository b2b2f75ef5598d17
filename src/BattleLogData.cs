/*
 * Records one battle. BattleLogEntry holds the participants, the winner, the resources and points
 * won and the characters used, and it can link a BattleLogDetails object. That object stores a
 * saved health for each placeable and for the castle heart. The details round-trip through
 * MiniJSON as an object with a "heart" number and an "items" map from placeable ID to health. On
 * restore, SetHealthOfItem re-initializes an actor and applies its saved health, using full health
 * when nothing was recorded.
 */
using System;
using System.Collections.Generic;

using MiniJSON;

[Serializable]
public class BattleLogDetails
{
	/// <summary>
	/// Keyed by placeable ID; an actor without a PlaceableObject uses key 0.
	/// </summary>
	public Dictionary<int, float> healths = new Dictionary<int, float>();
	/// <summary>
	/// -1 marks an unrecorded heart, so GetHealthOfItem leaves the heart at full health; recorded
	/// values are clamped to 0 or more.
	/// </summary>
	public float castleHeartHealth = -1;


	public BattleLogDetails()
	{
	}


	/// <summary>
	/// JSON object keys are strings, so the int keys come back as text such as "12", and
	/// LoadHealthsFromJSON parses them back.
	/// </summary>
	public string HealthsToJSON()
	{
		Dictionary<string, object> _dict = new Dictionary<string, object>();
		_dict["heart"] = castleHeartHealth;
		_dict["items"] = healths;
		return Json.Serialize(_dict);
	}
	public void LoadHealthsFromJSON(string pJSON)
	{
		// Both "heart" and "items" must be present, because the indexers throw on a missing key; a
		// null heart value is stored as 0, not as the -1 marker.
		Dictionary<string, object> _healthDict = Json.Deserialize(pJSON) as Dictionary<string, object>;
		
		Dictionary<string, object> _actorHealths = _healthDict["items"] as Dictionary<string, object>;
		RecordCastleHeartHealth((_healthDict["heart"] != null) ? Convert.ToSingle(_healthDict["heart"]) : 0);
		foreach (KeyValuePair<string, object> _actorHealthPair in _actorHealths)
		{
			float _actorHealth = (_actorHealthPair.Value != null) ? Convert.ToSingle(_actorHealthPair.Value) : 0;
			// A key such as "12" becomes placeable 12; a non-numeric key throws FormatException.
			int _placeableID = int.Parse(_actorHealthPair.Key);
			
			RecordPlaceableHealth(_placeableID, _actorHealth);
		}
	}

	public void RecordPlaceableHealth(int pPlaceableID, float pHealth)
	{
		// Negative health is stored as 0, so -15 becomes 0 and IsItemDead reports the item as
		// dead; a repeated ID overwrites the earlier value.
		healths[pPlaceableID] = Math.Max(0, pHealth);
	}
	public void RecordCastleHeartHealth(float pHealth)
	{
		castleHeartHealth = Math.Max(0, pHealth);
	}
	/// <summary>
	/// Initialize and ResetTotalStats run first so that HealthMax is current before the saved
	/// health is read. The health bar shows only for a living item below full health; dead or
	/// full-health items hide it.
	/// </summary>
	public void SetHealthOfItem(Actor pActor, ActorData pActorData)
	{
		PlaceableObject _placeable = pActor.GetComponent<PlaceableObject>();
		int _placeableID = (_placeable != null) ? _placeable.PlaceableObjData.placeableID : 0;
		
		pActor.Initialize(null, pActorData);
		pActor.ResetTotalStats();
		pActor.Health = GetHealthOfItem(pActor);
		if (pActor.Health > 0 && pActor.Health < pActor.HealthMax)
			pActor.SetHealthBarTo(pActor.Health);
		else
			pActor.HideHealthBar();
	}

	public bool IsItemDead(Actor pActor)
	{
		return GetHealthOfItem(pActor) <= 0;
	}
	/// <summary>
	/// The heart uses castleHeartHealth unless it still holds the -1 marker; other actors use their
	/// placeable's entry, or HealthMax when there is no entry.
	/// </summary>
	public float GetHealthOfItem(Actor pActor)
	{
		float _health = pActor.HealthMax;
		if (pActor.GetComponent<CastleHeart>())
		{
			if (castleHeartHealth>=0)
				_health = castleHeartHealth;
		}
		else
		{
			PlaceableObject _placeable = pActor.GetComponent<PlaceableObject>();
			int _placeableID = (_placeable != null) ? _placeable.PlaceableObjData.placeableID : 0;
						
			// TryGetValue sets _health to 0 on a miss, so the HealthMax fallback is what keeps
			// unlisted items alive.
			if (!healths.TryGetValue(_placeableID, out _health))
				_health = pActor.HealthMax;
		}
		return _health;
	}
}

/// <summary>
/// Defines an entry in the entire battle log. Can contain a reference to a 'details' object.
/// </summary>
[Serializable]
public class BattleLogEntry
{
	#region Public Members
	public int entryID;
	public int cityID;
	
	public bool isRevengeBattle;
	public bool isAvengeBattle;
	public int revengeBattleID;
	public int avengeBattleID;

	public int attackerID;
	public string attackerName;
	public int defenderID;
	public string defenderName;
	public int winnerID;
	
	public int softCashWon;
	public int woodWon;
	public int ironWon;
	public int elixirWon;

	// Added for the leader board
	public int pvpPointsAdjustment;
	public int pvpPointsTotalBefore;
	public int pvpPointsTotalAfter;

	// Added for desktop client revenge/avenge related entries
	public bool isCashSplit;		// Added for desktop client revenge warpout
	public bool rewardAvailable;
	public bool canRevenge;
	public bool canAvenge;

	public string timeStamp;
	public TimeSpan timeTaken;
	
	/// <summary>
	/// Three characters per side, each with a seven-slot upgrade array, all allocated in the
	/// constructor.
	/// </summary>
	public int[] attackingChars;
	public int[] defendingChars;

	public int[][] attackingCharUpgrades;
	public int[][] defendingCharUpgrades;

	public bool isNew;
	
	/// <summary>
	/// -1 means no details object is linked.
	/// </summary>
	public int detailsID = -1;
	public BattleLogDetails details;


	// Not stored, used for sorting
	public DateTime dateAdded;

	#endregion Public Members
	
	#region Constructor & Destructor
	/// <summary>
	/// IDs start at -1 as an unset marker, and timeTaken and dateAdded start at their MinValue.
	/// </summary>
	public BattleLogEntry()
	{
		entryID = -1;
		cityID = -1;
		isAvengeBattle = false;
		isRevengeBattle = false;
		avengeBattleID = -1;
		revengeBattleID = -1;
		attackerID = -1;
		attackerName = string.Empty;
		defenderID = -1;
		defenderName = string.Empty;
		winnerID = -1;
		softCashWon = 0;
		isCashSplit = false;
		rewardAvailable = false;
		canRevenge = true;
		canAvenge = true;
		timeStamp = "N/A";

		attackingChars = new int[3];
		defendingChars = new int[3];
		
		attackingCharUpgrades = new int[3][];
		defendingCharUpgrades = new int[3][];

		pvpPointsAdjustment = 0;
		pvpPointsTotalBefore = 0;
		pvpPointsTotalAfter = 0;
		for (int i = 0; i < 3; ++i)
		{
			attackingCharUpgrades[i] = new int[7];
			defendingCharUpgrades[i] = new int[7];
		}


		timeTaken = TimeSpan.MinValue;
		dateAdded = DateTime.MinValue;
	}
	#endregion Constructor & Destructor
	
	#region Public Methods

	/// <summary>
	/// Both compare winnerID against a participant ID, so on an unfilled entry, where all three IDs
	/// are -1, both report true.
	/// </summary>
	public bool IsAttackerWon { get { return winnerID == attackerID; } }
	public bool IsDefenderWon { get { return winnerID == defenderID; } }
	#endregion
}

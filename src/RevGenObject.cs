/*
 * RevGenData holds a resource generator's output rate and storage cap and sorts by unlock level.
 * RevGenObject is a placeable that, while producing, validated and neither upgrading nor repairing
 * above level 0, checks each frame whether the time since its last collection exceeds the time to
 * fill 10% of storage. Once it does, a collect icon is shown and checking stops until
 * CollectResources clears the stored flag. HideCollectIcon can hold the check off for
 * ICON_SHOW_WAIT_DELAY seconds.
 */
using UnityEngine;
using System;

[System.Serializable]
public class RevGenData : ActorData, IComparable<RevGenData>
{
	public ResourceType generatedResource;
	public float prodPerSecond;
	public float maxStorage;

	public float ProductionPerHour
	{
		// For example, 0.5 per second gives 1800 per hour.
		get { return prodPerSecond * 3600; }
	}

	/// <summary>
	/// Orders ascending by unlockLvl.
	/// </summary>
	public int CompareTo(RevGenData other)
	{
		return this.unlockLvl.CompareTo(other.unlockLvl);
	}
}

public class RevGenObject : PlaceableObject
{
	public bool isProducing;

	/// <summary>
	/// In seconds, counted down with Time.deltaTime in Update.
	/// </summary>
	public static float ICON_SHOW_WAIT_DELAY = 2f;

	bool _hasResourcesStored = false;
	string _strRemainingCollectTime;
	TimeSpan _remainingCollectTime;
	public TimeSpan _remainingChampionTime;
	DateTime _lastCollect;
	GameObject _revGenCollectObj;

	public RevGenData ResourceGenData
	{
		get{ return _revGenData; }
		set{ _revGenData = value; }
	}

	RevGenData _revGenData;

	public bool HasResourcesStored {
		get {
			return _hasResourcesStored;
		}
	}
	
	public float StorageMax {
		get {
			return _revGenData.maxStorage;	
		}
	}

	public float ProductionRate {
		get {
			return _revGenData.prodPerSecond;
		}
	}

	public float ProductionTime {
		get
		{
			// Seconds per unit; a rate of 0.5 gives 2. A zero rate gives infinity, which Update
			// avoids by requiring ProductionRate > 0.
			return 1f/ProductionRate;
		}
	}

	/// <summary>
	/// The next level is capped at 5: level 3 looks up level 4, and level 5 looks up level 5 again.
	/// </summary>
	public float NextLevelStorageMax {
		get
		{
				int nextLevel;
				if(ObjectData.upgradeLvl < 5)
				{
					nextLevel = ObjectData.upgradeLvl + 1;
				}
				else
				{
					nextLevel = ObjectData.upgradeLvl;
				}
				
			RevGenData resourceNext = Singleton<DataManager>.Instance.GetRevGenData(ObjectData.id, nextLevel);

				return resourceNext.maxStorage;
		}
	}

	public float NextLevelProductionRate {
		get {
			int nextLevel;
			if(ObjectData.upgradeLvl < 5)
			{
				nextLevel = ObjectData.upgradeLvl + 1;
			}
			else
			{
				nextLevel = ObjectData.upgradeLvl;
			}
			
			RevGenData resourceNext = Singleton<DataManager>.Instance.GetRevGenData(ObjectData.id, nextLevel);

			return resourceNext.prodPerSecond;
		}
	}

	public float NextLevelProductionTime {
		get
		{
			return 1f/NextLevelProductionRate;
		}
	}

	public TimeSpan RemainingCollectTime
	{
		get { return _remainingCollectTime; }
	}
	
	/// <summary>
	/// The time to fill 10% of storage, in milliseconds. Example: storage 100 at 0.5 per second
	/// gives 10 units × 2 s = 20 s.
	/// </summary>
	public TimeSpan MinResourcesStoredTime
	{
		get { 
			return new TimeSpan(0, 0, 0,0,(int)((StorageMax * 0.1f) * ProductionTime * 1000)); 
		}
	}

	float _tmrIconShowWaitDelay = 0f;
	
	public override void Initialize()
	{
		base.Initialize();

		// A direct cast, so ObjectData must actually be a RevGenData or this throws
		// InvalidCastException.
		_revGenData = (RevGenData)ObjectData;

		_hasResourcesStored = false;
	}

	public void ActivateResourceGen()
	{
		isProducing = true;
		
		// "N/A" marks a generator never collected from; production then counts from the synced
		// clock's current time.
		if(PlaceableObjData.lastCollectTime == "N/A")
		{
			PlaceableObjData.lastCollectTime = GameManager.DateTimeToString(Singleton<GameManager>.Instance.netSyncClock.NowTime);
		}
	}

	public void DeactivateResourceGen()
	{
		isProducing = false;
	}

	public override void SetAsValidated()
	{
		base.SetAsValidated();
		ActivateResourceGen();
	}

	public override void SetAsInvalidated()
	{
		base.SetAsInvalidated();
		DeactivateResourceGen();
		HideCollectIcon();
	}

	public override void Update()
	{
		base.Update();

		if(!IsUpgrading && isProducing && PlaceableObjData.isValidated && !IsRepairing && PlaceableObjData.upgradeLvl > 0 && ProductionRate > 0)
		{
			// While the delay runs, no stored-resource check is made.
			if(_tmrIconShowWaitDelay > 0f)
			{
				_tmrIconShowWaitDelay -= Time.deltaTime;

				if(_tmrIconShowWaitDelay < 0f)
				{
					_tmrIconShowWaitDelay = 0f;
				}
			}
			else if(!_hasResourcesStored)
			{
				// Once _hasResourcesStored is true, this check stops until CollectResources clears
				// it.
				string lastCollectString = PlaceableObjData.lastCollectTime;

				_lastCollect = GameManager.StringToDateTime(lastCollectString);
	
				DateTime timeNow = Singleton<GameManager>.Instance.netSyncClock.NowTime;

				TimeSpan delta = timeNow - (GameManager.StringToDateTime(lastCollectString));
	
				// Fill time minus elapsed time. For example, 20 s needed with 15 s elapsed leaves
				// 5 s; the result goes negative once elapsed exceeds the fill time.
				TimeSpan remainingTime = new TimeSpan(0,0,0,0,(int)(ProductionTime*1000*(StorageMax * 0.1f))) - (Singleton<GameManager>.Instance.netSyncClock.NowTime - _lastCollect);
				
				_remainingCollectTime = remainingTime;
				_strRemainingCollectTime = GameManager.TimeSpanToString(_remainingCollectTime);
				
				// Strictly greater, so an elapsed time exactly equal to the threshold does not
				// count yet.
				if(delta > MinResourcesStoredTime)
				{
					_hasResourcesStored = true;
					_remainingCollectTime = new TimeSpan(0, 0, 0);
					_strRemainingCollectTime = GameManager.TimeSpanToString(_remainingCollectTime);

					ShowCollectIcon();
				}
				else
				{
					_hasResourcesStored = false;
					HideCollectIcon();
				}
			}
		}
	}
	
	/// <summary>
	/// The icon is built once from Resources "Props/Resource_" plus the resource name and placed
	/// one unit up at 0.75 scale. It gets a unit box collider on the enemy-handle layer. Later
	/// calls only reactivate it.
	/// </summary>
	public void ShowCollectIcon()
	{
		if(_revGenCollectObj == null)
		{
			string resourceCol = _revGenData.generatedResource.ToString();
			
			_revGenCollectObj = Instantiate(Resources.Load<GameObject>("Props/" + "Resource_" + resourceCol)) as GameObject;
			_revGenCollectObj.transform.parent = transform;
			_revGenCollectObj.transform.localPosition = Vector3.up;
			_revGenCollectObj.transform.localScale = Vector3.one * 0.75f;

			BoxCollider col = _revGenCollectObj.AddComponent<BoxCollider>();
			col.center = new Vector3(0f, 0.5f, 0f);
			col.size = Vector3.one*1f;
			_revGenCollectObj.layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY_HANDLE);
		}
		
		_revGenCollectObj.SetActive(true);
	}

	public void HideCollectIcon(bool pForceWaitToShow = false)
	{
		if(_revGenCollectObj != null)
		{
			_revGenCollectObj.SetActive(false);
		}

		if(pForceWaitToShow)
		{
			_tmrIconShowWaitDelay = ICON_SHOW_WAIT_DELAY;
		}
	}

	/// <summary>
	/// Only clears the flag, so Update re-evaluates on the next frame; it neither hides the icon
	/// nor changes lastCollectTime.
	/// </summary>
	public void CollectResources()
	{
		_hasResourcesStored = false;
	}
}

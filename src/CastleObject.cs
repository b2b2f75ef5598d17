/*
 * Tracks timed building, upgrading and repairing for a placed map object against the
 * network-synced clock, and shows progress bars, a level label, placeholder spawn models and a
 * detection-range circle above it. Initialize reads the saved PlaceableData and starts a repair
 * display, resumes an upgrade, or starts a fresh level-0 spawn. Update then checks the end time
 * each frame. A finished upgrade above level 0 calls the callback given to
 * SetUpgradeCompleteCallback at once. A finished level-0 spawn broadcasts a ready event and waits
 * for CompleteSpawn before it resets the saved time and calls that callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CastleObject : MonoBehaviour
{


	#region Enums
	/// <summary>
	/// Chooses which progress-bar prefab AddTimeSlider creates; Ready is the bar shown after a
	/// level-0 spawn finishes.
	/// </summary>
	private enum ProgressBarType
	{
		Upgrade,
		Spawning,
		Repairing,
		Ready
	};

	/// <summary>
	/// Signature of OnRepairComplete, which FinishRepairTimer raises; the event starts with an
	/// empty handler, so raising it with no subscribers still works.
	/// </summary>
	public delegate void RepairCompleteEvent(CastleObject pCastleObject);
	#endregion Enums


	#region ChildReferences
	public BoxCollider boxCollider;
	public GameObject placeableHandleObj;
	public GameObject targetHandleObj;
	/// <summary>
	/// AddTimeSlider reassigns this to the newest progress bar each time it builds one.
	/// </summary>
	public TimeSlider timeSlider;
	#endregion ChildReferences


	#region Properties
	public bool IsSelected
	{
		get { return _isSelected; }
		set 
		{
			// The selection hooks run only when the value actually changes, so setting true twice
			// draws the range circle once.
			if(value != _isSelected)
			{
				if(value)
					ObjectSelected();
				else
					ObjectDeselected();
			}
			_isSelected = value; 
		}
	}

	public bool IsPlaceable
	{
		get { return _isPlaceable; }
		set { _isPlaceable = value; }
	}
	
	public bool CanBePlaced
	{
		get { return _canBePlaced; }
		set { _canBePlaced = value; }
	}

	public List<GridTile> GridTilesTouching
	{
		get 
		{
			// Created on demand so callers never receive null, even before Initialize has run.
			if(_gridTilesTouching == null)
				_gridTilesTouching = new List<GridTile>(0);
			return _gridTilesTouching; 
		}
		set { _gridTilesTouching = value; }
	}
	
	public ActorData ObjectData
	{
		get { return actorData; }
		set { actorData = value; }
	}
	
	public PlaceableData PlaceableObjData
	{
		get { return _placeableData; }
		set { _placeableData = value; }
	}

	public bool IsUpgrading
	{
		get { return _isUpgrading; }
	}

	public TimeSpan UpgradeDeliveryTime
	{
		// deliverTime is in minutes and is converted to milliseconds; for example 2.5 gives 150000
		// ms, which is 2.5 minutes.
		get { return new TimeSpan(0, 0, 0, 0, (int)(actorData.deliverTime*1000f*60f)); }
	}
	
	public DateTime UpgradeEndTime
	{
		get { return _upgradeEndTime; }
		set { _upgradeEndTime = value; }
	}

	//How long until the upgrade is complete
	public TimeSpan RemainingUpgradeTime
	{
		get { return _remainingUpgradeTime; }
	}

	//When the current ongoing repair will finish.
	public DateTime RepairEndTime
	{
		// After FinishRepairTimer sets repairStartTime to DateTime.MinValue, this end time lies
		// far in the past.
		get { return PlaceableObjData.repairStartTime.Add(actorData.repairTimeSpan); }
	}

	//How long until the repairs are completed.
	public TimeSpan RepairTimeLeft
	{
		get { return RepairEndTime.Subtract(Singleton<GameManager>.Instance.netSyncClock.NowTime); }
	}
	public bool IsRepairing
	{
		get 
		{ 
			// True only while the end time is later than the synced clock, so a reset
			// repairStartTime reads as not repairing.
			return (RepairTimeLeft.Ticks > 0);
		}
	}

	public int RepairCost
	{
		get 
		{
			// Cost scales with the fraction of repair time left and is rounded up. With 600 s
			// total, 100 s left and repairCost 40, the fraction is 1/6 and the cost is ceil(6.67)
			// = 7. With no repair running, the seconds left are negative and the result is zero or
			// less.
			int totalTimeSeconds = (int)actorData.repairTimeSpan.TotalSeconds;
			int timeLeftSeconds = (int)RepairTimeLeft.TotalSeconds;
			float percentage =  ( (float) timeLeftSeconds ) / ( (float) totalTimeSeconds );
			return Mathf.CeilToInt(percentage * actorData.repairCost);
		}
	}

	public bool IsInSpawnCompleteState
	{
		get { return _isInSpawnCompleteState; }
	}

	public MapEditorInterface MyMapEditorInterface
	{
		get
		{
			// The scene is searched with FindObjectOfType until an interface is found, and the
			// result is then cached; outside a map editor the search repeats on each access and
			// returns null.
			MapEditorInterface value = null;
			// if in a map editor, cache the map editor interface
			if(mapEditorInterface == null)
				mapEditorInterface = GameObject.FindObjectOfType<MapEditorInterface>();
			if(mapEditorInterface != null)
				value = mapEditorInterface;
			return value;
		}
	}
	#endregion Properties


	#region Variables
	/// <summary>
	/// These range-circle settings are static, so every instance draws the same way.
	/// </summary>
	public static int RANGE_CIRCLE_LINE_SEGMENTS = 50;
	public static float RANGE_CIRCLE_HEIGHT = 0.1f;
	public static float RANGE_CIRCLE_WIDTH = 0.5f;
	public static Color RANGE_CIRCLE_COLOUR = Color.white;

	// obj data (display)
	public PlaceableData _placeableData;
	protected ActorData actorData;
	protected List<GridTile> _gridTilesTouching;
	protected bool  _canBePlaced;
	protected bool _isPlaceable;
	protected bool _isSelected;
	protected GameObject _upgradeObj;
	protected GameObject _timerObject;
	protected GameObject _upgradeLevelObj;
	protected GameObject _spawningObject;
	protected LineRenderer _RangeLineRenderer;

	private bool _isUpgrading;
	private bool _isDisplayingRepairing;
	private bool _wasInstantUpgraded;
	private bool _isInSpawnCompleteState;

	Action<CastleObject, bool> _onUpgradeCompleteCallback;
	DateTime _upgradeStartTime;
	DateTime _upgradeEndTime;
	TimeSpan _remainingUpgradeTime;
	
	protected MapEditorInterface mapEditorInterface;
	#endregion Variables
	
	#region Events
	//for the repair event, there should ever only have been one implementation subscribed to it, so this is a fine usage of events.
	public event RepairCompleteEvent OnRepairComplete = (CastleObject x) =>
	{};
	#endregion Events

	#region Public methods
	/// <summary>
	/// Repair is checked first. While a repair runs, no upgrade timer is built here even when
	/// lastUpgradeTime holds a time. A level-0 object with no saved time is treated as newly
	/// placed.
	/// </summary>
	public virtual void Initialize()
	{
		_gridTilesTouching = new List<GridTile>(0);
		if(PlaceableObjData == null)
			PlaceableObjData = new PlaceableData();

		_wasInstantUpgraded = false;
		// "N/A" in lastUpgradeTime means no upgrade is in progress; any other value is parsed as
		// the upgrade start time.
		_isUpgrading = (PlaceableObjData.lastUpgradeTime != "N/A") ? true : false;
		
		if (IsRepairing)
		{
			InitializeRepairTimer ();
		}
		else if (_isUpgrading)
		{
			InitializeUpgradeTimer(GameManager.StringToDateTime(PlaceableObjData.lastUpgradeTime, false), false, false);
			return;
		}
		else if (PlaceableObjData.upgradeLvl == 0)
		{
			// pSaveAsNewUpgradeTime is true so that the start time is written into lastUpgradeTime
			// and a later Initialize can resume the spawn.
			InitializeUpgradeTimer(Singleton<GameManager>.Instance.netSyncClock.NowTime, false, true);
			return;
		}
	}

	public virtual void InitializeRotation()
	{
	}

	/// <summary>
	/// Polls the upgrade and repair timers each frame against the synced clock rather than counting
	/// frame time.
	/// </summary>
	public virtual void Update()
	{
		if(_isUpgrading)
		{
			// Countdown of the finish time (local time ~server timestamp)
			_remainingUpgradeTime  = _upgradeEndTime.Subtract( Singleton<GameManager>.Instance.netSyncClock.NowTime );

			// An upgrade above level 0 completes here. At level 0, the object instead enters the
			// spawn-complete state and waits for CompleteSpawn.
			if( _remainingUpgradeTime.TotalSeconds <= 0 )
			{
				_isUpgrading = false;
				HideUpgradeTime();
				if(PlaceableObjData.upgradeLvl != 0)
				{
					// Reset before the callback, so a later Initialize does not resume a finished
					// upgrade.
					PlaceableObjData.lastUpgradeTime = "N/A";
					if(_onUpgradeCompleteCallback != null)
						_onUpgradeCompleteCallback(this, false);					
				}
				else
				{
					//spawning complete
					_isInSpawnCompleteState = true;
					CastleObjectReadyGameEventData pData = new CastleObjectReadyGameEventData(this);
					Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CastleObjectReady, pData);
					Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CastleObjectUpgrading, null);
					if(_wasInstantUpgraded || IsSelected)
					{
						// If the map editor currently has this object selected, its selection is
						// cleared.
						if(MyMapEditorInterface != null && MyMapEditorInterface.curSelectedItem == this)
							MyMapEditorInterface.SelectItem(null, false, true);
					}
					ShowSpawningModel(true);
					AddTimeSlider(ProgressBarType.Ready, "Ready!");
				}
			}
			else
			{
				if(timeSlider)
					timeSlider.UpdateTimeSlider(GameManager.StringToDateTime(PlaceableObjData.lastUpgradeTime, false), _upgradeEndTime);
			}
		}
		
		if(_isDisplayingRepairing)
		{
			// FinishRepairTimer clears _isDisplayingRepairing, so it runs once per repair.
			if(RepairTimeLeft.TotalSeconds <= 0)
			{
				FinishRepairTimer();
			}
			else
			{
				if(timeSlider)
					timeSlider.UpdateTimeSlider(PlaceableObjData.repairStartTime, RepairEndTime);
			}
		}
	}

	public void ObjectSelected()
	{	
		DrawRangeCircle();
	}
	
	public void CompleteSpawn()
	{
		if(_isInSpawnCompleteState)
			StartCoroutine(__FinishSpawn());
	}

	/// <summary>
	/// The flag is cleared before the one-frame wait, so a second CompleteSpawn in the same frame
	/// finds it false and starts nothing.
	/// </summary>
	IEnumerator __FinishSpawn()
	{
		if(_isInSpawnCompleteState)
		{
			_isInSpawnCompleteState = false;
			yield return 0;
			PlaceableObjData.lastUpgradeTime = "N/A";
			if(_onUpgradeCompleteCallback != null)
				_onUpgradeCompleteCallback(this, false);
		}
	}

	public void ObjectDeselected()
	{
		HideRangeCircle();
	}

	/// <summary>
	/// Skipped for objects without an Actor and for passive structures. The radius is detectRange
	/// minus half the line width, so the line's outer edge sits at the detect range; detectRange 5
	/// gives 4.75.
	/// </summary>
	public void DrawRangeCircle()
	{
		Actor myActor = gameObject.GetComponent<Actor>();
		if (myActor == null) 
		{
			return;	
		}
		if (myActor.unitType == UnitType.PassiveStructure) {
			return;
		}

		// draw the detectionRange as a circle
		float radius = actorData.detectRange - 0.5f * RANGE_CIRCLE_WIDTH;
		
		if (radius > 0) {
			if(_RangeLineRenderer == null)
		    	_RangeLineRenderer = gameObject.AddComponent<LineRenderer>();
			
			// There are segments + 2 vertices. Entries 1..N lie on the circle at odd multiples of
			// half a step (3.6°, 10.8° … 356.4° with 50 segments), and the first and last entries
			// are the same point so the strip closes.
			_RangeLineRenderer.SetVertexCount(RANGE_CIRCLE_LINE_SEGMENTS+2);
			
			float theta = (2f * Mathf.PI) / RANGE_CIRCLE_LINE_SEGMENTS;
			_RangeLineRenderer.SetPosition(0, new Vector3(radius * Mathf.Cos(theta * 0.5f), RANGE_CIRCLE_HEIGHT, 0));
			for(int i = 1; i < RANGE_CIRCLE_LINE_SEGMENTS+1; i++)
			{
			    _RangeLineRenderer.SetPosition(i, new Vector3(radius * Mathf.Cos(i*theta - theta * 0.5f), RANGE_CIRCLE_HEIGHT, radius * Mathf.Sin(i*theta - theta * 0.5f)));
			}
			_RangeLineRenderer.SetPosition(RANGE_CIRCLE_LINE_SEGMENTS+1, new Vector3(radius * Mathf.Cos(theta * 0.5f), RANGE_CIRCLE_HEIGHT, 0));
			
			// Positions are local, so the circle moves with the object.
			_RangeLineRenderer.useWorldSpace = false;
	 		_RangeLineRenderer.SetWidth(RANGE_CIRCLE_WIDTH, RANGE_CIRCLE_WIDTH);
	 		_RangeLineRenderer.SetColors(RANGE_CIRCLE_COLOUR, RANGE_CIRCLE_COLOUR);
	 		_RangeLineRenderer.material = Resources.Load("Materials/RangeCircle") as Material;
			
	 		_RangeLineRenderer.enabled = true;
		}
		else {
			// A zero or negative radius hides any circle drawn before.
			if(_RangeLineRenderer != null)
				_RangeLineRenderer.enabled = false;
		}
	}

	public void HideRangeCircle()
	{
		if(_RangeLineRenderer != null)
			_RangeLineRenderer.enabled = false;
	}

	/// <summary>
	/// Nothing is shown at level 0. The first call creates the label, and later calls reuse it and
	/// refresh its text.
	/// </summary>
	public virtual void ShowUpgradeLevel()
	{
		if(PlaceableObjData.upgradeLvl == 0)
		{
			return;
		}
		if(_upgradeLevelObj == null)
		{
			_upgradeLevelObj = Instantiate(Resources.Load("MetaMapProps/UpgradeLevel"), Vector3.zero, Quaternion.identity) as GameObject;
			
			if(_upgradeLevelObj != null)
				_upgradeLevelObj.GetComponentInChildren<Text>().text = "LVL " + PlaceableObjData.upgradeLvl;
			// parent it to the castle object
			_upgradeLevelObj.transform.SetParent(transform, false);
			
			// position it above the castle obj

			Vector3 startPosition;
			PlaceableObject po = this.GetComponent<PlaceableObject>();
			if(po != null)
				startPosition = po.tileAnchor.transform.position;
			else
				startPosition = transform.position + new Vector3(-0.1f,1f,-0.1f);

			Vector3 offsetPosition;
			offsetPosition = new Vector3(-0.6f, 0.5f, -0f);
			
			// The CastleHeart label sits one unit higher than other labels.
			if(PlaceableObjData.objectType == ActorType.CastleHeart)
			{
				offsetPosition = new Vector3(-0.6f, 1.5f, -0f);
			}
			
			_upgradeLevelObj.transform.position = startPosition + offsetPosition;
			_upgradeLevelObj.transform.localRotation = Quaternion.identity;
			_upgradeLevelObj.transform.localScale = Vector3.one*0.005f;
			GameManager.SetLayerRecursively(_upgradeLevelObj, LayerMask.NameToLayer("GameRoundUI"));
			_upgradeLevelObj.GetComponent<Canvas>().overrideSorting = true;
			_upgradeLevelObj.gameObject.SetActive(true);
		}
		else
		{
			_upgradeLevelObj.SetActive(true);
			_upgradeLevelObj.GetComponentInChildren<Text>().text = "LVL " + PlaceableObjData.upgradeLvl;
		}
	}

	/// <summary>
	/// ShowUpgradeLevel must have created the label before this is called.
	/// </summary>
	public virtual void HideUpgradeLevel()
	{
		_upgradeLevelObj.SetActive(false);
	}

	/// <summary>
	/// Data for the next level (upgradeLvl + 1) is looked up by actor type, and the end time is the
	/// start plus deliverTime minutes; a 30-minute deliverTime started at 12:00 ends at 12:30.
	/// Monsters get only a level-0 spawn timer. Other types, or missing data, clear _isUpgrading
	/// and return without showing a bar.
	/// </summary>
	public virtual void InitializeUpgradeTimer(DateTime pUpgradeTime, bool pInstantUpgrade, bool pSaveAsNewUpgradeTime)
	{
		_isUpgrading = true;
		_wasInstantUpgraded = pInstantUpgrade;
		
		_upgradeStartTime = pUpgradeTime;
		
		ActorData upgradeData = null;
		switch(ObjectData.actorType)
		{
		case ActorType.Defense:
			upgradeData = Singleton<DataManager>.Instance.GetDefenseData(ObjectData.id, PlaceableObjData.upgradeLvl+1);
			if(upgradeData != null)
				_upgradeEndTime = _upgradeStartTime.AddMinutes(upgradeData.deliverTime);
			break;
		case ActorType.RevGen:
			upgradeData = Singleton<DataManager>.Instance.GetRevGenData(ObjectData.id, PlaceableObjData.upgradeLvl+1);
			if(upgradeData != null)
				_upgradeEndTime = _upgradeStartTime.AddMinutes(upgradeData.deliverTime);
			break;
		case ActorType.CastleHeart:
			upgradeData = Singleton<DataManager>.Instance.GetCastleHeartData(PlaceableObjData.upgradeLvl+1);
			if(upgradeData != null)
				_upgradeEndTime = _upgradeStartTime.AddMinutes(upgradeData.deliverTime);
			break;
		case ActorType.Monster:
			if(PlaceableObjData.upgradeLvl == 0)
			{
				upgradeData = Singleton<DataManager>.Instance.GetMonsterCharacterData(ObjectData.id);
				if(upgradeData != null)
					_upgradeEndTime = _upgradeStartTime.AddMinutes(upgradeData.deliverTime);
			}
			break;
		}
		
		if(upgradeData == null)
		{
			_isUpgrading = false;
			Debug.Log("Not upgrading");
			return;
		}

        // An instant upgrade ends now, and its saved start is backdated by UpgradeDeliveryTime,
        // which uses the current actorData, so the next Update completes it.
        if (pInstantUpgrade)
        {
            _upgradeEndTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
            PlaceableObjData.lastUpgradeTime = GameManager.DateTimeToString(Singleton<GameManager>.Instance.netSyncClock.NowTime - UpgradeDeliveryTime);
        }

		else if(pSaveAsNewUpgradeTime)
		{
			PlaceableObjData.lastUpgradeTime = GameManager.DateTimeToString(pUpgradeTime);
		}

        ProgressBarType type = ProgressBarType.Upgrade;
		string actionText = "Upgrading...";
		// Below level 1 the timer is a spawn or build, so it gets the spawning bar and the
		// placeholder model.
		if(PlaceableObjData.upgradeLvl < 1)
		{
            type = ProgressBarType.Spawning;
			if(ObjectData.actorType == ActorType.Monster)
				actionText = "Spawning...";
			else
				actionText = "Building...";
			//baby model
			ShowSpawningModel(false);
		}
        AddTimeSlider(type, actionText);
		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.CastleObjectUpgrading, null);
	}

	/// <summary>
	/// Only turns on the display; Update reads the end time from repairStartTime and
	/// actorData.repairTimeSpan.
	/// </summary>
	public void InitializeRepairTimer()
	{
		AddTimeSlider(ProgressBarType.Repairing, "Repairing...");
		_isDisplayingRepairing = true;
	}

	public void FinishRepairTimer()
	{
		// Resetting the start time makes IsRepairing false before subscribers run.
		PlaceableObjData.repairStartTime = DateTime.MinValue;
		_isDisplayingRepairing = false;
		if(timeSlider)
			timeSlider.gameObject.SetActive(false);
		OnRepairComplete(this);
	}

	/// <summary>
	/// Any earlier bar is destroyed first, so only one bar exists at a time. The bar is anchored at
	/// the PlaceableObject tile anchor when there is one, and otherwise at a local offset from the
	/// object.
	/// </summary>
	private void AddTimeSlider(ProgressBarType pProgressBarType, string pActionText)
	{
		if(_timerObject != null)
		{
			Destroy(_timerObject);
			_timerObject = null;
		}
		switch(pProgressBarType)
		{
		case ProgressBarType.Spawning:
			_timerObject = Instantiate(Resources.Load("MetaMapProps/SpawningProgressBar"), Vector3.zero, Quaternion.identity) as GameObject;
			break;
		case ProgressBarType.Upgrade:
			_timerObject = Instantiate(Resources.Load("MetaMapProps/UpgradeProgressBar"), Vector3.zero, Quaternion.identity) as GameObject;
			break;
		case ProgressBarType.Repairing:
			_timerObject = Instantiate(Resources.Load("MetaMapProps/RepairingProgressBar"), Vector3.zero, Quaternion.identity) as GameObject;
			break;
		case ProgressBarType.Ready:
			_timerObject = Instantiate(Resources.Load("MetaMapProps/SpawningReady"), Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		timeSlider = _timerObject.GetComponent<TimeSlider>();
		if(timeSlider != null)
		{
			timeSlider.textAction.text = pActionText;
			if(timeSlider.mugshotImage != null)
				timeSlider.mugshotImage.sprite = Singleton<SpriteUtils>.Instance.GetMapEditorSprite(actorData);
		}

		// parent it to the castle object
		_timerObject.transform.SetParent(transform, false);
		
		// position it above the castle obj
		Vector3 startPosition;
		PlaceableObject po = this.GetComponent<PlaceableObject>();
		if(po != null)
			startPosition = po.tileAnchor.transform.position;
		else
			startPosition = this.transform.TransformPoint(-0.5f, 0, -0.5f);

		_timerObject.transform.position = startPosition + new Vector3(-0.6f, 0.5f, -0f);
		
		_timerObject.transform.localRotation = Quaternion.identity;
		_timerObject.transform.localScale = Vector3.one*0.005f;
		GameManager.SetLayerRecursively(_timerObject, LayerMask.NameToLayer("GameRoundUI"));
		_timerObject.gameObject.SetActive(true);
	}

	/// <summary>
	/// Each call creates a new icon that is not tracked, so repeated calls stack icons.
	/// </summary>
	public void ShowDeadIcon()
	{
		GameObject deadIcon = Instantiate(Resources.Load("MetaMapProps/ReviewDead"), Vector3.zero, Quaternion.identity) as GameObject;
		deadIcon.transform.SetParent(transform, false);
		deadIcon.gameObject.SetActive(true);
		deadIcon.transform.position = transform.position + new Vector3(0.15f, 2.79f, -0.09f);
		deadIcon.transform.localRotation = Quaternion.identity;
		deadIcon.transform.localScale = Vector3.one*0.005f;
	}

	public void HideUpgradeTime()
	{
		if (_upgradeObj)
		{
			_upgradeObj.SetActive(false);
		}
		if(timeSlider)
			timeSlider.gameObject.SetActive(false);
			
	}
	
	/// <summary>
	/// All mesh and skinned renderers under this object are hidden, and the previous placeholder is
	/// replaced by one scaled to the collider's x size. The ready model also plays a particle
	/// effect and a sound.
	/// </summary>
	public void ShowSpawningModel(bool isReady)
	{
		string path = "";
		if(ObjectData.actorType == ActorType.Monster)
		{
			if(isReady)
				path = "DefaultSpawnState/DragonEggReady";
			else
				path = "DefaultSpawnState/DragonEggSpawn";
		}
		else
		{
			if(isReady)
				path = "DefaultSpawnState/DefenseReadyState";
			else
				path = "DefaultSpawnState/DefenseBuildState";
		}
		GameObject prefab = Resources.Load(path) as GameObject;
		
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
		for(int i = 0; i < meshRenderers.Length; i++)
		{
			meshRenderers[i].enabled = false;
		}
		SkinnedMeshRenderer[] skinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
		for(int i = 0; i < skinnedRenderers.Length; i++)
		{
			skinnedRenderers[i].enabled = false;
		}
		
		if(_spawningObject != null)
			Destroy(_spawningObject);

		_spawningObject = Instantiate(prefab) as GameObject;
		
		_spawningObject.transform.SetParent(transform);
		_spawningObject.transform.localPosition = Vector3.zero;
		_spawningObject.transform.rotation = Quaternion.identity;
		_spawningObject.transform.localScale = Vector3.one * boxCollider.size.x;
		if(isReady)
		{
			Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_AssetBuy", transform.position, LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));
			Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Add_Asset_1"), AudioPriority.Player, 0);
		}
	}

	/// <summary>
	/// Only records the start time; no timer or bar is started here.
	/// </summary>
	public void UpgradeObject()
	{
		_upgradeStartTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
	}
	
	/// <summary>
	/// Only one callback is held, and each call replaces the last.
	/// </summary>
	public void SetUpgradeCompleteCallback(Action<CastleObject, bool> pCallback)
	{
		_onUpgradeCompleteCallback = pCallback;
	}

	/// <summary>
	/// Base implementations do nothing and are meant to be overridden.
	/// </summary>
	public virtual void CollectResources()
	{
		
	}

	public virtual void SetAsValidated()
	{
		
	}

	public virtual void SetAsInvalidated()
	{
		
	}

	public virtual void ShowSleepies()
	{
		
	}

	public virtual void SnapToPosition(Vector3 pPosition)
	{
		
	}

	public virtual void HighlightCurrentTouchingTiles(Color pColor, bool pHighlightAllTiles = true)
	{
		
	}

	public virtual void SetTilesAsOccupied(bool pIsOccupied)
	{
		
	}

	public virtual void IncrementRotation(bool pUpdateDB = false)
	{
		
	}
	#endregion Public methods
}

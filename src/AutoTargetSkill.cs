using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Contains Skills that have a targeting system, moisly applying to offensive Skills
/// </summary>
public class AutoTargetSkill : BaseSkill
{
	[Space(10)]
	public AutoTargetType targetType = AutoTargetType.Randomized;
	public SpawnPointType spawnPoint;
	public MovementType moveType;
	public DirectionType directionType;
	public int objCount = 10;
	public GameObject effectPrefab;
	public float spawnStartDelay;
	public float spawnInterval = 0.05f;
	
	private int layerInt;
	private int myLayerMask;
	private Actor[] opponentTargets;
	private List<BaseSkillProjectile> projectiles;
	
	/// <summary>
	/// Contains a collision handler. Can be used by the child class as a trigger to deactivate the projectiles
	/// </summary>
	public void OnProjectileCollision()
	{
		if(!projectiles.Find((BaseSkillProjectile el)=>{ return el.IsActive; }))
		{
			Deactivate();
		}
	}

	/// <summary>
	/// Initialize the projectile and it's first settings
	/// </summary>
	public override void Initialize (Actor pOwner)
	{
		base.Initialize(pOwner);
		opponentTargets = new Actor[] {};
		projectiles = new List<BaseSkillProjectile>(){};

		transform.parent = pOwner.transform;
	}

	/// <summary>
	/// Activate vital switches and objects for the skill to appear in the scene
	/// </summary>
	public override void Activate ()
	{
		base.Activate();
	}

	/// <summary>
	/// Deactivate the skill and, if requested, its children projectiles.
	/// </summary>
	public override void Deactivate(bool pDeactivateProjectiles = false)
	{
		base.Deactivate(pDeactivateProjectiles);
		if(pDeactivateProjectiles)
		{
			for(int i = 0; i < projectiles.Count; i++)
			{
				projectiles[i].Deactivate();
			}
		}
	}

	/// <summary>
	/// Define the potential targets for the active skill
	/// </summary>
	public void SetOpponentTargets(Actor[] pOpponentTargets)
	{
		opponentTargets = pOpponentTargets;
	}

	/// <summary>
	/// Get the valid opponent targets, instantiate the given projectiles and start the visuals projectiles, the object instantiation and controlling mechanism
	/// </summary>
	public override void StartSkill(SkillData pSkillData)
	{
		objCount = pSkillData.spawnCount;
		for(int i = 0; i < objCount; i++)
		{
			//instantiate projectiles, set layer and deactivate. The projectile will be activated via coroutine
			GameObject obj = 
				Instantiate(effectPrefab, Vector3.one, Quaternion.identity) as GameObject;
			obj.transform.position = Vector3.one;
			obj.transform.localRotation = transform.rotation;
			obj.gameObject.layer = myLayerMask;
			BaseSkillProjectile sp = obj.GetComponent<BaseSkillProjectile>();
			if(sp != null)
			{
				sp.Initialize();
				sp.Deactivate(); // Pre-emptively deactivate the projectile so we don't have any instances in the scene at the start
				projectiles.Add(sp);
			}
		}
		Activate();

		// Get the skill targets
		layerInt = owner.team == Team.Player ? 
			LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY) : LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYER);
		myLayerMask = layerInt;
		Collider[] targets = Physics.OverlapSphere(owner.transform.position, pSkillData.range / 2, 1 << layerInt);

		//convert the array targets of type <Collider> into a typed list <Actor>
		List<Actor> targetList = new List<Actor>(){};
		for(int i = 0; i < targets.Length; i++)
		{
			targetList.Add(targets[i].gameObject.GetComponent<Actor>());
		}
		
		//Remove null or teammate Actor's from the list
		for (int i = 0; i < targetList.Count; )
		{
			if(targetList[i] == null || targetList[i].team == owner.team) 
				targetList.RemoveAt(i);
			else i++;
		}

		//Convert the targetList of type Actor to a targets array of type Actor 
		opponentTargets = targetList.ToArray();
		
		base.StartSkill(pSkillData);
		if(sfxShoot != null)
			Singleton<AudioManager>.Instance.PlaySFXClip(sfxShoot, AudioPriority.Player, 0.15f, false);
		StartCoroutine(__ActivateSkillObjects());
	}
	
	/// <summary>
	/// Triggers objects based on the targeting type set in the editor
	/// </summary>
	private IEnumerator __ActivateSkillObjects()
	{
		float waitTime = spawnStartDelay;
		while(waitTime > 0)
		{
			if(!IsFrozenOrPaused)
				waitTime -= Time.deltaTime;
			yield return 0;
		}
		tmrTimeRemaining = skillData.cooldownTime;
		//create an array that stores the direction of the skill based on the direction iteration number
		Vector3[] directions = new Vector3[projectiles.Count];
		for(int i = 0; i < directions.Length; i++) 
			directions[i] = GetNextDirection(i);

		//start the projectiles initialization process
		for(int i = 0; i < projectiles.Count; i++) 
		{
			tmrTimeRemaining -= Time.deltaTime;
			//set one target for the projectile
			Actor opponentTarget = opponentTargets.Length == 0 ? null :
				opponentTargets[UnityEngine.Random.Range(0,opponentTargets.Length)];
			// if we have an opponentTarget, a non-randomized targetType, or a spawn at the actor, start the skill
			if(opponentTarget != null || targetType != AutoTargetType.Randomized || 
				spawnPoint == SpawnPointType.SpawnAtActor)
			{
				//if we have an opponent, set the target's position as the spawn point, otherwise it's the owner's position
				Vector3 opponentPosition = opponentTarget != null ? opponentTarget.transform.position : transform.position;
				BaseSkillProjectile skillProj = projectiles[i];
				skillProj.transform.localEulerAngles = directions[i];
				skillProj.gameObject.layer = myLayerMask;
				//Switch the spawnPoint type
				switch(spawnPoint)
				{
					case SpawnPointType.SpawnAtActor:
						skillProj.transform.position = visual.transform.position;
						skillProj.transform.localPosition += skillProj.transform.forward * 1;
						break;
					case SpawnPointType.SpawnAtTarget:
						skillProj.transform.position = opponentPosition;
						break;
				}

				//skillProj was instantiated in StartSkill, so if exists, continue to configure it
				if(skillProj != null)
				{
					skillProj.Initialize();
					//Switch the targetType type
					switch(targetType)
					{
					case AutoTargetType.ActorTarget:
					case AutoTargetType.ClosestSingle:
						if(owner.CurrentTarget != null)
						{
							skillProj.SetTarget(owner.CurrentTarget.transform);
						}
						else if(opponentTarget != null)
						{
							skillProj.SetTarget(opponentTarget.transform);
						}
						break;
					case AutoTargetType.Randomized:
					case AutoTargetType.Distributed:
						if(opponentTarget != null)
						{
							skillProj.SetTarget(opponentTarget.transform);
						}
						break;
					}
					skillProj.StartProjectile(owner, skillData, moveType);
					//Set the move type according to MovementType
					switch(moveType)
					{
					case MovementType.ForwardVelocity:
						skillProj.MyRigidbody.AddForce(skillProj.transform.forward * skillData.speed, ForceMode.Impulse);
						break;
					}
				}
				//Wait for the damage interval before the next projectile
				if(skillData.damageInterval > 0)
				{
					waitTime = skillData.damageInterval;
					while(waitTime > 0)
					{
						if(!IsPaused)
						{
							waitTime -= Time.deltaTime;
							tmrTimeRemaining -= Time.deltaTime;
						}
						yield return 0;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the proper Vector3 value based on the on the directionType value
	/// </summary>
	private Vector3 GetNextDirection(int pIteration = 0)
	{
		Vector3 tmpRotation = owner.transform.eulerAngles;
		float itrtns = Mathf.Max(objCount - 1, 1);
		//Define which direction type should we spawn things
		switch(directionType)
		{
		case DirectionType.Forward:
			tmpRotation.y = tmpRotation.y;
			break;
		case DirectionType.UpwardArc:
			tmpRotation.y = tmpRotation.y;
			break;
		case DirectionType.RandomWithin90:
			tmpRotation.y += UnityEngine.Random.Range(-45,45);
			break;
		case DirectionType.RandomWithin180:
			tmpRotation.y += UnityEngine.Random.Range(-90,90);
			break;
		case DirectionType.RandomWithin360:
			tmpRotation.y += UnityEngine.Random.Range(-180,180);
			break;
		case DirectionType.ProgressiveLeft90:
			tmpRotation.y += (90 / itrtns)*-pIteration + 45;
			break;
		case DirectionType.ProgressiveLeft180:
			tmpRotation.y += (180 / itrtns)*-pIteration + 90; // Point of 90 / 0 / -90 for 180 Degree
			break;
		case DirectionType.ProgressiveLeft360:
			tmpRotation.y += (360 / itrtns)*-pIteration + 90;
			break;
		case DirectionType.ProgressiveRight90:
			tmpRotation.y += (90 / itrtns)*pIteration - 45;
			break;
		case DirectionType.ProgressiveRight180:
			tmpRotation.y += (180 / itrtns)*pIteration - 90;
			break;
		case DirectionType.ProgressiveRight360:
			tmpRotation.y += (360 / itrtns)*pIteration - 90;
			break;
		}
		tmpRotation.z = tmpRotation.x = 0;
		return tmpRotation;
	}

	/// <summary>
	/// Defines the targeting type in addition to the actorTarget 
	/// </summary>
	public enum AutoTargetType
	{
		ActorTarget = 0, // Will target the actor target, if available
		Randomized = 1, // Will target a random opponent for each projectile
		Distributed = 2,
		ClosestSingle = 3,
	}

	/// <summary>
	/// Defines the directionation and angles in which the projectiles will spawn
	/// </summary>
	public enum DirectionType
	{
		Forward = 0, // Create projectiles forward by 0 angle
		UpwardArc = 1,
		RandomWithin90 = 2, // Create projectiles randomly in a 90 degree area
		RandomWithin180 = 3, // Create projectiles randomly in a 180 degree area
		RandomWithin360 = 4, // Create projectiles randomly in a 360 degree area
		ProgressiveLeft90 = 5, // Progressively spawn projectiles left by 90 degrees
		ProgressiveLeft180 = 6, // Progressively spawn projectiles left by 180 degrees
		ProgressiveLeft360 = 7, // Progressively spawn projectiles left by 360 degrees
		ProgressiveRight90 = 8, // Progressively spawn projectiles right by 90 degrees
		ProgressiveRight180 = 9, // Progressively spawn projectiles right by 180 degrees
		ProgressiveRight360 = 10, // Progressively spawn projectiles right by 360 degrees
	}

	/// <summary>
	/// Defines the type of spawn that will occur
	/// </summary>
	public enum SpawnPointType
	{
		SpawnAtActor = 0,
		SpawnAtTarget = 1,
	}
}

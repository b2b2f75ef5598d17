/*
 * Drives a navmesh-moving combatant built on Actor. Initialize copies the character data,
 * configures the NavMeshAgent and sets up animation and locomotion, so it must run before Update
 * or UpdateTotalStats, which need the locomotion object it creates. Each frame, Update feeds the
 * agent's desired velocity into locomotion and, while the game loop runs, regenerates mana and
 * health. The AI is a coroutine state machine: __AIBehaviour dispatches on the shared
 * currentAIState field to per-state coroutines, which hand control to one another by changing that
 * field. __ChangeEquips resolves equipment records, loads their prefabs through __SpawnEquips,
 * rebinds animators and rebuilds stats and the weapon, while skills start as animations and are
 * later spawned or reused by DoSkill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;
 
 	// overview
// has navmesh to move around, NavMeshAgent
// is able to shoot stuff

public class BaseCharacter : Actor {
	/// <summary>
	/// Initialize points both this field and myActorData at the same ReturnCopy result.
	/// __ChangeEquips later replaces only myActorData on the model it is given.
	/// </summary>
	public CharacterData myCharacterData;
	/// <summary>
	/// Five slots indexed as __ChangeEquips fills them: 0 weapon, 1 head, 2 top, 3 bottom, 4 pet.
	/// UpdateTotalStats skips null slots.
	/// </summary>
	public Equipment[] equips;
	/// <summary>
	/// __ChangeEquips clears this on the model before spawning, and __SpawnEquips sets it true only
	/// after every slot is processed and animations are reset.
	/// </summary>
	public bool isLoaded;

	public NavMeshAgent navMeshAgent;

	/// <summary>
	/// When true, ManaMax reports 0, so UpdateMana caps current mana at zero after each
	/// regeneration step.
	/// </summary>
	public bool keepZeroMana;

	static public float MIN_DISTANCE_BETWEEN_TARGETS_FOR_SKILL = 5;
	static public float MIN_TOTAL_HEALTH_FOR_SKILL = 150;

	protected bool _canMove;

	protected Locomotion locomotion;

	protected int level = 1;			// experience lvl

	/// <summary>
	/// Position from the previous pass of __ChasingBehaviour, used to detect when the character is
	/// barely moving.
	/// </summary>
	protected Vector3 oldPosition;
	/// <summary>
	/// Goal stored by MoveToPosition. __MoveToPositionBehaviour reapplies it whenever the agent's
	/// destination no longer matches.
	/// </summary>
	protected Vector3 moveToPositionGoal;

	/// <summary>
	/// Skill slots read by number (1–3) in IsSkillReady and StartSkill. Initialize replaces only
	/// slot 1, from the data manager by skillName1.
	/// </summary>
	protected SkillData skillData1 = new SkillData();
	protected SkillData skillData2 = new SkillData();
	protected SkillData skillData3 = new SkillData();
	/// <summary>
	/// Last skill passed to DoSkill. __SkillAttackingBehaviour waits its cooldownTime, or 2 seconds
	/// when this is null.
	/// </summary>
	protected SkillData currentSkillData;

	/// <summary>
	/// Guards RandomlyPlayActionPoses so a second call does not start another pose loop.
	/// </summary>
	bool isPlayingActionPoses;
	
	// levent events
	public delegate void OnStartSkill();
	/// <summary>
	/// Raised at the end of StartSkill, after the special animation has been requested.
	/// </summary>
	public event OnStartSkill onStartSkill;
	
	#region GETTERS
	public BaseWeapon CurrentWeapon{
		get{ return weapon; }
	}
	
	public float CurrentWeaponCooldown
	{
		get { return _tmrWeaponCooldown; }
	}
	public float CurrentWeaponCooldownPercent
	{
		// Fraction of the weapon cooldown elapsed. For example, 0.5 s into a 2 s cooldown gives
		// 0.25. A cooldown length of zero or less reports 1 so there is no division by zero.
		get { return _weaponCooldownVal > 0 ? _tmrWeaponCooldown/_weaponCooldownVal : 1; }
	}
	
	public float Mana{
		get { return myCharacterData.currentMana.value; }
		set { myCharacterData.currentMana.value = value; }
	}

	public float ManaMax
	{
		get { 
			if(keepZeroMana)
				return 0;
			else
				return totalMana; 
		}
	}

	public SkillData SkillData1{
		get { return skillData1; }
	}
	#endregion
	
	
	
	#region INIT
	/// <summary>
	/// Data and agent speed are set first. animControl is initialized before Locomotion takes its
	/// animators, and base.Initialize is called last, after every field here is set, with the
	/// caller's data rather than the copy.
	/// </summary>
	public virtual void Initialize(Gameplay pGameplay, CharacterData pCharacterData)
	{
		_canMove = true;
		equips = new Equipment[5];
		
		_canShoot = true;
		_isMenuPaused = false;
		_isInited = true;
		
		myCharacterData = pCharacterData.ReturnCopy();
		myActorData = myCharacterData;
		
		navMeshAgent.enabled = true;
		navMeshAgent.speed = myCharacterData.moveSpeed;    
		navMeshAgent.acceleration = 25;
		
		SetStats(myCharacterData);	// sets from account stats data
		
		// base
		animControl.Initialize(OnProjectileShoot);
		// locomotion is a bit special as we have to get the animators
		locomotion = new Locomotion();
		locomotion.SetAnimators(animControl.animators);
		
		
		skillData1 = Singleton<DataManager>.Instance.GetSkillData(myActorData.skillName1);
		base.Initialize(pGameplay, pCharacterData);
	}
	
	void AddWeaponBonus(WeaponData pWeaponData){
		myActorData.health += pWeaponData.healthBonus;
	}
	
	/// <summary>
	/// Rebuilds totals through the base, then adds stats from each filled equip slot, then
	/// re-initializes locomotion with the new attack speed. It needs the locomotion object created
	/// in Initialize.
	/// </summary>
	public override void UpdateTotalStats(){
		base.UpdateTotalStats();
		
		for(int i = 0; i < equips.Length; i++){
			if(equips[i] != null){
				AddEquipmentStats(equips[i].equipData);
			}
		}
		
		locomotion.Initialize( totalAttackSpeed );	// affects run animation
	}
	#endregion
	
	
	
	#region ACTOR FUNCTIONS
	/// <summary>
	/// The parameterless form always activates with a reset.
	/// </summary>
	public override void Activate()
	{
		Activate(true);
	}
	
	public override void Activate(bool reset)
	{
		gameObject.SetActive(true);
		base.Activate(reset);	// required first
		
		navMeshAgent.enabled = true;
		IsNavMeshAgentActive = true;

		// Turns on every child collider except those on objects named PlaceableCollider, which
		// stay off while the character is active.
		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
		for (int i = 0; i < colliders.Length; i++) {
			if(colliders[i].gameObject.name == "PlaceableCollider") {
				colliders[i].enabled = false;
			} else {
				colliders[i].enabled = true;
			}
		}
			
		// The health bar object is enabled but hidden straight away.
		healthBarSlider.gameObject.SetActive(true);
		HideHealthBar();
		shadowGO.SetActive(true);
	}
	
	/// <summary>
	/// Order of steps: the target is cleared, the agent is disabled (null-checked), the AI flag is
	/// cleared so __AIBehaviour's loop would end, all coroutines on this component are stopped, the
	/// object is deactivated, and base.Deactivate is called last.
	/// </summary>
	public override void Deactivate()
	{
		TargetActor = null;
		
		if (navMeshAgent != null) {
			navMeshAgent.enabled = false;
		}
		IsNavMeshAgentActive = false;
		isAIStarted = false;
		StopAllCoroutines();
		
		gameObject.SetActive(false);
		
		base.Deactivate();
	}
	
	/// <summary>
	/// Locomotion has two modes. With a gameplay object it animates only while the game loop runs
	/// and the character is not frozen. Without one, such as a menu model, it animates whenever the
	/// agent is flagged active. Regeneration happens only in a running game for a living, active,
	/// unfrozen character. base.Update always runs last.
	/// </summary>
	public override void Update()
	{
		// movement
		if (_gameplay != null) {
			if (_gameplay.IsGameLoopRunning && !IsFrozenOrPaused) {
				UpdateNavMeshAgentLocomotion();
			}
		} else {
			if (!IsFrozenOrPaused && isNavMeshAgentActive) {
				UpdateNavMeshAgentLocomotion();
			}
		}
		
		if(!IsFrozenOrPaused && !IsDead && IsActive && _gameplay != null && _gameplay.IsGameLoopRunning)	// running game
		{
			float dt = Time.deltaTime;
			UpdateMana();
			// gen health
			if(myActorData.health < HealthMax)
			{
				// Health grows by rate times frame time and is clamped to HealthMax. For example,
				// at 5/s and dt 0.02, each frame adds 0.1. The health bar refreshes only while
				// health is below max.
				myActorData.health += totalHealthRegen * dt;
				if(myActorData.health > HealthMax) myActorData.health = HealthMax;
				UpdateHealthBar();
			}
		}
		
		base.Update();
	}

	/// <summary>
	/// Adds this frame's regeneration, caps the result at ManaMax, then publishes mana as a
	/// fraction of totalMana. For example, 40 mana of 100 gives 0.4.
	/// </summary>
	public virtual void UpdateMana() {
		float dt = Time.deltaTime;
		myCharacterData.currentMana.value += totalManaRegen * dt;
		if(myCharacterData.currentMana.value > ManaMax) myCharacterData.currentMana.value = ManaMax;
		_manaPerc.value = myCharacterData.currentMana.value / totalMana;
	}
	
	/// <summary>
	/// Compares current mana with the chosen slot's manaCost. A number other than 1–3 leaves the
	/// cost at 0, so it reports ready.
	/// </summary>
	public bool IsSkillReady(int pSkillNumber) {
		bool isReady = false;
		float manaRequired = 0;
		
		switch(pSkillNumber) {
		case 1:
			manaRequired = skillData1.manaCost;
			break;
		case 2:
			manaRequired = skillData2.manaCost;
			break;
		case 3:
			manaRequired = skillData3.manaCost;
			break;
		}
		
		if(Mana >= manaRequired)
			isReady = true;
			
		return isReady;
	}
	
	/// <summary>
	/// Returns false here. Subclasses can override it because it is virtual.
	/// </summary>
	public virtual bool ShouldDoAutoSkill() {
		bool isReady = false;
		
		return isReady;
	}
	
	// controller
	public void ChooseTarget()
	{
		// choose a random target from this.PLAYERS!!
		_currentTarget = UnityEngine.Random.Range(0, _gameplay.ActivePlayers.Length);
	}
	
	/// <summary>
	/// Resumes the agent and applies a zero move before switching state. __AIBehaviour picks up
	/// ChasingTarget on its next pass.
	/// </summary>
	public override void ChaseTarget()
	{
		navMeshAgent.Resume();
		navMeshAgent.Move( Vector3.zero );
		currentAIState = AIState.ChasingTarget;			// chase the current target!
	}
	#endregion
	
	#region STATS
	
	public void SetStats(CharacterData pCharData)
	{
	}
	
	#endregion
	
	#region DAMAGE

	/// <summary>
	/// Disables the agent and deactivates every instantiated skill that is not null before base
	/// death handling.
	/// </summary>
	public override void OnDeath()
	{
		// disable movement
		navMeshAgent.enabled = false;
		
		// stop all skill attacks
		for(int i = 0; i < _instantiatedSkills.Count; i++)
			if(_instantiatedSkills[i] != null)
				_instantiatedSkills[i].Deactivate(false);
		
		base.OnDeath();
	}

	public virtual void ApplyDamageBoost(float pDefBoost)
	{
	}

	/// <summary>
	/// Raises the total defense for one element, and elements not listed here are ignored. Because
	/// ApplyDamage multiplies by (1 - defense/100), a boost of 10 removes another 10 percentage
	/// points of that element's damage.
	/// </summary>
	public virtual void ApplyDefenceBoost(float pDefBoost, ElementType pElementType)
	{
		DefenceBoostData defBoost = new DefenceBoostData(pElementType, pDefBoost);

		switch(defBoost.element)
		{
			case ElementType.Physical:
				totalPhysicalDefense += defBoost.boostValue;
				break;
			case ElementType.Poison:
				totalPoisonDefense += defBoost.boostValue;
				break;
			case ElementType.Fire:
				totalFireDefense += defBoost.boostValue;
				break;
			case ElementType.Ice:
				totalIceDefense += defBoost.boostValue;
				break;
			case ElementType.Light:
				totalLightDefense += defBoost.boostValue;
				break;
			case ElementType.Shadow:
				totalShadowDefense += defBoost.boostValue;
				break;
		}
	}
	
	/// <summary>
	/// Invincible characters ignore damage entirely. Otherwise each element on the result of Copy
	/// is scaled by (1 - defense/100). For example, 40 fire damage against 25 fire defense becomes
	/// 30. The scaled copy is then passed to the base.
	/// </summary>
	public override void ApplyDamage(Actor pAttacker, Vector3 pPosition, DamageData pTotalDamage, SkillData skillData=null)
	{
		if (isInvincible) {
			return;
		}

		DamageData totalDamage = pTotalDamage.Copy();

		totalDamage.physicalDamage *= 1.0f - totalPhysicalDefense / 100.0f;
		totalDamage.poisonDamage *= 1.0f - totalPoisonDefense / 100.0f;
		totalDamage.fireDamage *= 1.0f - totalFireDefense / 100.0f;
		totalDamage.iceDamage *= 1.0f - totalIceDefense / 100.0f;
		totalDamage.lightDamage *= 1.0f - totalLightDefense / 100.0f;
		totalDamage.shadowDamage *= 1.0f - totalShadowDefense / 100.0f;

		if (_gameplay != null) {
			// show hit marker
			var point = _gameplay.gameWorldCamContainer.gameWorldCam.WorldToScreenPoint( transform.position );
			
			if(GameManager.Instance != null) {
				var screenToWorldPoint = Utilities.CameraManager.Instance.uiCamera.ScreenToWorldPoint(point);
				screenToWorldPoint.z = 0;
			}
		}

		// Kills any running tweens on this transform before the base applies the damage.
		HOTween.Kill(gameObject.transform);
		
		base.ApplyDamage(pAttacker, pPosition, totalDamage, skillData);
	}
	
	/// <summary>
	/// Ends the AI loop flag and halts the agent. __AIBehaviour calls this synchronously when the
	/// state is GameOver, and its loop then exits.
	/// </summary>
	protected override void GameOver()
	{
		isAIStarted = false;
		navMeshAgent.Stop();
	}
	
	#endregion
	
	#region ATTACK
	
	/// <summary>
	/// Adds the amount, caps health at HealthMax, and shows a green floating label with the
	/// requested amount rather than the amount actually gained after capping.
	/// </summary>
	public virtual void HealHealth(int pHealthPoints)
	{
		Health += pHealthPoints;
		if(Health > HealthMax)
			Health = HealthMax;
		MenuManager.Instance.DisplayGenericFloatingLabel(pHealthPoints, Color.green, transform.position, 2, 1, gameObject.layer);
	}
	 
	public virtual void HealHealthFully()
	{
		// Heals the gap to max, truncated to an int. For example, 80.7 of 100 heals 19, leaving
		// 99.7.
		int healAmount = (int)(HealthMax - Health);
		HealHealth(healAmount);
	}
	 
	/// <summary>
	/// While not frozen or paused, disables shooting and starts the cooldown coroutine that
	/// re-enables it.
	/// </summary>
	public virtual void Shoot()
	{
		if(!IsFrozenOrPaused)
		{
			_canShoot = false;
			StartCoroutine(__CooldownWeapon());
		}
	}
	
	public override void PauseAction() {
		base.PauseAction();
		
		if(navMeshAgent.enabled && gameObject.activeInHierarchy)
			navMeshAgent.Stop();
	}
	
	public override void UnpauseAction() {
		base.UnpauseAction();
		if(navMeshAgent.enabled && gameObject.activeInHierarchy)
			navMeshAgent.Resume();
	}
	
	/// <summary>
	/// Counts _tmrWeaponCooldown up by frame time until it reaches _weaponCooldownVal, which feeds
	/// CurrentWeaponCooldown and its percent, then sets _canShoot back to true. The loop does not
	/// check for pause, so time keeps passing while paused.
	/// </summary>
	private IEnumerator __CooldownWeapon()
	{
		_tmrWeaponCooldown = 0;
		while(_tmrWeaponCooldown < _weaponCooldownVal)
		{
			_tmrWeaponCooldown += Time.deltaTime;

			yield return new WaitForEndOfFrame();
		}
		
		_canShoot = true;
		yield return new WaitForEndOfFrame(); //!
	}
	
	/// <summary>
	/// The value is applied by a coroutine after the delay, not immediately.
	/// </summary>
	public virtual void SetCanShoot(bool pShouldBeTrue, float pDelay = 0)
	{
		StartCoroutine (__SetCanShoot (pShouldBeTrue, pDelay));
	}
	
	protected virtual IEnumerator __SetCanShoot(bool pShouldBeTrue, float pDelayInSeconds = 0)
	{
		yield return new WaitForSeconds (pDelayInSeconds);
		_canShoot = pShouldBeTrue;
	}
	
	/// <summary>
	/// When the agent has arrived, locomotion gets zero speed and angle. Otherwise the desired
	/// velocity is rotated into local space and its heading taken with Atan2(x, z) in degrees:
	/// straight ahead is 0, right is 90, left is -90.
	/// </summary>
	protected void UpdateNavMeshAgentLocomotion(){
		if(IsNavMeshAgentDone){
			locomotion.Do(0, 0);
		}else{
			var speed = navMeshAgent.desiredVelocity.magnitude;
			var velocity = Quaternion.Inverse(transform.rotation) * navMeshAgent.desiredVelocity;
			var angle = Mathf.Atan2(velocity.x, velocity.z) * 180f / Mathf.PI;
			locomotion.Do(speed, angle);
		}
	}
	
	// helpers
	protected bool IsNavMeshAgentDone
	{
		get
		{
			// Done means no path is still being computed and the agent is within stopping
			// distance.
			return !navMeshAgent.pathPending && IsNavMeshAgentStopping;
		}
	}
	protected bool IsNavMeshAgentStopping
	{
		get
		{
			// A disabled agent counts as stopped, so locomotion idles.
			if (!navMeshAgent.enabled)
				return true;
			return navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance ;
		}
	}
	
	/// <summary>
	/// Always records the goal, then branches on state. While chasing with pStopAttacking false,
	/// the state becomes DefaultAttacking. Otherwise the target is dropped and MovingToPosition
	/// takes over. When locked on, or still attacking in a non-idle state, the agent is sent
	/// directly and __CheckPositionReach is restarted by name so only one copy runs. In every other
	/// case the target is dropped and __MoveToPositionBehaviour handles travel.
	/// </summary>
	public virtual void MoveToPosition(Vector3 pDestination, bool pStopAttacking = true)
	{
		moveToPositionGoal = pDestination;
		
		if(currentAIState == AIState.ChasingTarget) { 
			if(!pStopAttacking) 
				currentAIState = AIState.DefaultAttacking;
			else {
				currentAIState = AIState.MovingToPosition;
				TargetActor = null;
			}
		} else if(IsLockedOnTarget || (pStopAttacking == false && currentAIState != AIState.Idle)) {
			navMeshAgent.SetDestination(moveToPositionGoal);
			navMeshAgent.Resume();
			

			StopCoroutine("__CheckPositionReach");
			StartCoroutine("__CheckPositionReach");
		} else {
			currentAIState = AIState.MovingToPosition;
			TargetActor = null;
		}
	}
	
	// actor override
	protected override IEnumerator __AIBehaviour()
	{
		// Deactivate or GameOver clear this flag, which ends the loop after the current state
		// coroutine returns.
		isAIStarted = true;
		// An autonomous, awake character that is not already moving to a position starts in Idle.
		if(isAutonomous && !_isSleeping && currentAIState != AIState.MovingToPosition) {
			currentAIState = AIState.Idle;
		}
		
		while(isAIStarted)
		{
			while(IsFrozenOrPaused)
				yield return new WaitForEndOfFrame();
				
			// Each state's coroutine runs to completion before the switch is read again, and that
			// coroutine sets currentAIState to choose the next one. Unknown states just wait a
			// frame.
			switch(currentAIState)
			{
				case AIState.Idle:
					yield return StartCoroutine("__IdleBehaviour");
					break;
				case AIState.ChasingTarget:
					yield return StartCoroutine("__ChasingBehaviour");
					break;
				case AIState.DefaultAttacking:
					yield return StartCoroutine("__DefaultAttackingBehaviour");
					break;
				case AIState.SkillAttacking:
					yield return StartCoroutine("__SkillAttackingBehaviour");
					break;
				case AIState.GameOver:
					GameOver();
					break;
				case AIState.Sleeping:
					yield return StartCoroutine("__SleepingBehaviour");
					break;
				case AIState.MovingToPosition:
					yield return StartCoroutine("__MoveToPositionBehaviour");
					break;
				default:
					yield return new WaitForEndOfFrame();
					break;
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Loops until the target is both in attack radius and in line of sight. Each pass exits if the
	/// state has changed and waits out freezes. When the target is in range, it faces the target
	/// and re-raycasts. When it is out of range, a null or dead target sends the AI to Idle;
	/// otherwise it re-paths, and two seconds of moving 0.5 units or less per pass also sends it to
	/// Idle.
	/// </summary>
	protected override IEnumerator __ChasingBehaviour()
	{
		float timerToIdle = 0;

		bool inLineOfSight = false;
		float tmrLineOfSightCheck = 0f;

		while(!actorsInAttackRadius.Contains(TargetActor) || !inLineOfSight) // while not in attack range
		{
			if(currentAIState != AIState.ChasingTarget)
				yield break;

			while(IsFrozenOrPaused)
				yield return new WaitForEndOfFrame();
			
			if(IsTargetInRange || actorsInAttackRadius.Contains(TargetActor))	// accounts for a re-entry in the navmesh detection radius while chasing a target or for an event when the target is slowed down
			{
				if(TargetActor != null)
				{
					// rotate towards target
					if(!TargetActor.IsDead) transform.LookAt(TargetActor.transform.position);
					
					// check if I can see the target actor
					tmrLineOfSightCheck -= Time.deltaTime;
					if (tmrLineOfSightCheck <= 0f) {
						Vector3 origin = transform.position;
						Vector3 direction = TargetActor.transform.position - transform.position;
						// The ray reaches only 10 units, so a farther target counts as not visible
						// and the chase continues.
						float distance = 10.0f;

						// because we are looping through ALL players and enemies, 
						// we are dealing with a non-opposing team too, so take it out

						int opponentLayer = (gameObject.layer == LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYER)) ? 
							LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY) : LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYER);
						int layerMask = 0;
						// The mask holds only the back-decor layer and the opponent layer. Hitting
						// decor first means the view is blocked, so the agent re-paths toward the
						// target.
						layerMask = (1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_BACK_DECOR)) | (1 << opponentLayer); 
						RaycastHit rayHitInfo;
						if (Physics.Raycast (origin, direction, out rayHitInfo, distance, layerMask)) {
							if (rayHitInfo.collider.gameObject.layer == opponentLayer) {
								inLineOfSight = true;
							} else {
								navMeshAgent.SetDestination (TargetActor.transform.position);
								inLineOfSight = false;
							}
						}else{
							navMeshAgent.SetDestination (TargetActor.transform.position);
							inLineOfSight = false;
						}
						// Raycasts at most once every 0.1 s. inLineOfSight keeps its last result
						// between checks.
						tmrLineOfSightCheck = 0.1f;
					}
					
					yield return new WaitForEndOfFrame();
					continue;
				}
			}

			if(TargetActor == null && actorsInAttackRadius.Contains(TargetActor)) {
				actorsInAttackRadius.Remove(TargetActor);
			}
			
			if(TargetActor == null || TargetActor.IsDead)	// if target actor is dead then go back to idle
			{
				currentAIState = AIState.Idle;
				yield break;
			}
			
			// check for unreachable location
			navMeshAgent.SetDestination(TargetActor.transform.position);
			
			
			// check if move distance is slower than expected. usually caused by something in the way of locomotion
			if (Vector3.Distance(oldPosition, transform.position) <= 0.5f) {
				timerToIdle += Time.deltaTime;
				
				if (timerToIdle >= 2.0f) {
					timerToIdle = 0.0f;
					
					currentAIState = AIState.Idle;
					
					yield break;
				}
			} else {
				// reset timer
				timerToIdle = 0.0f;
			}
			
			oldPosition = transform.position;
			
			yield return new WaitForEndOfFrame();
		}
		
		// After the loop the target is in radius and visible. A null or dead target still sends
		// the AI to Idle instead of attacking.
		if(TargetActor == null || TargetActor.IsDead)	// if target actor is dead then go back to idle
		{
			currentAIState = AIState.Idle;
			yield break;
		}
		
		// stop moving
		navMeshAgent.Stop();
		navMeshAgent.destination = transform.position;
		if(TargetActor != null && !TargetActor.IsDead)
			transform.LookAt(TargetActor.transform.position);
		else
			currentAIState = AIState.Idle;
		
		
		if(TargetActor.team != team)
			BeginAttack();
		else
			// we're actually supporting another character here
			ExecuteSupportAction();
		
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Reapplies the goal and resumes. The loop continues while there is no target, the state is
	/// MovingToPosition or DefaultAttacking, and the agent is pathing, farther than 1.2 times the
	/// stopping distance, or has a path. It gives up after 20 s. During whole seconds 3, 6, 9 and
	/// so on, it also stops on any frame where the position equals the previous sample; at 1.5 s (1
	/// % 3 is not 0) no check runs. Without a target it ends in Idle.
	/// </summary>
	protected override IEnumerator __MoveToPositionBehaviour() {
		navMeshAgent.SetDestination(moveToPositionGoal);
		navMeshAgent.Move( Vector3.zero );
		navMeshAgent.Resume();
		
		if(IsDead) {
			currentAIState = AIState.GameOver;
			yield break;
		}
		
		float numberOfSeconds = 0;
		Vector3 oldPosition = transform.position;
		while(CurrentTarget == null && (currentAIState == AIState.MovingToPosition || currentAIState == AIState.DefaultAttacking) && 
			(navMeshAgent.pathPending || (navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance * 1.2f || navMeshAgent.hasPath))) {

			// If the agent's destination was changed elsewhere, the goal is reapplied and the
			// timeout restarts.
			if(navMeshAgent.destination != moveToPositionGoal) {
				numberOfSeconds = 0;
				navMeshAgent.SetDestination(moveToPositionGoal);
			}
			
			numberOfSeconds += Time.deltaTime;
			
			if(numberOfSeconds > 20) {
				break;
			} else if(numberOfSeconds > 1) {
				if((int)numberOfSeconds % 3 == 0) {
					if(transform.position == oldPosition) {
						break;
					} else {
						oldPosition = transform.position;
					}
				}
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		if(CurrentTarget == null) {
			currentAIState = AIState.Idle;
		}
		
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Uses the same timeout and stuck checks as __MoveToPositionBehaviour but neither reapplies
	/// the goal nor checks the state. It runs alongside the AI loop after MoveToPosition sets the
	/// destination directly, and switches to Idle if no target remains.
	/// </summary>
	protected override IEnumerator __CheckPositionReach() {

		if(IsDead) {
			currentAIState = AIState.GameOver;
			yield break;
		}
		
		float numberOfSeconds = 0;
		Vector3 oldPosition = transform.position;
		while((navMeshAgent.pathPending || (navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance * 1.2f || navMeshAgent.hasPath))) {
			
			numberOfSeconds += Time.deltaTime;
			
			if(numberOfSeconds > 20) {
				break;
			} else if(numberOfSeconds > 1) {
				if((int)numberOfSeconds % 3 == 0) {
					if(transform.position == oldPosition) {
						break;
					} else {
						oldPosition = transform.position;
					}
				}
			}

			yield return new WaitForEndOfFrame();
		}
		
		if(CurrentTarget == null) {
			currentAIState = AIState.Idle;
		}
		
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Living opponents within detectRange are added to the detect list once, and others in the
	/// opposing list are removed. Without a gameplay object the list is empty and nothing changes.
	/// Actors absent from the opposing list are left as they are.
	/// </summary>
	public override void CheckDetectionRadius()
	{
		// get array of players based on this actor
		List<Actor> opponentList = new List<Actor>();
		
		if (_gameplay != null) {
			opponentList = _gameplay.GetOpposingTeamList(this);
		}

		// compare with list
		for(int i = 0; i < opponentList.Count; i++)
			if(!opponentList[i].IsDead && Vector3.Distance(opponentList[i].transform.position, transform.position) <= myCharacterData.detectRange)
			{
				if(!actorsInDetectRadius.Contains(opponentList[i]))
					actorsInDetectRadius.Add(opponentList[i]);
			}else{
				actorsInDetectRadius.Remove(opponentList[i]);
			}
	}
	
	protected override void ExecuteAttack()
	{
		StartCoroutine(__ExecuteAttack());
	}
	
	/// <summary>
	/// Runs only when weapon.Attack() returns true and an animation controller exists. It stops the
	/// agent, waits the projectile spawn delay, turns to face the target, then plays the sound,
	/// spawns the projectile and starts the Shoot crossfade.
	/// </summary>
	protected override IEnumerator __ExecuteAttack()
	{
		if(weapon.Attack())
		{
			if(animControl != null)
			{
				navMeshAgent.Stop();
				
				float projWaitTime = animControl.projSpawnDelayTime;
				yield return new WaitForSeconds(projWaitTime);
				
				// do a half rotation towards axis of target
				if(TargetActor != null) {
					// Taking the target's own height for this point removes the vertical part of
					// the direction, so the character turns only around the vertical axis.
					Vector3 dir = TargetActor.transform.position - new Vector3(transform.position.x, TargetActor.transform.position.y, transform.position.z);
					Quaternion goalRot = Quaternion.LookRotation(dir);
					transform.rotation = goalRot;
				}

				weapon.PlayAttackSFX();
				weapon.SpawnProjectile();
				animControl.PlayCrossfadeAnim("Shoot", false, null, 0, 0);
			}
		}
	}
	
	/// <summary>
	/// Finds the stored player data by the model's id; if none is found, only a frame passes.
	/// Otherwise it copies that data, keeps the model's equip IDs, removes the Rigidbody for menu
	/// use, fills empty slots, resolves five equipment records from override or owned IDs, and
	/// spawns them. It then rebinds animators and plays MenuIdle or Idle, applies the data,
	/// recomputes stats, rebuilds the weapon from slot 0 and calls onDone.
	/// </summary>
	public IEnumerator __ChangeEquips(BaseCharacter pCharModel, bool pForMenu = true, bool useEquipOverrides = true, Action onDone = null)	// false when in update route
	{
		CharacterData charData = Singleton<DataManager>.Instance._playerCharDataList.Find(el => el.id == pCharModel.myCharacterData.id);
		
		if(charData != null)
		{
			charData = charData.ReturnCopy();
			// The array is assigned, not copied, so filling zero slots below also writes into the
			// model's own array.
			charData.charEquips = pCharModel.myCharacterData.charEquips;
			
			if(pForMenu && pCharModel.gameObject.GetComponent<Rigidbody>() != null)
				Destroy(pCharModel.gameObject.GetComponent<Rigidbody>());
			
			pCharModel.isLoaded = false;
			
			// no data yet apply a startup set of equipment
			if(charData.charEquips == null)	// equip here
			{
				charData.EquipStartingEquips();
			}
			
			// An ID of 0 marks an empty slot and is replaced by the starting equip at the same
			// index. For example, slot 2 holding 0 takes startingEquipIDs[2].
			for(int i = 0; i < charData.charEquips.Length; i++)
				if(charData.charEquips[i] == 0)
					charData.charEquips[i] = charData.startingEquipIDs[i];
			
			BaseEquipmentData[] equipsData = new BaseEquipmentData[5];
			
			if(charData.charEquips != null)
			{	
				// This index order fixes the slot meaning used by equips and __SpawnEquips.
				if(useEquipOverrides) {
					equipsData[0] = InventoryManager.Instance.GetOwnedWeaponOrLvl1(charData.WeaponOverrideEquipID);
					equipsData[1] = InventoryManager.Instance.GetOwnedHeadArmourOrLvl1(charData.HeadArmourOverrideEquipID);
					equipsData[2] = InventoryManager.Instance.GetOwnedTopArmourOrLvl1(charData.TopArmourOverrideEquipID);
					equipsData[3] = InventoryManager.Instance.GetOwnedBottomArmourOrLvl1(charData.BottomArmourOverrideEquipID);
					equipsData[4] = InventoryManager.Instance.GetOwnedPetOrLvl1(charData.PetOverrideEquipID);
				} else {
					equipsData[0] = InventoryManager.Instance.GetOwnedWeaponOrLvl1(charData.WeaponOwnedEquipID);
					equipsData[1] = InventoryManager.Instance.GetOwnedHeadArmourOrLvl1(charData.HeadArmourOwnedEquipID);
					equipsData[2] = InventoryManager.Instance.GetOwnedTopArmourOrLvl1(charData.TopArmourOwnedEquipID);
					equipsData[3] = InventoryManager.Instance.GetOwnedBottomArmourOrLvl1(charData.BottomArmourOwnedEquipID);
					equipsData[4] = InventoryManager.Instance.GetOwnedPetOrLvl1(charData.PetOwnedEquipID);

				}
				
				yield return StartCoroutine(__SpawnEquips(pCharModel, equipsData));
				
				if(pCharModel != null)
				{
					Animator mainAnimator = pCharModel.animControl.gameObject.GetComponent<Animator>();

					// Spawned equipment can bring its own Animators, so the list is refreshed. Any
					// Animator without a controller borrows the main animator's controller and
					// avatar and is set to always animate.
					pCharModel.animControl.animators = pCharModel.animControl.gameObject.GetComponentsInChildren<Animator>();
					locomotion.SetAnimators(pCharModel.animControl.animators);

					for(int i = 0; i < pCharModel.animControl.animators.Length; i++)
						if(pCharModel.animControl.animators[i].runtimeAnimatorController == null)
						{
							pCharModel.animControl.animators[i].runtimeAnimatorController = mainAnimator.runtimeAnimatorController;
							pCharModel.animControl.animators[i].avatar = mainAnimator.avatar;
							pCharModel.animControl.animators[i].cullingMode = AnimatorCullingMode.AlwaysAnimate;
						}

					// Menu models idle on MenuIdle and start the random pose loop, while gameplay
					// models use Idle.
					if(pForMenu) {
						for(int i = 0; i < pCharModel.animControl.animators.Length; i++)
							pCharModel.animControl.animators[i].Play("MenuIdle", 0, 0);
						
						RandomlyPlayActionPoses(pCharModel);
					} else {
						for(int i = 0; i < pCharModel.animControl.animators.Length; i++)
							pCharModel.animControl.animators[i].Play("Idle", 0, 0);
					}
				}
			} else {
				yield return new WaitForEndOfFrame();
			}

			pCharModel.myActorData = charData;
			
			pCharModel.UpdateTotalStats();
			Health = totalHealth;

			// The weapon is built from a ReturnCopy of the slot 0 weapon data, which
			// UpdateStatsWithActor then adjusts for the model.
			WeaponData weaponData = InventoryManager.Instance.GetOwnedWeaponOrLvl1(charData.charEquips[0]).ReturnCopy();
			weaponData.UpdateStatsWithActor(pCharModel);

			pCharModel.InitWeapon(weaponData);

			if(onDone != null) {
				onDone();
			}
		}
		yield return new WaitForEndOfFrame();
	}
	
	public void RandomlyPlayActionPoses(BaseCharacter pCharModel) {
		if(!isPlayingActionPoses) {
			isPlayingActionPoses = true;
			StartCoroutine(__RandomlyPlayActionPoses(pCharModel));	
		}
	}
	
	/// <summary>
	/// Runs without end: every 8–15 s, if the first animator is in MenuIdle or MenuIdle 0, it
	/// crossfades to ActionPose1 or ActionPose2, since the integer Range excludes 3.
	/// </summary>
	public IEnumerator __RandomlyPlayActionPoses(BaseCharacter pCharModel) {
		while(true) {
			float waitTime = UnityEngine.Random.Range(8f,15f);
			yield return new WaitForSeconds(waitTime);
			
			if(pCharModel.animControl.animators[0].GetCurrentAnimatorStateInfo(0).IsName("MenuIdle")
			|| pCharModel.animControl.animators[0].GetCurrentAnimatorStateInfo(0).IsName("MenuIdle 0")) {
				int pose = UnityEngine.Random.Range(1,3);
				pCharModel.animControl.PlayCrossfadeAnim("ActionPose"+pose, false);
			}
		}
	}
	
	/// <summary>
	/// Walks all five slots. A null record removes the existing equip, clearing the slot and then
	/// destroying the object a frame later. A slot is replaced only when it is empty or its id or
	/// upgradeLvl differ. Asset version 0 or a failed load skips the slot and keeps the old equip.
	/// Finally the model is activated, its animations are reset and isLoaded is set.
	/// </summary>
	private IEnumerator __SpawnEquips(BaseCharacter pCharModel, BaseEquipmentData[] pEquipsData)
	{
		pCharModel.animControl.animators[0].cullingMode = AnimatorCullingMode.AlwaysAnimate; // set this to alwaysplay
		
		for(int i = 0; i < 5; i++)
		{
			if(pEquipsData[i] == null)
			{
				if(pCharModel.equips[i] != null)
				{
					GameObject oldEquip = pCharModel.equips[i].gameObject;

					pCharModel.equips[i] = null;

					yield return new WaitForEndOfFrame();
					Destroy(oldEquip);
				}

				continue;
			}

			if(pCharModel.equips[i] == null || (pCharModel.equips[i] != null && pCharModel.equips[i].equipData.id != pEquipsData[i].id)
				|| (pCharModel.equips[i] != null && pCharModel.equips[i].equipData.upgradeLvl != pEquipsData[i].upgradeLvl))
			{
				if(pCharModel != null)
				{
					GameObject prefabObject = null;
					bool loadFailed = false;
					// Bundle category built from the type name plus "s". For example, a type named
					// Weapon gives Equipment_Weapons.
					string equipType = "Equipment_" + pEquipsData[i].equipType.ToString()+"s";
					string assetName = pEquipsData[i].internalName;
					int version = (int)NetworkUpdateManager.Instance.GetAssetBundleVersion(equipType, assetName);
					if(version == 0) {
						continue;
					}

					// Asset names are lowercased with spaces removed, and the path uses the
					// lowercased type plus "s" and a trailing slash.
					assetName = assetName.ToLower().Replace(" ", string.Empty);
					string assetPath = "equipment_"+pEquipsData[i].equipType.ToString().ToLower()+"s/";
					// The callback sets either the prefab or the failure flag, and the loop below
					// waits frame by frame for one of them.
					AssetBundleManager.Instance.GetAssetBundle(assetName, assetPath, version, 
					(string error, GameObject loadedObject) => {
						if(error == null) {
							prefabObject = loadedObject;
						} else {
							Debug.LogError(error);
							loadFailed = true;
						}
					});
					
					while(prefabObject == null && !loadFailed) {
						yield return new WaitForEndOfFrame();
					}
					if(loadFailed) {
						continue;
					}
					pEquipsData[i].isLoaded = true;

					if(prefabObject != null)
					{
						// The prefab is parented to the animation controller at zero offset and
						// scale one, gets an Equipment component holding its record, and takes the
						// model's layer. Any old object in the slot is destroyed a frame later.
						GameObject equip = Instantiate(prefabObject, Vector3.zero, Quaternion.identity) as GameObject;
						if(pCharModel == null) {
							Destroy(equip.gameObject);
						} else {
							// attach parent...
							equip.transform.SetParent(pCharModel.animControl.transform, false);
							
							equip.transform.localPosition = Vector3.zero;
							equip.transform.localScale = Vector3.one;
							equip.transform.localRotation = Quaternion.identity;

							GameObject oldEquip = null;
							bool destroyOldEquip = false;
							if(pCharModel.equips[i] != null) {
								destroyOldEquip = true;
								oldEquip = pCharModel.equips[i].gameObject;
								pCharModel.equips[i] = null;
							}
							
							equip.AddComponent<Equipment>();
							equip.GetComponent<Equipment>().equipData = pEquipsData[i];
							pCharModel.equips[i] = equip.GetComponent<Equipment>();

							// check if 'weapon', if so define the projectile, this allows you to quickly change projectiles without restarting
							if(i == 0) {
								WeaponData wdata = pEquipsData[i] as WeaponData;
								if(wdata != null) {
									// Projectile prefab loaded from Resources/Projectiles, with
									// spaces stripped from its name.
									pCharModel.currentWeaponProjectilePrefab = Resources.Load<GameObject>("Projectiles/" + wdata.strProjectilePrefab.Replace(" ", string.Empty));
								}
							}
							
							GameManager.SetLayerRecursively(equip, pCharModel.gameObject.layer);

							if(destroyOldEquip && oldEquip != null) {
								yield return new WaitForEndOfFrame();
								Destroy(oldEquip);
							}
						}
					}
				}
			}

		}
		
		pCharModel.gameObject.SetActive(true);
		
		// Waits until the object is active in the hierarchy, which also needs its parents to be
		// active, before resetting animations.
		while(!pCharModel.gameObject.activeInHierarchy )
		{
			yield return new WaitForEndOfFrame();
		}
		
		// final equipped animation clipping fix
		pCharModel.animControl.ResetAnim();
		pCharModel.animControl.Idle();

		// Releases assets no longer referenced once old equips have been destroyed.
		Resources.UnloadUnusedAssets();
		
		pCharModel.isLoaded = true;
	}
	
	/// <summary>
	/// SKILLS!!!
	/// </summary>
	public virtual void StartSkill1(){ 
		StartSkill(1);
	}
	
	public virtual void StartSkill2(){ 
		StartSkill(2);
	}
	
	public virtual void StartSkill3(){ 
		StartSkill(3);
	}
	
	/// <summary>
	/// Picks the slot's data (null for numbers other than 1–3), switches the AI to SkillAttacking,
	/// and logs an analytics event with the hero name and "special N". It then crossfades to
	/// SpecialN, using the skill's offset and crossfade time when data exists. The skill effect
	/// itself is spawned later by DoSkill.
	/// </summary>
	public virtual void StartSkill(int pSkillNumber){
		SkillData skillData = null;
		switch(pSkillNumber) {
		case 1:
			skillData = skillData1;
			break;
		case 2:
			skillData = skillData2;
			break;
		case 3:
			skillData = skillData3;
			break;
		}

		currentAIState = AIState.SkillAttacking;
		
		Dictionary<string,string> eventAttributes = new Dictionary<string,string>();
		eventAttributes.Add("hero", myActorData.displayName);
		eventAttributes.Add("ability_name", "special " + pSkillNumber);
		LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_SPECIAL_ATTACK_USED, eventAttributes, true);
		
		if(skillData != null) {
			animControl.PlayCrossfadeAnim("Special"+pSkillNumber, false, null, skillData.animationOffset, skillData.animationCrossfadeTime);
		} else {
			animControl.PlayCrossfadeAnim("Special"+pSkillNumber, false);
		}
		// fire event
		if(onStartSkill != null)
			onStartSkill();
	}
	
	/// <summary>
	/// Reuses an inactive cached instance with the same fileName. Otherwise it loads
	/// SkillAttacks/actorType/internalName-without-spaces/fileName and caches the new instance.
	/// Either way the skill is initialized with this character and started. A null argument does
	/// nothing.
	/// </summary>
	public void DoSkill(SkillData pSkillData){		// execute this within the animationController after custom time
		if(pSkillData != null) {
			currentSkillData = pSkillData;
			
			int instantiatedSkillIndex = -1;
			GameObject skill = null;
			BaseSkill instSkill = null;
			// Make sure we dont instantiate x times for nothing
			for(int i = 0; i < _instantiatedSkills.Count; i++)
			{
				if(!_instantiatedSkills[i].IsActive && _instantiatedSkills[i].MySkillData.fileName == pSkillData.fileName)
				{
					instantiatedSkillIndex = i;
					break;
				}
			}
			
			if(instantiatedSkillIndex > -1)
				instSkill = _instantiatedSkills[instantiatedSkillIndex];
			else
			{
				skill = Instantiate(Resources.Load("SkillAttacks/" + myCharacterData.actorType.ToString() + "/" + myCharacterData.internalName.Replace(" ", string.Empty) + "/" + pSkillData.fileName)) as GameObject;
				// Parenting and then zeroing the local transform copies this character's world
				// position and rotation, and unparenting leaves the skill there in world space.
				skill.transform.parent = this.transform;
				skill.transform.localPosition = Vector3.zero;
				skill.transform.localRotation = Quaternion.identity;
				skill.transform.parent = null;
				
				instSkill = skill.GetComponent<BaseSkill>();
				_instantiatedSkills.Add(instSkill);
			}
			
			instSkill.Initialize(this);
			instSkill.StartSkill(pSkillData);
		}
	}
	
	/// <summary>
	/// Stops the agent and waits out the current skill's cooldown, counting only unfrozen frames.
	/// It then chases if a target remains, or goes idle.
	/// </summary>
	protected override IEnumerator __SkillAttackingBehaviour()
	{
		navMeshAgent.Stop();
		
		float waitTime = currentSkillData != null ? currentSkillData.cooldownTime : 2;
		while(waitTime > 0) {
			if(!IsFrozenOrPaused) {
				waitTime -= Time.deltaTime;
			}

			yield return null;
		}
		
		if(CurrentTarget != null) {
			currentAIState = AIState.ChasingTarget;
		} else {
			currentAIState = AIState.Idle;
		}
		
		yield return new WaitForEndOfFrame();
	}
	
	#endregion
}

/*
 * Models a combat unit: its derived stats, health and damage intake, enmity-based target choice, a
 * coroutine-driven AI state loop, and on-screen feedback such as the health bar, targeting reticle
 * and rim highlight. Initialize must run first because it creates the lists, dictionaries and
 * references that most other members use. ResetTotalStats and AddEquipmentStats rebuild the total
 * stats from myActorData and equipment. ApplyDamage feeds AddEnmity, which can re-pick a target
 * through ChooseNewTarget and SetNewTarget. SetNewTarget starts the AI coroutines, and those
 * coroutines read the target, the detection lists filled from outside, and the frozen or paused
 * state that Update maintains.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class Actor : MonoBehaviour
{

    #region VARIABLES

    public static float MIN_ATTACK_SPEED = 0.5f;
    /// <summary>
    /// Reciprocal of totalAttackSpeed, so a speed of 0.5 gives 2; a speed of zero gives float
    /// infinity rather than an exception.
    /// </summary>
    public float totalAttackFrequency
    {
        get
        {
            return 1/ totalAttackSpeed;
        }
    }
    public ActorData myActorData;
    public UnitType unitType;
	public Team team;
	public BaseWeapon weapon;
	public GameObject currentWeaponProjectilePrefab;
    public ModelAnimationControl animControl;
	
    /// <summary>
    /// Weight given to a unit type when choosing among detected actors; a larger amount means a
    /// more preferred type.
    /// </summary>
    [Serializable]
    public class Priority : IComparable<Priority>
    {
        public UnitType unitType;
        public int amount;
        public Priority(UnitType pType, int pAmount)
        {
            unitType = pType;
            amount = pAmount;
        }
        /// <summary>
        /// Sorts by amount descending, with ties broken by unitType ascending, so after Sort the
        /// most preferred type comes first.
        /// </summary>
        public int CompareTo(Priority other)
        {
            if(this.amount == other.amount)
            {
                return this.unitType.CompareTo(other.unitType);
            }
            else
            {
                return other.amount.CompareTo(this.amount);
            }
        }
    }
    public List<Priority> priorities;
	public List<Actor> actorsInDetectRadius;
	public List<Actor> actorsInAttackRadius;
	
	/// <summary>
	/// For player characters this holds only a cached reference; TargetActor re-reads the live
	/// instance from the gameplay's active player array through targetPlayerIndex.
	/// </summary>
	private Actor targetActor;
	protected int targetPlayerIndex;
	protected Actor lastAttackerActor;
	
	/// <summary>
	/// Player targets go through an index into _gameplay.ActivePlayers, so they show no reticle and
	/// do not reset the lock-on flag. Other targets move the reticle from the old target to the new
	/// one when ShowTargetsReticle is set, and clear the lock. A player character not found in
	/// ActivePlayers leaves the current target unchanged.
	/// </summary>
	protected Actor TargetActor
	{
		get{
			if(targetActor is PlayerCharacter){
				targetActor = _gameplay.ActivePlayers[targetPlayerIndex];
			}
			return targetActor;
		}
		set{
			if(value is PlayerCharacter){
				for(int i = 0; i < _gameplay.ActivePlayers.Length; i++){
					if(value == _gameplay.ActivePlayers[i]){
						targetActor = value;
						targetPlayerIndex = i;
						break;
					}
				}				
			}
			else{
				// Returning early on the same target keeps the reticle and the lock-on state as
				// they are.
				if(targetActor == value) return;
				if(targetActor != null && ShowTargetsReticle){
					targetActor.HideReticle(this);
				}
				targetActor = value;
				if(targetActor != null && ShowTargetsReticle){
					targetActor.ShowReticle(this, false);
				}
				IsLockedOnTarget = false;
			}
		}
	}	
	protected bool isAIStarted;
	protected AIState currentAIState;
	protected bool isNavMeshAgentActive;
	protected Gameplay _gameplay;
	/// <summary>
	/// Accumulated threat for each attacker, clamped at zero by AddEnmity, and read by the enmity
	/// getters to pick targets.
	/// </summary>
	protected Dictionary<Actor, int> enmityList;

    public GameObject targetedSprite;
    public GameObject targetedHighlight;
    public CanvasGroup healthBarObject;
	public Slider healthBarSlider;
	public GameObject shadowGO;
	
	public Renderer[] renderers;
	
	protected bool _isMenuPaused;
    
	protected float _tmrWeaponCooldown;
	protected float _weaponCooldownVal;
	protected bool _canShoot = true;
	/// <summary>
	/// Seconds of freeze left; Update counts it down and IsFrozen is true while it is above zero.
	/// </summary>
	protected int _currentTarget;
	protected bool _isInited;
	protected bool _isSleeping;
	protected float _frozenTime;
	public int spawnGridID;

	public int placeableObjectID;
	public int placeableObjectUpgradeLvl;

	public bool isInvincible;
	[Header("Stats with bonuses")]
	[Space(10)]
	public float totalHealth;
	public float totalHealthRegen;
	public float totalMana;
	public float totalManaRegen;
	public float totalAttackDamage;
	public float totalAttackCritChance;
	public float totalAttackSpeed;
	public float totalAttackRange;
	public float totalMoveSpeed;
	
	public float totalDOTDamage;
	public float totalDOTLength;
	public float totalDOTIntervalDelay;
	
	public float totalAOERadius;
	public float totalAOEDamage;
	public float totalAOEDOTLength;
	public float totalAOEDOTIntervalDelay;

	public float totalPhysicalDefense;
	public float totalPoisonDefense;
	public float totalFireDefense;
	public float totalIceDefense;
	public float totalLightDefense;
	public float totalShadowDefense;

	public DamageData totalDamage;
	
	protected bool isAutonomous;
	protected bool _isActive;
	protected List<BaseSkill> _instantiatedSkills;
	protected Ref<float> _manaPerc;
	private Image healthBarFill;
    private Tweener _healthBarTweener;
    private bool prevFrameIsFrozenOrPaused;

    /// <summary>
    /// Holds each actor currently showing this actor as its target, mapped to whether that actor is
    /// locked on; the reticle colour depends on the whole set.
    /// </summary>
    private Dictionary<Actor, bool> showReticleList = new Dictionary<Actor, bool>(1);

    private bool isLockedOnTarget;
    /// <summary>
    /// Setting a new value on a non-player target refreshes that target's reticle so it turns
    /// yellow when locked and red when not.
    /// </summary>
    public bool IsLockedOnTarget
    {
        get{ return isLockedOnTarget;}
        set { 
            if(isLockedOnTarget == value)
                return;
            
            isLockedOnTarget = value;
            if (ShowTargetsReticle && targetActor != null && !(targetActor is PlayerCharacter))
            {
                targetActor.ShowReticle(this, isLockedOnTarget);
            }
        }
    }
	
    private bool showTargetsReticle;
    /// <summary>
    /// Toggling shows or hides this actor's entry in the current non-player target's reticle set;
    /// player targets are skipped.
    /// </summary>
    public bool ShowTargetsReticle
    {
        get{
            return showTargetsReticle;
        }
        set{
            showTargetsReticle = value;
            if (targetActor != null && !(targetActor is PlayerCharacter))
            {
                if(showTargetsReticle)
                    targetActor.ShowReticle(this, IsLockedOnTarget);
                else
                    targetActor.HideReticle(this);
            }
        }
    }
	#endregion

	#region CLASS UTILITY METHODS

    public void OnProjectileShoot()
    {
        Debug.Log("SHOOT RECEIVER");
        weapon.PlayAttackSFX();
        weapon.SpawnProjectile();
    }

    /// <summary>
    /// Sets up per-instance collections and links to gameplay. When gameplay is null the health bar
    /// slider is turned off entirely; otherwise it is turned on but kept transparent until damage
    /// arrives. The team decides the physics layer and the health bar fill colour.
    /// </summary>
    public virtual void Initialize(Gameplay pGameplay, ActorData pActorData)
	{
		_gameplay = pGameplay;
		actorsInAttackRadius = new List<Actor>();
		actorsInDetectRadius = new List<Actor>();
		if(priorities == null) priorities = new List<Actor.Priority>(0);
		enmityList = new Dictionary<Actor, int>();
		isAIStarted = false;

		_instantiatedSkills = new List<BaseSkill>();
		_manaPerc = new Ref<float>();
		
		totalDamage = new DamageData();

		//set priorities

		if(priorities.Count == 0)
		{
            for(int i = 0; i < 5; i++)
            {
                //enum 0,1,2,3,4
                UnitType t = (UnitType)i;
                priorities.Add(new Actor.Priority(t, 5 - i));
            }
		}
        priorities.Sort();

		if(targetedSprite != null)
		{
			targetedSprite.SetActive(false);
		}
		
		if(pGameplay == null)
		{
			healthBarSlider.gameObject.SetActive(false);
		}
		else
		{
			healthBarSlider.gameObject.SetActive(true);
			HideHealthBar();
		}

		// The fill image is looked up by child name; if no child called Fill exists, healthBarFill
		// stays null and the colour is left unchanged.
		var _healthBarFill = GameManager.FindRecursively(healthBarSlider.gameObject, "Fill");
		healthBarFill = null;
		if(_healthBarFill != null)
		healthBarFill = _healthBarFill.GetComponent<Image>();
		
		if(team == Team.Player)
		{
			this.gameObject.layer = LayerMask.NameToLayer("Player");
			if(healthBarFill != null) healthBarFill.color = new Color(0.95f, 0.13f, 0, 1);
		}	
		else if(team == Team.Enemy)
		{	
			this.gameObject.layer = LayerMask.NameToLayer("Enemy");
			if(healthBarFill != null) healthBarFill.color = new Color(1.0f, 204.0f/255, 0, 1);
		}
	}
	
	/// <summary>
	/// Only when a health bar object is assigned does this hide the bar, drop the weapon reference
	/// and empty the radius lists; Activate later looks up the weapon again from the children.
	/// </summary>
	public void OnDisable()
	{
        if(healthBarObject != null)
        {
            DOTween.Kill(healthBarObject.alpha);
            HideHealthBar();
			weapon = null;
			if(actorsInAttackRadius != null) 
				actorsInAttackRadius.Clear();
			if(actorsInDetectRadius != null) 
				actorsInDetectRadius.Clear();
        }
	}
	
	public virtual void InitWeapon(WeaponData pWeaponData)
	{
		if(weapon != null)
		{
			weapon.Initialize(this, pWeaponData);
		}
	}
	
	/// <summary>
	/// Rebuilds every total from the base values in myActorData and starts a new DamageData. Only
	/// the field of the actor's element receives the attack damage; for example a Fire actor with
	/// baseDamage 10 ends with fireDamage 10 and every other element at 0.
	/// </summary>
	public void ResetTotalStats()
	{
        totalAOEDamage = myActorData.baseAOEDamage;
		totalAOEDOTIntervalDelay = myActorData.baseAOEDOTIntervalDelay;
        totalAOEDOTLength = myActorData.baseAOEDOTLength;
        totalAOERadius = myActorData.baseAOERadius;
        totalAttackDamage = myActorData.baseDamage;
        totalAttackSpeed = myActorData.baseAttackSpeed;
        totalAttackRange = myActorData.baseAttackRange;
        totalDOTDamage = myActorData.baseDOTDamage;
        totalDOTIntervalDelay = myActorData.baseDOTIntervalDelay;
        totalDOTLength =  myActorData.baseDOTLength;
        totalFireDefense = myActorData.fireDefence;
        // Total health is read from myActorData.health, the same field that ApplyDamage lowers and
        // the Health property sets.
        totalHealth = myActorData.health;
        totalHealthRegen = myActorData.healthRegen;
        totalIceDefense = myActorData.iceDefence;
        totalLightDefense = myActorData.lightDefence;
        totalMana = myActorData.mana;
        totalManaRegen = myActorData.manaRegen;
        totalMoveSpeed = myActorData.moveSpeed;
        totalPhysicalDefense = myActorData.physicalDefence;
        totalPoisonDefense = myActorData.poisonDefence;
        totalShadowDefense = myActorData.shadowDefence;
        totalDamage = new DamageData();
        switch(myActorData.elementType)
        {
            case ElementType.Physical:
            totalDamage.physicalDamage = totalAttackDamage;
            break;
            
            case ElementType.Poison:
            totalDamage.poisonDamage = totalAttackDamage;
            break;
            
            case ElementType.Fire:
            totalDamage.fireDamage = totalAttackDamage;
            break;
            
            case ElementType.Ice:
            totalDamage.iceDamage = totalAttackDamage;
            break;
            
            case ElementType.Light:
            totalDamage.lightDamage = totalAttackDamage;
            break;
            
            case ElementType.Shadow:
            totalDamage.shadowDamage = totalAttackDamage;
            break;
        }
    }

    /// <summary>
    /// Equipment that is not a pet, weapon or None adds only its health bonus. Pets, weapons and
    /// None add all stat bonuses, plus per-element attack bonuses and attackDamageBonus to the
    /// actor's own element.
    /// </summary>
    public void AddEquipmentStats(BaseEquipmentData pEquip)
    {
        if(pEquip.equipType != EquipableItemType.Pet && pEquip.equipType != EquipableItemType.None && pEquip.equipType != EquipableItemType.Weapon)
        {
            totalHealth += pEquip.healthBonus;
        }
        else
        {
            totalAOEDamage += pEquip.aoeDamage;
            totalAOEDOTIntervalDelay += pEquip.aoeDotInterval;
            totalAOEDOTLength += pEquip.aoeDotLength;
            totalAOERadius += pEquip.aoeRadius;
            totalAttackDamage += pEquip.attackDamageBonus;
            totalAttackRange += pEquip.attackRangeBonus;
            totalDOTDamage += pEquip.dotDamage;
            totalDOTIntervalDelay += pEquip.dotInterval;
            totalDOTLength += pEquip.dotLength;
            totalHealth += pEquip.healthBonus;
            totalHealthRegen += pEquip.healthRegenBonus;
            totalMana += pEquip.manaBonus;
            totalManaRegen += pEquip.manaRegenBonus;
            totalMoveSpeed += pEquip.movementSpeedBonus;
            // A pet divides attack speed instead of adding to it; with speed 1.0 and a bonus of
            // 0.25 the result is 0.8, while other items would give 1.25.
            if(pEquip.equipType == EquipableItemType.Pet)
            {
                totalAttackSpeed /= 1 + pEquip.attackSpeedBonus;
            }
            else
            {
                totalAttackSpeed += pEquip.attackSpeedBonus;
            }
            totalPhysicalDefense += pEquip.physicalDef;
            totalFireDefense += pEquip.fireDef;
            totalIceDefense += pEquip.iceDef;
            totalPoisonDefense += pEquip.poisonDef;
            totalLightDefense += pEquip.lightDef;
            totalShadowDefense += pEquip.shadowDef;
            if(pEquip.equipType == EquipableItemType.None || pEquip.equipType == EquipableItemType.Pet || pEquip.equipType == EquipableItemType.Weapon)
            {
                totalDamage.physicalDamage += pEquip.physicalAttackBonus;
                totalDamage.poisonDamage += pEquip.poisonAttackBonus;
                totalDamage.fireDamage += pEquip.fireAttackBonus;
                totalDamage.iceDamage += pEquip.iceAttackBonus;
                totalDamage.lightDamage += pEquip.lightAttackBonus;
                totalDamage.shadowDamage += pEquip.shadowAttackBonus;

                switch(myActorData.elementType)
                {
                    case ElementType.Physical:
                    totalDamage.physicalDamage += pEquip.attackDamageBonus;
                    break;
                    
                    case ElementType.Poison:
                    totalDamage.poisonDamage += pEquip.attackDamageBonus;
                    break;
                    
                    case ElementType.Fire:
                    totalDamage.fireDamage += pEquip.attackDamageBonus;
                    break;
                    
                    case ElementType.Ice:
                    totalDamage.iceDamage += pEquip.attackDamageBonus;
                    break;
                    
                    case ElementType.Light:
                    totalDamage.lightDamage += pEquip.attackDamageBonus;
                    break;
                    
                    case ElementType.Shadow:
                    totalDamage.shadowDamage += pEquip.attackDamageBonus;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Subclasses can override this to layer equipment on top of the reset base values.
    /// </summary>
    public virtual void UpdateTotalStats()
    {
        ResetTotalStats();
    }
	
	public void FindRenderers()
	{
		// Checks for a destroyed object through Unity's overloaded null comparison before querying
		// components.
		if(this != null)
		{
			renderers = GetComponentsInChildren<Renderer>();
		}
	}

    #endregion

    #region PUBLIC METHODS

	/// <summary>
	/// Freeze time only ticks down while the menu pause is off, so a pause does not use up a
	/// freeze. Animation is paused or resumed only on the frame the combined frozen-or-paused state
	/// changes, tracked through prevFrameIsFrozenOrPaused.
	/// </summary>
	public virtual void Update()
	{
		if(_frozenTime > 0)
		{
			if(!_isMenuPaused) _frozenTime -= Time.deltaTime;			
		}
		else
		{
			_frozenTime = 0;
		}

		if(animControl != null && prevFrameIsFrozenOrPaused != IsFrozenOrPaused)
		{
			if(IsFrozenOrPaused)
			{
				animControl.PauseAnimation();
			}
			else
			{
				
				animControl.ResumeAnimation();
			}
		}
		prevFrameIsFrozenOrPaused = IsFrozenOrPaused;
	}
	
	/// <summary>
	/// Sums the six element damages into one value, with no defence applied here. The first hit
	/// wakes a sleeping actor. Enmity and the floating number both use the rounded-up total; for
	/// example 3.2 damage adds 4 enmity and shows "4". Invincible or already dead actors ignore the
	/// hit.
	/// </summary>
	public virtual void ApplyDamage(Actor pAttacker, Vector3 pPosition, DamageData pTotalDamage, SkillData skillData = null)
	{
			if(isInvincible || myActorData.health <= 0) return;
			lastAttackerActor = pAttacker;
			if(_isSleeping)
			{
				_isSleeping = false;
				currentAIState = AIState.Idle;
				PlaceableObject _placeableObject = GetComponent<PlaceableObject>();
				if(_placeableObject != null)
				{
					_placeableObject.HideSleepies();
				}
			}
			float totalDamage = pTotalDamage.physicalDamage + pTotalDamage.poisonDamage + pTotalDamage.fireDamage + pTotalDamage.iceDamage + pTotalDamage.lightDamage + pTotalDamage.shadowDamage;
			if(pAttacker != null)
			{
				AddEnmity(pAttacker, Mathf.CeilToInt(totalDamage));
			}
			myActorData.health -= totalDamage;
			
			_gameplay.RecordDamage(this, pAttacker, totalDamage, myActorData.health);
			UpdateHealthBar();
			
			// The effect spawns 1 unit above the actor and 0.5 units toward the hit position on
			// the ground plane, using the angle from this actor to pPosition.
			float angleToAttacker = Mathf.Atan2(pPosition.z-transform.position.z, pPosition.x -transform.position.x);
            Vector3 effectPos = transform.position + (Vector3.up*1.0f) + new Vector3(0.5f * Mathf.Cos(angleToAttacker), 0, 0.5f * Mathf.Sin(angleToAttacker));
            // A rounded total of zero shows neither a number nor a flash, although health, enmity
            // and the health bar are still updated above.
            if(Mathf.CeilToInt(totalDamage)!=0 )
            {
                if(DamageIndicatorManager.Instance)
            	{
					// The colour is chosen by who attacked: hits from player characters use the
					// enemy damage colour, and all others use the player damage colour.
					if(pAttacker is PlayerCharacter)
						DamageIndicatorManager.Instance.GetIndicator(effectPos, "" + Mathf.CeilToInt(totalDamage), _gameplay.ENEMY_DAMAGE_COLOR, 0.4f);
					else
						DamageIndicatorManager.Instance.GetIndicator(effectPos, "" + Mathf.CeilToInt(totalDamage), _gameplay.PLAYER_DAMAGE_COLOR, 0.4f);
            	}
            	if(HitFlashesManager.Instance)
				{
					HitFlashesManager.Instance.GetFlash(effectPos);
				}
			}


			
			if(myActorData.health <= 0)
			{
				myActorData.health = 0;
				OnDeath();
			}
			if(skillData != null)
			{
				switch(skillData.specialEffect)
				{
					case SkillSpecialEffect.Freeze:
					{
						
						// Freeze never shortens an existing one; with 1.2 s left and a new 3 s
						// effect, the remaining time becomes 3 s.
						_frozenTime = Mathf.Max(_frozenTime , skillData.specialEffectDuration);
						Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.FrozenEffect, transform);
					}
					break;
                }
			}
	}
	
	/// <summary>
	/// Turns off AI, coroutines, all colliders in children and the nav mesh flag before the death
	/// sequence, so the actor can no longer be hit or detected. The sequence coroutine is started
	/// by name only while the object is active in the hierarchy.
	/// </summary>
	public virtual void OnDeath()
	{
		if(_gameplay != null)
		{
			_gameplay.ActorWillDie(this);
            _gameplay.gameWorldCamContainer.ScreenShake(0.1f, 0.1f);
		}
		isAIStarted = false;
		StopAllCoroutines();
		
		Collider[] _allColliders = this.gameObject.GetComponentsInChildren<Collider>();
		for(int i=0; i<_allColliders.Length; i++)
		{
			_allColliders[i].enabled = false;
		}
		
		isNavMeshAgentActive = false;

		if(this.gameObject.activeInHierarchy)
			StartCoroutine("__OnDeath");
	}
	
	/// <summary>
	/// Plays the death animation and then waits before handing off: players wait 1.5 s before
	/// PlayerDied, enemies credit the last player attacker and wait 0.5 s before EnemyDied, and any
	/// other team is destroyed after 0.5 s. Without gameplay, nothing happens after the animation.
	/// </summary>
	protected virtual IEnumerator __OnDeath()
	{
		if(animControl != null)
		{
			animControl.PlayCrossfadeAnim("Death");
		}

		if(_gameplay != null)
		{	
			if(team == Team.Player)
			{
				Singleton<MenuManager>.Instance.DisplayFloatingLabel(FloatingLabelType.PlayerDied, gameObject);
				
				yield return new WaitForSeconds(1.5f);
				_gameplay.PlayerDied(this as PlayerCharacter);
			}
			else if(team == Team.Enemy)
			{
				Singleton<MenuManager>.Instance.DisplayFloatingLabel(FloatingLabelType.EnemyDied, gameObject);

				PlayerCharacter lastAttackerPlayerCharacter = lastAttackerActor as PlayerCharacter;
				if(lastAttackerPlayerCharacter != null)
				{
					lastAttackerPlayerCharacter.OnEnemyKilled(this);
				}

				yield return new WaitForSeconds(0.5f);	
				_gameplay.EnemyDied(this);
			}
			else
			{
                yield return new WaitForSeconds(0.5f);
                Destroy(gameObject);
			}
		}
	}

    /// <summary>
    /// Fails for a null target, an inactive object, or the current target. Enemies are registered
    /// with zero enmity so they appear in the enmity list. If the AI loop has not yet started, it
    /// is started here.
    /// </summary>
    public virtual bool SetNewTarget(Actor pNewTarget, bool lockOn = false){
        bool isSuccess = false;

		if(pNewTarget != null && this.gameObject.activeInHierarchy && pNewTarget != TargetActor){
			Debug.Log("TARGET SET");
			TargetActor = pNewTarget;
			if (lockOn)
			{
                LockOnCurrentTarget();
			}
			if (pNewTarget.team != team)
			{
				AddEnmity(TargetActor, 0); //show this is the current target in the LT
			}
			isSuccess = true;
			if(!isAIStarted)
			{
				StartAIBehaviour();
			}
		}
		else{
			isSuccess = false;
		}
		return isSuccess;
	}

	public virtual bool LockOnCurrentTarget()
	{
		if(TargetActor == null)
		{
			return false;
		}
		
		IsLockedOnTarget = true;
		return true;
	}
	
	/// <summary>
	/// Coroutines are started by name so that StopCoroutine with the same string can end them. Only
	/// autonomous actors run the main behaviour loop, but every actor gets the detection polling.
	/// </summary>
	public virtual void StartAIBehaviour(){
        StopCoroutine("__DetectionRoll");
		if(isAutonomous)
		{
			StopCoroutine("__AIBehaviour");
			StartCoroutine("__AIBehaviour");
		}
		StartCoroutine("__DetectionRoll");
	}
	
	/// <summary>
	/// Each pass waits out freeze and pause, then runs the coroutine for the current state to
	/// completion before checking the state again, so a state change takes effect only between
	/// passes. The loop ends when isAIStarted is cleared, as OnDeath does.
	/// </summary>
	protected virtual IEnumerator __AIBehaviour()
	{
		
		isAIStarted = true;
		if(isAutonomous && !_isSleeping)
		{
			StartIdle();
		}
		while(isAIStarted)
		{
			while(IsFrozenOrPaused)
			{
				yield return new WaitForEndOfFrame();
			}
			switch(currentAIState){
			
			case AIState.Idle:
				yield return StartCoroutine("__IdleBehaviour");
				break;
			case AIState.Sleeping:
				yield return StartCoroutine("__SleepingBehaviour");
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
			}
			yield return new WaitForEndOfFrame();			
		}
		yield return new WaitForEndOfFrame();		
	}
	
	public virtual void StartIdle()
	{
		currentAIState = AIState.Idle;
	}
	
	/// <summary>
	/// Chases the existing target or, failing that, one newly chosen; with no candidate, the actor
	/// idles for a frame and the loop comes back.
	/// </summary>
	protected virtual IEnumerator __IdleBehaviour()
	{
		if(CurrentTarget != null)
		{
			ChaseTarget();
		}
		else if(ChooseNewTarget())
		{
			ChaseTarget();
		}
		yield return new WaitForEndOfFrame();
	}
	
	protected virtual IEnumerator __SleepingBehaviour()
	{
		yield return new WaitForEndOfFrame();
	}
	
	protected virtual IEnumerator __ChasingBehaviour()
	{
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Turns only around the vertical axis, because the target's height replaces this actor's in
	/// the direction vector. It slerps with factor 4 times deltaTime each frame and stops once the
	/// Euler angles match exactly, or when the target is gone. Player characters never turn here.
	/// </summary>
	protected IEnumerator __LookAtTargetOverTime(){
		bool isRotating = true;
		float rotSpeed = 4.0f;
		while(isRotating && TargetActor != null && !(this is PlayerCharacter)){

			while(IsFrozenOrPaused)
			{
				yield return new WaitForEndOfFrame();
			}

	       Vector3 dir = TargetActor.transform.position - new Vector3(transform.position.x, TargetActor.transform.position.y, transform.position.z); // get target direction
	       Quaternion goalRot = Quaternion.LookRotation(dir);  // rotation to direction
	       transform.rotation = Quaternion.Slerp(transform.rotation , goalRot , rotSpeed * Time.deltaTime);  // slerp to 

           if(transform.rotation.eulerAngles == goalRot.eulerAngles){
               isRotating = false;
           }
			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// Runs while the target lives and the state stays DefaultAttacking. Each frame it may chase a
	/// target outside attack range unless locked on or a selected player, faces the target for
	/// non-defence non-players, and attacks. Non-player actors attack even when the target is out
	/// of range, while players also need the target in the attack list or within totalAttackRange.
	/// </summary>
	protected virtual IEnumerator __DefaultAttackingBehaviour()
	{
		while(TargetActor != null && !TargetActor.IsDead && currentAIState == AIState.DefaultAttacking)
		{
			while(IsFrozenOrPaused)
			{
				yield return new WaitForEndOfFrame();
			}

			if(currentAIState != AIState.SkillAttacking)
			{
				//Regular Attacking
				PlayerCharacter temp = this as PlayerCharacter;
                if (!actorsInAttackRadius.Contains(TargetActor) && !IsLockedOnTarget)
                {
					if(temp == null || !temp._isSelected)
					{
	                    ChaseTarget(); //in case target can escape detection range
					}
                }


				if(myActorData.actorType != ActorType.Defense && this as PlayerCharacter == null)
				{
					transform.LookAt(TargetActor.transform.position);
				}
				Vector3 vecFromThisToTarget = TargetActor.transform.position - transform.position;
				if(temp == null || actorsInAttackRadius.Contains(TargetActor) || vecFromThisToTarget.magnitude <= totalAttackRange )
	                ExecuteAttack();
			}
			yield return new WaitForEndOfFrame();
		}
		// Leaving the loop clears the target and returns to idle, except when the state moved to
		// positioning, chasing or a skill, which keep the target for that state.
		if(currentAIState != AIState.MovingToPosition && currentAIState != AIState.ChasingTarget && currentAIState != AIState.SkillAttacking)
		{
			TargetActor = null;
			StartIdle();
		}
		if(isAutonomous)
		{
			CheckDetectionRadius();
		}
		yield return new WaitForEndOfFrame();
		
	}
	
	/// <summary>
	/// Holds the skill state for 2 s and then returns to idle for the main loop to pick up.
	/// </summary>
	protected virtual IEnumerator __SkillAttackingBehaviour()
	{

            yield return new WaitForSeconds(2f);

            currentAIState = AIState.Idle;
	    
	    yield return new WaitForEndOfFrame();
	}
	
	protected virtual IEnumerator __MoveToPositionBehaviour()
	{
		yield return new WaitForEndOfFrame();
	}
	
	protected virtual IEnumerator __CheckPositionReach()
	{
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Re-checks detection every 0.25 s until death, pausing while frozen or paused.
	/// </summary>
	protected virtual IEnumerator __DetectionRoll()
	{
		while(!this.IsDead)
        {
			while(IsFrozenOrPaused)
			{
				yield return new WaitForEndOfFrame();
			}

            CheckDetectionRadius();
            yield return new WaitForSeconds(0.25f);
        }

        yield return new WaitForEndOfFrame();
    }
	
	public virtual void CheckDetectionRadius()
	{
		
	}

	protected virtual void ExecuteAttack()
	{
		StartCoroutine(__ExecuteAttack());
	}

	/// <summary>
	/// Whether anything fires depends on weapon.Attack() returning true. The projectile and sound
	/// come after the animation's spawn delay, and nothing fires without an animation controller.
	/// </summary>
	protected virtual IEnumerator __ExecuteAttack()
	{
		if (weapon.Attack() && animControl != null)
		{
			yield return new WaitForSeconds(animControl.projSpawnDelayTime);
			weapon.PlayAttackSFX();
			weapon.SpawnProjectile();
			animControl.PlayCrossfadeAnim("Shoot");
		}
	}

	public virtual void PlayShootSFX()
	{
		
		
	}
	
	protected virtual void ExecuteSupportAction()
	{
		Debug.Log("--Execute Support Action--");
		TargetActor = null;
		StartIdle();
	}
	
    public virtual void ChaseTarget()
    {

    }
	
	protected virtual void StopChasingTarget()
	{
		TargetActor = null;
		StartIdle();
	}
	
	protected virtual void BeginAttack()
	{
		currentAIState = AIState.DefaultAttacking;
	}
	
	protected virtual void StopAttacking()	
	{
		StopCoroutine("__DefaultAttackingBehaviour");
		actorsInDetectRadius.Clear();
		StartIdle();
	}

	protected virtual void GameOver()
	{
		
	}

	public virtual void TargetInRange()
	{
		currentAIState = AIState.DefaultAttacking;
	}
	
	/// <summary>
	/// Returns false without change when the current target already has the top enmity in range.
	/// Otherwise it tries the top-enmity actor and then the closest huntable one; SetNewTarget
	/// rejects null and the current target, so either step can fail.
	/// </summary>
	public virtual bool ChooseNewTarget()
	{
		bool isSuccess = false;
        if (TargetActor != null && TargetActor == MostEnmityInRadius)
        {
            return false;
        }
		if(SetNewTarget(MostEnmityInRadius))
		{
			isSuccess = true;
		}
		else
		{
			if(SetNewTarget(ClosestAggressiveInRadius))
			{
				isSuccess = true;
			}
		}
		return isSuccess;
	}

	/// <summary>
	/// Unknown actors start at 0 and the sum is clamped at 0, so negative amounts can only lower
	/// existing threat. Targets are re-chosen only when the stored value actually changed, which is
	/// why the zero-amount call from SetNewTarget does not loop back into it.
	/// </summary>
	public virtual void AddEnmity(Actor pActor, int pAmount)
	{
        
        if(pActor == null)return;

		if(!enmityList.ContainsKey(pActor))
		{
			enmityList.Add(pActor, 0);
		}
        int x = enmityList[pActor];
		enmityList[pActor] += pAmount;
		if(enmityList[pActor] < 0)
		{
			enmityList[pActor] = 0;
		}

        // Re-targeting also requires an autonomous actor that is not moving to a position, has a
        // non-default actor type, and is active in the hierarchy.
        if (x != enmityList[pActor] && isAutonomous && currentAIState != AIState.MovingToPosition && myActorData.actorType != default(ActorType) && this.gameObject.activeInHierarchy)
        {
            if (ChooseNewTarget())
            {
                ChaseTarget();
            }
        }
	}
	
	public virtual void ShowTarget(bool pShouldBeShown)
	{
		if(targetedHighlight != null)
		{
			targetedHighlight.SetActive(pShouldBeShown);
		}
	}
    /// <summary>
    /// Adds or replaces the calling actor's entry. The reticle turns yellow if any watcher is
    /// locked on and red otherwise.
    /// </summary>
    public void ShowReticle(Actor actor, bool isLockedOn)
    {
        if(actor == null)return;
        if (showReticleList.ContainsKey(actor))
            showReticleList.Remove(actor);
        
        showReticleList.Add(actor, isLockedOn);
        

        if(targetedSprite != null && showReticleList.Count > 0)
        {
            targetedSprite.SetActive(true);
            if(showReticleList.ContainsValue(true))
                targetedSprite.GetComponent<Image>().color = Color.yellow;
            else
                targetedSprite.GetComponent<Image>().color = Color.red;
        }
    }
    /// <summary>
    /// Hides the reticle once no watcher remains; otherwise it recolours from the remaining
    /// entries. Unknown or null actors are ignored.
    /// </summary>
    public void HideReticle(Actor actor)
    {
        if(actor == null || !showReticleList.ContainsKey(actor))return;
       
        showReticleList.Remove(actor);
        

        if(targetedSprite != null)
        {
            if(showReticleList.Count == 0)
                targetedSprite.SetActive(false);
            else if(showReticleList.ContainsValue(true))
                targetedSprite.GetComponent<Image>().color = Color.yellow;
            else
                targetedSprite.GetComponent<Image>().color = Color.red;
        }
    }
	
	/// <summary>
	/// Highlighting sets the rim colour on every renderer except those on objects named Shadow;
	/// hiding keeps the colour but sets alpha to 0.
	/// </summary>
	public virtual void ShowHighlight(bool pShouldBeShown, Color pColor)
	{
		for(int i=0; i<renderers.Length; i++)
		{
			if(renderers[i] != null && renderers[i].gameObject.name != "Shadow")
			{
				if(pShouldBeShown)
				{
					renderers[i].material.SetColor("_RimColor",new Color(pColor.r, pColor.g, pColor.b, pColor.a));
				}
				else
				{
					renderers[i].material.SetColor("_RimColor",new Color(pColor.r, pColor.g, pColor.b, 0));
				}
			}
		}
	}

	/// <summary>
	/// Shows the bar at full opacity at once and restarts the fill coroutine, so repeated hits keep
	/// pushing the fade-out back.
	/// </summary>
	public virtual void UpdateHealthBar()
	{
        if(healthBarObject != null)
        {
            _healthBarTweener.Kill();
            healthBarObject.alpha = 1;
       }
        StopCoroutine("__UpdateHealthBar");
        if(gameObject.activeInHierarchy)
        {
            StartCoroutine("__UpdateHealthBar");
        }

	}
	
	/// <summary>
	/// Fill is health over totalHealth; 30 of 120 gives 0.25. At zero the fill image is hidden.
	/// After 3.5 s without a restart, the bar fades out over 1 s.
	/// </summary>
	protected virtual IEnumerator __UpdateHealthBar()
	{
		if(healthBarSlider != null)
		{
			healthBarSlider.value = myActorData.health / totalHealth;
			if(healthBarSlider.value  > 0)
			{
				healthBarFill.enabled = true;
			}
			else
			{
				healthBarFill.enabled = false;
			}
			{
				yield return new WaitForSeconds(3.5f);
                if(this.healthBarObject != null)
                    _healthBarTweener = healthBarObject.DOFade(0, 1f);
            }
		}
		yield return new WaitForEndOfFrame();
	}
	public virtual void HideHealthBar()
	{
        if(healthBarObject != null)
        {
            StopCoroutine("__UpdateHealthBar");
            _healthBarTweener.Kill();
            healthBarObject.alpha = 0;
        }
	}
	
	public virtual void SetHealthBarTo(float pHealth)
	{
		if(healthBarSlider != null)
		{
			healthBarSlider.gameObject.SetActive(true);
			healthBarSlider.value = pHealth / totalHealth;
		}
	}

	public virtual void Activate()
	{
		Activate(true);
	}

	/// <summary>
	/// With reset, health is restored to totalHealth, so UpdateTotalStats should have run first. A
	/// missing weapon is taken from the children and given this actor as its owner.
	/// </summary>
	public virtual void Activate(bool reset)
	{

		if(reset)
		{
        Health = totalHealth;

		}
		if(weapon == null)
		{
			weapon = GetComponentInChildren<BaseWeapon>();
			if(weapon != null)
			{
				weapon.owner = this;
				weapon.canAttack = true;
			}
		}
		
		isInvincible = false;
	}
	public virtual void Deactivate()
	{
		weapon = null;
		actorsInAttackRadius.Clear();
		actorsInDetectRadius.Clear();
		DeactivateAllSkillObjects();
	}

	public virtual void PauseAction()
	{
		_isMenuPaused = true;
	}

	public virtual void UnpauseAction()
	{
		_isMenuPaused = false;
	}

	/// <summary>
	/// Stops every state coroutine by name and restarts the AI, whose loop then stays in the
	/// sleeping state until ApplyDamage wakes the actor back into idle.
	/// </summary>
	public virtual void PutToSleep()
	{
		_isSleeping = true;
		currentAIState = AIState.Sleeping;
		StopCoroutine("__AIBehaviour");
		StopCoroutine("__IdleBehaviour");
		StopCoroutine("__ChasingBehaviour");
		StopCoroutine("__AttackingBehaviour");
		StopCoroutine("__DefaultAttackingBehaviour");
		StopCoroutine("__SkillAttackingBehaviour");
		StartAIBehaviour();
	}
	
	/// <summary>
	/// Each live skill object is deactivated with true passed before the list is emptied, so the
	/// list never keeps references to skill objects after this call.
	/// </summary>
	public virtual void DeactivateAllSkillObjects()
	{
		for(int i=0; i<_instantiatedSkills.Count; i++)
		{
			if(_instantiatedSkills[i] != null)
			{
				_instantiatedSkills[i].Deactivate(true);
			}
		}
		_instantiatedSkills.Clear();
	}
	#endregion
	
	#region GETTERS & SETTERS
	
	public float Health
	{
		get
		{
			return myActorData.health;
		}
		set
		{
			myActorData.health = value;
		}
	}
	
	public float HealthMax
	{
		get
		{
			return totalHealth;
		}
	}
	
	public bool IsActive
	{
		get
		{
			return _isActive;
		}
	}
	
	public Ref<float> ManaPerc
	{
		get
		{
			return _manaPerc;
		}
	}
	
	public bool IsNavMeshAgentActive
	{
		get{
			return isNavMeshAgentActive;
		}
		set{
			isNavMeshAgentActive = value;
		}
	}

	/// <summary>
	/// Allies count as in range within at least 4 units, even when the attack range is shorter,
	/// while other targets use totalAttackRange exactly.
	/// </summary>
	public bool IsTargetInRange{
		get{
			bool isInRange = false;
			if(TargetActor != null){
				float stoppingDistance = 0;
				if(TargetActor.team == team){
					stoppingDistance = Mathf.Max(totalAttackRange, 4);
				}		
				else{
					stoppingDistance = totalAttackRange;
				}
				
				if (Vector3.Distance(TargetActor.transform.position, transform.position) <= stoppingDistance)
				{
					isInRange = true;
				}
			}
			return isInRange;
		}
	}
	
	public bool IsDead
	{
		get
		{
			bool isDead = false;
			if(myActorData.health <= 0)
			{
				isDead = true;
			}
			return isDead;
		}
	}
	
	public Actor CurrentTarget{
		get{
			return TargetActor;
		}
		// Only null is accepted, to clear the target; any other value is ignored, so new targets
		// must go through SetNewTarget.
		set{
			if(value == null)
			{
                TargetActor = null;
			}
		}
	}
	public AIState CurrentAIState{
		get{
			return currentAIState;
		}
	}
	/// <summary>
	/// Values must be strictly above zero, so actors with zero enmity are never returned. On ties,
	/// the first entry in dictionary enumeration order wins.
	/// </summary>
	public Actor GetMostEnmity{
		get{
            Actor enmity = null;
            int enmityVal = 0;
            foreach(KeyValuePair<Actor, int> item in enmityList)
            {
                if(item.Value > enmityVal)
                {
                    enmity = item.Key;
                    enmityVal = item.Value;
                }
            }
            return enmity;
		}
	}
    /// <summary>
    /// Same as GetMostEnmity but skips dead or sleeping actors and any not currently in the
    /// detection list.
    /// </summary>
    public Actor MostEnmityInRadius
    {
        get
        {
            Actor enmity = null;
            int enmityVal = 0;
            foreach (KeyValuePair<Actor, int> item in enmityList)
            {
                if (!item.Key.IsDead && !item.Key._isSleeping && item.Value > enmityVal && actorsInDetectRadius.Contains(item.Key))
                {
                    enmity = item.Key;
                    enmityVal = item.Value;
                }
            }
            return enmity;
        }
    }
	/// <summary>
	/// Returns the detected actor whose unit type has the largest priority amount. The strict
	/// comparison keeps the first match found when amounts are equal.
	/// </summary>
	public Actor FavouriteInRadius
	{
        get
        {
            Actor actor = null;
            int priority = 0;
            for (int i = 0; i < priorities.Count; i++)
            {
                for (int j = 0; j < actorsInDetectRadius.Count; j++)
                {
                    var a = actorsInDetectRadius[j];
                    if (priorities[i].amount > priority && a != null && a.unitType == priorities[i].unitType)
                    {
                        actor = a;
                        priority = priorities[i].amount;
                    }
                }
            }
            return actor;
        }
	}
    /// <summary>
    /// Only actors carrying a BaseCharacter or Cannon component are candidates, and dead or
    /// sleeping ones are skipped. The nearest wins, and anything 9999 units or farther is never
    /// chosen.
    /// </summary>
    public Actor ClosestAggressiveInRadius
    {
        get
        {
            Actor actor = null;
            float distance = 9999f;
            
            bool isHuntable = false;
            for (int i = 0; i < actorsInDetectRadius.Count; i++)
            {
                isHuntable = false;
                if (actorsInDetectRadius[i] == null)
                {
                    continue;
                }
                if(actorsInDetectRadius[i].GetComponent<BaseCharacter>() != null || actorsInDetectRadius[i].GetComponent<Cannon>() != null)
                    isHuntable = true;
                if (actorsInDetectRadius[i].IsDead || actorsInDetectRadius[i]._isSleeping)
                {
                    continue;
                }
                if(!isHuntable)
                {
                    continue;
                }
                if (Vector3.Distance(this.transform.position, actorsInDetectRadius[i].transform.position) <
                     distance)
                {
                    distance = Vector3.Distance(this.transform.position, actorsInDetectRadius[i].transform.position);
                    actor = actorsInDetectRadius[i];
                }
            }
            return actor;
        }
    }
	public bool IsFrozenOrPaused
	{
		get
		{
			return IsPaused || IsFrozen;
		}
	}
	
	/// <summary>
	/// ignorePause lets an actor keep acting during a menu pause, though a freeze still stops it.
	/// </summary>
	public bool IsPaused
	{
		get
		{
			return _isMenuPaused && !ignorePause;
		}
	}
	
	public bool IsFrozen
	{
		get
		{
			return _frozenTime > 0;
		}
	}
	public bool ignorePause;
	#endregion
}

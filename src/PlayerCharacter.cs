/*
 * A hero unit built on BaseCharacter that finds opponents, chooses targets, fires projectile
 * attacks, takes damage and spends mana on three skill slots. Initialize loads the second and
 * third skill definitions and creates the death-particle pool that OnEnemyKilled later reuses.
 * Update recomputes targetInRange every frame, and LockOnCurrentTarget reads that flag. The idle
 * and default-attacking coroutines share TargetActor, currentAIState and actorsInDetectRadius with
 * CheckDetectionRadius and ApplyDamage; in auto-play they retarget on their own and fall back to
 * the castle heart. UpdateMana opens a radial skill menu at the moment regeneration makes a skill
 * affordable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerCharacter : BaseCharacter
{
    public UnityEngine.UI.Image selectedSprite;

    public HeroHUD myHeroHUD;

    [Space(10)]
    [Tooltip("Intended for testing")]
    public HeroType heroType;

    public string specialToUse;

    /// <summary>
    /// Update uses this to drop CurrentTarget beyond MAX_LOCK_ON_DISTANCE, and the attacking
    /// coroutine uses it to skip chasing a target outside the attack radius.
    /// </summary>
    public bool _isSelected;

    private bool _isStunned = false;

    private bool _isAIOverriding;

    private bool _canDrag;

    /// <summary>
    /// While true, ApplyDamage scales every damage type to 30% before it reaches the base class;
    /// __StartDamageResistTimer holds it true for DEFAULT_DAMAGE_RESIST_TIME seconds.
    /// </summary>
    private bool _isResistingDamage;

    private BaseParticleEffect _dizzyParticles;

    private GameObject _blitzAura;

    /// <summary>
    /// Pool of death effects, reused by OnEnemyKilled and grown only when every entry is active.
    /// </summary>
    protected List<EnemyDeathParticles> _instantiatedEnemyDeathParticles;

    public static float DEFAULT_DAMAGE_RESIST_TIME = 0.5f;

    /// <summary>
    /// Static, so all heroes share it; index 0–2 decides whether skill slots 1–3 open the radial
    /// menu in UpdateMana, and every entry starts false.
    /// </summary>
    public static bool[] SHOW_RADIAL_ON_SKILL_AVAILABLE = new bool[3];

    /// <summary>
    /// Distance in world units used both to admit opponents into actorsInDetectRadius and to drop a
    /// selected hero's target.
    /// </summary>
    public static float MAX_LOCK_ON_DISTANCE = 8.0f;

    public static float ATTACK_STOP_TIME = 0.3f;

    /// <summary>
    /// Navmesh speed at or above which the hero counts as moving: attacks are skipped above it and
    /// ApplyDamage retargets below it.
    /// </summary>
    public static float MAX_MOVEMENT_SPEED_ATTACK = 1.0f;

    /// <summary>
    /// Written only by Update, as distance to TargetActor compared against totalAttackRange.
    /// </summary>
    public bool targetInRange
    {
        get;
        private set;
    }

    public bool IsStunned
    {
        get { return _isStunned; }
    }

    public bool IsAIControlled
    {
        get
        {
            return _isAIOverriding;
        }
    }

    public SkillData SkillData2
    {
        get
        {
            return skillData2;
        }
    }

    public SkillData SkillData3
    {
        get
        {
            return skillData3;
        }
    }

    public override void Initialize(Gameplay pGameplay, CharacterData pCharacterData)
    {
        ShowTargetsReticle = true;

        // The skill names come from myActorData as it stands before base.Initialize and before
        // _Init replaces it.
        skillData2 = Singleton<DataManager>.Instance.GetSkillData(myActorData.skillName2);
        skillData3 = Singleton<DataManager>.Instance.GetSkillData(myActorData.skillName3);

        _instantiatedEnemyDeathParticles = new List<EnemyDeathParticles>();
        base.Initialize(pGameplay, pCharacterData);

        if (selectedSprite != null)
        {
            selectedSprite.gameObject.SetActive(false);
        }

        _Init(pCharacterData);
    }

    private void _Init(CharacterData pCharacterData)
    {
        _isSelected = false;
        _canDrag = true;
        if (selectedSprite != null)
        {
            selectedSprite.gameObject.SetActive(false);
        }

        // The guard stops a second AI start when Initialize runs again on a hero whose AI is
        // already running.
        if (!isAIStarted)
        {
            StartAIBehaviour();
        }

        // After this, myCharacterData and myActorData refer to the same object, so changes through
        // either field show in the other.
        myCharacterData = pCharacterData.ReturnCopy();
        myActorData = myCharacterData;
    }

    public override void CheckDetectionRadius()
    {
        if (_gameplay == null)
        {
            return;
        }

        List<Actor> opposingTeamList = new List<Actor>();

        if (_gameplay != null)
        {
            opposingTeamList = _gameplay.GetOpposingTeamList(this);
        }

        // Living opponents within 8 units are added once each, and dead or farther ones are
        // removed. Actors that have left the opposing team list keep whatever entry they had.
        for (int i = 0; i < opposingTeamList.Count; i++)
        {
            if (!opposingTeamList[i].IsDead && Vector3.Distance(opposingTeamList[i].transform.position, transform.position) <= MAX_LOCK_ON_DISTANCE)
            {
                if (!actorsInDetectRadius.Contains(opposingTeamList[i]))
                {
                    actorsInDetectRadius.Add(opposingTeamList[i]);
                }
            }
            else
            {
                actorsInDetectRadius.Remove(opposingTeamList[i]);
            }
        }

        // Automatic retargeting runs only in auto-play, and never while a move order is under way.
        if (_gameplay && _gameplay.IsAutoPlaying && currentAIState != AIState.MovingToPosition)
        {
            if (actorsInDetectRadius.Count > 0)
            {
                Actor actorToSet = null;

                System.Predicate<Actor> p = el => {
                        return el.unitType != UnitType.PassiveStructure && !el.IsDead;
                    };
                List<Actor> list = actorsInDetectRadius.FindAll(
                    p
                );


                if (list.Count > 0)
                {
                    // Both distances start one unit past detectRange, so only actors nearer than
                    // that can be picked. For example, with detectRange 5 the limit is 6: an enemy
                    // 7 units away is in the 8-unit radius but is never chosen.
                    float dist = myActorData.detectRange + 1;
                    float tmpDist = myActorData.detectRange + 1;

                    for (int i = 0; i < list.Count; i++)
                    {
                        dist = Vector3.Distance(transform.position, list[i].transform.position);

                        if (dist < tmpDist)
                        {
                            actorToSet = list[i];
                            tmpDist = dist;
                        }
                    }
                }
                else if (_gameplay.castleHeart && actorsInDetectRadius.Contains(_gameplay.castleHeart.myActor))
                {
                    actorToSet = actorsInDetectRadius.Find(el => el == _gameplay.castleHeart.myActor);
                }
                if (actorToSet != null)
                {
                    SetNewTarget(actorToSet);
                    ChaseTarget();
                }
            }
        }
    }

    protected override void ExecuteAttack()
    {
        StartCoroutine(__ExecuteAttack());
    }

    protected override IEnumerator __ExecuteAttack()
    {
        //Dont attack moving.
        if (navMeshAgent.velocity.magnitude > MAX_MOVEMENT_SPEED_ATTACK)
        {
            yield break;
        }

        if (weapon.Attack())
        {
            if (animControl != null)
            {
                navMeshAgent.Stop();
                // The agent stays stopped through the spawn delay, and the target is checked again
                // afterwards because it may be gone by then.
                yield return new WaitForSeconds(animControl.projSpawnDelayTime);
                if (TargetActor)
                {
                    // The direction uses the target's own height, so the hero turns about the
                    // vertical axis only and does not tilt.
                    Vector3 dir = TargetActor.transform.position - new Vector3(transform.position.x, TargetActor.transform.position.y, transform.position.z);
                    Quaternion goalRot = Quaternion.LookRotation(dir);
                    transform.rotation = goalRot;
                    navMeshAgent.updateRotation = false;

                    weapon.PlayAttackSFX();
                    weapon.SpawnProjectile();
                    animControl.PlayCrossfadeAnim("Shoot", false);
                    // For 0.3 seconds after the shot, the agent is stopped and its rotation frozen
                    // on every frame, unless a move order arrives first.
                    float waitTime = ATTACK_STOP_TIME;
                    while (waitTime > 0 && currentAIState != AIState.MovingToPosition)
                    {
                        if (currentAIState != AIState.MovingToPosition)
                        {
                            waitTime -= Time.deltaTime;
                            navMeshAgent.Stop();
                            navMeshAgent.updateRotation = false;
                        }
                        else
                        {
                            navMeshAgent.Resume();
                            waitTime = 0;
                        }
                        yield return 0;
                    }

                    navMeshAgent.updateRotation = true;
                }
                else
                {
                    // The target vanished during the delay, so movement resumes without a shot.
                    navMeshAgent.Resume();
                }
            }
        }
    }

    public override void ApplyDamage(Actor pAttacker, Vector3 pPosition, DamageData pTotalDamage, SkillData skillData = null)
    {
        if (isInvincible)
        {
            return;
        }

        if (_isResistingDamage)
        {
            // For example, 50 physical damage becomes 15. The same scaling applies to all six
            // damage types.
            pTotalDamage.physicalDamage *= 0.3f;
            pTotalDamage.poisonDamage *= 0.3f;
            pTotalDamage.fireDamage *= 0.3f;
            pTotalDamage.iceDamage *= 0.3f;
            pTotalDamage.lightDamage *= 0.3f;
            pTotalDamage.shadowDamage *= 0.3f;
        }

        base.ApplyDamage(pAttacker, pPosition, pTotalDamage, skillData);

        if (myHeroHUD != null)
        {
            myHeroHUD.UpdateHealthBar();
        }

        _gameplay.gameWorldCamContainer.ScreenShake(0.1f, 0.1f, 1, 90.0f);
        // In auto-play, a target is worth abandoning when it is a passive structure, or when it is
        // the castle heart and the heart is outside the detection radius.
        bool shouldRetarget = _gameplay.IsAutoPlaying && TargetActor != null &&
                ((_gameplay.castleHeart && TargetActor == _gameplay.castleHeart.myActor && !actorsInDetectRadius.Contains(_gameplay.castleHeart.myActor)) ||
                TargetActor.unitType == UnitType.PassiveStructure);
        if (navMeshAgent.velocity.magnitude < MAX_MOVEMENT_SPEED_ATTACK || (_gameplay.IsAutoPlaying && TargetActor == null) || shouldRetarget)
        {
            // The attacker becomes the new target only when there is no target or the current one
            // should be dropped, and the hero chases only if SetNewTarget accepts it.
            if ((TargetActor == null || shouldRetarget) && SetNewTarget(pAttacker))
            {
                ChaseTarget();
            }
        }
    }

    private IEnumerator __StartDamageResistTimer()
    {
        _isResistingDamage = true;
        yield return new WaitForSeconds(DEFAULT_DAMAGE_RESIST_TIME);
        _isResistingDamage = false;
    }

    public void InitActivate(bool reset = true)
    {
        // The object is switched off before its stats, agent and colliders are reset, and
        // Deactivate at the end leaves it inactive until Activate runs.
        gameObject.SetActive(false);

        Health = totalHealth;
        Mana = totalMana;

        navMeshAgent.enabled = true;
        IsNavMeshAgentActive = true;

        Collider[] collider = gameObject.GetComponentsInChildren<Collider>();
        for (int i = 0; i < collider.Length; i++)
        {
            // The collider named PlaceableCollider is turned off and every other child collider is
            // turned on.
            if (collider[i].gameObject.name == "PlaceableCollider")
            {
                collider[i].enabled = false;
            }
            else
            {
                collider[i].enabled = true;
            }
        }

        // A weapon is looked up only when none is assigned, and the one found is given this hero
        // as owner.
        if (weapon == null)
        {
            weapon = GetComponentInChildren<BaseWeapon>();

            if (weapon != null)
            {
                weapon.owner = this;
                weapon.canAttack = true;
            }
        }

        Deactivate();
    }

    public override void Activate()
    {
        _isActive = true;
        isAutonomous = true;
        // This is the overload taking a bool, not a recursive call to this method.
        Activate(false);
        StartAIBehaviour();
        UpdateHealthBar();
    }

    public override void Deactivate()
    {
        _isActive = false;
        base.Deactivate();
    }

    public override void Update()
    {
        base.Update();
        // HUD bars refresh only for a hero that is live, alive, active, not frozen or paused, and
        // has a HUD.
        if (_gameplay != null && !IsFrozenOrPaused && !IsDead && IsActive && myHeroHUD != null)
        {
            myHeroHUD.UpdateManaBar();
            myHeroHUD.UpdateHealthBar();
        }

        targetInRange = false;
        if (TargetActor != null)
        {
            Vector3 fwd = TargetActor.transform.position - transform.position;

            Ray ray = new Ray();
            ray.origin = transform.position;
            ray.direction = fwd;

            // If the distance equals totalAttackRange exactly, the target still counts as in
            // range.
            if (fwd.magnitude > totalAttackRange)
            {
                targetInRange = false;
            }
            else
            {
                targetInRange = true;
            }

            if (_isSelected)
            {
                if (fwd.magnitude > MAX_LOCK_ON_DISTANCE)
                {
                    CurrentTarget = null;
                }
            }
        }

        // This is reset every frame; the attack coroutine turns rotation off again on each frame
        // of its stop window.
        navMeshAgent.updateRotation = true;
    }

    public override bool LockOnCurrentTarget()
    {
        // The check uses the value from the most recent Update, so a target that just came into
        // range may be refused for one frame.
        if (!targetInRange)
        {
            return false;
        }

        return base.LockOnCurrentTarget();
    }

    public override void UpdateMana()
    {
        float deltaTime = Time.deltaTime;
        // Each slot fires on the single frame when this frame's regeneration carries mana from
        // below the cost to at or above it. For example, with cost 50, mana 49.9, regen 5 per
        // second and deltaTime 0.02, the sum is exactly 50 and the menu opens. All three checks
        // run before base.UpdateMana.
        if (myCharacterData.currentMana.value < skillData1.manaCost
            && (myCharacterData.currentMana.value + (totalManaRegen * deltaTime)) >= skillData1.manaCost
            && SHOW_RADIAL_ON_SKILL_AVAILABLE[0])
        {
            ShowRadialMenu();
        }

        if (myCharacterData.currentMana.value < skillData2.manaCost
            && (myCharacterData.currentMana.value + (totalManaRegen * deltaTime)) >= skillData2.manaCost
            && SHOW_RADIAL_ON_SKILL_AVAILABLE[1])
        {
            ShowRadialMenu();
        }

        if (myCharacterData.currentMana.value < skillData3.manaCost
            && (myCharacterData.currentMana.value + (totalManaRegen * deltaTime)) >= skillData3.manaCost
            && SHOW_RADIAL_ON_SKILL_AVAILABLE[2])
        {
            ShowRadialMenu();
        }
        base.UpdateMana();
    }

    private void ShowRadialMenu()
    {
        // If the menu is already showing, the call returns early, so several slots crossing their
        // cost in one frame open it only once.
        if (_gameplay == null || Singleton<RadialMenu>.Instance.IsActive)
        {
            return;
        }

        RadialMenu.RadialMenuData rmData = new RadialMenu.RadialMenuData();
        // Buttons are added in slot order 1, 2, 3, and each one calls the matching StartSkill and
        // carries the current mana and that slot's cost.
        rmData.radialMenuButtonsList.Add(new RadialMenu.RadialMenuData.RadialMenuButtonData(() => StartSkill1(), Singleton<SpriteUtils>.Instance.GetSkillSprite(SkillData1.fileName), myCharacterData.currentMana, skillData1.manaCost));

        rmData.radialMenuButtonsList.Add(new RadialMenu.RadialMenuData.RadialMenuButtonData(() => StartSkill2(), Singleton<SpriteUtils>.Instance.GetSkillSprite(SkillData2.fileName), myCharacterData.currentMana, skillData2.manaCost));

        rmData.radialMenuButtonsList.Add(new RadialMenu.RadialMenuData.RadialMenuButtonData(() => StartSkill3(), Singleton<SpriteUtils>.Instance.GetSkillSprite(SkillData3.fileName), myCharacterData.currentMana, skillData3.manaCost));

        Singleton<RadialMenu>.Instance.Hide();
        Singleton<RadialMenu>.Instance.Show(transform, _gameplay.gameWorldCamContainer.uiWorldCam, rmData, true);
    }

    private IEnumerator __PlayHitCooldown()
    {
        float cooldownTime = 3;
        _dizzyParticles = Singleton<ParticleManager>.Instance.StartLoopingParticleEffect(ParticleEffectType.DizzySparkles, transform, true, LayerMask.NameToLayer("Player"));
        // The three-second countdown pauses while the hero is frozen or paused, and death ends it
        // at once. The particles are stopped and the stun cleared in either case.
        while (cooldownTime >= 0)
        {
            while (IsFrozenOrPaused)
            {
                yield return new WaitForEndOfFrame();
            }
            cooldownTime -= Time.deltaTime;
            if (IsDead)
            {
                cooldownTime = -1f;
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }
        _dizzyParticles.Stop();
        _isStunned = false;
        _dizzyParticles = null;
    }

    /// <summary>
    /// Selection also toggles the highlight on the current target, so the target display follows
    /// the hero's selection state.
    /// </summary>
    public void SetSelected(bool pSelected)
    {
        if (selectedSprite != null)
        {
            selectedSprite.gameObject.SetActive(pSelected);
        }

        if (TargetActor != null)
        {
            TargetActor.ShowTarget(pSelected);
        }

        _isSelected = pSelected;
    }

    public void ActivateBlitzAura(bool pShouldBeActivated)
    {
        _blitzAura.SetActive(pShouldBeActivated);
    }

    protected override IEnumerator __IdleBehaviour()
    {
        yield return new WaitForEndOfFrame();

        // In auto-play, the hero picks a new target, falls back to the castle heart if none is
        // chosen, and then chases. Outside auto-play, a default-attacking hero whose target has
        // left the attack radius drops it.
        if (_gameplay.IsAutoPlaying && currentAIState != AIState.MovingToPosition)
        {
            if (!ChooseNewTarget() && _gameplay.castleHeart)
            {
                SetNewTarget(_gameplay.castleHeart.myActor);
            }

            ChaseTarget();
        }
        else if (currentAIState == AIState.DefaultAttacking && TargetActor != null && !actorsInAttackRadius.Contains(TargetActor))
        {
            TargetActor = null;
        }
    }

    protected override IEnumerator __DefaultAttackingBehaviour()
    {
        // The loop runs only while a living target exists and the state stays DefaultAttacking.
        while (TargetActor != null && !TargetActor.IsDead && currentAIState == AIState.DefaultAttacking)
        {
            while (IsFrozenOrPaused)
            {
                yield return new WaitForEndOfFrame();
            }

            // The state can change while a freeze is waited out, so a skill in progress makes the
            // loop wait instead of attacking.
            if (currentAIState == AIState.SkillAttacking)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }

            PlayerCharacter pC = this;
            // pC is this, so the hero chases an out-of-radius target only when it is not locked on
            // and not selected.
            if (!actorsInAttackRadius.Contains(TargetActor) && !IsLockedOnTarget)
            {
                if (pC == null || !pC._isSelected)
                {
                    ChaseTarget();
                }
            }
            if (myActorData.actorType != ActorType.Defense && pC == null)
            {
                transform.LookAt(TargetActor.transform.position);
            }

            Vector3 thisToTarget = TargetActor.transform.position - transform.position;

            // The hero attacks when the target is in the attack radius or its measured distance is
            // within totalAttackRange.
            if (pC == null
                 || actorsInAttackRadius.Contains(TargetActor)
                 || thisToTarget.magnitude <= totalAttackRange)
            {
                // In auto-play, the hero considers a skill only with full mana; a result of 0 from
                // AutoFightSkillCheck means a basic attack.
                if (_gameplay.IsAutoPlaying && Mana >= totalMana * 1f)
                {
                    int skill = AutoFightSkillCheck();
                    if (skill > 0)
                    {
                        StartSkill(skill);
                    }
                    else
                    {
                        ExecuteAttack();
                    }
                }
                else
                {
                    ExecuteAttack();
                }
            }

            yield return new WaitForEndOfFrame();
        }

        // Once the target is gone or the state has changed, the target is cleared and idling
        // starts, unless the hero is moving, chasing or using a skill. Autonomous heroes then scan
        // again for opponents.
        if (currentAIState != AIState.MovingToPosition && currentAIState != AIState.ChasingTarget && currentAIState != AIState.SkillAttacking)
        {
            TargetActor = null;
            StartIdle();
        }

        if (isAutonomous)
        {
            CheckDetectionRadius();
        }

        yield return new WaitForEndOfFrame();
    }

    public int AutoFightSkillCheck()
    {
        int skillToUse = 0;

        // The check returns 1 only when health is below 75% of max, mana is full, and the current
        // target has more than twice the summed six-type damage left. For example, with max 200,
        // health 140 and damage sum 30, a target at 61 health gives 1 and a target at 60 gives 0.
        if (myActorData.health < HealthMax * 0.75f && myActorData.mana >= ManaMax)
        {
            float totalDamageValue = totalDamage.physicalDamage + totalDamage.poisonDamage + totalDamage.fireDamage + totalDamage.iceDamage + totalDamage.lightDamage + totalDamage.shadowDamage;

            if (CurrentTarget && CurrentTarget.Health > totalDamageValue * 2f)
            {
                skillToUse = 1;
            }
        }

        return skillToUse;
    }

    public void FallBack(float pUnitsToBackup)
    {
        Debug.Log("---------FALLING BACK");
        // The hero moves opposite its facing direction, so a negative distance moves it forward.
        Vector3 backupVector = -transform.forward * pUnitsToBackup;

        Vector3 goal = transform.position + backupVector;

        Debug.Log("CURRENT POSITION: " + transform.position + ", GOAL: " + goal);

        MoveToPosition(transform.position + backupVector, true);
    }

    public override void OnDeath()
    {
        base.OnDeath();
    }

    public override void StartSkill(int pSkillNumber)
    {
        int heroIndex = 0;
        if (!IsDead)
        {
            SkillData skill = null;
            switch (pSkillNumber)
            {
                // Any number other than 2 or 3 uses slot 1's data, though the animation name still
                // uses the number passed in, such as "Special5".
                default:
                case 1:
                    {
                        skill = skillData1.ReturnCopy();
                        heroIndex = 1;
                        break;
                    }

                case 2:
                    {
                        skill = skillData2.ReturnCopy();
                        heroIndex = 2;
                        break;
                    }

                case 3:
                    {
                        skill = skillData3.ReturnCopy();
                        heroIndex = 3;
                        break;
                    }
            }
            // The mana check uses the cost from before the equipment bonus is added; the amount
            // deducted is read after the bonus and clamped at zero.
            if (Mana >= skill.manaCost)
            {
                // Equipment index is 4 minus the slot, so slot 1 uses equips[3], slot 2 uses
                // equips[2] and slot 3 uses equips[1].
                skill.AddEquipmentBonusStats(equips[4 - heroIndex].equipData);

                base.StartSkill(pSkillNumber);
                skill.animName = "Special" + pSkillNumber.ToString();
                DoSkill(skill);
                Mana -= skill.manaCost;

                if (Mana < 0)
                {
                    Mana = 0;
                }

                Singleton<MenuManager>.Instance.DisplayFloatingLabel(FloatingLabelType.PlayerSkill, gameObject, skill, pSkillNumber);
            }
            else
            {
                AlertText.Show("You have insufficient Mana", 1.0f);
            }
        }
    }

    public void OnEnemyKilled(Actor pEnemy)
    {
        int parIndex = -1;
        GameObject goParticleEnemyDeath;
        EnemyDeathParticles particleEnemyDeath;

        // The first inactive pooled effect is reused; a new one is loaded only when every pooled
        // effect is still playing.
        for (int i = 0; i < _instantiatedEnemyDeathParticles.Count; i++)
        {
            if (!_instantiatedEnemyDeathParticles[i].IsActive)
            {
                parIndex = i;
                break;
            }
        }
        if (parIndex > -1)
        {
            particleEnemyDeath = _instantiatedEnemyDeathParticles[parIndex];
            particleEnemyDeath.gameObject.transform.position = pEnemy.gameObject.transform.position;
            particleEnemyDeath.Activate();
        }
        else
        {
            // The prefab path is chosen by the hero's class type. If nothing loads at that path,
            // an error is logged and no effect plays.
            GameObject o = Resources.Load("Particles/EnemyDeath/EnemyDeathParticle-" + myCharacterData.classType.ToString()) as GameObject;
            if (o != null)
            {

                goParticleEnemyDeath = Instantiate(o, pEnemy.gameObject.transform.position, Quaternion.identity) as GameObject;
                particleEnemyDeath = goParticleEnemyDeath.GetComponent<EnemyDeathParticles>();
                _instantiatedEnemyDeathParticles.Add(particleEnemyDeath);
                particleEnemyDeath.Activate();
            } else {
                Debug.LogError("Could not find EnemyDeathParticle for player class " + myCharacterData.classType.ToString());
            }
        }
    }
}

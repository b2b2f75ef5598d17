using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyCharacter : BaseCharacter
{
	public MonsterType monsterType;
	private bool isHandleSizeMultiplied = false;

	public float handleSizeMultiplier = 2f; //Initially, hopefully later changed to something else

	public override void Initialize(Gameplay pGameplay, CharacterData pCharacterData)
	{
		base.Initialize(pGameplay, pCharacterData);
		UpdateTotalStats();
		HideHealthBar();

		totalAttackRange = myCharacterData.baseAttackRange;

		// Enemies don't have weapon models... but they do have a delay from wind up to attack, and spawn effects in the hand.
		// At this time, it's easier to create a non-functional pseudo-weapon to help with weapon-initiated attack effects.
		WeaponData pseudoWeapon = new WeaponData();
		pseudoWeapon.SetStatsWithCharData(pCharacterData);		// NOTE: Can't use the WeaponData constructor with the character ID thing, since we have no ID.
		InitWeapon(pseudoWeapon);
	}

	public override void Activate()
	{
		_isActive = true;
		gameObject.GetComponent<Collider>().isTrigger = false;

		gameObject.SetActive(true);
		isAutonomous = true;

		if(!isHandleSizeMultiplied)
		{
			BoxCollider[] myColliders = GetComponentsInChildren<BoxCollider>();
			foreach(BoxCollider col in myColliders)
			{
				if(col.gameObject.layer == LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY_HANDLE))
				{
					col.size = new Vector3( col.size.x * handleSizeMultiplier, col.size.y, col.size.z * handleSizeMultiplier);
				}
			}
			isHandleSizeMultiplied = true;
		}

		base.Activate();
		StartAIBehaviour();
	}

	public override void Deactivate()
	{
		_isActive = false;
		isAutonomous = false;

		if (isHandleSizeMultiplied)
		{
			BoxCollider[] myColliders = GetComponentsInChildren<BoxCollider>();
			foreach (BoxCollider col in myColliders)
			{
				if (col.gameObject.layer == LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY_HANDLE))
				{
					col.size = new Vector3(col.size.x / handleSizeMultiplier, col.size.y, col.size.z / handleSizeMultiplier);
				}
			}
			isHandleSizeMultiplied = false;
		}

		if (this != null)
		{
			gameObject.SetActive(false);
		}
		base.Deactivate();
	}
	#region AI Behaviours
	public override bool ShouldDoAutoSkill()
	{
		bool shouldDoAutoSkill = false;
		List<Actor> actorTargetsWithinRange = new List<Actor>();
		float totalHealth = 0f;

		for (int i = 0; i < actorsInDetectRadius.Count; i++)
		{
			if (actorsInDetectRadius[i] != null && Vector3.Distance(actorsInDetectRadius[i].transform.position, this.transform.position) <= MIN_DISTANCE_BETWEEN_TARGETS_FOR_SKILL)
			{
				actorTargetsWithinRange.Add(actorsInDetectRadius[i]);
				totalHealth += actorsInDetectRadius[i].myActorData.health;
			}
		}
		if (actorTargetsWithinRange.Count > 1 && actorsInDetectRadius.Count > 0)
		{
			shouldDoAutoSkill = true;
		}
		else if (actorTargetsWithinRange.Count > 0 && actorsInDetectRadius.Count > 1 && totalHealth >= MIN_TOTAL_HEALTH_FOR_SKILL)
		{
			shouldDoAutoSkill = true;
		}
		return shouldDoAutoSkill;
	}

	protected override IEnumerator __DefaultAttackingBehaviour()
	{
		while (TargetActor != null && TargetActor.IsDead == false && currentAIState == AIState.DefaultAttacking)
		{
			while (IsFrozenOrPaused)
			{
				yield return new WaitForEndOfFrame();
			}
			if (!actorsInAttackRadius.Contains(TargetActor))
			{
				// Target is not inside attack radius, then keep chasing.
				ChaseTarget();
			}
			// SET FINAL ROTATION FIRST.
			if (myActorData.actorType != ActorType.Defense)		// Only rotate towards target if this actor is not a defense.
			{
				transform.LookAt(TargetActor.transform.position);
			}
			if (ShouldDoAutoSkill() && Mana >= totalMana * 1f)
			{
				StartSkill1();
				//Show EnemySkill only when using a skill, not when charging
				Singleton<MenuManager>.Instance.DisplayFloatingLabel(FloatingLabelType.EnemySkill, this.gameObject);
			}
			else
			{
				ExecuteAttack();
			}
			yield return new WaitForEndOfFrame();
		}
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
	#endregion
	public override void StartSkill(int pSkillNumber)
	{
		if (Mana >= skillData1.manaCost && IsDead == false)
		{
			base.StartSkill(pSkillNumber);
			skillData1.animName = "Special" + pSkillNumber.ToString();
			DoSkill(skillData1);
			Mana -= skillData1.manaCost;
			if (Mana < 0) Mana = 0f;
		}
	}

	public override void ApplyDamage(Actor pAttacker, Vector3 pPosition, DamageData pTotalDamage, SkillData skillData = null)
	{
		if (isInvincible)
		{
			return;
		}
		base.ApplyDamage(pAttacker, pPosition, pTotalDamage, skillData);
		if (currentAIState == AIState.Idle && SetNewTarget(pAttacker) == true)
		{
			ChaseTarget();
		}
	}

	public override void Update()
	{
		base.Update();
	}
}

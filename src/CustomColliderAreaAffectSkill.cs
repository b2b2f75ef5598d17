/*
 * Area skill that damages the actors inside its own trigger collider in timed pulses. Trigger
 * enter and exit events keep a list of actors in range. StartSkill attaches the skill to its
 * owner, resizes a sphere or box collider to the skill range and starts the pulse coroutine. Each
 * pulse damages every living listed actor, lowers the owner's enmity toward it and can spawn an
 * impact effect, repeating while the skill is continuous and its damage duration lasts. The timers
 * stand still while the skill is frozen or paused.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CustomColliderAreaAffectSkill : BaseSkill 
{
	[Space(10)]
	public GameObject impactPrefab;
	
	public Collider myCollider;

	public float particlesDelay;
	public float damageDelay;
	public bool isContinuous;

	protected bool isDealingDamage = false;
	public bool ownerIsParent = true;

	/// <summary>
	/// Actors currently overlapping the trigger, with no duplicates; entries can become null or
	/// dead, so the pulse loop skips those.
	/// </summary>
	protected List<Actor> actorsInRange = new List<Actor>(0);
	
	//
	//	Collision
	//
	public void OnTriggerEnter(Collider pCollider)
	{
		Actor _actor = pCollider.GetComponent<Actor>();
		if(_actor != null)
		{
			if(!actorsInRange.Contains(_actor))
			{
				actorsInRange.Add(_actor);
			}
		}
	}
	
	public void OnTriggerExit(Collider pCollider)
	{
		// A collider without an Actor gives null, which is never in the list because
		// OnTriggerEnter adds only non-null actors.
		Actor _actor = pCollider.GetComponent<Actor>();
		if(actorsInRange.Contains(_actor))
		{
			actorsInRange.Remove(_actor);
		}
	}



	public override void Initialize(Actor pOwner)
	{
		base.Initialize(pOwner);
		
		// Each initialization starts with an empty list, so actors from an earlier use are not
		// hit.
		actorsInRange = new List<Actor>(0);


		myRigidBody.useGravity = false;
		
		if(myCollider == null)
		{
			myCollider = GetComponent<Collider>();
		}
		
		if(myCollider != null)
		{
			// Trigger mode is what makes OnTriggerEnter and OnTriggerExit fire instead of physical
			// collisions.
			myCollider.isTrigger = true;
		}	
	}

	/// <summary>
	/// The visual is hidden at once and shown after particlesDelay by __Activate; damage is started
	/// separately by StartSkill.
	/// </summary>
	public override void Activate()
	{
		isActive = true;
		gameObject.SetActive(true);
		
		if(visual)
		{
			visual.SetActive(false);
		}
		StartCoroutine(__Activate());
	}
	
	private IEnumerator __Activate()
	{
		yield return new WaitForSeconds(particlesDelay);

		if(visual)
		{
			visual.SetActive(true);
		}
	}

	public override void StartSkill(SkillData pSkillData)
	{
		base.StartSkill(pSkillData);
		
		myRigidBody.velocity = Vector3.zero;
		myRigidBody.useGravity = false;
		myRigidBody.isKinematic = false;

		// Parenting and then zeroing the local transform snaps the skill onto the owner; with
		// ownerIsParent false it is detached afterwards and stays at that world position.
		transform.parent = owner.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		
		if(!ownerIsParent)
		{
			transform.parent = null;
		}

		//adjusting the collider to fit the new range
		SphereCollider _sphereCollider = myCollider as SphereCollider;
		BoxCollider _boxCollider = myCollider as BoxCollider;
		// A sphere gets radius range / 2, so range 6 gives radius 3. A box keeps its width and
		// height, takes range as its depth and shifts its center by (range - 1) / 2, so range 5
		// gives depth 5 centered at 2. Other collider types are left as they are.
		if(_sphereCollider != null)
		{
			_sphereCollider.radius = pSkillData.range / 2;
		}
		else if(_boxCollider != null)
		{
			_boxCollider.isTrigger = true;
			_boxCollider.size = new Vector3(_boxCollider.size.x, _boxCollider.size.y, pSkillData.range);
			_boxCollider.center = new Vector3(_boxCollider.center.x, _boxCollider.center.y, (pSkillData.range - 1) / 2f);
		}
		
		if(sfxShoot != null)
		{
			Singleton<AudioManager>.Instance.PlaySFXClip(sfxShoot, AudioPriority.Player);
		}
		
		// Started by name, so StopCoroutine can stop it with the same string.
		StartCoroutine("__DoPulseDamage");
	}

	public void Hit(Actor pActor)
	{
		if(sfxImpact != null)
		{
			Singleton<AudioManager>.Instance.PlaySFXClip(sfxImpact, AudioPriority.Player);
		}
		
		pActor.ApplyDamage(owner, owner.transform.position, skillData.totalDamage, skillData);
	}

	/// <summary>
	/// Pulses begin after damageDelay of unpaused time. damageDuration drops by frame time at each
	/// pulse and during each unpaused interval wait. For example, duration 1 with interval 0.5
	/// gives about two pulses, and a non-continuous skill pulses once.
	/// </summary>
	private IEnumerator __DoPulseDamage()
	{
		// Wait for start delay to count down before starting to to damage.
		float waitTime = damageDelay;
		while (waitTime > 0)
		{
			if (!IsFrozenOrPaused) // skip updating while effect/custom pauses
				waitTime -= Time.deltaTime;
			yield return 0;
		}

		float tmrEffectLifetime = skillData.damageDuration;
		isDealingDamage = true;
		
		do
		{
			while (IsFrozenOrPaused) // skip updating while effect/custom pauses
			{
				yield return 0;
			}
			
			tmrEffectLifetime -= Time.deltaTime;
			
			//Hit the collisions
			for (int i = 0; i < actorsInRange.Count; ++i)
			{
				// Skips destroyed or dead actors, and skips everything once the owner is gone,
				// because the damage call reads the owner's position.
				if (actorsInRange[i] == null || owner == null || actorsInRange[i].IsDead)
					continue;
				actorsInRange[i].ApplyDamage(owner, owner.transform.position, skillData.totalDamage, skillData);

				//distract and add enmity
				owner.AddEnmity(actorsInRange[i], -Mathf.CeilToInt(owner.totalAttackDamage));
				
				if(impactPrefab != null)
				{
					StartCoroutine(__SpawnImpact(actorsInRange[i].transform.position));
				}
			}
			
			// Wait for pulse delay to lapse until going to damage again.
			waitTime = skillData.damageInterval;
			// The interval wait also uses up effect lifetime, so the duration covers the gaps
			// between pulses as well as the pulses themselves.
			while (waitTime > 0)
			{
				if (!IsFrozenOrPaused) // skip updating while effect/custom pauses
				{
					waitTime -= Time.deltaTime;
					tmrEffectLifetime -= Time.deltaTime;
				}

				yield return 0;
			}


			if (!isContinuous || tmrEffectLifetime <= 0)
			{
				isDealingDamage = false;
			}

		} while (isDealingDamage);
	}

	/// <summary>
	/// Destroys the spawned effect once its root ParticleSystem is no longer alive, checking at the
	/// end of each frame.
	/// </summary>
	private IEnumerator __SpawnImpact(Vector3 pPosition)
	{
		GameObject impact = (GameObject)GameObject.Instantiate(impactPrefab);
		ParticleSystem psys = impact.GetComponent<ParticleSystem>();
		impact.transform.position = pPosition;
		yield return new WaitForEndOfFrame(); // Wait for particles to activate (fixed crashing bug)
		while (psys.IsAlive()) // Wait for ALL particles to die [FAILS if any loop]
		{
			yield return new WaitForEndOfFrame();
		}
		GameObject.Destroy(impact);
	}
}

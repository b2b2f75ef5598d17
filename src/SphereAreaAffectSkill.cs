/*
 * Area skill that damages opposing actors around its owner in timed pulses. StartSkill attaches
 * the skill to the owner and starts the pulse coroutine. Each pulse queries an overlap sphere on
 * the opposing team's layer, so the actorsInRange list kept by the trigger events does not choose
 * the targets. Pulses repeat while the skill is continuous and lifeTime lasts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SphereAreaAffectSkill : BaseSkill 
{
	[Space(10)]
	public Collider myCollider;
	public float damageDelay;
	public bool isContinuous;
	public bool isDealingDamage = false;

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
		Actor _actor = pCollider.GetComponent<Actor>();
		if(actorsInRange.Contains(_actor))
		{
			actorsInRange.Remove(_actor);
		}
	}
	
	
	
	public override void Initialize(Actor pOwner)
	{
		base.Initialize(pOwner);
		
		actorsInRange = new List<Actor>(0);
		
		
		myRigidBody.useGravity = false;
		
		if(myCollider == null)
		{
			myCollider = GetComponent<Collider>();
		}
		
		if(myCollider != null)
		{
			myCollider.isTrigger = true;
		}	
		
		// A non-continuous skill disables its collider, so no trigger events fill actorsInRange
		// for it.
		if(!isContinuous)
		{
			myCollider.enabled = false;
		}
	}
	
	public override void StartSkill(SkillData pSkillData)
	{
		base.StartSkill(pSkillData);
		
		myRigidBody.velocity = Vector3.zero;
		myRigidBody.useGravity = false;
		myRigidBody.isKinematic = false;

		transform.parent = owner.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;

		if(sfxShoot != null)
		{
			Singleton<AudioManager>.Instance.PlaySFXClip(sfxShoot, AudioPriority.Player);
		}
		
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
		
		// Lifetime here comes from lifeTime, not damageDuration, and the pulse loop checks
		// IsPaused only.
		float tmrEffectLifetime = skillData.lifeTime;
		isDealingDamage = true;
		
		do
		{
			while (IsPaused) // skip updating while effect pauses
				yield return 0;

			tmrEffectLifetime -= Time.deltaTime;
			
			int layerInt;
			// Player-owned skills search the enemy layer and all others search the player layer; 1
			// << layer turns the layer index into a mask.
			if (owner.team == Team.Player) 
				layerInt = LayerMask.NameToLayer(GlobalGUIValues.LAYER_ENEMY);
			else
				layerInt = LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYER);
				
			// The radius is half the range, so range 8 searches 4 units around the owner's
			// position at each pulse.
			Collider[] colliders = Physics.OverlapSphere(owner.transform.position, skillData.range / 2, 1 << layerInt);
			List<Actor> opponentActors = new List<Actor>(0);
			for (int i = 0; i < colliders.Length; i++)
				opponentActors.Add(colliders[i].gameObject.GetComponent<Actor>());
			// Drops colliders without an Actor and any same-team actor, and advances the index
			// only when nothing was removed.
			for (int i = 0; i < opponentActors.Count; )
			{
				if (opponentActors[i] == null || opponentActors[i].team == owner.team)
					opponentActors.RemoveAt(i);
				else
					i++;
			}
			for (int i = 0; i < opponentActors.Count; i++)
				Hit(opponentActors[i]);
			

			// Wait for pulse delay to lapse until going to damage again.
			waitTime = skillData.damageInterval;
			while (waitTime > 0)
			{
				if (!IsPaused)
				{
					waitTime -= Time.deltaTime;
					tmrEffectLifetime -= Time.deltaTime;
				}
				
				yield return 0;
			}

			// Uses a strict < 0, so a lifetime that reaches exactly 0 allows one more pulse.
			if (!isContinuous || tmrEffectLifetime < 0)
			{
				isDealingDamage = false;
			}
		} while (isDealingDamage);
	}
}

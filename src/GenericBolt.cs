/*
 * Projectile that hits the first actor or non-weapon collider it touches and, unless it is
 * stationary, explodes after travelling its skill range. __RangeCounter replaces the base lifetime
 * coroutine and sums distance from the rigidbody speed each frame. Update pauses and resumes the
 * child particle systems when the pause state changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GenericBolt : BaseSkillProjectile 
{
	protected float speed;
	protected float range;
	protected float rangeTravelled = 0;
	
	//
	//	Main
	//
	public void OnTriggerEnter(Collider pCollider)
	{
		Actor _actor = pCollider.GetComponent<Actor>();
		if(_actor != null)
		{
			Hit(_actor);
		}
		else
		{
			// Colliders carrying a BaseWeapon are passed through; any other collider without an
			// Actor calls Hit(null).
			BaseWeapon _weapon = pCollider.GetComponent<BaseWeapon>();
			if(_weapon != null)
			{

			}
			else
			{
				Hit(null);
			}
		}
	}
	
	public void OnTriggerExit(Collider pCollider)
	{
	}



	public override void StartProjectile(Actor pOwner, SkillData pSkillData, MovementType pMoveType)
	{
		base.StartProjectile(pOwner, pSkillData, pMoveType);
		
		speed = pSkillData.speed;
		range = pSkillData.range;
		
		if(pMoveType != MovementType.Stationary)
		{
			StopCoroutine("__LifeCounter");
			StartCoroutine("__RangeCounter");
		}
	}
	
	public IEnumerator __RangeCounter()
	{
		bool isAlive = true;
		rangeTravelled = 0;
		
		while (isAlive)
		{
			// Distance is speed times frame time, so 20 units per second over 0.05 seconds adds 1
			// unit.
			rangeTravelled += myRigidbody.velocity.magnitude * Time.deltaTime;
			
			if(rangeTravelled > range)
			{
				Explode();
				isAlive = false;
			}
			
			yield return new WaitForEndOfFrame();	
		}
		Deactivate();
	}

	private bool prevIsPaused = false;
	private void Update()
	{
		// Acts only when IsPaused changes, so the particles are paused or played once per change,
		// not every frame.
		if (prevIsPaused != IsPaused)
		{
			if (IsPaused)
			{
				foreach (ParticleSystem ps in this.GetComponentsInChildren<ParticleSystem>())
				{
					ps.Pause();
				}
			}
			else
			{
				foreach (ParticleSystem ps in this.GetComponentsInChildren<ParticleSystem>())
				{
					ps.Play();
				}
			}
		}
		prevIsPaused = IsPaused;
	}
}

/*
 * Base behaviour for projectiles a skill fires. Initialize caches the rigidbody and collider.
 * StartProjectile stores the skill data, activates the object, sets its layer by team and starts a
 * life timer, and Hit applies damage and the impact effect. While the owner is paused, motion is
 * frozen by making the rigidbody kinematic and restored afterwards. Initialize must run before
 * Activate or Deactivate, because both use the cached collider.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base class for projectiles spawned by skills
/// </summary>
public class BaseSkillProjectile : MonoBehaviour
{
	public GameObject visual;
	public AudioClip sfxShoot;
	public AudioClip sfxImpact;
	public GameObject impactPrefab;

	protected MovementType moveType;
	protected Transform target;
	protected bool isActive;
	protected SkillData skillData;
	protected Team ownerTeam;
	protected float tmrTimeRemaining;
	protected Rigidbody myRigidbody;
	protected Collider myCollider;
	protected Actor owner;
	protected bool hasHitSomething;

	/// <summary>
	/// Rigidbody motion saved when the owner pauses, which FixedUpdate restores on resume.
	/// </summary>
	private Vector3 velocity;
	private Vector3 angularVelocity;

	public Rigidbody MyRigidbody { get { return myRigidbody; } }

	public bool IsActive { get { return isActive; } }

	public bool IsFrozenOrPaused { get { return owner != null && owner.IsFrozenOrPaused; } }

	public bool IsPaused { get { return owner != null && owner.IsPaused; } }

	public void OnTriggerEnter(Collider pCollider)
	{
	}

	public void OnTriggerExit(Collider pCollider)
	{
	}

	public virtual void Initialize()
	{
		if(myRigidbody == null)
			myRigidbody = GetComponent<Rigidbody>();
		if(myCollider == null)
			myCollider = GetComponent<Collider>();
		myRigidbody.velocity = Vector3.zero;
	}

	public virtual void Activate()
	{
		gameObject.SetActive(true);
		myCollider.enabled = true;
		if(myRigidbody)
		{
			myRigidbody.velocity = Vector3.zero;
			myRigidbody.isKinematic = false;
		}
		if(visual)
			visual.SetActive(true);
		isActive = true;
	}

	public virtual void Deactivate()
	{
		if(myRigidbody)
		{
			myRigidbody.velocity = Vector3.zero;
			myRigidbody.isKinematic = true;
		}
		myCollider.enabled = false;
		gameObject.SetActive(false);
		isActive = false;
	}

	/// <summary>
	/// Activates the projectile for the given owner and starts its life counter
	/// </summary>
	public virtual void StartProjectile(Actor pOwner, SkillData pSkillData, MovementType pMoveType)
	{
		skillData = pSkillData.ReturnCopy();
		tmrTimeRemaining = pSkillData.lifeTime;
		moveType = pMoveType;
		owner = pOwner;
		hasHitSomething = false;
		ownerTeam = pOwner.team;
		Activate();
		if(ownerTeam == Team.Player)
			GameManager.SetLayerRecursively(gameObject, LayerMask.NameToLayer("PlayerProjectile"));
		else
			GameManager.SetLayerRecursively(gameObject, LayerMask.NameToLayer("EnemyProjectile"));
		// Started by its string name; once the timer drops below zero the projectile deactivates
		// itself.
		StartCoroutine("__LifeCounter");
	}

	public void SetTarget(Transform pTarget)
	{
		target = pTarget;
	}

	/// <summary>
	/// Stores and restores the rigidbody motion while the owner is paused
	/// </summary>
	protected virtual void FixedUpdate()
	{
		if(isActive)
		{
			if(!IsPaused)
			{
				// The kinematic flag marks the paused state, so velocities are restored only on
				// the first unpaused step after a pause. Deactivate also sets kinematic, but
				// isActive is then false, so this block does not run for inactive projectiles.
				if(myRigidbody.isKinematic)
				{
					myRigidbody.velocity = velocity;
					myRigidbody.angularVelocity = angularVelocity;
					myRigidbody.isKinematic = false;
				}
			}
			else if(!myRigidbody.isKinematic)
			{
				velocity = myRigidbody.velocity;
				angularVelocity = myRigidbody.angularVelocity;
				myRigidbody.isKinematic = true;
			}
		}
	}

	public IEnumerator __LifeCounter()
	{
		bool isAlive = true;
		while(isAlive)
		{
			if(!IsPaused)
				tmrTimeRemaining -= Time.deltaTime;
			if(tmrTimeRemaining < 0)
				isAlive = false;
			yield return new WaitForEndOfFrame();
		}
		Deactivate();
	}

	public virtual void Hit(Actor pActor)
	{
		// Non-penetrating projectiles, and hits with no actor, set the flag before the delayed
		// __Hit runs, so further collisions in the same frame are ignored; penetrating projectiles
		// keep hitting each actor they meet.
		if(!hasHitSomething)
		{
			if(!skillData.isPenetrating || pActor == null)
				hasHitSomething = true;
			StartCoroutine(__Hit(pActor));
			if(sfxImpact != null)
				Singleton<AudioManager>.Instance.PlaySFXClip(sfxImpact, AudioPriority.Player, 0.15f, false);
		}
	}

	private IEnumerator __Hit(Actor pActor)
	{
		yield return new WaitForEndOfFrame();
		if(pActor != null)
		{
			// Compares a roll from 0 to 100 with the crit chance as a percentage; totalCritChance
			// 25 gives about a one-in-four chance, and a critical doubles a copy of the damage.
			bool isCritical = Random.Range(0f, 100f) <= skillData.totalCritChance;
			DamageData dData = skillData.totalDamage.Copy();
			if(isCritical)
			{
				dData = dData.Multiply(2f);
				Singleton<MenuManager>.Instance.DisplayFloatingLabel(FloatingLabelType.CriticalHit, pActor.gameObject, null, 1);
			}
			// The damage is credited to the owner and uses the owner's position, not the
			// projectile's.
			pActor.ApplyDamage(owner, owner.transform.position, dData, skillData);
		}
		yield return new WaitForEndOfFrame();
		Explode();
		yield return new WaitForEndOfFrame();
		// Penetrating projectiles stay active after hitting an actor and end only by lifetime or
		// by a hit with no actor.
		if(!skillData.isPenetrating || pActor == null)
		{
			hasHitSomething = true;
			Deactivate();
		}
	}

	/// <summary>
	/// Spawns the impact effect and deactivates the projectile unless it penetrates
	/// </summary>
	public void Explode()
	{
		if(impactPrefab != null)
		{
			GameObject impact = Instantiate(impactPrefab, transform.position, Quaternion.identity) as GameObject;
			ParticleSystem particles = impact.GetComponent<ParticleSystem>();
			// The impact object is destroyed once its particle duration ends, so impactPrefab
			// needs a ParticleSystem on its root.
			Destroy(impact, particles.duration);
		}
		if(!skillData.isPenetrating)
			Deactivate();
	}
}

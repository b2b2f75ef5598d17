/*
 * Base behaviour for skill objects owned by an Actor. Initialize binds the owner, sets the
 * projectile layer by team and copies the owner's animator setup. StartSkill then stores the skill
 * data, activates the object, and starts a life timer and an animation coroutine. The timer counts
 * down only while the owner is not paused and ends in OnExpire, which subclasses can override.
 * Update pauses and resumes child particle systems as the owner's frozen or paused state changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base class for skills owned by an Actor
/// </summary>
public class BaseSkill : MonoBehaviour
{
	public GameObject visual;
	public AudioClip sfxShoot;
	public AudioClip sfxImpact;

	protected bool isActive;
	protected float tmrTimeRemaining;
	protected SkillData skillData;
	protected Actor owner;
	protected Rigidbody myRigidBody;
	protected Animator[] myAnimators;

	private bool prevIsFrozenOrPaused;

	public bool IsActive { get { return isActive; } }

	public Team OwnerTeam { get { return owner.team; } }

	public SkillData MySkillData { get { return skillData; } }

	/// <summary>
	/// False when no owner is set, so a skill that has not been initialized is treated as running.
	/// </summary>
	public bool IsFrozenOrPaused { get { return owner != null && owner.IsFrozenOrPaused; } }

	public bool IsPaused { get { return owner != null && owner.IsPaused; } }

	/// <summary>
	/// Sets the owner, the projectile layer and the animators of the skill
	/// </summary>
	public virtual void Initialize(Actor pOwner)
	{
		if(myRigidBody == null)
			myRigidBody = GetComponent<Rigidbody>();
		owner = pOwner;
		if(owner.team == Team.Player)
			GameManager.SetLayerRecursively(gameObject, LayerMask.NameToLayer("PlayerProjectile"));
		else
			GameManager.SetLayerRecursively(gameObject, LayerMask.NameToLayer("EnemyProjectile"));
		SetAnimator(pOwner.animControl.MainAnimator);
	}

	/// <summary>
	/// Copies the owner's animator setup to every animator of the skill
	/// </summary>
	public virtual void SetAnimator(Animator pMainAnimator)
	{
		myAnimators = gameObject.GetComponentsInChildren<Animator>();
		for(int i = 0; i < myAnimators.Length; i++)
		{
			myAnimators[i].runtimeAnimatorController = pMainAnimator.runtimeAnimatorController;
			myAnimators[i].avatar = pMainAnimator.avatar;
			myAnimators[i].cullingMode = AnimatorCullingMode.AlwaysAnimate;
		}
	}

	public virtual void Activate()
	{
		isActive = true;
		gameObject.SetActive(true);
		if(visual)
			visual.SetActive(true);
	}

	public virtual void Deactivate(bool pDeactivateProjectiles = false)
	{
		if(gameObject != null)
			gameObject.SetActive(false);
		// Coroutines are stopped by name here, which matches StartSkill starting __LifeCounter by
		// its string name.
		StopCoroutine("__LifeCounter");
		StopCoroutine("__PlayAnim");
		isActive = false;
	}

	public virtual void OnExpire()
	{
		Deactivate();
	}

	/// <summary>
	/// Starts the skill, its life counter and its animation
	/// </summary>
	public virtual void StartSkill(SkillData pSkillData)
	{
		skillData = pSkillData;
		tmrTimeRemaining = pSkillData.lifeTime;
		Activate();
		// A lifeTime of 0 or less starts no timer, so the skill stays active until something
		// deactivates it.
		if(pSkillData.lifeTime > 0)
			StartCoroutine("__LifeCounter");
		StartCoroutine(__PlayAnim(skillData.animName));
	}

	public IEnumerator __PlayAnim(string pAnimName)
	{
		yield return new WaitForEndOfFrame();
		// Animators are handled in order, each waiting until it is active in the hierarchy, so one
		// inactive animator delays all the animators after it.
		for(int i = 0; i < myAnimators.Length; i++)
		{
			while(!myAnimators[i].gameObject.activeInHierarchy)
				yield return new WaitForEndOfFrame();
			myAnimators[i].CrossFade(skillData.animName, ModelAnimationControl.CROSSFADE_TIME);
		}
	}

	public IEnumerator __LifeCounter()
	{
		bool isAlive = true;
		while(isAlive)
		{
			if(!IsPaused)
				tmrTimeRemaining -= Time.deltaTime;
			// Expiry needs the timer to drop below zero; with lifeTime 2 at 60 frames per second
			// it ends after about 121 unpaused frames.
			if(tmrTimeRemaining < 0)
				isAlive = false;
			yield return new WaitForEndOfFrame();
		}
		OnExpire();
	}

	/// <summary>
	/// Pauses or resumes the particle systems when the owner's frozen or paused state changes
	/// </summary>
	void Update()
	{
		// Acts only when the state changes, so particles are paused or played once per transition
		// rather than every frame.
		if(prevIsFrozenOrPaused != IsFrozenOrPaused)
		{
			if(IsFrozenOrPaused)
			{
				ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
				for(int i = 0; i < particles.Length; i++)
					particles[i].Pause();
			}
			else
			{
				ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
				for(int i = 0; i < particles.Length; i++)
					particles[i].Play();
			}
		}
		prevIsFrozenOrPaused = IsFrozenOrPaused;
	}
}

/*
 * Projectile that steers toward a target in two ways. Update turns its facing toward a point held
 * relative to the target, limited to rotationSpeed degrees per second. After homingStartDelay,
 * FixedUpdate also pushes the rigidbody toward the target's position, or straight ahead when there
 * is no target. Actor contacts and non-weapon colliders call Hit, and weapon colliders are
 * ignored.
 */
using UnityEngine;
using System;

public class HomingProjectile : BaseSkillProjectile 
{
	public float burstMoveSpeed = 6f;
	public float moveSpeed = 10f;
	public float rotationSpeed = 50f;
	public float homingStartDelay = 0.4f;
	
	private bool _doFixedUpdates = false;
	private Vector3 _relativeTargetPoint = Vector3.zero;
	private Vector3 _absoluteTargetPoint = Vector3.zero;
	private Action _onCollideCallback = null;
	
	//
	//	Collision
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



	public override void Initialize()
	{
		base.Initialize();
	}

	private void Update()
	{
		if (target && isActive && !IsFrozenOrPaused)
		{
			_absoluteTargetPoint = target.TransformPoint(_relativeTargetPoint);

			Vector3 _currentDirection = transform.TransformDirection(Vector3.forward);
			Vector3 _targetDirection = _absoluteTargetPoint - transform.position;

			// Turns at most rotationSpeed degrees per second, so 50 degrees per second over 0.02
			// seconds allows 1 degree; only the direction of the result is used.
			_targetDirection = Vector3.RotateTowards(_currentDirection, _targetDirection, rotationSpeed * Mathf.Deg2Rad * Time.deltaTime, 1.0f);

			// Apply the rotation to the transform.
			transform.rotation = Quaternion.LookRotation(_targetDirection);
		}
	}
	
	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		if(_doFixedUpdates && isActive && !IsFrozenOrPaused)
		{
			Vector3 _targetDirection = Vector3.zero;
			
			if(target != null)
			{
				_targetDirection = target.position - transform.position;
			}
			else
			{
				_targetDirection = transform.forward;
			}
			
			// Adds 15 times frame time of velocity for each unit of offset, so the push grows with
			// distance; 4 units away over 0.02 seconds adds 1.2 units per second.
			myRigidbody.AddForce(_targetDirection * (15 * Time.deltaTime), ForceMode.VelocityChange);
		}
	}

	public override void StartProjectile(Actor pOwner, SkillData pSkillData, MovementType pMoveType)
	{
		base.StartProjectile(pOwner, pSkillData, pMoveType);

		myRigidbody.velocity = Vector3.zero;
		myRigidbody.useGravity = false;
		myRigidbody.isKinematic = false;
	
		// Invoked by method name, so the string must match ActivateFixedUpdate exactly or the
		// homing force never starts.
		Invoke("ActivateFixedUpdate", homingStartDelay);
	}

	public void ActivateFixedUpdate()
	{
		_doFixedUpdates = true;
	}



}

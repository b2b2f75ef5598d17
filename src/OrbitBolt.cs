/*
 * Projectile that circles its owner. It is parented to a new holder object under the owner, a
 * RotateObject spins the holder, and a tween moves the bolt out to the orbit radius. Skill speed
 * sets the spin rate and skill range sets the radius. Deactivate detaches the bolt and destroys
 * the holder.
 */
using UnityEngine;
using DG.Tweening;

public class OrbitBolt : BaseSkillProjectile 
{
	protected GameObject ourParent;
	public float orbitDistance = 3f;
	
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
			BaseWeapon _weapon = pCollider.GetComponent<BaseWeapon>();
			if(_weapon != null)
			{

			}
			else
			{

			}
		}
	}
	
	public void OnTriggerExit(Collider pCollider)
	{
	}
	
	
	
	/// <summary>
	/// Detaching first keeps Destroy(ourParent) from destroying the bolt along with its parent.
	/// </summary>
	public override void Deactivate()
	{
		transform.parent = null;
		Destroy(ourParent);
		base.Deactivate();
	}

	public override void StartProjectile(Actor pOwner, SkillData pSkillData, MovementType pMoveType)
	{
		base.StartProjectile(pOwner, pSkillData, pMoveType);

		ourParent = new GameObject("MyAdoptedParent");
		ourParent.transform.parent = pOwner.transform;
		ourParent.transform.localPosition = Vector3.zero;
		ourParent.transform.localRotation = Quaternion.identity;

		transform.parent = ourParent.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;

		RotateObject _rotObj = ourParent.AddComponent<RotateObject>();
		_rotObj.rotation = Vector3.up;
		// Speed 1.5 gives a RotateObject speed of 150.
		_rotObj.speed = pSkillData.speed * 100;

		orbitDistance = pSkillData.range;

		// Eases localPosition from the owner's center to orbitDistance along the holder's forward
		// axis over 0.5 seconds.
		DOTween.To(() => transform.localPosition, x => transform.localPosition = x, Vector3.forward * orbitDistance, 0.5f).SetEase(Ease.OutQuart);
	}

}

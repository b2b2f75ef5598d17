/*
 * Gates an actor's primary attack behind a cooldown, launches projectiles through
 * ProjectileManager and keeps the owner's list of enemies in reach up to date. Initialize must run
 * first, because it sets owner, and the trigger sizing, cooldown, spawning and trigger callbacks
 * all read it. Attack clears canAttack, and a coroutine sets it back after owner.totalAttackSpeed
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class BaseWeapon : MonoBehaviour {

/// <summary>
/// This script is attached to the gameobject that spawns projectiles.
/// It only handles the primary attack for all actors.
/// It's also responsible for managing the cooldown between attacks.
/// </summary>
	public WeaponData weaponData;
    public Transform projectileSpawn;

	[HideInInspector]
    public Actor owner;
    [HideInInspector]
    public bool canAttack;

	public void OnDisable() {
	}

	public virtual void Initialize(Actor pOwner, WeaponData pWeaponData) {
        owner = pOwner;
        // Stores the result of ReturnCopy rather than the passed-in data, and this stored copy is
        // what spawned projectiles receive.
        weaponData = pWeaponData.ReturnCopy();
        canAttack = true; 

        BoxCollider collider = gameObject.GetComponent<BoxCollider>();
        collider.isTrigger = true;
        collider.size = new Vector3(collider.size.x, collider.size.y, owner.totalAttackRange);
        // The box's depth equals the attack range and its center shifts forward. For example,
        // range 5 gives size 5 centered at z 2, which covers local z from -0.5 to 4.5.
        collider.center = new Vector3(collider.center.x, collider.center.y, (owner.totalAttackRange - 1f) / 2f);
	}	
	
	public virtual bool Attack() {
		if (!canAttack) return false;
		
		CanAttackTimer();
		canAttack = false;
		return true;
	}


	public virtual Projectile SpawnProjectile() {
        if (ProjectileManager.Instance == null) return null;
        // The prefab's name is the key passed to the manager. The projectile is returned before it
        // is placed or started.
        Projectile _projectile = ProjectileManager.Instance.CreateProjectile(owner.currentWeaponProjectilePrefab.name);
        StartCoroutine(__SpawnProjectile(_projectile));
        return _projectile;
	}
	
    protected virtual IEnumerator __SpawnProjectile(Projectile pProjectile) {

        // Placement and StartProjectile happen 0.3 seconds after SpawnProjectile is called.
        yield return new WaitForSeconds(0.3f);
        pProjectile.transform.position = projectileSpawn.position;
        pProjectile.transform.rotation = projectileSpawn.rotation;

        pProjectile.StartProjectile(owner, weaponData);

    }


	protected void CanAttackTimer() {
		StartCoroutine(__CanAttackTimer());
	}

	protected IEnumerator __CanAttackTimer() {
        yield return new WaitForSeconds(owner.totalAttackSpeed);
        canAttack = true;
	}

    public virtual void PlayAttackSFX() {
    }

	public virtual void OnTriggerEnter(Collider pCollider) {

        Actor _actor = pCollider.GetComponent<Actor>();

        // Only living actors of another team are added, so teammates and dead actors are ignored.
        if (_actor != null && owner != null && _actor.IsDead == false && _actor.team != owner.team) {
            owner.actorsInAttackRadius.Add(_actor);
        }
    }

    public virtual void OnTriggerExit(Collider pCollider) {

        Actor _actor = pCollider.GetComponent<Actor>();

        if (_actor != null && owner != null && _actor.team != owner.team) {
            owner.actorsInAttackRadius.Remove(_actor);
        }
    }
}

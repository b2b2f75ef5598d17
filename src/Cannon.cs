/*
 * A stationary Structure that acts as a turret: its attack range is its detect range, and it aims
 * by turning its weapon transform instead of moving. Activate enables its box colliders, switches
 * off the one named PlaceableCollider and starts the AI. While idle it turns toward random nearby
 * points. Once a target is inside the weapon's trigger, it rotates and fires every frame until the
 * target dies or leaves, then clears the target, rescans if autonomous and goes idle again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Cannon : Structure {

	public override void Initialize(Gameplay pGameplay, ActorData pCharacterData) {

		base.Initialize(pGameplay, pCharacterData);
        totalAttackRange = myActorData.detectRange;
        totalAttackSpeed = myActorData.baseAttackSpeed;


        WeaponData _wData = new WeaponData();
        _wData.SetStatsWithActorData(pCharacterData);
        InitWeapon(_wData);

        unitType = UnitType.AggressiveStructure;
	}

	public override void Activate() {
        _isActive = true;

        gameObject.GetComponent<Collider>().isTrigger = false;
        gameObject.SetActive(true);
        isAutonomous = true;

        BoxCollider[] _colliders = gameObject.GetComponentsInChildren<BoxCollider>();
        for (int i = 0; i < _colliders.Length; i++) {
            // Only the collider named PlaceableCollider is disabled, and every other box collider
            // on the cannon or its children is enabled.
            if (_colliders[i].gameObject.name == "PlaceableCollider") {
                _colliders[i].enabled = false;
            }
            else {
                _colliders[i].enabled = true;
            }
        }

        base.Activate();
        // Assigned again after base.Activate so the final value is AggressiveStructure, whatever
        // the base call sets.
        unitType = UnitType.AggressiveStructure;
        
        StartAIBehaviour();
	}

    public override void Deactivate() {
        _isActive = false;
        if (this != null) {
            gameObject.SetActive(false);
        }
        isAutonomous = false;

        base.Deactivate();
    }

    public override void CheckDetectionRadius() {
        List<Actor> _actors = new List<Actor>();
        if (_gameplay != null) {
            _actors = _gameplay.GetOpposingTeamList(this);
        }
        for (int i = 0; i < _actors.Count; i++) {
            // Each living opposing actor within detectRange is added once, and dead or farther
            // ones are removed. For example, with range 6 an actor 4 units away is kept and one 7
            // units away is dropped. Without a gameplay reference the list is empty and nothing
            // changes.
            if (!_actors[i].IsDead && Vector3.Distance(_actors[i].transform.position,transform.position) <= myActorData.detectRange) {
                if(!actorsInDetectRadius.Contains(_actors[i])) actorsInDetectRadius.Add(_actors[i]);
                continue; 
            }
            actorsInDetectRadius.Remove(_actors[i]);
        }

    }
    public override void ChaseTarget() {
        // Switches to attacking only while the target is within detectRange; otherwise the state
        // is left as it is.
        if (TargetActor != null && Vector3.Distance(TargetActor.transform.position, transform.position) <= myActorData.detectRange) {
            currentAIState = AIState.DefaultAttacking;
            RotateTowardsTarget();
        }
    }

    public override void StartIdle() {
        StartCoroutine(__LookAtRandomPositionBehaviour());
        base.StartIdle();
    }

    protected override IEnumerator __DefaultAttackingBehaviour() {
        while (TargetActor.IsDead == false) {

            while (IsFrozenOrPaused == true) {
                yield return new WaitForEndOfFrame();
            }

            // The loop ends when the target leaves the weapon's trigger list, which BaseWeapon
            // maintains, rather than on a distance check.
            if (actorsInAttackRadius.Contains(TargetActor) == false) {
                ChaseTarget();
                break;
            }

            RotateTowardsTarget();

            ExecuteAttack();

            yield return new WaitForEndOfFrame();
        }

        TargetActor = null;

        if (isAutonomous) {
            CheckDetectionRadius();
        }

        StartIdle();

        yield return new WaitForEndOfFrame();
    }

    public void RotateTowardsTarget() {
        RotateTowardsPosition(new Vector3(TargetActor.transform.position.x, TargetActor.transform.position.y+0.2f, TargetActor.transform.position.z));
    }

    public IEnumerator __LookAtRandomPositionBehaviour() {
        Vector3 randomPlaceToLookAt = Vector3.zero;
        Vector3 _direction = Vector3.zero;
        Quaternion _lookRotation = Quaternion.identity;
        float timer = 0; 
        while(currentAIState == AIState.Idle) {
            // The integer overload of Random.Range excludes its maximum, so the x and z offsets
            // run from -5 to 4. The y value is then levelled to the weapon's height.
            randomPlaceToLookAt = transform.position + new Vector3(Random.Range(-5,5),0.2f,Random.Range(-5,5));
            randomPlaceToLookAt.y = weapon.transform.position.y;


            timer = Random.Range(1f, 6f);
            while (timer > 0) {
                RotateTowardsPosition(randomPlaceToLookAt,myActorData.moveSpeed * 0.3f);
                timer -= Time.deltaTime;
                // Stops as soon as the cannon leaves Idle, without finishing the current look.
                if(currentAIState != AIState.Idle) {
                    yield return new WaitForEndOfFrame();
                    yield break;
                }
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();

        }
        yield return new WaitForEndOfFrame();
        
	}

    public void RotateTowardsPosition(Vector3 pPosition) {
        RotateTowardsPosition(pPosition, myActorData.moveSpeed);
    }
    public void RotateTowardsPosition(Vector3 pPosition, float pSpeed) {
        Vector3 _direction = (pPosition - weapon.transform.position).normalized;
        Quaternion _lookRotation = Quaternion.LookRotation(_direction);
        // Slerp with a frame-based fraction eases toward the target direction. For example, speed
        // 5 at 60 fps covers about 8% of the remaining angle each frame.
        weapon.transform.rotation = Quaternion.Slerp(weapon.transform.rotation, _lookRotation, Time.deltaTime * pSpeed);
    }
    
}

/*
 * A pooled projectile shot by an actor that damages enemy actors it touches and may leave a
 * damage-over-time area on the ground. Initialize sets up physics and hides it, and
 * StartProjectile shows and launches it. Trigger events collect enemies and call Hit. __Hit deals
 * damage, then either hides the projectile or hands off to the area coroutine, which hides it when
 * done. isActive tells the pool whether it can be reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Projectile : MonoBehaviour {
    public static float DEFAULT_SPEED = 100;
    public GameObject visual;
    public AudioClip sfxShoot = null, sfxImpact = null;
    public GameObject impactPrefab = null;
    public AOEParticleEffect aoeParticleEffect;
    public float speed = 0;

    protected ProjectileType type = ProjectileType.Ranged;
    protected Team ownerTeam;
    protected WeaponData weaponData;
    protected Rigidbody myRigidbody;
    protected List<Actor> actorsInRange;
    protected Actor owner = null;
    protected bool hasHitSomething;
    protected float savedDuration;
    protected GameObject aoeInstance;
    public bool isActive;

    private Vector3 velocity;
    private Vector3 angularVelocity;

    #region Constructors
    #endregion

    #region Properties
    /// <summary>
    /// Both properties report false when there is no owner, so an unowned projectile never pauses.
    /// </summary>
    public bool IsFrozenOrPaused {
        get {
            return owner != null && owner.IsFrozenOrPaused;
        }
    }
    public bool IsPaused {
        get {
            return owner != null && owner.IsPaused;
        }
    }
    #endregion

    #region Collisions
    public void OnTriggerEnter(Collider pCollider) {
        // An enemy actor is recorded once and triggers a hit, and same-team actors are ignored. A
        // weapon is passed through, while any other collider triggers a hit with no actor
        // recorded.
        Actor actor = pCollider.GetComponent<Actor>();
        if (actor != null) {
            if (actor.team != owner.team) {
                if (!actorsInRange.Contains(actor)) {
                    actorsInRange.Add(actor);
                }

                Hit();
            }
        } else {
            BaseWeapon weapon = pCollider.GetComponent<BaseWeapon>();
            if (weapon != null) { } else { Hit(); }//a weapon is passed through, anything else is hit
        }
    }
    public void OnTriggerExit(Collider pCollider) {
        // An enemy that leaves the trigger before the damage is dealt is not damaged.
        Actor actor = pCollider.GetComponent<Actor>();
        if (actor != null && actor.team != owner.team) {
            actorsInRange.Remove(actor);
        }
    }
    #endregion
    #region Initialization
    public virtual void Initialize() {
        // A speed of zero means unset and takes the default of 100.
        if (speed == 0) {
            speed = DEFAULT_SPEED;
        }

        if (myRigidbody == null) {
            myRigidbody = GetComponent<Rigidbody>();
        }
        myRigidbody.velocity = Vector3.zero;
        // Ranged projectiles fly without gravity and other types fall; both kinds use trigger
        // colliders.
        if (type == ProjectileType.Ranged) {
            myRigidbody.useGravity = false;
            GetComponent<Collider>().isTrigger = true;
        } else {
            myRigidbody.useGravity = true;
            GetComponent<Collider>().isTrigger = true;
        }
        // Starts hidden until StartProjectile is called.
        Hide();
    }
    #endregion
    public void Update() {
        // Anything that drops below a height of -500 is hidden, which frees it for reuse.
        if (this.transform.position.y < -500) {
            Hide();
        }
    }
    protected virtual void FixedUpdate() {
        // When the owner pauses, velocity and angular velocity are saved and the body turns
        // kinematic; on resume the saved values are put back. The isKinematic checks make each
        // switch happen once rather than every physics step.
        if (isActive && !hasHitSomething) {
            if (!IsPaused) {
                if (myRigidbody.isKinematic) {
                    myRigidbody.velocity = velocity;
                    myRigidbody.angularVelocity = angularVelocity;
                    myRigidbody.isKinematic = false;
                }
            } else {
                if (!myRigidbody.isKinematic) {
                    velocity = myRigidbody.velocity;
                    angularVelocity = myRigidbody.angularVelocity;
                    myRigidbody.isKinematic = true;
                }
            }
        }
    }
    #region Methods
    public virtual void StartProjectile(Actor pOwner, WeaponData pWeaponData) {
        this.weaponData = pWeaponData;
        Show();
        // A fresh list for each shot, so targets from the previous use don't carry over.
        actorsInRange = new List<Actor>();
        hasHitSomething = false;
        owner = pOwner;
        ownerTeam = pOwner.team;

        // Put on a team-specific layer, applied recursively to all children.
        if (ownerTeam == Team.Player) {
            GameManager.SetLayerRecursively(gameObject, LayerMask.NameToLayer("PlayerProjectile"));
        } else {
            GameManager.SetLayerRecursively(gameObject, LayerMask.NameToLayer("EnemyProjectile"));
        }

        myRigidbody.velocity = Vector3.zero;
        // Ranged shots get a push of speed along their own facing plus a fixed upward 20; other
        // types get no force here.
        if (type == ProjectileType.Ranged) {
            myRigidbody.AddRelativeForce(Vector3.forward * speed);
            myRigidbody.AddForce(Vector3.up * 20.0f);

        }


        if (sfxShoot != null) {
            Singleton<AudioManager>.Instance.PlaySFXClip(sfxShoot, AudioPriority.Player, 0.15f);
        }
    }
    public virtual void Show() {
        isActive = true;
        this.gameObject.SetActive(true);
        GetComponent<Collider>().enabled = true;
        if (visual) {
            visual.SetActive(true);
        }
        myRigidbody.useGravity = true;
        myRigidbody.isKinematic = false;

        // A leftover area object from the previous use is destroyed.
        if (aoeInstance != null) {
            Destroy(aoeInstance);
        }
    }
    public virtual void Hide() {
        // Stopping by name works because TriggerAOEEffect starts the coroutine by name.
        StopCoroutine("__TriggerAOEEffect");
        GetComponent<Collider>().enabled = false;
        gameObject.SetActive(false);
        if (aoeInstance != null) {
            Destroy(aoeInstance);
        }
        isActive = false;
    }

    public virtual void Hit() {
        // __Hit sets hasHitSomething before its first yield, and only StartProjectile resets it,
        // so each shot hits at most once and plays the impact sound once.
        if (!hasHitSomething) {
            StartCoroutine("__Hit");
            if (sfxImpact != null) {
                Singleton<AudioManager>.Instance.PlaySFXClip(sfxImpact, AudioPriority.Player, 0.15f);
            }
        }
    }
    protected virtual IEnumerator __Hit() {
        hasHitSomething = true;
        myRigidbody.velocity = Vector3.zero;
        // Snaps to the first recorded enemy so the impact, and any area effect, lands on it.
        if (actorsInRange.Count > 0 && actorsInRange[0] != null) {
            this.transform.position = actorsInRange[0].transform.position;
        }
        // Enemies entering the trigger before this frame ends are still added to the list and are
        // damaged too.
        yield return new WaitForEndOfFrame();
        if (isActive && owner != null && owner.gameObject.activeInHierarchy) {
            for (int i = 0; i < actorsInRange.Count; i++) {
                if (actorsInRange[i] != null && owner != null) {
                    // A roll from 0 to 100 at or below the crit chance doubles the damage; with a
                    // chance of 25, about a quarter of hits crit.
                    bool isCrit = UnityEngine.Random.Range(0.0f, 100.0f) <= owner.totalAttackCritChance;
                    DamageData damage = isCrit ? owner.totalDamage.Multiply(2.0f) : owner.totalDamage;

                    actorsInRange[i].ApplyDamage(owner, owner.transform.position, damage, null);

                    if (isCrit) {
                        Debug.Log("!!!!CRITICAL STRIKE!!!!");
                    }

                    // Passes the attack damage rounded up and negated, so 12.3 becomes -13.
                    owner.AddEnmity(actorsInRange[i], -Mathf.CeilToInt(owner.totalAttackDamage));
                }
            }
        }
        if (visual) {
            visual.SetActive(false);
        }
        // The body is frozen so the spent projectile stays where it hit while any area effect
        // plays.
        myRigidbody.useGravity = false;
        myRigidbody.isKinematic = true;
        // With an area effect, its coroutine hides the projectile later; without one, the
        // projectile is hidden at once.
        if (aoeParticleEffect != null) {
            TriggerAOEEffect();
        } else {
            Hide();
        }
        yield return new WaitForEndOfFrame();
    }
    #endregion

    #region AOE Effects

    public void TriggerAOEEffect() {
        StopCoroutine("__TriggerAOEEffect");
        StartCoroutine("__TriggerAOEEffect");
    }

    IEnumerator __TriggerAOEEffect() {

        Vector3 aoePos = this.transform.position;
        RaycastHit hit;

        // The area is placed where a downward ray within 1000 units meets the walkable layer, or
        // at the projectile itself when nothing is hit.
        if (Physics.Raycast(this.transform.position, Vector3.down, out hit, 1000, 1 << LayerMask.NameToLayer(GlobalGUIValues.LAYER_WALKABLE))) {
            aoePos = hit.point;
        }

        // A radius of zero or less skips the effect and the damage, and just hides the projectile.
        if (weaponData.aoeRadius > 0) {
            GameObject aoeObj = Instantiate(aoeParticleEffect.gameObject,aoePos,Quaternion.identity) as GameObject;
            aoeObj.transform.localScale = Vector3.one * weaponData.aoeRadius;
            aoeInstance = aoeObj;

            AOEParticleEffect aoeEffect = aoeObj.GetComponent<AOEParticleEffect>();
            if (aoeEffect != null) {
                aoeEffect.Initialize();
                for (int i = 0; i < aoeEffect.aoeParticleSystems.Length; i++) {
                    aoeEffect.aoeParticleSystems[i].gameObject.transform.localScale = Vector3.one * weaponData.aoeRadius;
                    // Particle counts and emission scale with the radius: a base of 50 particles
                    // with radius 3 gives 150.
                    aoeEffect.aoeParticleSystems[i].maxParticles = (int)(aoeEffect.BaseInnerMaxParticles[i] * weaponData.aoeRadius);
                    aoeEffect.aoeParticleSystems[i].emissionRate = aoeEffect.BaseInnerEmissionRate[i] * weaponData.aoeRadius;
                    aoeEffect.aoeParticleSystems[i].Clear();
                    aoeEffect.aoeParticleSystems[i].Play();
                }
            }
            if (aoeEffect != null) {
                for (int i = 0; i < aoeEffect.aoeOutter.Length; i++) {
                    aoeEffect.aoeOutter[i].gameObject.transform.localScale = Vector3.one * weaponData.aoeRadius;
                    aoeEffect.aoeOutter[i].maxParticles = (int)(aoeEffect.BaseOutterMaxParticles[i] * weaponData.aoeRadius);
                    aoeEffect.aoeOutter[i].emissionRate = aoeEffect.BaseOutterEmissionRate[i] * weaponData.aoeRadius;
                    aoeEffect.aoeOutter[i].Clear();
                    aoeEffect.aoeOutter[i].Play();
                }

            }
            // The wait is 0.25 times the current time scale, counted in scaled seconds.
            yield return new WaitForSeconds(0.25f * Time.timeScale);
            Collider[] colliders = Physics.OverlapSphere(aoeObj.transform.position, weaponData.aoeRadius);

            // The interval timer starts at zero, so the first pass damages at once; each tick then
            // adds one interval and keeps any overshoot. With a length of 1 and an interval of
            // 0.25, enemies are hit about every quarter second until the length runs out. The
            // do-while makes at least one pass even with no length.
            float deltaTime = 0;
            float tmrIntervalTime = 0;
            float tmrRemainingTime = this.weaponData.aoeDotLength;
            do {
                deltaTime = Time.deltaTime;
                tmrIntervalTime -= deltaTime;
                tmrRemainingTime -= deltaTime;

                if (tmrIntervalTime <= 0) {
                    colliders = Physics.OverlapSphere(aoeObj.transform.position, weaponData.aoeRadius);
                    for (int i = 0; i < colliders.Length; i++) {
                        if (colliders[i] != null) {
                            Actor character = colliders[i].gameObject.GetComponent<Actor>();
                            // Every actor not on the owner's team inside the sphere takes the
                            // owner's full damage on each tick, with no crit roll.
                            if (character != null && character.team != ownerTeam) {
                                character.ApplyDamage(owner, this.transform.position, owner.totalDamage);
                            }
                        }
                    }
                    tmrIntervalTime += this.weaponData.aoeDotInterval;
                }
                yield return new WaitForEndOfFrame();

            } while (tmrRemainingTime > 0);



            // Particles are stopped before the area object is destroyed.
            if (aoeEffect) {
                aoeEffect.StopEffects();
            }

            Destroy(aoeObj);
        }
        Hide();
        yield return new WaitForEndOfFrame();

    }


    #endregion

}

/*
 * A projectile that flies under its Rigidbody and can explode on hitting the ground, then damages
 * every Actor of another team inside a sphere at regular ticks for a set time. Initialize with
 * weapon data copies the weapon's damage and area numbers and parents the projectile to its owner;
 * the parameterless Initialize resets components and leaves it inactive. Activate launches it and
 * starts a timed deactivation. A hit cuts that timer short through Explode, whose area coroutine
 * ends by calling Deactivate again. Pause and Resume freeze and restore the Rigidbody around a
 * menu pause.
 */
using UnityEngine;
using System.Collections;

public class Projectile_OLD : Actor
{
    //----------------------------------------------
    // Public Variables
    //----------------------------------------------
    public Rigidbody myRigidbody;
    public GameObject myProjectileObj;
    public ParticleSystem projectileEffect;
    public ParticleSystem impactEffect;
    public ParticleSystem areaEffectInner;
    public ParticleSystem areaEffectOutter;
    public ParticleSystem fullPowerEffect;
    public AudioClip impactSFX;

    public MeshRenderer meshRenderer;

    //----------------------------------------------
    // Auto-Property Variables
    //----------------------------------------------
    public Transform MyParent { get { return _myParent; } }
    public float ApplyDamage { get { return _damage; } set { _damage = value; } }
    public bool ExplodeOnGroundImpact { get { return _explodeOnGroundImpact; } set { _explodeOnGroundImpact = value; } }
    public bool DestroyOnImpact { get { return _destroyMeOnImpact; } set { _destroyMeOnImpact = value; } }

    //----------------------------------------------
    // Private Variables
    //----------------------------------------------
    private Transform _myParent;    
    /// <summary>
    /// Initialize resets this to false, so it must be set after Initialize for ground hits to
    /// explode.
    /// </summary>
    public bool _explodeOnGroundImpact;
    private ElementType _elementType;    
    private float _damage;
    private float _damageTimeLength;
    private float _damageTriggerInterval;
    private float _aoeDamage;
    private float _aoeRadius;
    private float _aoeTimeLength;
    private float _aoeTriggerInterval;
    /// <summary>
    /// Charge fraction passed to Activate. A value of 1 or more turns on the full-power particles,
    /// and Explode scales the area effect's length and tick interval by it.
    /// </summary>
    private float _curDamagePercent;
    private float _range;
    private float _speed;
    /// <summary>
    /// Particle caps and rates as authored, read in Initialize so each explosion scales from them
    /// by the area radius.
    /// </summary>
    private float baseAOEInnerMaxParticles;
    private float baseAOEInnerEmissionRate;
    private float baseAOEOutterMaxParticles;
    private float baseAOEOutterEmissionRate;
    /// <summary>
    /// Set by Explode so that only the first hit acts, and checked by the deactivation countdown so
    /// it can stop early. Activate clears it.
    /// </summary>
    private bool _hasCollided;
    /// <summary>
    /// When true, the deactivation step destroys the GameObject instead of keeping it for reuse.
    /// Initialize resets it to false.
    /// </summary>
    private bool _destroyMeOnImpact;
    /// <summary>
    /// Rotation captured at Initialize and restored as the local rotation when the projectile is
    /// put away, which undoes the identity rotation set by Explode.
    /// </summary>
    private Quaternion _originRot;

    //--------------------------------
    // Physics
    //--------------------------------
    Vector3 _savedVelocity;             // The velocity of the Rigidbody before pausing.
    Vector3 _savedAngularVelocity;      // The angular velocity of the Rigidbody before pausing.


    //-----------------------------------
    // Collider Methods
    //-----------------------------------
    // Called when we hit something in the world
    public void OnTriggerEnter(Collider pCollision)
    {
        // A Walkable hit explodes only when ground explosions are enabled. Otherwise, Walkable and
        // WorldBounds hits just put the projectile away after one second. Colliders on any other
        // layer are ignored.
        if (pCollision.gameObject.layer == LayerMask.NameToLayer("Walkable") && _explodeOnGroundImpact)
        {
            Explode(transform.position);
        }
        else if (pCollision.gameObject.layer == LayerMask.NameToLayer("WorldBounds") ||
            pCollision.gameObject.layer == LayerMask.NameToLayer("Walkable"))
        {
            Deactivate(1.0f);
        }
    }

    //-----------------------------------
    // General Use Methods
    //-----------------------------------
    public void Initialize(Transform pParentObject, WeaponData pWeaponData, Team pTeam)
    {
        team = pTeam;
        _myParent = pParentObject;

        // The same parent is restored on every deactivation, so the projectile always returns
        // under its owner.
        transform.parent = pParentObject;
        _elementType = pWeaponData.elementType;
        _damage = pWeaponData.attackDamageBonus;
        _damageTimeLength = pWeaponData.dotLength;
        _damageTriggerInterval = pWeaponData.dotInterval;
        _aoeDamage = pWeaponData.aoeDamage;
        _aoeRadius = pWeaponData.aoeRadius;
        _aoeTimeLength = pWeaponData.aoeDotLength;
        _aoeTriggerInterval = pWeaponData.aoeDotInterval;

        // The reset must run after the weapon numbers are copied, and it leaves the projectile
        // inactive until Activate.
        Initialize();
    }
    // Used to become reusable with ObjectPool
    public void Initialize()
    {
        myRigidbody = gameObject.GetComponent<Rigidbody>();
        if (myProjectileObj.GetComponent<MeshRenderer>())
        {
            meshRenderer = myProjectileObj.GetComponent<MeshRenderer>();
        }

        _isActive = true;
        _destroyMeOnImpact = false;
        _explodeOnGroundImpact = false;
        _originRot = transform.localRotation;

        if (GetComponent<Collider>())
        {
            // Trigger mode makes contacts arrive through OnTriggerEnter rather than as physical
            // collisions.
            GetComponent<Collider>().isTrigger = true;
        }
           
        if (projectileEffect)
        {
            projectileEffect.Stop();
            projectileEffect.Clear();
        }

        if (impactEffect != null)
        {
            impactEffect.Stop();
            impactEffect.Clear();
        }

        if (areaEffectInner)
        {
            baseAOEInnerMaxParticles = areaEffectInner.maxParticles;
            baseAOEInnerEmissionRate = areaEffectInner.emissionRate;
        }
        if (areaEffectOutter)
        {
            baseAOEOutterMaxParticles = areaEffectOutter.maxParticles;
            baseAOEOutterEmissionRate = areaEffectOutter.emissionRate;
        }

        // Start out deactivated
        Deactivate(0.0f);
    }

	// Called when we hit something
    public void Explode(Vector3 pColliderPosition)
    {
        // Because of this guard, only the first hit of a flight explodes; later triggers do
        // nothing until Activate clears the flag.
        if (!_hasCollided)
        {
            // Flag that we collided with something
            _hasCollided = true;
            // Stop our rigidbody from moving
            if (!myRigidbody.isKinematic)
            {
                // Making the body kinematic holds it in place so the area effect stays where it
                // landed.
                myRigidbody.velocity = Vector3.zero;
                myRigidbody.angularVelocity = Vector3.zero;
                myRigidbody.isKinematic = true;
            }
            // Play impact sound
            if( impactSFX != null )
            {
                Singleton<AudioManager>.Instance.PlaySFXClip(impactSFX, AudioPriority.Player, 0.0f, false);                
                Debug.LogError("Explode sound");
            }

            // Reset rotation
            transform.rotation = Quaternion.identity;

            RaycastHit hit;

            // The mask is a single shifted bit, so the downward ray only meets Walkable ground. It
            // drops the projectile onto the floor beneath the hit so the damage sphere and area
            // particles sit there. With no ground below, the position is unchanged.
            if (Physics.Raycast(pColliderPosition, Vector3.down, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Walkable")))
            {
                transform.position = hit.point;
            }
            // Turn off our projectile graphic
            myProjectileObj.SetActive(false);

            // Impact particle
            if (impactEffect)
            {
                impactEffect.Clear();
                impactEffect.Play();
            }

            // Deactivate full charge projectile
            ActivateFullPowerParticles(false);

            // Apply the AOE effects which includes dynamic damage falloff and AOE effects
            TriggerAOEEffect(_aoeTimeLength * _curDamagePercent, _aoeTriggerInterval * _curDamagePercent);
        }
    }

    //----------------------------------------------
    // Spawn/Delete Methods
    //----------------------------------------------
    // Used to turn on this projectile
    public void Activate(float pDamagePercent)
    {
        _curDamagePercent = pDamagePercent;

        // Make us visible and repositioned
        gameObject.SetActive(true);
        // The projectile graphic is turned back on because Explode hid it on the previous use.
        myProjectileObj.SetActive(true);
        _isActive = true;
        _hasCollided = false;

        // Start moving
        myRigidbody.isKinematic = false;
        // Velocities are zeroed so the body starts from rest and nothing from the previous flight
        // carries over.
        myRigidbody.velocity = Vector3.zero;
        myRigidbody.angularVelocity = Vector3.zero;

        // Projectile particle
        if (projectileEffect)
        {
            projectileEffect.Play();
        }

        if (impactEffect != null)
        {
            impactEffect.Stop();
            impactEffect.Clear();
        }

        if (pDamagePercent >= 1.0f)
        {
            ActivateFullPowerParticles(true);
        }
        else
        {
            ActivateFullPowerParticles(false);
        }

        // Start the countdown to dissapear
        if( GetComponent<Rigidbody>().useGravity )
        {
            // A projectile with gravity gets 5 seconds before it is put away and one without gets
            // 1.2, unless a hit ends the countdown first.
            Deactivate(5.0f);
        }
        else
        {
            Deactivate(1.2f);
        }
    }

    // Used to turn off this projectile
    public void Deactivate(float pDelay = 0)
    {        
        // StartCoroutine needs an active GameObject, so calls on a hidden projectile are skipped.
        if( gameObject.activeInHierarchy )
        {
            StartCoroutine(__Deactivate(pDelay));
        }
    }
    public IEnumerator __Deactivate(float pDelay = 0)
    {
        // The delay is counted in scaled frame time and stops advancing while IsFrozenOrPaused
        // holds, so a paused menu keeps the projectile in flight.
        float currentTimeSinceInception = 0.0f;
        while (currentTimeSinceInception < pDelay)
        {
            // Handle menu pause or interruption
            while( IsFrozenOrPaused )
            {
                yield return new WaitForEndOfFrame();
            }

            currentTimeSinceInception += Time.deltaTime;
            
            // If we've collided then we can be cleaned up
            if (_hasCollided)
            {
                // After a hit, the countdown quits without cleaning up. The area coroutine later
                // calls Deactivate(0), and with a zero delay this loop is skipped, so cleanup runs
                // even though _hasCollided is still set.
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }

        // Put us back to where we started
        transform.parent = _myParent;

        _isActive = false;
        if (projectileEffect)
        {
            projectileEffect.Stop();
            projectileEffect.Clear();
        }

        if (impactEffect != null)
        {
            impactEffect.Stop();
            impactEffect.Clear();
        }

        // Deactivate full charge projectile
        ActivateFullPowerParticles(false);

        transform.localRotation = _originRot;
        gameObject.SetActive(false);

        // Kill this off if it's just supposed to go off once
        if (_destroyMeOnImpact)
        {
            // Destroying after SetActive(false) removes a one-shot projectile instead of keeping
            // it for the next Activate.
            Destroy(this.gameObject);
        }
        
        yield return new WaitForEndOfFrame();
    }

    //------------------------------------
    // Colors
    //------------------------------------
    public void SetMaterial(Material pMaterial)
    {
        // Replaces every material slot with the single given material. Nothing happens if
        // Initialize found no MeshRenderer on the projectile graphic.
        if (meshRenderer != null)
            meshRenderer.materials = new Material[] { pMaterial };
    }

    //----------------------------------------------
    // Effects Methods
    //----------------------------------------------
    public void TriggerAOEEffect(float pTimeLength, float pInterval)
    {
        // Explode passes a length and interval already scaled by the charge fraction. With a
        // length of 2, an interval of 0.4 and a half charge, the area lasts 1 second and ticks
        // every 0.2 seconds.
        StartCoroutine(__TriggerAOEEffect(pTimeLength, pInterval));
    }
    private IEnumerator __TriggerAOEEffect(float pTimeLength, float pInterval)
    {
        _isActive = true;

        // With a zero radius there is no damage and there are no area particles; the coroutine
        // only waits for the impact particles and then puts the projectile away.
        if (_aoeRadius > 0)
        {   
            // Effect to show power burn area
            if (areaEffectInner)
            {
                // Scale, particle cap and emission rate all grow linearly with the radius. For
                // example, a radius of 2 and an authored cap of 50 give a cap of 100.
                areaEffectInner.gameObject.transform.localScale = Vector3.one * _aoeRadius;
                areaEffectInner.maxParticles = (int)(baseAOEInnerMaxParticles * _aoeRadius);
                areaEffectInner.emissionRate = (baseAOEInnerEmissionRate * _aoeRadius);
                areaEffectInner.Clear();
                areaEffectInner.Play();
            }
            if(areaEffectOutter)
            {
                areaEffectOutter.gameObject.transform.localScale = Vector3.one * _aoeRadius;
                areaEffectOutter.maxParticles = (int)(baseAOEOutterMaxParticles * _aoeRadius);
                areaEffectOutter.emissionRate = (baseAOEOutterEmissionRate * _aoeRadius);
                areaEffectOutter.Clear();
                areaEffectOutter.Play();
            }

            // Wait a quarter of a second before tick time
            yield return new WaitForSeconds(0.25f);

            //look around for enemy within effect area over period of time            
            Collider[] colliders = Physics.OverlapSphere( transform.position, _aoeRadius );
            
            float deltaTime = 0.0f;
            // The interval timer starts at zero, so the first damage tick lands on the first frame
            // after the quarter-second wait. Each tick then adds pInterval, carrying any overshoot
            // into the next wait.
            float tmrIntervalTime = 0.0f;
            float tmrRemainingTime = pTimeLength;
            
            // The do-while always runs at least one frame, so even a zero time length, as from a
            // zero charge, deals one tick. If pInterval is zero, every frame is a tick.
            do
            {
                deltaTime = Time.deltaTime;

                tmrIntervalTime -= deltaTime;
                tmrRemainingTime -= deltaTime;

                // Do the detecting area effect
                if (tmrIntervalTime <= 0.0f)
                {
                    // The sphere is queried again on every tick, so actors that enter or leave the
                    // area during the effect are included or dropped. Only Actors whose team
                    // differs from the projectile's are hit, and each takes totalDamage.
                    colliders = Physics.OverlapSphere( transform.position, _aoeRadius );
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        if (colliders[i] != null)
                        {
                            Actor character = colliders[i].gameObject.GetComponent<Actor>();
                            if ( character != null && character.team != team)
                            {
                                character.ApplyDamage( null, character.transform.position, totalDamage, null);
                            }
                        }
                    }
                    tmrIntervalTime += pInterval;
                }
                yield return new WaitForEndOfFrame();
            } while (tmrRemainingTime > 0.0f);

            if (areaEffectOutter)
            {
                areaEffectOutter.Stop();
                areaEffectOutter.Clear();
            }
            if (areaEffectInner)
            {
                areaEffectInner.Stop();
                areaEffectInner.Clear();
            }
        }
        // Putting the projectile away waits until the impact particles have finished playing.
        while (impactEffect != null && impactEffect.IsAlive())
        { 
            yield return new WaitForEndOfFrame(); 
        }
        _isActive = false;
        // After a hit, this call is what finally hides the projectile, because the earlier
        // countdown stopped once _hasCollided was set.
        Deactivate(0);
    }

    public void ActivateFullPowerParticles(bool pShouldBeActivated)
    {
        if (fullPowerEffect != null)
        {
            if (pShouldBeActivated)
            {
                fullPowerEffect.Play();
            }
            else
            {
                fullPowerEffect.Stop();
            }
        }
    }


    //-----------------------------------
    // Physics Methods
    //-----------------------------------
    // Used to freeze and restore the rigidbody while paused
    public void Pause()
    {
        // With no Rigidbody, the saved velocities are zero.
        _savedVelocity = (myRigidbody != null) ? myRigidbody.velocity : Vector3.zero;
        _savedAngularVelocity = (myRigidbody != null) ? myRigidbody.angularVelocity : Vector3.zero;

        // Switch to kinematic so that the component doesn't get change by external forces
        if( myRigidbody != null )
            myRigidbody.isKinematic = true;
        
        _isMenuPaused = true;
    }
    public void Resume()
    {
        // Restore velocities and kinematic settings
        if( myRigidbody != null )
        {
            myRigidbody.isKinematic = _hasCollided;
            
            // Velocities are restored after kinematic is turned off, so the body resumes the
            // motion it had when Pause ran.
            myRigidbody.velocity = _savedVelocity;
            myRigidbody.angularVelocity = _savedAngularVelocity;
        }

        _isMenuPaused = false;
    }
}

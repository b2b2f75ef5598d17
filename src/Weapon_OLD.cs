using ExtensionMethods;
using UnityEngine;

/// <summary>
/// Class that handles all weapon related operations: initialization, firing and projectiles, animations and SFX, damage
/// Each character has its own weapon instance, stored in TileWeaponSlot
/// </summary>
public class Weapon_OLD : MonoBehaviour
{
    public Team currentTeam;
    public Transform projectileStartPoint;
    public GameObject projectilePrefab;

    //	All projectiles are instantiated on the same layer as the weapon. Use this property to set the layer they should 
    //	be moved to once they are instantiated. By default we use IgnoreRaycast. Use the WeaponProjectileLayer enum if possible.
    public string projectileLayer;
    public WeaponData myWeaponData;
	
	
	private Projectile_OLD[] _projectilePool;
    private ParticleSystem chargeParticles;
	
	public Vector3 ProjectileDirection = Vector3.right;
	public float _currentProjectileSpeed;
	
	public int _poolSize = 2;
    public bool _isActive = false;

    /// <summary>
    /// Base initialization for the weapon class.
    /// </summary>
    /// <param name="pCharData">P char data.</param>
    /// <param name="pTeam">Who owns this weapon, player or enemy class</param>
    public void InitForMenu(CharacterData pCharData)
    {
        _projectilePool = new Projectile_OLD[0];

        SetWeaponStats(pCharData);

        currentTeam = Team.Player;
    }

    public void Initialize ( CharacterData pCharData , Team pTeam )
    {
        currentTeam = pTeam;

        _projectilePool = new Projectile_OLD[_poolSize];

        SetWeaponStats( pCharData );

        GameObject newProjectile = null;
        for(int i = 0; i < _poolSize; i++)
        {
            //create projectiles
            newProjectile = (GameObject)Instantiate(projectilePrefab, projectileStartPoint.transform.position, projectilePrefab.transform.localRotation);
            _projectilePool[i] = newProjectile.GetComponent<Projectile_OLD>();
            _projectilePool[i].Initialize(gameObject.transform, myWeaponData, currentTeam);
            _projectilePool[i].gameObject.SetActive(false);
        }
        _isActive = true;
    }

    public void SpawnChargeParticles()
    {
        GameObject chargeParticlePrefab = (GameObject)Instantiate(Resources.Load("Particles/ChargeParticles"), gameObject.transform.position + gameObject.transform.right * 0.5f, Quaternion.identity);
        chargeParticlePrefab.transform.parent = gameObject.transform;
        chargeParticles = chargeParticlePrefab.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Called by enemy units
    /// </summary>
    public void CleanUp ()
    {
        foreach (Projectile_OLD p in _projectilePool)
        {
            if (p != null)
            {
                Destroy(p.gameObject);
            }
        }
        _isActive = false;
    }
	
	/// <summary>
	/// Sets the weapon stats for the projectile object, the weapon it uses to modify the particle or mesh size/width and other methods that involve modification of 
	/// projectile stats
	/// </summary>
	/// <param name="pCharData">P char data.</param>
	public void SetWeaponStats(CharacterData pCharData)
	{ //not used here, on Drago MOnoBehaviour
	}
		
	/// <summary>
	/// Sets the weapon damage
	/// </summary>
	/// <param name="pDamage">P damage.</param>
	public void SetWeaponDamage (float pDamage)
	{ // not needed here
    }
		
	
	/// <summary>
	/// Sets the dragon material to the one in our parameters (used for dragon skins - NOT USED ATM)
	/// </summary>
	/// <param name="pMaterial">P material.</param>
	public void SetUpgradeMaterial(Material pMaterial)
	{
		for (var i = 0; i < _projectilePool.Length; i++)
        {
            Projectile_OLD proj = _projectilePool[i].GetComponent<Projectile_OLD>();
            proj.SetMaterial(pMaterial);
        }
	}
	
	
	/// <summary>
	/// Shoot a projectile using pChargeSpeed as its initial speed
	/// If we have not shoot at least once and ShootFixedCharge is called, we will instantiate() a new projectile of the prefab solely for this operation
	/// </summary>
	/// <param name="pChargeSpeed">P charge speed.</param>
    public void ShootFixedCharge(float pChargeSpeed)
    {
        ShootFixedCharge(pChargeSpeed, 1f);
    }
    /// <summary>
    /// Like above, but should be used for overcharging - need to define a proper way to do that
    /// </summary>
    /// <param name="pChargeSpeed">P charge speed.</param>
    /// <param name="pChargeSpeed">P damage percent.</param>
    public void ShootFixedCharge(float pChargeSpeed, float pDamagePercent)
    {
        if (!_isActive)
            return;

        Projectile_OLD projectile = null;
        int inactiveProjectile = -1;

        //find a free pool
        for (int i = 0; i < _projectilePool.Length; i++)
        {
            if(!_projectilePool[i].gameObject.activeInHierarchy)
            {
                inactiveProjectile = i;
                break;
            }
        }

        if(inactiveProjectile == -1)
        {
            GameObject newProj = (GameObject)Instantiate(projectilePrefab, projectileStartPoint.transform.position, projectilePrefab.transform.localRotation);
            projectile = newProj.GetComponent<Projectile_OLD>();
            projectile.Initialize(gameObject.transform, myWeaponData, currentTeam);
            
            Projectile_OLD[] tempArray = new Projectile_OLD[_projectilePool.Length + 1];
            //add unique projectiles to pool
            for (int i = 0; i < _projectilePool.Length; i++)
            {
                tempArray[i] = _projectilePool[i];
            }

            tempArray[tempArray.Length - 1] = projectile;
            _projectilePool = tempArray;

            if (tempArray[tempArray.Length - 2].meshRenderer != null)
            {
                projectile.SetMaterial(tempArray[tempArray.Length - 2].meshRenderer.material);
            }
        }
        else if(inactiveProjectile > -1)
        {
            projectile = _projectilePool[inactiveProjectile];
        }

        projectile.transform.parent = projectileStartPoint;
        projectile.transform.localPosition = Vector3.zero;
        projectile.transform.localRotation = Quaternion.identity;
        projectile.transform.parent = null;
        GameManager.SetLayerRecursively(projectile.gameObject, LayerMask.NameToLayer(projectileLayer));
        projectile.Activate(pDamagePercent);
        projectile.myRigidbody.velocity = projectileStartPoint.forward * pChargeSpeed;
        ResetWeapon();
    }

    public void Shoot()
    {

    }

    public void ChargeUp() {}
	
	public void ResetWeapon()
	{
		_currentProjectileSpeed = 0;
        UpdateChargeParticles();
    }

    /// <summary>
    /// Should be called when we have an update of some kind, like overcharge or a cancel, to make the attack occur 
    /// </summary>
	public void DeactivateProjectiles ()
	{
        for (int i = 0; i < _projectilePool.Length; i++)
        {
            _projectilePool[i].Deactivate(0);
        }
    }
	
    public void UpdateChargeParticles()
    {
        if (chargeParticles != null)
        {
        }
    }
    /// <summary>
    /// Disable all projectiles
    /// </summary>
    public void PauseProjectiles ()
	{
        for (int i = 0; i < _projectilePool.Length; i++)
        {
            _projectilePool[i].Pause();
        }
	}
    /// <summary>
    /// Enable all projectiles
    /// </summary>
    public void ResumeProjectiles ()
	{
        for (int i = 0; i < _projectilePool.Length; i++)
        {
            _projectilePool[i].Resume();
        }
	}
}

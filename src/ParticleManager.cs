/*
 * Pools particle effect instances by effect type and plays them on request. Initialize must run
 * before any spawn: it fills one list per type with INSTANCES_PER_EFFECT deactivated copies of the
 * matching prefab, parented under particlePoolParent and kept across scene loads.
 * SpawnParticleEffect hands out the first inactive instance of a type and clones a new one into
 * the pool when all are busy. The StartParticleEffect and StartLoopingParticleEffect paths
 * position that instance, can relayer it, and run __HandleParticlePlayback, which waits for
 * playback to end and then deactivates the instance so it becomes free again.
 * LoadParticleFromResources skips the pools and destroys its instance once playback ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//Handles creation of particle behaviours based on ParticleEffectType enum.
//All created particle behaviours are stored in entirety by this class.
public class ParticleManager : Singleton<ParticleManager>
{
    /// <summary>
    /// Read when the pools are built, so changing it later only affects pools built after the
    /// change; each list gets room for five more than this, capacity 8 with the default 3.
    /// </summary>
    public static int INSTANCES_PER_EFFECT = 3;

    /// <summary>
    /// Every pooled instance is parented here, including clones and instances coming back after
    /// playback.
    /// </summary>
    public GameObject particlePoolParent;

    //Objects with particle behaviours attached

    public GameObject starPowerPrefab;
    public GameObject levelUpDiamondPrefab;
    public GameObject energyConsumePrefab;
    public GameObject gemConsumePrefab;
    public GameObject buttonGlitterPrefab;
    public GameObject starExplosionSmallPrefab;
    public GameObject starExplosionMediumPrefab;
    public GameObject starExplosionLargePrefab;

    public GameObject dragonDeathSmokePrefab;
    public GameObject playerDeathSmokePrefab;
    public GameObject dizzySparklesPrefab;
    public GameObject boostShieldEffectPrefab;
    public GameObject boostRageEffectPrefab;
    public GameObject frozenEffectPrefab;
    public GameObject cityUpgradePrefab;
    public GameObject starMasteryPrefab;

    /// <summary>
    /// One pool per effect type, each paired with the prefab field of the same effect; all stay
    /// null until Initialize runs.
    /// </summary>
    private List<BaseParticleEffect> _starPowerEffectList;
    private List<BaseParticleEffect> _levelUpDiamondEffectList;
    private List<BaseParticleEffect> _energyConsumeList;
    private List<BaseParticleEffect> _gemConsumeList;
    private List<BaseParticleEffect> _buttonGlitterList;
    private List<BaseParticleEffect> _starExplosionSmallList;
    private List<BaseParticleEffect> _starExplosionMediumList;
    private List<BaseParticleEffect> _starExplosionLargeList;
    private List<BaseParticleEffect> _playerDeathSmokeList;
    private List<BaseParticleEffect> _dragonDeathSmokeList;
    private List<BaseParticleEffect> _dizzySparklesList;
    private List<BaseParticleEffect> _boostShieldList;
    private List<BaseParticleEffect> _boostRageList;
    private List<BaseParticleEffect> _frozenEffectList;
    private List<BaseParticleEffect> _cityUpgradeList;
    private List<BaseParticleEffect> _starMasteryList;

    void Awake()
    {
        // Assigns _instance to this component and keeps the manager alive across scene loads,
        // matching the pooled objects, which are also marked DontDestroyOnLoad.
        _instance = this;
        DontDestroyOnLoad(this);
    }

    public void Initialize()
    {
        // The extra capacity of five leaves room for clones added by SpawnParticleEffect before a
        // list has to grow.
        _starPowerEffectList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _levelUpDiamondEffectList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _energyConsumeList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _gemConsumeList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _buttonGlitterList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _starExplosionSmallList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _starExplosionMediumList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _starExplosionLargeList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _playerDeathSmokeList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _dragonDeathSmokeList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _dizzySparklesList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _boostShieldList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _boostRageList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _frozenEffectList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _cityUpgradeList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);
        _starMasteryList = new List<BaseParticleEffect>(INSTANCES_PER_EFFECT + 5);

        // Every prefab field must be assigned here, since InitParticleList instantiates each one
        // INSTANCES_PER_EFFECT times.
        InitParticleList(starPowerPrefab, _starPowerEffectList);
        InitParticleList(levelUpDiamondPrefab, _levelUpDiamondEffectList);
        InitParticleList(energyConsumePrefab, _energyConsumeList);
        InitParticleList(gemConsumePrefab, _gemConsumeList);
        InitParticleList(buttonGlitterPrefab, _buttonGlitterList);
        InitParticleList(starExplosionSmallPrefab, _starExplosionSmallList);
        InitParticleList(starExplosionMediumPrefab, _starExplosionMediumList);
        InitParticleList(starExplosionLargePrefab, _starExplosionLargeList);
        InitParticleList(playerDeathSmokePrefab, _playerDeathSmokeList);
        InitParticleList(dragonDeathSmokePrefab, _dragonDeathSmokeList);
        InitParticleList(dizzySparklesPrefab, _dizzySparklesList);
        InitParticleList(boostShieldEffectPrefab, _boostShieldList);
        InitParticleList(boostRageEffectPrefab, _boostRageList);
        InitParticleList(frozenEffectPrefab, _frozenEffectList);
        InitParticleList(cityUpgradePrefab, _cityUpgradeList);
        InitParticleList(starMasteryPrefab, _starMasteryList);
    }

    public void InitParticleList(GameObject pParticlePrefab, List<BaseParticleEffect> pParticleList)
    {
        for (int i = 0; i < INSTANCES_PER_EFFECT; i++)
        {
            GameObject particleGO = (GameObject)(Instantiate(pParticlePrefab));
            particleGO.transform.parent = this.particlePoolParent.transform;
            // Each copy sits at the pool parent's origin with no local rotation until a caller
            // moves it.
            particleGO.transform.localPosition = Vector3.zero;
            particleGO.transform.localRotation = Quaternion.identity;
            DontDestroyOnLoad(particleGO);

            BaseParticleEffect effect = particleGO.GetComponent<BaseParticleEffect>();
            // Deactivating each copy makes it available, since SpawnParticleEffect treats
            // instances that are not active in the hierarchy as free.
            effect.Deactivate();
            pParticleList.Add(effect);
        }
    }

    //Gets a particle effect from its respective pool list, grabbing one that is not currently playing.
    public BaseParticleEffect SpawnParticleEffect(ParticleEffectType pParticleEffectType)
    {
        // The list stays null for a type without a pool, and then the method returns null.
        List<BaseParticleEffect> list = null;

        switch (pParticleEffectType)
        {
            case ParticleEffectType.LevelUpDiamonds:
                {
                    list = _levelUpDiamondEffectList;
                }
                break;

            case ParticleEffectType.StarPowerShower:
                {
                    list = _starPowerEffectList;
                }
                break;

            case ParticleEffectType.EnergyConsume:
                {
                    list = _energyConsumeList;
                }
                break;
            case ParticleEffectType.GemConsume:
                {
                    list = _gemConsumeList;
                }
                break;
            case ParticleEffectType.ButtonGlitter:
                {
                    list = _buttonGlitterList;
                }
                break;
            case ParticleEffectType.StarExplosion_Small:
                {
                    list = _starExplosionSmallList;
                }
                break;
            case ParticleEffectType.StarExplosion_Medium:
                {
                    list = _starExplosionMediumList;
                }
                break;
            case ParticleEffectType.StarExplosion_Large:
                {
                    list = _starExplosionLargeList;
                }
                break;
            case ParticleEffectType.DragonDeathSmoke:
                {
                    list = _dragonDeathSmokeList;
                }
                break;
            case ParticleEffectType.PlayerDeathSmoke:
                {
                    list = _playerDeathSmokeList;
                }
                break;
            case ParticleEffectType.DizzySparkles:
                {
                    list = _dizzySparklesList;
                }
                break;
            case ParticleEffectType.Boost_ShieldEffect:
                {
                    list = _boostShieldList;
                }
                break;
            case ParticleEffectType.Boost_RageEffect:
                {
                    list = _boostRageList;
                }
                break;
            case ParticleEffectType.FrozenEffect:
                {
                    list = _frozenEffectList;
                }
                break;
            case ParticleEffectType.CityUpgrade:
                {
                    list = _cityUpgradeList;
                }
                break;
            case ParticleEffectType.StarMastery:
                {
                    list = _starMasteryList;
                }
                break;

            default:
                break;
        }

        if (list != null)
        {
            BaseParticleEffect retEffect = null;
            int availableIndex = -1;

            // The first instance that is not active in the hierarchy is reused; the caller sets
            // its position.
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].gameObject.activeInHierarchy)
                {
                    availableIndex = i;
                    break;
                }
            }

            // When every instance is busy, the pool grows by one clone of its first entry.
            // Example: a fourth request while three small star explosions are playing leaves that
            // list with four entries. The clone is stopped and deactivated like the originals and
            // stays in the pool for reuse.
            if (availableIndex == -1)
            {
                GameObject clone = Instantiate(list[0].gameObject, Vector3.zero, Quaternion.identity) as GameObject;
                clone.transform.parent = this.particlePoolParent.transform;
                clone.transform.localPosition = Vector3.zero;
                clone.transform.localRotation = Quaternion.identity;
                retEffect = clone.GetComponent<BaseParticleEffect>();
                retEffect.Stop();
                retEffect.Deactivate();
                DontDestroyOnLoad(clone);
                list.Add(retEffect);
            }
            else if (availableIndex > -1)
            {
                retEffect = list[availableIndex];
            }
            return retEffect;
        }
        return null;
    }

    public void StartParticleEffect(ParticleEffectType pEffectType, Transform pTransform)
    {
        // A layer of -1 leaves the effect's layers unchanged, and the next overload adds a start
        // delay of zero.
        StartParticleEffect(pEffectType, pTransform, -1);
    }

    public void StartParticleEffect(ParticleEffectType pEffectType, Transform pTransform, int pLayer)
    {
        StartParticleEffect(pEffectType, pTransform, pLayer, 0f);
    }

    public void StartParticleEffect(ParticleEffectType pEffectType, Transform pTransform, int pLayer, float pStartDelay)
    {
        // Only the transform's position at call time is used; this effect does not follow the
        // transform.
        StartParticleEffect(pEffectType, pTransform.position, pLayer, pStartDelay);
    }


    public void StartParticleEffect(ParticleEffectType pEffectType, Vector3 pPosition, int pLayer, float pStartDelay = 0f)
    {
        // Runs as a coroutine so the start delay doesn't block the caller; no effect is returned,
        // so the caller cannot stop it early.
        StartCoroutine(__StartParticleEffect(pEffectType, pPosition, pLayer, pStartDelay));
    }

    private IEnumerator __StartParticleEffect(ParticleEffectType pEffectType, Vector3 pPosition, int pLayer, float pStartDelay)
    {
        // The pool instance is taken only after the delay, so it is not reserved during the wait.
        yield return new WaitForSeconds(pStartDelay);
        BaseParticleEffect retEffect = SpawnParticleEffect(pEffectType);
        retEffect.transform.position = pPosition;
        if (pLayer > -1)
        {
            // The layer is applied to the effect's whole hierarchy, not just its root object.
            GameManager.SetLayerRecursively(retEffect.gameObject, pLayer);
        }
        BaseParticleEffect particleEffect = retEffect.GetComponent<BaseParticleEffect>();
        particleEffect.Initialize();
        // Playback runs in a separate coroutine without following any transform, and this
        // coroutine does not wait for it to finish.
        StartCoroutine(__HandleParticlePlayback(particleEffect, null, false));

        yield return new WaitForEndOfFrame();
    }    

    public BaseParticleEffect LoadParticleFromResources(string pParticleName, Vector3 pPosition, int pLayer, float pStartDelay = 0f)
    {
        // Builds a path under the Resources "Particles/" folder and creates a new object on every
        // call, outside the pools.
        GameObject retObject = Instantiate(Resources.Load("Particles/" + pParticleName)) as GameObject;
        BaseParticleEffect retEffect = retObject.gameObject.GetComponent<BaseParticleEffect>();
        retObject.transform.position = pPosition;
        if (pLayer > -1)
        {
            // Only the root's layer is set here; the coroutine below applies the layer to the
            // children as well.
            retObject.layer = pLayer;
        }

        StartCoroutine(__LoadParticleFromResources(retEffect, pPosition, pLayer, pStartDelay));

        return retEffect;
    }

    private IEnumerator __LoadParticleFromResources(BaseParticleEffect pParticleEffect, Vector3 pPosition, int pLayer, float pStartDelay)
    {
        if (pLayer > -1)
        {
            GameManager.SetLayerRecursively(pParticleEffect.gameObject, pLayer);
        }

        pParticleEffect.Initialize();
        // Waits for playback to finish and then destroys the object instead of returning it to a
        // pool.
        yield return StartCoroutine(__HandleParticlePlayback(pParticleEffect, null, false));

        Destroy(pParticleEffect.gameObject);

        yield return new WaitForEndOfFrame();
    }

    public BaseParticleEffect StartLoopingParticleEffect(ParticleEffectType pEffectType, Transform pTransform)
    {
        // This overload neither follows the transform nor changes layers.
        return StartLoopingParticleEffect(pEffectType, pTransform, false, -1);
    }

    public BaseParticleEffect StartLoopingParticleEffect(ParticleEffectType pEffectType, Transform pTransform, bool pAttachAsChild, int pLayer)
    {
        BaseParticleEffect retEffect = SpawnParticleEffect(pEffectType);
        // The effect is positioned once here; following happens frame by frame in
        // __HandleParticlePlayback when pAttachAsChild is true, with no parenting involved.
        retEffect.transform.position = pTransform.position;
        if (pLayer > -1)
        {
            GameManager.SetLayerRecursively(retEffect.gameObject, pLayer);
        }
        retEffect.Initialize();
        StartCoroutine(__HandleParticlePlayback(retEffect, pTransform, pAttachAsChild));
        return retEffect;
    }

    public IEnumerator __HandleParticlePlayback(BaseParticleEffect pEffect, Transform pTrans, bool pAttachedAsChild)
    {
        // Checks IsPlaying once per frame. While attached, it copies the target's position each
        // frame and stops the effect once the target is gone, which ends the loop.
        pEffect.Play();

        while (pEffect.IsPlaying)
        {
            if (pAttachedAsChild)
            {
                // Unity's overloaded null check also treats a destroyed transform as null.
                if (pTrans != null)
                {
                    pEffect.transform.position = pTrans.position;
                }
                else
                {
                    pEffect.Stop();
                }
            }
            yield return new WaitForEndOfFrame();
        }

        // Stopping, deactivating and reparenting under particlePoolParent puts the instance back
        // in the state SpawnParticleEffect looks for.
        pEffect.Stop();
        pEffect.Deactivate();
        pEffect.transform.parent = this.particlePoolParent.transform;
                
        yield return new WaitForEndOfFrame();
    }

    public void StopAllButtonGlitter()
    {
        // The list is null before Initialize, and entries are checked one by one so destroyed
        // instances are skipped.
        if (_buttonGlitterList != null)
        {
            for (int i = 0; i < _buttonGlitterList.Count; i++)
            {
                if (_buttonGlitterList[i] != null)
                {
                    _buttonGlitterList[i].Stop();
                    _buttonGlitterList[i].Deactivate();
                }
            }
        }
    }

}

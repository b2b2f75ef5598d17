using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// This class represents a city in the metamap. It has a button on it to tell the game to start
/// said level.
/// </summary>
public class MetaMapCity : MonoBehaviour
{
    #region Members

    //level ID for this city.
    public int cityID;
    //object for the actual 3d city (used for giving texture or changing textures on the buildings.
    public GameObject cityObject; 
    //spawn point for the coins that spawn when you win.
    public Transform spawnPoint_Coin;
    public Transform spawnPoint_Hero;
    public Transform spawnPoint_Dragon;
    public Transform spawnPoint_ProgBar;

    public Color unlockedColor;
    public Color lockedColor;

    public TimeSlider timeSlider;

    public GameObject doublePointsTexture;

    private Text lblDoublePointsTime;

    private CityData _cityData;
    private bool _isLocked = false;
    private bool _isCoinProducing = false;
    private bool _hasCoinsStored = false;
    private bool _isUpgrading = false;
    private string _strRemainingCollectTime = "";

    //these are the UI elements, the play button and the lock.
    private Button _btnPlayBtnEx;
    private Button _myBtnMsg;
    private Button _myBtnScale;

    //this is the internal city coin that the player collects.
    private GameObject _cityCoinObj;
    private GameObject _curCityFire;

    private GameObject _curDragonObj;
    private Animation _curDragonAnim;

    private GameObject _curLockIcon;
    private bool _wasInstantUpgraded;
    private System.TimeSpan _remainingUpgradeTime;
    private System.TimeSpan _remainingCollectTime;
    public System.TimeSpan _remainingChampionTime;
    private System.DateTime _upgradeTime;
    private System.DateTime _lastCollect;

    private System.Action<int, bool> _onUpgradeCompleteCallback;

    private static readonly Vector3[] HERO_SPAWN_OFFSETS = new Vector3[3] { new Vector3(0, 0, 0), new Vector3(-115, 0, 140), new Vector3(95, 0, 130) };
    #endregion

    #region Methods

    #region Public Variables

    /// <summary>
    /// Gets the city data again for the city
    /// </summary>
    public CityData MyCityData
    {
        get { return _cityData; }
        set { _cityData = value; }
    }

    /// <summary>
    /// gets the locked status of the city.
    /// </summary>
    public bool IsLocked
    {
        get { return _isLocked; }
    }

    /// <summary>
    /// gets the mastery level of the city (how many stars it has).
    /// </summary>
    public int StarMastery
    {
        get { return _cityData.masteryLvl; }
    }

    #endregion

    /// <summary>
    /// Called to setup and activate this city
    /// </summary>
    /// <param name="pCityData"></param>
    public void Initialize(CityData pCityData)
    {
        //figure out if city is locked based on if mastery status is less than 0
        if (timeSlider != null)
            timeSlider.gameObject.SetActive(false);

        _cityData = pCityData;

        if (_cityData == null)
            _cityData = new CityData();

        _wasInstantUpgraded = false;
        _hasCoinsStored = false;

        _myBtnMsg = this.gameObject.GetComponent<UnityEngine.UI.Button>();
        _myBtnScale = this.gameObject.GetComponent<UnityEngine.UI.Button>();

        this.gameObject.SetActive(true);

        if (_cityData.masteryLvl >= 0)
            UnlockCity();
        else
            LockCity();
    }

    //destroy the attacking dragon when disabled so we can reinit
    public void OnDisable()
    {
        HideAttackingDragon();
    }

    /// <summary>
    /// Shows the sparkles that go around the city.
    /// </summary>
    /// <param name="pSparkles"></param>
    public void ShowCitySparkles(BaseParticleEffect pSparkles)
    {
        if (pSparkles != null)
        {
            GameObject sparklesObj = Instantiate(pSparkles.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            if (sparklesObj)
            {
                BaseParticleEffect sparkleParticles = sparklesObj.GetComponent<BaseParticleEffect>();

                if (sparkleParticles)
                {
                    sparkleParticles.transform.parent = cityObject.transform;
                    sparkleParticles.transform.localPosition = Vector3.zero;
                    sparkleParticles.transform.localRotation = Quaternion.identity;
                    sparkleParticles.transform.localScale = Vector3.one;
                    sparkleParticles.gameObject.SetActive(true);
                    sparkleParticles.Play();
                }
            }
        }
    }


    /// <summary>
    /// Called to load in the actual city 3d model when the level is first loaded
    /// </summary>
    public void LoadCity()
    {
        if (_isLocked)
        {
            //silhouette buildings if they are locked
            //Only works with meshRenderers and silhouette shaders 
            //ERR may not work on some terrain based buildings
            MeshRenderer[] meshRenderers = cityObject.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < meshRenderers.Length; ++i)
            {
                Material[] mats = meshRenderers[i].materials;
                for (int j = 0; j < mats.Length; ++j)
                {
                    mats[j].color = new Color( 0.7f, 0.7f, 0.7f, 1f );
                }
                meshRenderers[i].materials = mats;
            }
        }
    }
    /// <summary>
    /// Creates the lock icon and sets this city as locked until subsequently unlocked
    /// </summary>
    public void LockCity()
    {
        _isLocked = true;

        _curLockIcon = Instantiate(Resources.Load("MetaMapProps/LockIcon") ) as GameObject;
        _curLockIcon.transform.parent = gameObject.transform;
        _curLockIcon.transform.localEulerAngles = Vector3.zero;
        _curLockIcon.transform.localScale = Vector3.one;
        _curLockIcon.transform.localPosition = Vector3.zero;

        GameManager.SetLayerRecursively(_curLockIcon, LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));
    }
    /// <summary>
    /// Destroys the lock icon and sets this city is unlocked
    /// </summary>
    public void UnlockCity()
    {
        _isLocked = false;
        if (_curLockIcon != null)
        {
            Destroy(_curLockIcon);
        }
    }
    /// <summary>
    /// Tell this city to start spawning a dragon after pSpawnDelay seconds
    /// </summary>
    /// <param name="pSpawnDelay"></param>
    public void ShowAttackingDragon(float pSpawnDelay)
    {
        StartCoroutine(__ShowAttackingDragon(pSpawnDelay));
    }

    private System.Collections.IEnumerator __ShowAttackingDragon(float pSpawnDelay)
    {
        _cityData.isUnderAttack = 1;

        yield return new WaitForSeconds(pSpawnDelay);

        LevelDetails lvlDetails = Singleton<GameManager>.Instance.GetLevelDetails(cityID);
        
        var enemyIDs = new List<int>(lvlDetails.GetAllCharIDsInLevel());

        int chosenID = -1;
        CharacterData enemyData = null;

        //remove bosses from the random selector for now
        for ( int i = 0; i < enemyIDs.Count; )
        {
            enemyData = Singleton<GameManager>.Instance.GetPlayerCharacterData( enemyIDs[i] );
            if ( enemyData.displayName.Contains( "Boss" ) )
            {
                enemyIDs.RemoveAt( i );
            }
            else
            {
                i++;
            }
        }

        chosenID = enemyIDs[UnityEngine.Random.Range(0, enemyIDs.Count)];
        enemyData = Singleton<GameManager>.Instance.GetPlayerCharacterData(chosenID);

		Singleton<GameManager>.Instance.SpawnCharacterForMenu( Singleton<GameManager>.Instance.playerData, enemyData, spawnPoint_Dragon, Quaternion.identity, Vector3.one * 0.0035f, _SetAttackingDragon, null );
    }

    public void ShowFire(float pSpawnDelay)
    {
        StartCoroutine(__ShowFire(pSpawnDelay));
    }

    private System.Collections.IEnumerator __ShowFire(float pSpawnDelay)
    {
        yield return new WaitForSeconds(pSpawnDelay);

        _curCityFire = Instantiate(Resources.Load("Props/Prop_CityFirePillar")) as GameObject;
        _curCityFire.transform.parent = cityObject.transform;
        _curCityFire.transform.localScale = Vector3.one * 2.0f;
        _curCityFire.transform.localPosition = Vector3.zero;
        _curCityFire.transform.localRotation = Quaternion.identity;
    }

    //internal function for when the dragon has been spawned in
    private void _SetAttackingDragon(BaseCharacter pCharacter)
    {
        if (this == null)
        {
            Destroy(pCharacter.gameObject);
            return;
        }

        _curDragonObj = pCharacter.gameObject;
        _curDragonAnim = _curDragonObj.GetComponentInChildren<Animation>();

        GameManager.SetLayerRecursively(_curDragonObj, LayerMask.NameToLayer(GlobalGUIValues.LAYER_META_MAP));

        _curDragonObj.transform.localPosition = new Vector3(1, 1, -1);
        _curDragonObj.transform.localEulerAngles = new Vector3(0, 330, 0);

        //turn off all colliders on it
        Collider[] curColliders = pCharacter.gameObject.GetComponentsInChildren<Collider>();

        for (int i = 0; i < curColliders.Length; ++i)
            curColliders[i].enabled = false;

        this.StopCoroutine("__RunDragonAttackAnims");
        this.StartCoroutine("__RunDragonAttackAnims");
    }

    /// <summary>
    /// Tells this city to stop showing the dragon.
    /// </summary>
    public void HideAttackingDragon()
    {
        this.StopCoroutine("__RunDragonAttackAnims");
        if (_curDragonObj != null)
        {
            Destroy(_curDragonObj);
        }
    }

    private System.Collections.IEnumerator __RunDragonAttackAnims()
    {
        if (_curDragonAnim != null)
        {
            float randDelay = UnityEngine.Random.Range(8.0f, 16.0f);
            float randY = UnityEngine.Random.Range(0.0f, 360.0f);

            float curDelta = 0;

            spawnPoint_Dragon.transform.localEulerAngles = new Vector3(0, randY, 0);

            while (true)
            {
                curDelta = Time.deltaTime;

                randDelay -= curDelta;

                if (randDelay <= 0.0f)
                {
                    _curDragonAnim.CrossFade("Shoot");
                    yield return new WaitForSeconds(_curDragonAnim["Shoot"].length * 0.8f);

                    _curDragonAnim.CrossFade("Idle", _curDragonAnim["Shoot"].length * 0.2f);
                    randDelay = UnityEngine.Random.Range(8.0f, 16.0f);
                }
                spawnPoint_Dragon.transform.localEulerAngles += (Vector3.up * 30) * curDelta;
                yield return new WaitForEndOfFrame();
            }
        }
        yield return new WaitForEndOfFrame();
    }

    public void ShowHeroes( List<PlayerCharacter> pHeroes )
    {
        for ( int i = 0; i < pHeroes.Count; ++i )
        {
            pHeroes[i].transform.SetParent( spawnPoint_Hero, true );
            pHeroes[i].transform.localPosition = HERO_SPAWN_OFFSETS[i];
            pHeroes[i].transform.localEulerAngles = new Vector3( 330, 180, 0 );
            pHeroes[i].transform.localScale = (Vector3.one * GameManager.MODEL_MAIN_SCALE);
            pHeroes[i].gameObject.SetActive( true );
        }
    }
    #endregion
} //end class

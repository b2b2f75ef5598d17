using UnityEngine;
using UnityEngine.UI;
using Utilities;

/// <summary>
/// This class is for the new 2d meta map.
/// It has the city buttons to send the player to a specific level.
/// </summary>
public class MetaMap2dCity : MonoBehaviour
{
    #region Members

    //the level ID for this city button.
    public int cityID;

    //the button.
    public Button cityButton;

    //lock icon that goes ontop of the city image
    public GameObject lockIcon;

    //flag text, set to the cityID.
    public Text flagText;

    //spawn point for the sword model.
    public Transform swordSpawnPoint;

    //tracks the stars earned for this citty.
    public CityStar[] cityStars = new CityStar[3];

    //the conquered fire and sparkly animations
    public GameObject[] conqueredAnimations;
    public GameObject[] unconqueredAnimations;

    //flag for if this city is locked or not.
    private bool _isLocked = false;

    private int citty;

    #endregion

    #region Methods

    #region PublicVariables

    /// <summary>
    /// Returns whether or not this city is locked or not.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            return _isLocked;
        }
    }
    #endregion

    public void SetLockedState(bool isUnlocked, bool playUnlockEffect = false)
    {
        this.gameObject.SetActive(true);

        if (flagText != null)
        {
            flagText.text = cityID.ToString();
        }

        if (isUnlocked)
        {
            UnlockCity(playUnlockEffect);
        }
        else
        {
            LockCity();
        }
    }

    /// <summary>
    /// locks the city. This will show the lock icon and disable your ability to click on the button.
    /// </summary>
    public void LockCity()
    {
        _isLocked = true;

        lockIcon.SetActive(true);
        cityButton.interactable = false;
    }

    /// <summary>
    /// unlocks the city. This will set the city to clickable and hide the lock icon.
    /// </summary>
    /// <param name="playUnlockEffect"></param>
    public void UnlockCity(bool playUnlockEffect = false)
    {
        if (playUnlockEffect && _isLocked)
        {
            //gets the screenspace position of the city.
            Vector3 screenPos = CameraManager.Instance.uiCamera.WorldToScreenPoint(this.gameObject.transform.position);
            //turn that screenspace position into a worldspace position for the Image Effect Camera.
            Vector3 particlePosition = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(screenPos);

            //Spawn the star explosion particle.
            Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionWhite",
                particlePosition,
                LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT),
                0f);
        }

        _isLocked = false;

        lockIcon.SetActive(false);

        // also TUT related below
        if (TutorialManager.Instance.IsTutorialActive())
        {
            //we don't want the player to interact with anything during the tutorial
            cityButton.enabled = false;
        }

        cityButton.interactable = true;
    }

    /// <summary>
    /// button action for selecting this city
    /// </summary>
    public void BtnAction_SelectCity()
    {
        //starting the level game round. This sets up all the enemies and hero waves for the level.
        Singleton<GameManager>.Instance.gameRoundData.curLevelDetails = Singleton<GameManager>.Instance.GetLevelDetails(cityID);
        LevelDetails level = Singleton<GameManager>.Instance.gameRoundData.curLevelDetails;
        
        bool isLocked = Singleton<GameManager>.Instance.playerData.PlayerLevel < level.levelID;
        
        if ( isLocked )
        {
            MenuManager.Instance.DisplayCityInfoPopup( level );
        }
        else
        {
            MenuManager.Instance.DisplayLevelStartWindow( level, isLocked );
        }
    }

    /// <summary>
    /// set up the stars you earned for when the event comes in.
    /// </summary>
    /// <param name="gameEventData"></param>
    public void OnCityStarsEarned(GameEventData gameEventData)
    {
        CityStarLevel cityStars = Singleton<GameManager>.Instance.playerData.GetCityStarLevel(cityID);

        if (this.cityStars.Length > 0)
        {
            this.cityStars[0].SetAchieved(cityStars.defensesDestroyedStar);
        }

        if (this.cityStars.Length > 1)
        {
            this.cityStars[1].SetAchieved(cityStars.goalTimeStar);
        }
        if (this.cityStars.Length > 2)
        {
            this.cityStars[2].SetAchieved(cityStars.heartDestroyedStar);
        }

        showHideConqueredAnimations(cityStars.heartDestroyedStar);
    }

    void Start()
    {
        GameEventManager.Instance.Subscribe(GameEventType.CityStarsEarned, OnCityStarsEarned);

        OnCityStarsEarned(null);

    }

    void OnDestroy()
    {
        if (GameEventManager.Instance != null)
        {
            GameEventManager.Instance.Unsubscribe(GameEventType.CityStarsEarned, OnCityStarsEarned);
        }
    }

    private void showHideConqueredAnimations(bool pIsShow)
    {
        for(int i = 0; i < conqueredAnimations.Length; i++)
        {
            conqueredAnimations[i].SetActive(pIsShow);
        }

        for (int i = 0; i < unconqueredAnimations.Length; i++)
        {
            unconqueredAnimations[i].SetActive(!pIsShow);
        }
    }
    #endregion
} //end class

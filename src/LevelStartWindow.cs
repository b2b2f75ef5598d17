using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Utilities;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;
using ExtensionMethods;

public class LevelStartWindow : Panel {
	/// <summary>
	/// The panel animator.
	/// </summary>
	public Animator panelAnimator;

    /// <summary>
    /// The level name label.
    /// </summary>
    public TextMeshProUGUI lblLevelName;
    /// <summary>
    /// The level description label.
    /// </summary>
    public TextMeshProUGUI lblLevelDescription;
    /// <summary>
    /// The required class.
    /// </summary>
    public GameObject requiredClassGO;
	/// <summary>
	/// The required class label.
	/// </summary>
	public TextMeshProUGUI textRequiredClass;
    /// <summary>
    /// The sprite that displays which class is required to play this level.
    /// </summary>
    public Image classIcon;

	[Space(10)]
	public TextMeshProUGUI lblRewardGoldValue;
	/// <summary>
	/// The lbl reward wood value.
	/// </summary>
	public TextMeshProUGUI lblRewardWoodValue;
	/// <summary>
	/// The lbl reward iron value.
	/// </summary>
	public TextMeshProUGUI lblRewardIronValue;
	/// <summary>
	/// The lbl reward elixir value.
	/// </summary>
	public TextMeshProUGUI lblRewardElixirValue;

	[Space(10)]
	/// <summary>
	/// The reward wood icon.
	/// </summary>
	public GameObject rewardWoodGO;
	/// <summary>
	/// The reward iron icon.
	/// </summary>
	public GameObject rewardIronGO;
	/// <summary>
	/// The reward elixir icon.
	/// </summary>
	public GameObject rewardElixirGO;

	[Space(10)]
	/// <summary>
	/// The type of the btn class.
	/// </summary>
	public Button[] btnClassTypes;
	/// <summary>
	/// The char spawn points.
	/// </summary>
	public Transform[] charSpawnPoints;
	public Button btnPlay;
    /// <summary>
    /// The close button.
    /// </summary>
    public Button btnClose;

    /// <summary>
    /// The sfx play.
    /// </summary>
    public AudioClip sfxPlay;

	/// <summary>
	/// The hero reel object prefab.
	/// </summary>
	public GameObject heroReelObjectPrefab;

    // Cliff GameObject and Animation
    public GameObject cliffGameObject;
	// Model scale of hero party on this screen.
	private Vector3 _modelSpawnSize = new Vector3(0.5f, 0.5f, 0.5f);

	// Data and City Star related to this level.
	public LevelDetails levelDetails;

	//Type of chars in this lvl.
	private CharacterData[] _uniqueCharsInLvl;

	//Check if we have initialized it.
	private bool _isInited = false;
	private bool _iAdsActiveOnOpen = false;

	private bool _isLevelLocked = false;
	private bool _pressedPlay = false;

	private List<BaseCharacter> heroes;
	public Image[] icoPartyMembers;
	//Hero mugshot parent.
	public Transform heroMugshotsParent;
	/// <summary>
	/// The hero mugshots.
	/// </summary>
	public List<HeroReelObject> heroMugshots;
	public ScrollRect scrollRect;

	/// <summary>
	/// The defence star image.
	/// </summary>
	public Image defenceStarImage;
	/// <summary>
	/// The time star image.
	/// </summary>
	public Image timeStarImage;
	/// <summary>
	/// The castle heart star image.
	/// </summary>
	public Image castleHeartStarImage;

	/// <summary>
	/// The full star sprite.
	/// </summary>
	public Sprite fullStarSprite;
	/// <summary>
	/// The empty star sprite.
	/// </summary>
	public Sprite emptyStarSprite;

	/// <summary>
	/// The is heroes loaded.
	/// </summary>
	public bool[] isHeroesLoaded;

	public Transform unlocksSpawnPoint;
	public List<GameObject> unlockItemsGO;

	public Animator cliffAnimator;

	/// <summary>
	/// Gets a value indicating whether all heroes loaded.
	/// </summary>
	/// <value><c>true</c> if all heroes loaded; otherwise, <c>false</c>.</value>
	public bool AllHeroesLoaded {
		get {
			bool allHeroesLoaded = true;
			for (int i = 0; i < isHeroesLoaded.Length; i++) {
				if (!isHeroesLoaded[i]) {
					allHeroesLoaded = false;
					break;
				}
			}
			return allHeroesLoaded;
		}
	}
	
	public bool IsRequiredClassInParty {
		get {
			if (levelDetails.requiredClass == ClassType.None) {
				return true;
			}

			for (int i = 0; i < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; i++) {
				if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i] != 0) {
					CharacterData charData = 
						Singleton<GameManager>.Instance.GetPlayerCharacterData(Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i]);
					if (
						charData.classType == levelDetails.requiredClass
					) {
						return true;
					}
				}
			}

			return false;
		}
	}

    /// <summary>
    /// Button Action 'HireHeroes'
    /// </summary>
	public void BtnAction_HireHeroes () {
		Singleton<MenuManager>.Instance.DisplayHeroMenu(-1);
	}

    /// <summary>
    /// Button Action 'OpenCharInfoPopup'
    /// </summary>
    /// <param name="pIndex">P index.</param>
	public void BtnAction_OpenCharInfoPopup (int pIndex) {
		if (!_pressedPlay) {
			if (pIndex < _uniqueCharsInLvl.Length) {
				canvasGroupComponent.interactable = false;
				Singleton<MenuManager>.Instance.StartCoroutine(__BtnAction_OpenCharInfoPopup(_uniqueCharsInLvl[pIndex]));
			}
		}
	}

    /// <summary>
    /// __s the btn action_ open char info popup.
    /// </summary>
    /// <returns>The btn action_ open char info popup.</returns>
    /// <param name="characterData">Character data.</param>
	private IEnumerator __BtnAction_OpenCharInfoPopup(CharacterData characterData)
	{
		Singleton<MenuManager>.Instance.DisplayEnemyInfoPopup(characterData);
		yield return new WaitForEndOfFrame();
	}

    /// <summary>
    /// Button Action 'ShowPartySelection'
    /// </summary>
    public void BtnAction_ShowPartySelection () 
	{
		panelAnimator.Play("ShowPartySelection");
	}

    /// <summary>
    /// Button Action 'ShowLevelDetails'
    /// </summary>
    public void BtnAction_ShowLevelDetails () 
	{
		panelAnimator.Play("ShowLevelDetails");
	}

    /// <summary>
    /// Button Action 'PlaySelectedLevel'
    /// </summary>
    public void BtnAction_PlaySelectedLevel () 
	{
		// Disable the canvasgroup, avoids duplicate presses.
		canvasGroupComponent.interactable = false;
		Singleton<MenuManager>.Instance.StartCoroutine(__BtnAction_PlaySelectedLevel());
	}

	public Coroutine PlaySelectedLevel()
	{
		// Disable the canvasgroup, avoids duplicate presses.
		canvasGroupComponent.interactable = false;
		return Singleton<MenuManager>.Instance.StartCoroutine(__BtnAction_PlaySelectedLevel());
	}

	/// <summary>
	/// Semi-This stuff handles the disabling of the button presses and loading of stuff that happens after a click on play
	/// </summary>
	/// <returns>The button action play selected level.</returns>
	public IEnumerator __BtnAction_PlaySelectedLevel()
    {
        if (Singleton<GameManager>.Instance.playerData.IsPartyEmpty) {
            AlertText.Show("Your party is empty!", 2f);
            // Re-enable the canvasgroup.
            canvasGroupComponent.interactable = true;
        } else if (!IsRequiredClassInParty)
        {
            //Required Character DEL Needs to Go
            if (Singleton<GameManager>.Instance.playerData.IsPartyFull)
            {
                Singleton<MenuManager>.Instance.DisplayPartyConflictWindow(Singleton<GameManager>.Instance.GetPlayerCharacterData(levelDetails.requiredClass), this);
            }
            else
            {
                Singleton<MenuManager>.Instance.DisplayRequiredClassNotInPartyWindow(Singleton<GameManager>.Instance.GetPlayerCharacterData(levelDetails.requiredClass), this);
            }
        }
        else if(Singleton<GameManager>.Instance.SpendEnergy(levelDetails.energyCost))
        {
            //Play the sound right away
            _pressedPlay = true;

			btnPlay.interactable = false;
            btnClose.interactable = false;
			foreach (HeroReelObject heroReelObject in heroMugshots)
			{
				heroReelObject.GetComponent<Button>().interactable = false;
			}

            Singleton<AudioManager>.Instance.PlaySFXClip(sfxPlay, AudioPriority.Player, 0f, false);

            //Start Close Sequence
            yield return Singleton<MenuManager>.Instance.screenSwipper.PlayCloseSequence();

            //Play Start Cinematic if it has not been played yet
            if (!Singleton<GameManager>.Instance.playerData.HasCinematicBeenViewed(levelDetails.levelID, CinematicEventType.Start))
            {
                //Cloes The swipe and play the cinematic
                Singleton<MenuManager>.Instance.screenSwipper.PlayCloseSequence();
                Singleton<MenuManager>.Instance.PushToScreenWithScreenName("Panel_CinematicSlideshow", false, delegate(Panel loadedPanel)
                {
                    SlideshowInterface cinematicInterface = (SlideshowInterface)loadedPanel;
                    cinematicInterface.Initialize();
                    cinematicInterface.LoadStartCinematic(levelDetails);

                });
            }
            else
            {
                yield return StartCoroutine(__LoadLevel());
            }
        }

        yield return new WaitForEndOfFrame();
	}

    /// <summary>
    /// Loads a given level.
    /// </summary>
    /// <returns>The level loading routine.</returns>
    private IEnumerator __LoadLevel()
    {
        yield return Singleton<MenuManager>.Instance.StartCoroutine(Singleton<XMLLayoutManager>.Instance.__LoadCastleLayout(levelDetails.levelID));

		CastleLayout newData = Singleton<XMLLayoutManager>.Instance.allXMLLayouts.Find(
			delegate(CastleLayout el) { return el.castleID == levelDetails.levelID; }
		);

        //#1) Attempt to hide the current cityID and LOAD IT BEFORE showing anything
        if (!Singleton<GameManager>.Instance.LoadDungeon(levelDetails, null, false, newData))
        {
            //Restore from swipe if Cant load Camps
            yield return Singleton<MenuManager>.Instance.screenSwipper.PlayOpenSequence();
        }
    }

    /// <summary>
    /// Button Action 'SelectHero'
    /// </summary>
    /// <param name="pHeroReelObject">P hero reel object.</param>
	public void BtnAction_SelectHero(HeroReelObject pHeroReelObject)
	{
		SelectHero(pHeroReelObject);
	}

	/// <summary>
	/// Switches the selection on the character.
	/// </summary>
	/// <param name="pHeroReelObject">Character to switch.</param>
	public void SelectHero(HeroReelObject pHeroReelObject, bool deselectLeaderIfFull = false)
	{
		if (AllHeroesLoaded && !_pressedPlay)
		{
			if (pHeroReelObject.myCharacterData.charState == RecruitState.Recruited)
			{
				if (deselectLeaderIfFull && Singleton<GameManager>.Instance.playerData.IsPartyFull)
				{
					ToggleInParty(Singleton<DataManager>.Instance.GetPlayerCharacterData(Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[0]));
				}
				ToggleInParty(pHeroReelObject.myCharacterData);
			}
			else if (pHeroReelObject.myCharacterData.charState == RecruitState.Recovering)
			{
				Singleton<MenuManager>.Instance.DisplayIAPWin_InstantRecovery(pHeroReelObject.myCharacterData);
			}
			else if (pHeroReelObject.myCharacterData.charState == RecruitState.Locked || pHeroReelObject.myCharacterData.charState == RecruitState.Unlocked)
			{
				Singleton<MenuManager>.Instance.DisplayHeroInfoPopUpRecruit(pHeroReelObject.myCharacterData, OnHeroRecruited);
			}
			else if (pHeroReelObject.myCharacterData.charState == RecruitState.UnDelivered)
			{
				Singleton<MenuManager>.Instance.DisplayIAPWin_InstantRecruit(pHeroReelObject.myCharacterData);
			}
		}
	}

	public void OnHeroRecruited(CharacterData characterData)
	{
		LoadHeroMugshots();
		HeroReelObject heroReelObject = heroMugshots.Find(x => x.myCharacterData.id == characterData.id);
		if (heroReelObject)
		{
			SelectHero(heroReelObject);
		}
	}

	public void OnRequiredHeroRecruited(CharacterData characterData)
	{
		LoadHeroMugshots();
		HeroReelObject heroReelObject = heroMugshots.Find(x => x.myCharacterData.id == characterData.id);
		if (heroReelObject)
		{
			SelectHero(heroReelObject, true);
		}
	}

	/// <summary>
	/// Button action for a back button.
	/// </summary>
	public void BtnAction_Close () {
		PopScreen();
	}

	/// <summary>
	/// Hide the specified pImmediate.
	/// </summary>
	/// <param name="pImmediate">If set to <c>true</c> p immediate.</param>
	public override void Hide (bool pImmediate) {
		base.Hide(pImmediate);

		if (Singleton<AdManager>.Instance != null)
		{
			Singleton<AdManager>.Instance.HideBanner();
		}
	}

	/// <summary>
	/// Initialize this instance.
	/// </summary>
	public override void Initialize () {
        cliffGameObject.SetActive(false);
        lblRewardGoldValue.text = String.Empty;
		rewardWoodGO.gameObject.SetActive(false);
		rewardIronGO.gameObject.SetActive(false);
		rewardElixirGO.gameObject.SetActive(false);
		for (int i = 0; i < btnClassTypes.Length; i++) {
			btnClassTypes[i].gameObject.SetActive(false);
		}
		

		base.Initialize();
		heroes = new List<BaseCharacter>();
		heroMugshots = new List<HeroReelObject>();

		Singleton<GameManager>.Instance.UpdateHeroRecruitStates();
		//Populate the Party Mem images

		var mm = GameObject.FindObjectOfType<MetaMapInterface>();
		if (mm != null)
		{
			icoPartyMembers = mm.icoPartyMembers;
		}

		canvasGroupComponent.interactable = false;
		Singleton<MenuManager>.Instance.LoadHeroPreviewStage();
	}

	/// <summary>
	/// Initialize the specified pLevelDetails and pIsLocked.
	/// </summary>
	/// <param name="pLevelDetails">P level details.</param>
	/// <param name="pIsLocked">If set to <c>true</c> p is locked.</param>
	public void Initialize (LevelDetails pLevelDetails, bool pIsLocked) {
		levelDetails = pLevelDetails;
		_isLevelLocked = pIsLocked;

		lblLevelName.text = levelDetails.levelName;
		lblLevelDescription.text = levelDetails.levelDescription;

        //If the Class is none, we should not be displaying it
        if (levelDetails.requiredClass == ClassType.None)
        {
            textRequiredClass.text = levelDetails.requiredClass.ToString();
            classIcon.enabled = false;
        }
        else
        {
			textRequiredClass.text = levelDetails.requiredClass.ToString();
            classIcon.sprite = Singleton<SpriteUtils>.Instance.GetGeneralSprite("StrengthElement_" + Singleton<GameManager>.Instance.GetPlayerCharacterData(levelDetails.requiredClass).elementType);
            classIcon.enabled = true;
        }

		List<CharacterData> unlocks = Singleton<DataManager>.Instance.GetHeroUnlocksForLevel(levelDetails.levelID + 1);
		GameObject unlockPrefab = Resources.Load("InterfaceObjects_New/RoundWinHeroUnlock") as GameObject;
		GameObject unlock = null;
		for (int i = 0; i < unlocks.Count; i++)
		{
			unlock = Instantiate(unlockPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			unlock.transform.SetParent(unlocksSpawnPoint, false);
			unlock.GetComponent<RoundWinHeroUnlock>().Initialize(unlocks[i]);
			unlockItemsGO.Add(unlock);
		}

		List<BaseEquipmentData> equipUnlocks = Singleton<DataManager>.Instance.GetEquipmentUnlocksForLevel(levelDetails.levelID + 1);
		unlockPrefab = Resources.Load("InterfaceObjects_New/RoundWinUnlock") as GameObject;
		unlock = null;
		for (int i = 0; i < equipUnlocks.Count; i++)
		{
			unlock = Instantiate(unlockPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			unlock.transform.SetParent(unlocksSpawnPoint, false);
			unlock.GetComponent<RoundWinUnlock>().Initialize(equipUnlocks[i]);
			unlockItemsGO.Add(unlock);
		}

		panelAnimator.Play("ShowLevelDetails", -1, 1);
	}

    /// <summary>
    /// This is the entry point for a panel becoming visible. It is fired before the transition animation starts. Check this.transform.completedTransition for when animation is complete.
    /// </summary>
	public override System.Collections.IEnumerator ScreenWillAppear()
    {
        yield return StartCoroutine(base.ScreenWillAppear());

		Singleton<GameManager>.Instance.UpdateHeroRecruitStates();
		LoadHeroMugshots();

		Singleton<AdManager>.Instance.ShowBanner(true);

		int softCashReward = levelDetails.softCashReward;
		int woodReward = levelDetails.woodReward;
		int ironReward = levelDetails.ironReward;
		int elixirReward = levelDetails.elixirReward;

		if (levelDetails.IsStoryLevel && levelDetails.levelID < Singleton<GameManager>.Instance.playerData._playerLevel) {
			softCashReward = (int)(softCashReward * GameManager.LEVEL_REPLAY_REWARD_MOD);
			woodReward =  (int)(woodReward * GameManager.LEVEL_REPLAY_REWARD_MOD);
			ironReward =  (int)(ironReward * GameManager.LEVEL_REPLAY_REWARD_MOD);
			elixirReward =  (int)(elixirReward * GameManager.LEVEL_REPLAY_REWARD_MOD);
		}

		CityStarLevel cityStarLevel = Singleton<GameManager>.Instance.playerData.GetCityStarLevel(levelDetails.levelID);

		if (cityStarLevel.defensesDestroyedStar) {
			defenceStarImage.sprite = fullStarSprite;
		} else {
			defenceStarImage.sprite = emptyStarSprite;
		}
		if (cityStarLevel.goalTimeStar) {
			timeStarImage.sprite = fullStarSprite;
		} else {
			timeStarImage.sprite = emptyStarSprite;
		}
		if (cityStarLevel.heartDestroyedStar) {
			castleHeartStarImage.sprite = fullStarSprite;
		} else {
			castleHeartStarImage.sprite = emptyStarSprite;
		}

		lblLevelName.text = levelDetails.levelName;
		lblLevelDescription.text = levelDetails.levelDescription;

		DOTween.Kill(lblRewardGoldValue);
		lblRewardGoldValue.DOText(softCashReward.ToCurrencyString(), 1.5f, true, ScrambleMode.Numerals);

		if (levelDetails.woodReward > 0)
		{
			rewardWoodGO.gameObject.SetActive(true);
			DOTween.Kill(lblRewardWoodValue);
			lblRewardWoodValue.DOText(woodReward.ToCurrencyString(), 1.75f, true, ScrambleMode.Numerals);
		}
		else
		{
			rewardWoodGO.gameObject.SetActive(false);
		}

		if (levelDetails.ironReward > 0)
		{
			rewardIronGO.gameObject.SetActive(true);
			DOTween.Kill(lblRewardIronValue);
			lblRewardIronValue.DOText(ironReward.ToCurrencyString(), 2.0f, true, ScrambleMode.Numerals);
		}
		else
		{
			rewardIronGO.gameObject.SetActive(false);
		}

		if (levelDetails.elixirReward > 0)
		{
			rewardElixirGO.gameObject.SetActive(true);
			DOTween.Kill(lblRewardElixirValue);
			lblRewardElixirValue.DOText(elixirReward.ToCurrencyString(), 2.25f, true, ScrambleMode.Numerals);
		}
		else
		{
			rewardElixirGO.gameObject.SetActive(false);
		}

		//Destroy Heroes if any
		while (heroes.Count > 0) {
			BaseCharacter bc = heroes[0];
			heroes.Remove(bc);
			Destroy(bc.gameObject);
		}

		isHeroesLoaded = new bool[]{true, true, true};

		if (!Singleton<GameManager>.Instance.playerData.IsPartyEmpty) {
			CharacterData charData = null;
			for (int i = 0; i < charSpawnPoints.Length; i++) {
				if (i < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length) {
					isHeroesLoaded[i] = true;
					if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i] > 0) {
						charData = Singleton<GameManager>.Instance.GetPlayerCharacterData(Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i]);

						//Check if char is there already
						bool _isAlreadyfound = false;
						for (int j = 0; j < heroes.Count; j++) {
							if (charData.id == heroes[j].myActorData.id) {
								_isAlreadyfound = true;
							}
						}
						if (!_isAlreadyfound) {
							isHeroesLoaded[i] = false;
							LoadCharacter(charData, charSpawnPoints[i], _modelSpawnSize * GameManager.MODEL_MAIN_SCALE);
						} else {
							//Play the idle animation if he was already found
							foreach(BaseCharacter bc in heroes) {
								bc.animControl.PlayAnim("MenuIdle", false);
							}
						}
					}
				}
			}
		}
		
		_uniqueCharsInLvl = new CharacterData[levelDetails.GetAllCharIDsInLevel().Length];

		//Set on type of char there is and highlight it
		for (int i = 0; i < btnClassTypes.Length; i++) {
			if (i < levelDetails.GetAllCharIDsInLevel().Length) {
				_uniqueCharsInLvl[i] = 
					Singleton<GameManager>.Instance.MonsterCharDataList.Find(element => element.id == levelDetails.GetAllCharIDsInLevel()[i]);

				if (_uniqueCharsInLvl[i] != null) {
					btnClassTypes[i].interactable = true;
					btnClassTypes[i].gameObject.SetActive(true);
					btnClassTypes[i].image.sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_Enemy_" + _uniqueCharsInLvl[i].internalName);
				} else {
					btnClassTypes[i].image.sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_Unknown");
				}
			} else {
				btnClassTypes[i].interactable = false;
				btnClassTypes[i].gameObject.SetActive(false);
			}
		}

		if (_isLevelLocked || !AllHeroesLoaded) {
			btnPlay.interactable = false;
			btnClose.interactable = false;
		} else {
			btnPlay.interactable = true;
			btnClose.interactable = true;
		}
		if (!AllHeroesLoaded)
		{
			foreach (HeroReelObject heroReelObject in heroMugshots)
			{
				heroReelObject.GetComponent<Button>().interactable = false;
			}
		}
		else
		{
			foreach (HeroReelObject heroReelObject in heroMugshots)
			{
				heroReelObject.GetComponent<Button>().interactable = true;
			}
		}
    }

	/// <summary>
	/// This is fired once the panel has appeared.
	/// </summary>
    public override System.Collections.IEnumerator ScreenDidAppear()
    {
        yield return base.StartCoroutine(base.ScreenDidAppear());

        //Get physics raycaster on so players can click on characters in the cameo (requires an event camera to be set)
        var tCamera = CameraManager.Instance.tutorialCamera;
        tCamera.gameObject.AddComponent<PhysicsRaycaster>();

        cliffGameObject.SetActive(true);
    }

    /// <summary>
    /// This Should kick off the ending animation for this screen.
    /// </summary>
    /// <returns>The will disappear.</returns>
    public override IEnumerator ScreenWillDisappear() {
        cliffGameObject.SetActive(false);

        var tCamera = CameraManager.Instance.tutorialCamera;
        PhysicsRaycaster tutorialPhysicsRaycaster = tCamera.gameObject.GetComponent<PhysicsRaycaster>();
        Destroy(tutorialPhysicsRaycaster);
        yield return StartCoroutine(base.ScreenWillDisappear());
    }

	/// <summary>
	/// Loads the hero mugshots.
	/// </summary>
	public void LoadHeroMugshots () {
		Singleton<GameManager>.Instance.UpdateHeroRecruitStates();

		for (int i = 0; i < heroMugshots.Count; i++) {
			Destroy(heroMugshots[i].gameObject);
		}

		heroMugshots.Clear();

		List<CharacterData> charDataList = Singleton<DataManager>.Instance.GetCharacterListSortedForReel();

		if (heroReelObjectPrefab == null) {
			heroReelObjectPrefab = Resources.Load("InterfaceObjects_New/SmallHeroReelObject") as GameObject;
		}

		for (int i = 0; i < charDataList.Count; i++) {
			GameObject roknightCogGO = (GameObject) Instantiate(heroReelObjectPrefab, Vector3.zero, Quaternion.identity);
			roknightCogGO.transform.SetParent(heroMugshotsParent, false); //Set the parent to the parent.

			HeroReelObject roKnightCog = roknightCogGO.GetComponent<HeroReelObject>();
			roKnightCog.Initialize(charDataList[i]);

			heroMugshots.Add(roKnightCog);
			roknightCogGO.GetComponent<Button>().onClick.AddListener(() => {
                BtnAction_SelectHero(roKnightCog);
			});

		}

        UpdateMugshots();
    }

	public void LoadCharacter(CharacterData pCharData, Transform pTrans, Vector3 pScale) {
		Singleton<GameManager>.Instance.SpawnCharacterForMenu(Singleton<GameManager>.Instance.playerData, pCharData, pTrans, Quaternion.identity, pScale, SetCharacter);
	}

    public void SetCharacter(BaseCharacter pChar) {
		AlertText.Hide();
		if (this == null) {
			Destroy(pChar.gameObject);
			return;
		}
		GameManager.SetLayerRecursively(pChar.gameObject, gameObject.layer);
		pChar.gameObject.layer = LayerMask.NameToLayer("Tutorial");

		BoxCollider bc = pChar.GetComponent<BoxCollider>();
		bc.center = new Vector3(0,.6f,0);
		bc.size = new Vector3(.5f,1f,1f);

		pChar.animControl.PlayAnim("MenuIdle");

		pChar.transform.localPosition = Vector3.zero;

		if (heroes.Find(delegate (BaseCharacter element) { return element.myActorData.id == pChar.myActorData.id; }) == null) {
			heroes.Add(pChar);
		}

		int _index = Singleton<GameManager>.Instance.playerData.GetIndexInParty(pChar.myCharacterData.id);

		isHeroesLoaded[_index] = true;

		float _scale = pChar.transform.lossyScale.x;

		var rotateThrow = pChar.GetComponent<RotateThrow>();
		if (rotateThrow != null)
		{
			rotateThrow.OnPointerClickAction = OnCharacterTapped;
		}

		//Adjust particle effects size.
		Canvas canvas = GetComponent<Canvas>();
		ParticleSystem[] pss = pChar.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < pss.Length; i++) {
			pss[i].GetComponent<Renderer>().sortingOrder = canvas.sortingOrder + 1;
			pss[i].startSize *= _scale;
		}

		if (AllHeroesLoaded && !_isLevelLocked) {
			btnPlay.interactable = true;
			btnClose.interactable = true;
		}
		if (AllHeroesLoaded)
		{
			foreach (HeroReelObject heroReelObject in heroMugshots)
			{
				heroReelObject.GetComponent<Button>().interactable = true;
			}
		}
	}

	/// <summary>
	/// What happends when the character is tapped.
	/// </summary>
	/// <param name="rotateThrow"></param>
	public void OnCharacterTapped(RotateThrow rotateThrow)
	{
		if (AllHeroesLoaded && !_pressedPlay)
		{
			SwapLeader(rotateThrow.characterData.id);
		}
	}

	/// <summary>
	/// Handles swapping the party leader out.
	/// </summary>
	/// <param name="newLeaderID"></param>
	public void SwapLeader(int newLeaderID)
	{
		if (!Singleton<GameManager>.Instance.playerData.IsPartyMember(newLeaderID) || Singleton<GameManager>.Instance.playerData.IsPartyLeader(newLeaderID))
		{
			return;
		}

		int oldLeaderID = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[0];
		int newLeaderIndex = -1;

		//Find the index of the new leader (who is not currently the leader)
		for (int i = 1; i < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; i++)
		{
			if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i] == newLeaderID)
			{
				newLeaderIndex = i;
				break;
			}
		}

		if (newLeaderIndex == -1)
		{
			return; //This should never happen, but just to be safe.
		}

		//Replace/Move the pointed to IDs
		Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[0] = newLeaderID;
		Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[newLeaderIndex] = oldLeaderID;

		//Move the loaded characters to their new spawn points
		for (int i = 0; i < heroes.Count; i++)
		{
			if (heroes[i].myCharacterData.id == oldLeaderID)
			{
				//old leader goes to the player index we tapped on
				heroes[i].transform.SetParent(charSpawnPoints[newLeaderIndex], false);
				continue;
			}
			if (heroes[i].myCharacterData.id == newLeaderID)
			{
				//The tapped on char goes to the player index 0
				heroes[i].transform.SetParent(charSpawnPoints[0], false);
				continue;
			}
		}

		UpdateMugshots();
	}

	/// <summary>
	/// Updates the mugshots.
	/// </summary>
	public void UpdateMugshots () {
        if (IsRequiredClassInParty) {
			//Root the Tapable stuff if we have all we need
            for (int i = 0; i < heroMugshots.Count; i++) {
                heroMugshots[i].UpdateState(ClassType.None);
            }
        } else {
			//Show Glowing if we need one
            for (int o = 0; o < heroMugshots.Count; o++) {
                heroMugshots[o].UpdateState(levelDetails.requiredClass);
            }
        }
	}

	public void UpdatePartyMugshots() {
		int[] partyIDs = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;
		for (int i = 0; i < icoPartyMembers.Length; i++)
		{
			if (partyIDs[i] > 0) {
				CharacterData charData = Singleton<GameManager>.Instance.GetPlayerCharacterData(partyIDs[i]);
				if (charData != null)
				{
					icoPartyMembers[i].sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_" + charData.internalName.Replace(" ", string.Empty));
				}
				else
				{
					icoPartyMembers[i].sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_Unknown");
				}
			} else {
				icoPartyMembers[i].sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_Unknown");
			}
		}
	}

	#region Added for party selection while in view
	
	/// <summary>
	/// Toggles the in party.
	/// </summary>
	/// <param name="pCharacterData">P character data.</param>
	public void ToggleInParty (CharacterData pCharacterData) {
		//Remove from party if already in there
        if (Singleton<GameManager>.Instance.playerData.IsPartyMember(pCharacterData.id)) {
			int _index = 0;
			int[] arrayTemp = Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID;

			for (int i = 0; i < arrayTemp.Length; i++) {
				if (arrayTemp[i] == pCharacterData.id) {
					_index = i;
					break;
				}
			}
			int _mugshotIndex = heroMugshots.FindIndex(delegate(HeroReelObject el) { return el.myCharacterData.id == pCharacterData.id; });

			Vector3 _pos = CameraManager.Instance.uiCamera.WorldToScreenPoint(heroMugshots[_mugshotIndex].transform.position);//Get the rawImage ui Camera Screen position
			Vector3 _newPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(_pos);

			Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_SmokePoofGreen", _newPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
			Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Remove_Asset_1"));

			BaseCharacter _bc = heroes.Find(delegate (BaseCharacter element) { return element.myActorData.id == pCharacterData.id; });
			if (_bc != null) {
				int index = Singleton<GameManager>.Instance.playerData.GetIndexInParty(_bc.myCharacterData.id);
				isHeroesLoaded[index] = true;
				heroes.Remove(_bc);
				Destroy(_bc.gameObject);
			}

			Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[_index] = 0;
			PHPConnectManager.Instance.SendRequest_PutAllUserData(Singleton<GameManager>.Instance.playerData);
        } else {
            //Put the char in there
            AlertText.Show("Retrieving Hero...");
			int _index = -1;
            for (int i = 0; i < Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID.Length; i++) {
                if (Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[i] <= 0) {
                    _index = i;
                    break;
                }
            }

            if (_index > -1) {
				Vector3 _pos = Vector3.zero;
				Vector3 _newPos = Vector3.zero;

				int _mugshotIndex = heroMugshots.FindIndex(delegate(HeroReelObject el) { return el.myCharacterData.id == pCharacterData.id; });

				_pos = CameraManager.Instance.uiCamera.WorldToScreenPoint(heroMugshots[_mugshotIndex].transform.position);//Get the rawImage ui Camera Screen position
				_newPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(_pos);

				Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StarExplosionGreen", _newPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
				Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("Add_Asset_1"));

				isHeroesLoaded[_index] = false;

				btnPlay.interactable = false;
	            btnClose.interactable = false;
				foreach (HeroReelObject heroReelObject in heroMugshots)
				{
					heroReelObject.GetComponent<Button>().interactable = false;
				}

                LoadCharacter(pCharacterData, charSpawnPoints[_index], _modelSpawnSize * GameManager.MODEL_MAIN_SCALE);

                Singleton<GameManager>.Instance.playerData.PlayerPartyMembersID[_index] = pCharacterData.id;
                PHPConnectManager.Instance.SendRequest_PutAllUserData(Singleton<GameManager>.Instance.playerData);
            } else {
                AlertText.Show("Party is already full!", 2); // party full
            }
        }

        UpdateMugshots();
        UpdatePartyMugshots();
	}
	#endregion

		/// <summary>
	/// This should be fired after the panel gains focus.
	/// </summary>
    public override IEnumerator ScreenWillGainFocus()
    {
		cliffAnimator.Play("Show_Heroes");
		UpdateMugshots();

		yield return Singleton<MenuManager>.Instance.StartCoroutine(base.ScreenWillGainFocus());

		canvasGroupComponent.interactable = true;
    }

	/// <summary>
	/// This should be fired after the panel loses focus.
	/// </summary>
    public override System.Collections.IEnumerator ScreenLostFocus()
    {
		cliffAnimator.Play("Hide_Heroes");

		yield return Singleton<MenuManager>.Instance.StartCoroutine(base.ScreenLostFocus());
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utilities;
using ExtensionMethods;

/// <summary>
/// Shows another player's castle (loaded into the game scene), its loot and its owner, and attacks it.
/// Base of the battle start and battle review screens.
/// </summary>
public class CastleViewerInterface : Panel
{
	public TextMeshProUGUI textGoldLootValue;
	public TextMeshProUGUI textWoodLootValue;
	public TextMeshProUGUI textIronLootValue;
	public TextMeshProUGUI textElixirLootValue;
	public TextMeshProUGUI textCastleTime;
	public TextMeshProUGUI ownersUsernameText;
	public Image imgBadge;

	protected PlayerData playerData;
	protected LevelDetails levelDetails;
	protected BattleStartCastleLoader castleBuilderScript;
	protected bool isTransitioning;

	/// <summary>The battle log entry that an attack from here takes revenge for (the battle log's revenge), or null.</summary>
	public BattleLogEntry RevengeBattleLog { get; set; }

	#region INITIALIZATION

	public virtual void Initialize(PlayerData pPlayerData)
	{
		base.Initialize();

		playerData = pPlayerData;
		levelDetails = new LevelDetails();	// a PvP castle (no story level id)
		isTransitioning = false;

		textGoldLootValue.text = playerData.SoftCash.ToCurrencyString();
		textWoodLootValue.text = playerData.Wood.ToCurrencyString();
		textIronLootValue.text = playerData.Iron.ToCurrencyString();
		textElixirLootValue.text = playerData.Elixir.ToCurrencyString();
		ownersUsernameText.text = playerData.PlayerName;

		if (imgBadge != null)
		{
			BadgeData badgeData = playerData.GetCurrentBadge();
			Sprite badgeSprite = badgeData != null ? SpriteUtils.Instance.GetBadgeSprite(badgeData.spriteName) : null;
			if (badgeSprite != null)
				imgBadge.sprite = badgeSprite;
		}
	}

	#endregion

	#region LIFECYCLE

	/// <summary>
	/// Loads the game scene if needed, then the owner's castle into it.
	/// </summary>
	public override IEnumerator ScreenWillAppear()
	{
		// a revenge target comes from the defence log without its castle (the opponent search loads a match's)
		if (!playerData.IsRoomsDataLoaded || !playerData.IsPlaceableDataLoaded)
		{
			PHPConnectManager.Instance.SendRequest_GetAllRoomsData(playerData.PlayerID);
			PHPRequest placeables = PHPConnectManager.Instance.SendRequest_GetAllPlaceablesData(playerData.PlayerID);
			while (placeables != null && !placeables.isHandled)
				yield return null;
		}

		if (!Singleton<MenuManager>.Instance.IsCurrentSceneIdentifier(this))
		{
			Application.LoadLevel("Main");
			while (Application.isLoadingLevel || Application.loadedLevelName != "Main")
				yield return new WaitForEndOfFrame();

			Singleton<MenuManager>.Instance.SetSceneIdentifier(this);
		}

		castleBuilderScript = FindObjectOfType<BattleStartCastleLoader>();
		if (castleBuilderScript == null)
		{
			Debug.LogError("CastleViewerInterface: the game scene holds no BattleStartCastleLoader");
		}
		else
		{
			castleBuilderScript.Initialize(levelDetails);
			castleBuilderScript.LoadCastleLayout(playerData, false);
			SetCameraPosition();
		}

		yield return StartCoroutine(base.ScreenWillAppear());
	}

	protected virtual void Update()
	{
		if (castleBuilderScript == null || !castleBuilderScript.IsCastleLoaded || CameraManager.Instance == null)
			return;

		Camera gameCamera = CameraManager.Instance.gameCamera;
		BoxCollider bounds = castleBuilderScript.zonesBounds;

		if (Input.GetMouseButtonDown(0))
		{
			CamMovementUtils.MouseDownPosition = Input.mousePosition;
			CamMovementUtils.IsInertiaPanning = false;
		}

		if (Input.GetMouseButton(0))
		{
			if (!CamMovementUtils.IsPanningCamera && CamMovementUtils.DidMouseMoveEnoughForDrag() && !InputUtils.IsPointerOverUIOrPlayerMenuObject())
			{
				Ray ray = gameCamera.ScreenPointToRay(Input.mousePosition);
				Plane ground = new Plane(Vector3.up, castleBuilderScript.transform.position);
				float enter;
				if (ground.Raycast(ray, out enter))
					CamMovementUtils.StartCameraPan(ray, ray.GetPoint(enter));
			}

			if (CamMovementUtils.IsPanningCamera)
				CamMovementUtils.DoCameraPanning(gameCamera, bounds);
		}
		else if (CamMovementUtils.IsPanningCamera)
		{
			CamMovementUtils.IsPanningCamera = false;
			CamMovementUtils.IsInertiaPanning = true;
		}

		if (CamMovementUtils.IsInertiaPanning)
			CamMovementUtils.DoInertiaPanning(gameCamera, bounds);

		CamMovementUtils.PinchZoomProc(gameCamera.gameObject, bounds);
	}

	protected virtual void SetCameraPosition()
	{
		CameraManager.Instance.gameCamera.gameObject.SetActive(true);
		CamMovementUtils.ZoomToLevel(4, CameraManager.Instance.gameCamera.gameObject, castleBuilderScript.zonesBounds);
	}

	#endregion

	#region ACTIONS

	public virtual void BtnAction_Attack()
	{
		if (isTransitioning || Singleton<MenuManager>.Instance.__isInNavigationStackTransition)
			return;
		isTransitioning = true;

		Singleton<MenuManager>.Instance.StartCoroutine(__attack(playerData, levelDetails));
	}

	/// <summary>
	/// Adds the hero to the party, or takes it out (after an instant recovery, for example).
	/// </summary>
	public void ToggleInParty(CharacterData pCharacterData)
	{
		PlayerData myData = Singleton<GameManager>.Instance.playerData;
		int[] party = myData.PlayerPartyMembersID;
		int index = -1;
		bool isMember = myData.IsPartyMember(pCharacterData.id);
		for (int i = 0; i < party.Length; i++)
		{
			if (isMember ? party[i] == pCharacterData.id : party[i] <= 0)
			{
				index = i;
				break;
			}
		}

		if (index < 0)
		{
			AlertText.Show("Party is already full!", 2);
			return;
		}

		party[index] = isMember ? 0 : pCharacterData.id;
		PHPConnectManager.Instance.SendRequest_PutAllUserData(myData);
	}

	#endregion

	#region CO-ROUTINES

	/// <summary>
	/// Attacks the castle: the battle is loaded behind the screen swiper.
	/// </summary>
	protected IEnumerator __attack(PlayerData pPlayerData, LevelDetails pLevelDetails)
	{
		yield return Singleton<MenuManager>.Instance.screenSwipper.PlayCloseSequence();

		// a battle with a log is a PvP battle (Gameplay.IsPVP): the round fills in the attacker, loot and healths and sends it
		BattleLogEntry battleLog = new BattleLogEntry();
		battleLog.defenderID = pPlayerData.PlayerID;
		battleLog.defenderName = pPlayerData.PlayerName;
		battleLog.defendingChars = pPlayerData.PlayerPartyMembersID;
		battleLog.details = new BattleLogDetails();
		if (RevengeBattleLog != null)
		{
			battleLog.isRevengeBattle = true;
			battleLog.revengeBattleID = RevengeBattleLog.entryID;
		}
		if (!Singleton<GameManager>.Instance.LoadDungeon(pLevelDetails, battleLog, false, pPlayerData.MyCastleLayout))
		{
			isTransitioning = false;
			yield return Singleton<MenuManager>.Instance.screenSwipper.PlayOpenSequence();
		}
	}

	#endregion
}

// The Root scene as the game's inspector would have set it up: the managers the code finds with FindObjectOfType,
// in the order they wake, with the fields their start-up dereferences. Prefab references come from the prefab files.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Holds the builders of each scene the host can load: Register maps a scene name to the method
/// that makes its objects, and Build makes the Root scene. Register has to run before the first
/// Application.LoadLevel, as the start does, or no name would have a builder.
/// </summary>
public static class RootScene
{
	public static void Register()
	{
		// Root's builder is Build below, run by the start's Application.LoadLevel("Root").
		EngineLoop.RegisterScene("Root", Build);
		// An empty builder: a load of "Empty" makes no objects of its own.
		EngineLoop.RegisterScene("Empty", () => { }); // the blank scene of the soft restart
		EngineLoop.RegisterScene("Main", GameScenes.BuildMain);
		// Both builder scenes share one method; the type argument only picks the component class,
		// PlayerCastleBuilder for the player's castle and DevCastleBuilder itself for the
		// editor's.
		EngineLoop.RegisterScene("CastleBuilder", GameScenes.BuildCastleBuilder<PlayerCastleBuilder>);
		EngineLoop.RegisterScene("DevCastleBuilder", GameScenes.BuildCastleBuilder<DevCastleBuilder>);
	}

	/// <summary>
	/// Order matters in this method: the layer pairs are set before any object exists, and each
	/// field a manager's start-up reads is filled before Build returns.
	/// </summary>
	public static void Build()
	{
		// The project's collision matrix: shots pass the tap handles of heroes and monsters and hit their bodies
		foreach (string projectile in new[] { GlobalGUIValues.LAYER_PLAYER_PROJECTILE, GlobalGUIValues.LAYER_ENEMY_PROJECTILE })
			foreach (string handle in new[] { GlobalGUIValues.LAYER_PLAYER_HANDLE, GlobalGUIValues.LAYER_ENEMY_HANDLE })
				Physics.IgnoreLayerCollision(LayerMask.NameToLayer(projectile), LayerMask.NameToLayer(handle));
		// GameManager keeps this root (DontDestroyOnLoad); the cameras go with it
		GameObject managers = new GameObject("Managers");
		// Every manager goes on the one "Managers" object, so a FindObjectOfType for any of them
		// finds a component of this object.
		managers.AddComponent<Log>();
		managers.AddComponent<GameEventManager>();
		managers.AddComponent<DataManager>();
		managers.AddComponent<PHPConnectManager>();
		managers.AddComponent<NetworkUpdateManager>();
		managers.AddComponent<AssetBundleManager>();
		// The audio sources all sit on the Managers object too: one for ambience and a fixed four
		// for sound effects.
		AudioManager audio = managers.AddComponent<AudioManager>();
		audio.sourceAmbient = managers.AddComponent<AudioSource>();
		audio.sourceSFXList = new List<AudioSource>();
		for (int i = 0; i < 4; i++) audio.sourceSFXList.Add(managers.AddComponent<AudioSource>());
		ParticleManager particles = managers.AddComponent<ParticleManager>();
		// The pool parent becomes a child of Managers, so pooled particles hang under that root.
		particles.particlePoolParent = new GameObject("ParticlePool");
		particles.particlePoolParent.transform.SetParent(managers.transform);
		// Resources.Load returns null when no asset lies at that path under a Resources folder, so
		// a missing prefab leaves its field null without stopping Build.
		particles.starPowerPrefab = Resources.Load<GameObject>("ParticleManager/StarPower");
		particles.levelUpDiamondPrefab = Resources.Load<GameObject>("ParticleManager/LevelUpDiamond");
		particles.energyConsumePrefab = Resources.Load<GameObject>("ParticleManager/EnergyConsume");
		particles.gemConsumePrefab = Resources.Load<GameObject>("ParticleManager/GemConsume");
		particles.buttonGlitterPrefab = Resources.Load<GameObject>("ParticleManager/ButtonGlitter");
		particles.starExplosionSmallPrefab = Resources.Load<GameObject>("ParticleManager/StarExplosionSmall");
		particles.starExplosionMediumPrefab = Resources.Load<GameObject>("ParticleManager/StarExplosionMedium");
		particles.starExplosionLargePrefab = Resources.Load<GameObject>("ParticleManager/StarExplosionLarge");
		particles.dragonDeathSmokePrefab = Resources.Load<GameObject>("ParticleManager/DragonDeathSmoke");
		particles.playerDeathSmokePrefab = Resources.Load<GameObject>("ParticleManager/PlayerDeathSmoke");
		particles.dizzySparklesPrefab = Resources.Load<GameObject>("ParticleManager/DizzySparkles");
		particles.boostShieldEffectPrefab = Resources.Load<GameObject>("ParticleManager/BoostShieldEffect");
		particles.boostRageEffectPrefab = Resources.Load<GameObject>("ParticleManager/BoostRageEffect");
		particles.frozenEffectPrefab = Resources.Load<GameObject>("ParticleManager/FrozenEffect");
		particles.cityUpgradePrefab = Resources.Load<GameObject>("ParticleManager/CityUpgrade");
		particles.starMasteryPrefab = Resources.Load<GameObject>("ParticleManager/StarMastery");
		managers.AddComponent<ImageEffectManager>();
		managers.AddComponent<XMLLayoutManager>();
		managers.AddComponent<CraftingManager>();
		managers.AddComponent<ExpansionPackManager>();
		managers.AddComponent<AchievementManager>();
		managers.AddComponent<AdManager>();
		managers.AddComponent<IAPManager>();
		managers.AddComponent<GameCenterManager>();
		managers.AddComponent<FacebookComboManager>();
		// the tutorial steps, as the inspector lists them: prefab files under TutorialObjects/, in the order they run
		TutorialManager tutorials = managers.AddComponent<TutorialManager>();
		// Each path is loaded under TutorialObjects/ and its TutorialPanel taken; a path with no
		// prefab gives null, and GetComponent on it throws a NullReferenceException that stops
		// Build here.
		System.Func<string[], TutorialPanel[]> steps = pPaths => System.Array.ConvertAll(pPaths, p => ((GameObject)Resources.Load("TutorialObjects/" + p)).GetComponent<TutorialPanel>());
		// The arrays set the order, not the names: Part3Step1 follows Part2Step9, and in the map
		// editor's list Part4Step26 comes before Part4V2Step25.
		tutorials.singlePlayerTutorialPrefabs = steps(new[] { "SinglePlayer/Part2Step1", "SinglePlayer/Part2Step2", "SinglePlayer/Part2Step3", "SinglePlayer/Part2Step4",
			"SinglePlayer/Part2Step5", "SinglePlayer/Part2Step6", "SinglePlayer/Part2Step7", "SinglePlayer/Part2Step8",
			"SinglePlayer/Part2Step9", "SinglePlayer/Part3Step1", "SinglePlayer/Part3V2Step5" });
		tutorials.inventoryTutorialPrefabs = steps(new[] { "Inventory/Part1Step1", "Inventory/Part1Step2", "Inventory/Part1Step3", "Inventory/Part1Step4", "Inventory/Part1Step5" });
		tutorials.mapEditorTutorialPrefabs = steps(new[] {
			"MapEditor/Part3V2Step1", "MapEditor/Part3V2Step2", "MapEditor/Part3V2Step3", "MapEditor/Part4Step1",
			"MapEditor/Part4Step2", "MapEditor/Part4Step3", "MapEditor/Part4V2Step5", "MapEditor/Part4Step6",
			"MapEditor/Part4V2Step8", "MapEditor/Part4HatchCannon", "MapEditor/Part4Step9", "MapEditor/Part4ShopResourcesTab",
			"MapEditor/Part4Step9_2", "MapEditor/Part4DragGoldMine", "MapEditor/Part4Step10", "MapEditor/Part4Step11",
			"MapEditor/Part4Step12", "MapEditor/Part4Step18", "MapEditor/Part4Step19", "MapEditor/Part4Step20",
			"MapEditor/Part4Step20_2", "MapEditor/Part4ShopRoomsTab", "MapEditor/Part4V2Step21", "MapEditor/Part4V2Step21_2",
			"MapEditor/Part4V2Step22", "MapEditor/Part4Step22_2", "MapEditor/Part4ShopDecorTab", "MapEditor/Part4Step22_3",
			"MapEditor/Part4Step23", "MapEditor/Part4V2Step23", "MapEditor/Part4V2Step23_2",
			"MapEditor/Part4Step26", "MapEditor/Part4Step27", "MapEditor/Part4Step28", "MapEditor/Part4Step29",
			"MapEditor/Part4V2Step25", "MapEditor/Part4V2Step26", "MapEditor/Part4End" });
		tutorials.healingMapEditorToolTipPrefabs = steps(new[] { "HealingMapEditor/Step1", "HealingMapEditor/Step2", "HealingMapEditor/Step3", "HealingMapEditor/Step4" });
		tutorials.healingMetaMapToolTipPrefabs = steps(new[] { "HealingMetaMap/Step1", "HealingMetaMap/Step2", "HealingMetaMap/Step3", "HealingMetaMap/Step4" });
		// The owned lists start empty rather than null, so they hold no item but can be added to
		// and counted.
		InventoryManager inventory = managers.AddComponent<InventoryManager>();
		inventory.weaponsOwned = new List<WeaponData>();
		inventory.headArmoursOwned = new List<ArmourData>();
		inventory.topArmoursOwned = new List<ArmourData>();
		inventory.bottomArmoursOwned = new List<ArmourData>();
		inventory.petsOwned = new List<PetData>();
		managers.AddComponent<ChatClientManager>();
		managers.AddComponent<NotificationManager>();
		managers.AddComponent<SpriteUtils>();
		managers.AddComponent<SpriteContainer>();
		managers.AddComponent<InputUtils>();
		managers.AddComponent<FlurryManager>();
		managers.AddComponent<EtceteraComboManager>();
		// GameManager is the last manager added, after all the ones above; its sound container
		// starts with an empty clip list.
		GameManager game = managers.AddComponent<GameManager>();
		game.sfxContainer = new SFXContainer { audioClipList = new List<AudioClip>() };
		game.ratingURL = "https://play.google.com/store/apps/details?id=com.example.comic";	// the store page the title screen links to

		// Camera depths set the draw order, lowest first: background at -10, game at 0, UI at 10,
		// tutorial at 20, image effect at 30, each drawn over the ones before.
		Utilities.CameraManager cameras = Child<Utilities.CameraManager>(managers, "Cameras");
		cameras.gameCamera = NewCamera(cameras, "GameCamera", 0);
		// The tag makes this camera the one Camera.main returns.
		cameras.gameCamera.tag = "MainCamera";
		// With a pitch of 47.4 degrees forward.y is about -0.736, so zooming from height 30 to 10
		// moves the camera (10 - 30) / -0.736, about 27.2 units along its view.
		cameras.gameCamera.transform.localEulerAngles = new Vector3(47.4f, 45, 0);	// looks down at the castle (the builder divides by forward.y)
		cameras.uiCamera = NewCamera(cameras, "UICamera", 10);
		cameras.tutorialCamera = NewCamera(cameras, "TutorialCamera", 20);
		cameras.bgCamera = NewCamera(cameras, "BackgroundCamera", -10);
		// This camera hangs under Cameras with the others but is kept on ImageEffectManager, not
		// on the CameraManager.
		managers.GetComponent<ImageEffectManager>().imageEffectCam = NewCamera(cameras, "ImageEffectCamera", 30);

		// MenuManager gets a root of its own, outside Managers.
		MenuManager menu = new GameObject("MenuManager").AddComponent<MenuManager>();
		menu.heroPreviewStagePrefabName = "InterfaceObjects_New/HeroPreviewStage";
		menu.gameObject.AddComponent<Canvas>();
		// The EventSystem sits under the menu's canvas; UI input such as button clicks goes
		// through an EventSystem in the scene.
		Child<EventSystem>(menu.gameObject, "EventSystem");
		// The swiper is made at the top level and then moved under MenuManager.
		CloudScreenSwiper swiper = new GameObject("ScreenSwiper").AddComponent<CloudScreenSwiper>();
		swiper.transform.SetParent(menu.transform);
		swiper.transparentBackground = Child<Image>(swiper.gameObject, "TransparentBackground");
		swiper.loadingImage = Child<CanvasGroup>(swiper.gameObject, "LoadingImage");
		swiper.whiteBackground = Child<CanvasGroup>(swiper.gameObject, "WhiteBackground");
		swiper.loadingGroup = Child<CanvasGroup>(swiper.gameObject, "LoadingGroup");
		menu.screenSwipper = swiper;
		menu.backgroundObject = Child<Image>(menu.gameObject, "Background");
		// The background's Animator has no controller set here.
		menu.backgroundObject.gameObject.AddComponent<Animator>();

		// The title screen is the only screen made here, with a Canvas of its own.
		GameTitleInterface title = Child<GameTitleInterface>(menu.gameObject, "Panel_GameTitle");
		title.gameObject.AddComponent<Canvas>();
		// Each splash holder gets a CanvasGroup as well as its Image; the sprite list starts
		// empty.
		title.splashHolder1 = Child<Image>(title.gameObject, "SplashHolder1").gameObject;
		title.splashHolder1.AddComponent<CanvasGroup>();
		title.splashHolder2 = Child<Image>(title.gameObject, "SplashHolder2").gameObject;
		title.splashHolder2.AddComponent<CanvasGroup>();
		title.spriteList = new List<Sprite>();
	}

	/// <summary>
	/// Unlike GameScenes.Child, this one always adds a new T, so it suits only components an empty
	/// object lacks, never Transform.
	/// </summary>
	static T Child<T>(GameObject pParent, string pName) where T : Component
	{
		GameObject go = new GameObject(pName);
		go.transform.SetParent(pParent.transform);
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A camera as a named child of the given component's object, at the given depth.
	/// </summary>
	static Camera NewCamera(Component pParent, string pName, float pDepth)
	{
		Camera cam = Child<Camera>(pParent.gameObject, pName);
		cam.depth = pDepth;
		return cam;
	}
}

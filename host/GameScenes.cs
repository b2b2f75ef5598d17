// The scenes "Main" (the battle, and the stage of the castle viewer and hero screens), "CastleBuilder" (the player's castle)
// and "DevCastleBuilder" (the level editor's castle) as the game's inspector would have set them up: just the objects the code
// finds in them, with the values the code needs. Everything here goes with the next scene load.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class GameScenes
{
	// The room grid shared by the three scenes: a 100 x 100 floor at the origin in 10 x 10 room tiles, so that the layouts'
	// tiles 44 (dock), 45 (heart) and 46 sit side by side at the grid's centre.
	static readonly Vector3 FLOOR_SIZE = new Vector3(100, 0.1f, 100);
	static readonly Vector3 DOCK_TILE_POSITION = new Vector3(-5, 0, -5);
	static readonly Vector3 CAMERA_ANGLES = new Vector3(47.4f, 45, 0);	// looking along -Gameplay.CAMERA_OFFSET

	public static void BuildMain()
	{
		GameObject battle = new GameObject("Gameplay");
		Transform actors = Child<Transform>(battle, "Actors");
		BattleStartCastleLoader castleLoader = battle.AddComponent<BattleStartCastleLoader>();	// also the battle's GameplayCastleLoader
		castleLoader.zonesBounds = Castle(castleLoader);
		castleLoader.actorsParent = actors;
		battle.AddComponent<ProjectileManager>();
		DamageIndicatorManager damageIndicators = new GameObject("DamageIndicatorManager").AddComponent<DamageIndicatorManager>();
		damageIndicators.damageIndicatorPool = new List<Text>();
		damageIndicators.damageIndicatorPrefab = Child<Text>(damageIndicators.gameObject, "DamageIndicator");	// the pool's template
		damageIndicators.damageIndicatorPrefab.gameObject.SetActive(false);
		HitFlashesManager hitFlashes = new GameObject("HitFlashesManager").AddComponent<HitFlashesManager>();
		hitFlashes.hitFlashesPool = new List<Animator>();
		hitFlashes.hitFlashPrefab = Child<Animator>(hitFlashes.gameObject, "HitFlash");
		hitFlashes.hitFlashPrefab.gameObject.SetActive(false);

		CameraContainer cameraRig = new GameObject("GameWorldCameraRig").AddComponent<CameraContainer>();
		cameraRig.transform.position = DOCK_TILE_POSITION + Gameplay.CAMERA_OFFSET;
		cameraRig.camerasParent = Child<Transform>(cameraRig.gameObject, "Cameras");
		cameraRig.gameWorldCam = Child<Camera>(cameraRig.camerasParent.gameObject, "GameWorldCamera");
		cameraRig.gameWorldCam.transform.localEulerAngles = CAMERA_ANGLES;
		cameraRig.uiWorldCam = Child<Camera>(cameraRig.camerasParent.gameObject, "UIWorldCamera");
		cameraRig.uiWorldCam.transform.localEulerAngles = CAMERA_ANGLES;
		cameraRig.bounds = castleLoader.zonesBounds;	// the battle camera's zoom and pan stay inside the castle's bounds

		// the round's class: a validation round (the player's own castle) runs as a ValidationRound
		Gameplay gameplay = GameManager.Instance.gameRoundData.curLevelDetails.isOwnPlayerCastle ? battle.AddComponent<ValidationRound>() : battle.AddComponent<Gameplay>();
		gameplay.gameWorldCamContainer = cameraRig;
		gameplay.dragLineRenderer = Child<LineRenderer>(battle, "DragLine");
		gameplay.groundPlane = Child<Transform>(battle, "GroundPlane");
		gameplay.actorsParent = actors;
		gameplay.playerSpawnPoints = new Transform[] { Child<Transform>(battle, "PlayerSpawnPoint") };
		gameplay.playerSpawnPoints[0].position = DOCK_TILE_POSITION;
		gameplay.sfxContainer = new SFXContainer { audioClipList = new List<AudioClip>() };
	}

	// "CastleBuilder" holds a PlayerCastleBuilder (its changes go to the server), "DevCastleBuilder" a plain DevCastleBuilder.
	public static void BuildCastleBuilder<T>() where T : DevCastleBuilder
	{
		GameObject root = new GameObject("CastleBuilder");
		T builder = root.AddComponent<T>();
		builder.zonesBounds = Castle(builder);
		builder.actorsParent = Child<Transform>(root, "Actors");

		builder.builderArrows = Child<BuilderArrows>(root, "BuilderArrows");
		builder.builderArrows.northArrow = Child<Transform>(builder.builderArrows.gameObject, "NorthArrow").gameObject;
		builder.builderArrows.eastArrow = Child<Transform>(builder.builderArrows.gameObject, "EastArrow").gameObject;
		builder.builderArrows.southArrow = Child<Transform>(builder.builderArrows.gameObject, "SouthArrow").gameObject;
		builder.builderArrows.westArrow = Child<Transform>(builder.builderArrows.gameObject, "WestArrow").gameObject;
		builder.builderArrows.gameObject.SetActive(false);
	}

	// The castle's ground under a loader: spawn point, walkable floor, grid tiles; returns the camera bounds box.
	static BoxCollider Castle(CastleLoader pLoader)
	{
		pLoader.castleSpawnPoint = Child<Transform>(pLoader.gameObject, "CastleSpawnPoint");
		pLoader.floorCollider = Child<BoxCollider>(pLoader.gameObject, "Floor");
		pLoader.floorCollider.size = FLOOR_SIZE;
		pLoader.floorCollider.center = new Vector3(0, -FLOOR_SIZE.y / 2, 0);
		pLoader.floorCollider.gameObject.layer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_WALKABLE);
		pLoader.roomGridTilePrefab = Resources.Load<GameObject>("CastleBuilder/GridTile");
		pLoader.gridTilePrefab = pLoader.roomGridTilePrefab;

		BoxCollider zonesBounds = Child<BoxCollider>(pLoader.gameObject, "CameraBounds");	// heights 10-40 over the floor
		zonesBounds.center = new Vector3(0, 25, 0);
		zonesBounds.size = new Vector3(FLOOR_SIZE.x, 30, FLOOR_SIZE.z);
		zonesBounds.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		return zonesBounds;
	}

	static T Child<T>(GameObject pParent, string pName) where T : Component
	{
		GameObject go = new GameObject(pName);
		go.transform.SetParent(pParent.transform, false);	// at its parent's place, as the inspector makes children
		T component = go.GetComponent<T>();	// a Transform is there already
		return component != null ? component : go.AddComponent<T>();
	}
}

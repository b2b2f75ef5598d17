/*
 * Sets up the world map screen. On appear, each child zone gets its zone details and the total
 * star count is shown. Zone selection closes this screen and asks the 2D meta map to change zones.
 * The castle editor button opens only from the unlock level up.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldMapWindow : Panel
{
	[Header("Control Refs")]
	public TextMeshProUGUI starCountText;
	public Button castleButton;

	WorldMapZone[] worldMapZones;

	MetaMap2dInterface metaMap2dInterface;

	public override void Initialize()
	{
		// The 2D map interface is looked up once here. GoToZone depends on it and logs an error if
		// it was not found.
		metaMap2dInterface = FindObjectOfType<MetaMap2dInterface>();
		if (metaMap2dInterface == null) Debug.LogError("Could not find MetaMap2dInterface");

		base.Initialize();
	}

	public override IEnumerator ScreenWillAppear()
	{
		int totalStarCount = GameManager.Instance.playerData.GetTotalStarCount();
		worldMapZones = GetComponentsInChildren<WorldMapZone>();

		for (int i = 0; i < worldMapZones.Length; i++)
		{
			// Each zone is matched to its details by zone id. If no entry matches, Find passes
			// null to Initialize.
			ZoneDetails zoneDetails = DataManager.Instance._zoneDetailsList.Find(x => x.zoneID == worldMapZones[i].zoneID);
			worldMapZones[i].Initialize(zoneDetails, this);
		}

		starCountText.text = "" + totalStarCount;
		// The button is only interactable from the unlock level upward.
		// BtnAction_GoToCastleBuilder repeats the check, so calling it directly cannot bypass the
		// level gate.
		castleButton.interactable = GameManager.Instance.playerData.PlayerLevel >= GameManager.CASTLE_EDITOR_UNLOCK_LEVEL;

		yield return StartCoroutine(base.ScreenWillAppear());
	}

	public void GoToZone(int zoneID)
	{
		if (metaMap2dInterface != null)
		{
			// This window is popped before the zone change, so the map underneath is the top
			// screen while it switches.
			MenuManager.Instance.PopScreen(true);
			metaMap2dInterface.ChangeZones(zoneID);
		}
		else
		{
			Debug.LogError("Could not find MetaMap2dInterface");
		}
	}

	public void BtnAction_GoToCastleBuilder()
	{
		if (GameManager.Instance.playerData.PlayerLevel < GameManager.CASTLE_EDITOR_UNLOCK_LEVEL)
			return;

		if (GameManager.Instance.IsDevLevelEditorActive)
		{
			PopScreen();
			MenuManager.Instance.DisplayLevelEditorLevelSelectWindow();
		}
		else
		{
			MenuManager.Instance.PopToScreen(typeof(MapEditorInterface), true, true);
		}
	}
}

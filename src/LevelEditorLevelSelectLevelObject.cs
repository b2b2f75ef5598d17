using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A row of the dev level editor's level list: the level's id and name. Picking it opens the level's castle in the dev castle builder.</summary>
public class LevelEditorLevelSelectLevelObject : MonoBehaviour
{
	public Text textLevelName;

	private LevelDetails levelDetails;

	public void Initialize(LevelDetails pLevelDetails)
	{
		levelDetails = pLevelDetails;
		if (textLevelName != null)
			textLevelName.text = pLevelDetails.levelID + ": " + pLevelDetails.levelName;
	}

	public void BtnAction_SelectLevel()
	{
		Singleton<MenuManager>.Instance.StartCoroutine(__OpenLevel(levelDetails));
	}

	// The level's layout is fetched as the level start does, the list closes, and a castle builder in level editor mode
	// (MapEditorInterface.Initialize with pDevLevelEditor, so the "DevCastleBuilder" scene) opens on it.
	private static IEnumerator __OpenLevel(LevelDetails pLevelDetails)
	{
		yield return Singleton<MenuManager>.Instance.StartCoroutine(Singleton<XMLLayoutManager>.Instance.__LoadCastleLayout(pLevelDetails.levelID));
		Singleton<MenuManager>.Instance.PopScreen();
		Singleton<MenuManager>.Instance.PushToScreenWithScreenName("Panel_CastleBuilder", true, delegate(Panel pPanel) {
			((MapEditorInterface)pPanel).Initialize(pLevelDetails, true);
		});
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>A row of the dev level editor's level list: the level's id and name.</summary>
public class LevelEditorLevelSelectLevelObject : MonoBehaviour
{
	public Text textLevelName;

	public void Initialize(LevelDetails pLevelDetails)
	{
		if (textLevelName != null)
			textLevelName.text = pLevelDetails.levelID + ": " + pLevelDetails.levelName;
	}
}

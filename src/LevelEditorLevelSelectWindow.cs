/*
 * Fills the level-select panel with one icon per entry in DataManager's level-details list,
 * parents each under objParent and hands it its entry.
 */
using UnityEngine;

public class LevelEditorLevelSelectWindow : Panel {
	
	public Transform objParent;
	
	public override void Initialize ()
	{
		base.Initialize ();
		for (int i =0; i< DataManager.Instance._levelDetailsList.Count; i++)
		{
			GameObject objIcon = Instantiate(Resources.Load("InterfaceObjects_New/LevelEditorLevelSelectLevelObject"), Vector3.zero, Quaternion.identity) as GameObject;
			objIcon.transform.SetParent(objParent);
			// Reset scale after reparenting, because SetParent keeps world scale and could leave
			// the icon distorted.
			objIcon.transform.localScale = Vector3.one;
			LevelEditorLevelSelectLevelObject code = objIcon.GetComponent<LevelEditorLevelSelectLevelObject>();
			if(code != null)
			{
				code.Initialize(DataManager.Instance._levelDetailsList[i]);
			}
		}
		
	}
}

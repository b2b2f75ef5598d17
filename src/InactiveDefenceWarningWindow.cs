/*
 * Button handler that starts play through the map editor interface, if one exists in the scene.
 */
using UnityEngine;

public class InactiveDefenceWarningWindow : Panel
{
    public void BtnAction_PlayCastle()
    {
        MapEditorInterface _mapEditorInterface = FindObjectOfType<MapEditorInterface>();
        if (_mapEditorInterface)
        {
            _mapEditorInterface.BtnAction_Play();
        }
    }
}

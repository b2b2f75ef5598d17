using UnityEngine;

/// <summary>
/// Helper class that can be attached to any scene and has an ID. Used on external scenes to manage different levels/interfaces
/// </summary>
public class SceneIdentifier : MonoBehaviour
{
    public Panel panel;
    public string idString = string.Empty;
}

// Stands in for the Unity engine's UI: layout components holding their settings (no layout is computed).
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
public class LayoutElement : UIBehaviour {
	public float minWidth { get; set; } = -1f;
	public float minHeight { get; set; } = -1f;
}
}

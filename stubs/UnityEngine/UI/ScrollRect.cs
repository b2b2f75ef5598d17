// Stands in for the Unity engine's UI: ScrollRect holding its content and scroll positions (no layout is computed).
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
public class ScrollRect : UIBehaviour {
	public RectTransform content { get; set; }
	public float horizontalNormalizedPosition { get; set; }
	public float verticalNormalizedPosition { get; set; }
}
}

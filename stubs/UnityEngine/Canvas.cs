// Stands in for the Unity engine: Canvas and CanvasGroup. Nothing is drawn.
namespace UnityEngine {
public class Canvas : Behaviour {
	public int sortingOrder { get; set; }
	public bool overrideSorting { get; set; }
	public Camera worldCamera { get; set; }
	public static void ForceUpdateCanvases() {}
}
public class CanvasGroup : Component {
	public float alpha { get; set; } = 1f;
	public bool interactable { get; set; } = true;
	public bool blocksRaycasts { get; set; } = true;
}
}

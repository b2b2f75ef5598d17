// Stands in for the Unity engine's UI: the EventSystem (no input modules: nothing is polled; events reach objects through ExecuteEvents).
using System.Collections.Generic;
namespace UnityEngine.EventSystems {
public class EventSystem : UIBehaviour {
	static EventSystem s_Current;
	// The last enabled event system, or the first one found.
	public static EventSystem current { get { if (!s_Current) s_Current = FindObjectOfType<EventSystem>(); return s_Current; } }
	void OnEnable() { s_Current = this; }
	// No raycaster finds anything: the results are left empty.
	public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
}
public struct RaycastResult {
	public GameObject gameObject { get; set; }
}
public class BaseEventData {
	public BaseEventData(EventSystem eventSystem) {}
}
public class PointerEventData : BaseEventData {
	public PointerEventData(EventSystem eventSystem) : base(eventSystem) {}
	public Vector2 position { get; set; }
}
public interface IEventSystemHandler {}
public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
public static class ExecuteEvents {
	public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
	public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
	// Calls the handler on each active and enabled component of the target that implements it; true when one did.
	public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
		if (target == null || !target.activeInHierarchy) return false;
		bool handled = false;
		foreach (Component c in target.GetComponents<Component>()) {
			if (!(c is T) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
			functor((T)(object)c, eventData); handled = true;
		}
		return handled;
	}
}
}

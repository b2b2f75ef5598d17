// Stands in for the Unity engine's UI: EventTrigger, a behaviour that receives the pointer and drag events (it holds no trigger entries here).
namespace UnityEngine.EventSystems {
public class EventTrigger : MonoBehaviour, IPointerClickHandler, IPointerUpHandler, IBeginDragHandler {
	public virtual void OnPointerClick(PointerEventData eventData) {}
	public virtual void OnPointerUp(PointerEventData eventData) {}
	public virtual void OnBeginDrag(PointerEventData eventData) {}
}
}

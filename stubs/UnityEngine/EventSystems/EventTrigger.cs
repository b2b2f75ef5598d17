// Stands in for the Unity engine's UI: EventTrigger, a behaviour that receives the pointer and drag events (it holds no trigger entries here).
namespace UnityEngine.EventSystems {
public class EventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
	public virtual void OnPointerClick(PointerEventData eventData) {}
	public virtual void OnPointerDown(PointerEventData eventData) {}
	public virtual void OnPointerUp(PointerEventData eventData) {}
	public virtual void OnPointerEnter(PointerEventData eventData) {}
	public virtual void OnPointerExit(PointerEventData eventData) {}
	public virtual void OnBeginDrag(PointerEventData eventData) {}
	public virtual void OnDrag(PointerEventData eventData) {}
	public virtual void OnEndDrag(PointerEventData eventData) {}
}
}

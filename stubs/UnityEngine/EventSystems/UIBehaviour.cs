// Stands in for the Unity engine's UI: UIBehaviour, the base of the UI components.
namespace UnityEngine.EventSystems {
public abstract class UIBehaviour : MonoBehaviour {
	public virtual bool IsActive() { return isActiveAndEnabled; }
}
}

// Stands in for the Unity engine's UI: GraphicRaycaster (no pointer input is polled, so it finds nothing).
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
public class GraphicRaycaster : UIBehaviour {}
}

// Stands in for the Unity engine's UI: PhysicsRaycaster (there is no physics world, so it finds nothing).
namespace UnityEngine.EventSystems {
public class PhysicsRaycaster : UIBehaviour {}
}

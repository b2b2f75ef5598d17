/*
 * Base for screen components that pass navigation requests to MenuManager.Instance. Subclasses may
 * override either call.
 */
using UnityEngine;

public class View : MonoBehaviour {

    public virtual void PushToScreen(Panel screenPrefab){
        MenuManager.Instance.PushToScreenWithPrefab(screenPrefab);
    }

    public virtual void PresentModalScreen(Panel screenPrefab){
        MenuManager.Instance.PresentModalScreenWithPrefab(screenPrefab);
    }
}

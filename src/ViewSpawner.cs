/*
 * Replaces this placeholder UI object with an instance of screenPrefab. The new screen takes the
 * placeholder's parent, sibling slot and RectTransform layout. Spawning happens in Awake when
 * automaticallySpawn is set, or through an explicit SpawnScreen call. hasSpawned stops a second
 * instance.
 */
using UnityEngine;

public class ViewSpawner : MonoBehaviour {

    public GameObject screenPrefab;
    public bool automaticallySpawn = true;
    bool hasSpawned;

    // Use this for initialization
    void Awake () {
        if(automaticallySpawn){
            SpawnScreen();
        }
    }

    public void SpawnScreen(){
        // Returns early after the first call, so one placeholder never spawns two screens.
        if(hasSpawned) {return;}
        hasSpawned = true;

        //Save transform values.
        RectTransform thisRecTransform = (RectTransform)transform;
        // The layout is read into locals before the placeholder is destroyed, and later applied to
        // the new screen.
        Vector2 anchorMax = thisRecTransform.anchorMax;
        Vector2 anchorMin = thisRecTransform.anchorMin;
        Vector2 offsetMax = thisRecTransform.offsetMax;
        Vector2 offsetMin = thisRecTransform.offsetMin;
        Vector2 pivot = thisRecTransform.pivot;
        Quaternion rotation = thisRecTransform.rotation;
        Vector3 localScale = thisRecTransform.localScale;

        //Spawn new screen.
        GameObject newScreen = (GameObject)Object.Instantiate(screenPrefab, Vector3.zero, Quaternion.identity);
        newScreen.transform.parent = transform.parent;
        // Taking the placeholder's index pushes the placeholder one slot later, so the new screen
        // keeps its draw order.
        newScreen.transform.SetSiblingIndex(transform.GetSiblingIndex());
        // Unity's Destroy takes effect after the current frame's update, so the rest of this
        // method still runs.
        Destroy(gameObject);

        //Copy over tranformn values.
        RectTransform newRecTransform = (RectTransform)newScreen.transform;
        // Anchors are set before offsets because offsets are measured relative to the anchors.
        newRecTransform.anchorMax = anchorMax;
        newRecTransform.anchorMin = anchorMin;
        newRecTransform.offsetMax = offsetMax;
        newRecTransform.offsetMin = offsetMin;
        newRecTransform.pivot = pivot;
        newRecTransform.rotation = rotation;
        newRecTransform.localScale = localScale;
    }
}

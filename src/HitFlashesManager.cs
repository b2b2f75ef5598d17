/*
 * Keeps a pool of hit-flash animators parented under one scene object. Start fills the pool and
 * hides every entry. GetFlash hands out an inactive entry, or instantiates a new one when all are
 * busy. A coroutine on this manager then shows the flash at the requested spot, plays it, and
 * hides it again after 0.3 seconds, which returns it to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HitFlashesManager : MonoBehaviour {
    public static int DEFAULT_NUMBER_OF_INSTANCES = 5;
    public List<Animator> hitFlashesPool;
    public Animator hitFlashPrefab;
    private static HitFlashesManager _instance;

    #region Properties
    /// <summary>
    /// Found lazily with FindObjectOfType on first access and cached; if the scene has none it logs
    /// a message and returns null.
    /// </summary>
    public static HitFlashesManager Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(HitFlashesManager)) as HitFlashesManager;

                if (_instance == null) {
                    Debug.Log("Could not locate a HitFlashesManager object. You must have exactly one HitFlashesManager in the scene.");
                }
            }
            return _instance;
        }
    }
    #endregion

    #region Unity Methods
    public void Start() {
        Initialize();
    }
    #endregion

    #region Initialization
    public void Initialize() {
        for (int i = 0; i < DEFAULT_NUMBER_OF_INSTANCES; i++) {
            CreateFlash();
        }

        // Walks the whole list, so entries assigned before the new ones were added are hidden too.
        foreach (Animator flash in hitFlashesPool) {
            flash.gameObject.SetActive(false);
        }
    }
    #endregion

    public Animator GetFlash(Vector3 pPosition, float pScale = 1f, Vector3 pRotation = default(Vector3)) {
        Animator anim = null;

        bool hasFound = false;
        // The loop has no break, so the last inactive entry in the list is the one chosen.
        for (int i = 0; i < hitFlashesPool.Count; i++) {
            if (!hitFlashesPool[i].gameObject.activeInHierarchy) {
                hasFound = true;
                anim = hitFlashesPool[i];
            }
        }
        if (!hasFound) {
            anim = CreateFlash();
        }

        // The coroutine runs on this manager, so the flash stays out of the pool for 0.3 seconds
        // whatever the caller does with the returned reference.
        StartCoroutine(__GetFlash(anim, pPosition, pScale, pRotation));

        return anim;
    }
    private IEnumerator __GetFlash(Animator pObject, Vector3 pPosition, float pScale, Vector3 pRotation) {
        pObject.gameObject.SetActive(true);
        pObject.Play("Hit");
        pObject.transform.position = pPosition;
        pObject.transform.localScale = Vector3.one * pScale;
        pObject.transform.localEulerAngles = pRotation;
        yield return new WaitForSeconds(0.3f);
        pObject.gameObject.SetActive(false);
    }

    public Animator CreateFlash() {
        GameObject go = Instantiate(hitFlashPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
        // Passing false keeps the local values, so the new flash sits at the manager's local
        // origin until __GetFlash moves it.
        go.transform.SetParent(transform, false);
        Animator anim = go.GetComponent<Animator>();
        hitFlashesPool.Add(anim);

        return anim;
    }
}

/*
 * Spawns a narrator model from Resources/InterfaceObjects/NarrativeCharacter under modelSpawnPoint
 * and plays named animations on its Animator. Initialize runs at most once because of _isInited.
 * Start calls it, and other screens can call it earlier to play a clip right away. After setup,
 * each OnEnable replays "Gesture".
 */
using UnityEngine;
using UnityEngine.UI;

public class NarrativeModelControl : MonoBehaviour
{
    /// <summary>
    /// The number of "Celebatory" clips, numbered from 1.
    /// </summary>
    public static int               TOTAL_CELEBATORY_ANIMATIONS = 2;

    public Transform                modelSpawnPoint;
    public Animator                 narAnimator;
    /// <summary>
    /// When true, the spawned model takes modelSpawnPoint's layer and so do all of its children.
    /// </summary>
    public bool                     useParentLayer;

    private GameObject              narrativeModel;
    private bool _isInited;

    #region Accessors

    public bool IsInited
    {
        get { return _isInited; }
    }

    #endregion Accessors


    #region activated/deactivated lifecycle Methods;

    public void OnEnable()
    {
        if (_isInited == true)
        {
            PlayAnimation("Gesture");
        }
    }

    #endregion activated/deactivated lifecycle Methods;


    public void Start()
    {
        Initialize();

    }

    public void Initialize()
    {
        if (_isInited == true) { return; }


        // The model sits at the spawn point's origin at unit scale, turned 130 degrees around Y.
        narrativeModel = Instantiate(Resources.Load("InterfaceObjects/NarrativeCharacter"), modelSpawnPoint.position, modelSpawnPoint.rotation) as GameObject;
        narrativeModel.transform.SetParent(modelSpawnPoint, false);
        narrativeModel.transform.localPosition = Vector3.zero;
        narrativeModel.transform.localScale = Vector3.one;
        narrativeModel.transform.localEulerAngles = new Vector3(0, 130, 0);

        narAnimator = narrativeModel.GetComponentInChildren<Animator>();
        PlayAnimation("Gesture");

        if (useParentLayer == true)
        {
            _SetLayerRecursively(narrativeModel, modelSpawnPoint.gameObject.layer);
        }

        _isInited = true;
    }

    public void PlayAnimation(string pAnimName)
    {
        // Looks up the Animator again when none is cached.
        if (narAnimator == null)
        {
            narAnimator = narrativeModel.GetComponentInChildren<Animator>();
        }

        if (narAnimator != null)
        {
            narAnimator.Play(pAnimName);
        }
    }

    public void PlayRandomCelebatoryAnim()
    {
        // Random.Range with integers excludes its maximum, so a total of 2 picks "Celebatory1" or
        // "Celebatory2".
        int randomCelebeAnimIndex = Random.Range(1, TOTAL_CELEBATORY_ANIMATIONS + 1);
        PlayAnimation("Celebatory" + randomCelebeAnimIndex);
    }

    void _SetLayerRecursively(GameObject parent, int layer)
    {
        parent.layer = layer;

        foreach (Transform child in parent.transform)
        {
            _SetLayerRecursively(child.gameObject, layer);
        }
    }
}

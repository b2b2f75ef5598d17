/*
 * Sweeps a grid of randomly chosen prefabs across the screen as a transition cover. Initialize
 * spawns one copy per grid cell and parks it off-screen, then IntroSequence tweens each copy into
 * its cell with HOTween, StillSequence holds the cover until a level load ends and AllowOutro is
 * set, and OutroSequence flies the copies upward and hides them. Initialize must run before
 * IntroSequence, since every later step indexes _assetsList. ScreenHidden and IsSequenceFinished
 * let outside code poll the progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Holoville.HOTween;

public class ScreenSwipper : MonoBehaviour
{
    public GameObject[] assets;
    /// <summary>
    /// Grid columns (x) and rows (y); the loops run while the counter is below each float, so the
    /// asset count is their product rounded up per axis.
    /// </summary>
    public Vector2 numberOfAssetsToSpawn;
    public float introDuration;
    public float stillDuration;
    public float outroDuration;

    public Camera cameraToRenderOn;
    public Transform assetsParent;
    public float scaleMultiplier;
    public float delayBetweenObjects;


    protected List<GameObject> _assetsList;

    public bool ScreenHidden { get { return _sequenceInStill; } }
    public bool IsSequenceFinished { get { return _sequenceFinished; } }
    /// <summary>
    /// Assigning any value, even false, lets the outro start.
    /// </summary>
    public bool AllowOutro { set { _canFinish = true; } }

    protected bool _sequenceInStill;
    protected bool _sequenceFinished;
    protected bool _canFinish;
    
    public virtual void Initialize()
    {
        float screenSplitX = Screen.width / numberOfAssetsToSpawn.x;
        float screenSplitY = Screen.height / numberOfAssetsToSpawn.y;

        _sequenceInStill = false;
        _sequenceFinished = false;
        _canFinish = false;

        _assetsList = new List<GameObject>();
        for (int i = 0; i < numberOfAssetsToSpawn.x; i++)
        {
            for (var j = 0; j < numberOfAssetsToSpawn.y; j++)
            {
                // The integer overload excludes the upper bound, so this is always a valid prefab
                // index.
                int index = Random.Range(0, assets.Length);
                _assetsList.Add((GameObject)Instantiate(assets[index]));
                _assetsList[_assetsList.Count - 1].transform.parent = assetsParent;
                // Each copy starts from its prefab's local position, with its scale multiplied
                // once per spawn.
                _assetsList[_assetsList.Count - 1].transform.localPosition = assets[index].transform.localPosition;
                _assetsList[_assetsList.Count - 1].transform.localScale *= scaleMultiplier;
            }
        }

        ShuffleAssetsPosition();
    }

    /// <summary>
    /// Fills _assetsList in the same column-then-row order that Initialize used, so it needs the
    /// list filled first.
    /// </summary>
    protected virtual void ShuffleAssetsPosition()
    {
        //Random assets correct layout
        float screenSplitX = Screen.width / numberOfAssetsToSpawn.x;
        float screenSplitY = Screen.height / numberOfAssetsToSpawn.y;

        int index = 0;
        for (int i = 0; i < numberOfAssetsToSpawn.x; i++)
        {
            for (var j = 0; j < numberOfAssetsToSpawn.y; j++)
            {
                // Integer overloads give an angle of -120..119 degrees and a distance of
                // 1200..1999 pixels from the screen's bottom-left corner, which puts each asset
                // outside the visible area before it animates in.
                float angle = Random.Range(-120, 120);
                float distance = Random.Range(1200, 2000);
                _assetsList[index].transform.position = cameraToRenderOn.ScreenToWorldPoint(new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad) * distance, Mathf.Cos(angle * Mathf.Deg2Rad) * distance));
                // Keeps every asset at the depth of the first prefab, whatever depth
                // ScreenToWorldPoint returned.
                _assetsList[index].transform.position = new Vector3(_assetsList[index].transform.position.x, _assetsList[index].transform.position.y, assets[0].transform.position.z);

                angle = Random.Range(0, 360);
                _assetsList[index].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
                index++;
            }
        }
    }

    public virtual void IntroSequence()
    {
        StartCoroutine(__IntroSequence());
    }

    public virtual IEnumerator __IntroSequence()
    {
        //Random assets correct layout
        float screenSplitX = Screen.width / numberOfAssetsToSpawn.x;
        float screenSplitY = Screen.height / numberOfAssetsToSpawn.y;

        _sequenceFinished = false;
        _sequenceInStill = false;
        _canFinish = false;

        // Re-parks the assets off-screen so a repeated intro always starts from outside.
        ShuffleAssetsPosition();

        ShowAllAssets();
        int index = 0;
        for (int i = 0; i < numberOfAssetsToSpawn.x; i++)
        {
            for (var j = 0; j < numberOfAssetsToSpawn.y; j++)
            {
                //Animate positions
                float angle = Random.Range(-120, 120);
                float distance = Random.Range(1000, 2000);
                // Screen.width is added and then subtracted, so the target is the cell corner plus
                // jitter; with a 1920-pixel-wide screen and 4 columns, column 2 lands at x = 960 +
                // 30..89 pixels.
                Vector3 newPos = cameraToRenderOn.ScreenToWorldPoint(new Vector3(Screen.width + (screenSplitX * i) + Random.Range(30, 90), screenSplitY * j + Random.Range(0, 60))
                                                                                - new Vector3(Screen.width, 0, 0));
                newPos = new Vector3(newPos.x, newPos.y, assets[0].transform.position.z);
                HOTween.To(_assetsList[index].transform, introDuration, "position", newPos);
                angle = Random.Range(0, 360);

                Quaternion newRot = Quaternion.Euler(new Vector3(0, 0, angle));
                HOTween.To(_assetsList[index].transform, introDuration, "localRotation", newRot);

                // Staggers the tweens so the assets arrive one after another, not all at once.
                yield return new WaitForSeconds(delayBetweenObjects);
                index++;
            }
        }

        //Play the sound of the clouds moving into the center
        Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip("CloudTranny"), AudioPriority.Menu, 0.05f, false);

        // Waits out the last tween before the screen counts as covered.
        yield return new WaitForSeconds(introDuration);

        StillSequence();
    }

    protected virtual void StillSequence ()
    {
        StartCoroutine(__StillSequence());
    }

    protected virtual IEnumerator __StillSequence ()
    {
        // From here ScreenHidden reports true.
        _sequenceInStill = true;

        yield return new WaitForSeconds(stillDuration);

        // Holds the cover while a level is still loading, even after stillDuration has passed.
        while(Application.isLoadingLevel)
        {
            yield return new WaitForEndOfFrame();
        }

        // Stays covered until a caller sets AllowOutro.
        while(!_canFinish)
        {

            yield return new WaitForEndOfFrame();
        }
        OutroSequence();
    }

    protected virtual void OutroSequence ()
    {
        StartCoroutine(__OutroSequence());
    }

    protected virtual IEnumerator __OutroSequence ()
    {
        _sequenceInStill = false;

        for (var i = 0; i < _assetsList.Count; i++)
        {
            Vector3 screenPos = cameraToRenderOn.WorldToScreenPoint(_assetsList[i].transform.position);
            // The random sideways offset and the full screen height are both scaled by 1.2, so on
            // a 1080-pixel-high screen each asset ends 1296 pixels above where it was.
            Vector3 newPos = cameraToRenderOn.ScreenToWorldPoint(screenPos + new Vector3(Random.Range(-200, 200), Screen.height, 0) * 1.2f);
            newPos = new Vector3(newPos.x, newPos.y, assets[0].transform.position.z);
            HOTween.To(_assetsList[i].transform, outroDuration, "position", newPos);

            yield return new WaitForSeconds(delayBetweenObjects);
        }

        // Waits for the last tween to finish before flagging completion and deactivating the
        // assets.
        yield return new WaitForSeconds(outroDuration);

        _sequenceFinished = true;
        HideAllAssets();
    }

    public virtual void ShowAllAssets()
    {
        for (var i = 0; i < _assetsList.Count; i++)
            _assetsList[i].SetActive(true);
    }

    public virtual void HideAllAssets()
    {
        for (var i = 0; i < _assetsList.Count; i++)
            _assetsList[i].SetActive(false);
    }
}

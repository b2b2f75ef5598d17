/*
 * An edit-mode component that passes four commands on to the CloudScreenSwiper on the same
 * GameObject, and each method calls one swiper method.
 */
using UnityEngine;

[System.Serializable]
[ExecuteInEditMode]
public class CloudSwiperHelperScript : MonoBehaviour
{
    private CloudScreenSwiper	screenSwiper;

    public CloudSwiperHelperScript()
    {
    }

	private void Awake()
	{
		// The swiper is looked up once here, so every later command depends on Awake having run
		// first.
		screenSwiper = gameObject.GetComponent<CloudScreenSwiper>();
	}

    public void MoveObjectsToTheirStart()
    {
        screenSwiper.MoveObjectsToTheirStart();
    }

    public void MoveObjectsToTheirEnd()
    {
        screenSwiper.MoveObjectsToTheirEnd();
    }

    public void SetObjectsPositionsAsTheirStart()
    {
        screenSwiper.SetAllTweenObjectsStartPosAsCurrent();
    }

    public void SetObjectsPositionsAsTheirEnd()
    {
        screenSwiper.SetAllTweenObjectsEndPosAsCurrent();
    }
}

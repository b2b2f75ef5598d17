/*
 * Hides the ad banner while the window is open and, on closing, restores it only if it was showing
 * at Start.
 */
using UnityEngine;

public class BaseWindow : MonoBehaviour
{
	private bool _wasIAdsActive;

	public void BtnAction_CloseWindow()
	{
		if (_wasIAdsActive)
		{
			Singleton<AdManager>.Instance.ShowBanner(true);
		}
		Object.Destroy(base.gameObject);
		Resources.UnloadUnusedAssets();
	}

	public void Start()
	{
		_wasIAdsActive = Singleton<AdManager>.Instance.IsBannerShowing;
		Singleton<AdManager>.Instance.HideBanner();
	}
}

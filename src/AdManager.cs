/*
 * Ad manager singleton with advertising switched off: while IS_ADS_ACTIVE is false, the banner and
 * interstitial methods return at once, and the two that return bool give false. Still live is the
 * play counter, which callers raise with IncrementPlayCounter, test with IsPlayCountMaxReached and
 * zero with ResetPlayCounter or Initialize. The string callbacks are also live; they set static
 * flags and raise the matching static events. The counter, flags and events are static and shared
 * by every caller.
 */
using UnityEngine;
using System.Collections;
using System;
using Prime31;

public class AdManager : Singleton<AdManager>
{
/// <summary>
/// Because IsPlayCountMaxReached uses a strict greater-than test, counts 0 to 2 report false and 3
/// is the first to report true.
/// </summary>
public const int PLAYS_BETWEEN_INTERSTITIAL = 2;

// Setting this to false will not webcall, and will not start UNITY_ADS, or any AdManager stuff
// Setting this to true, will use it during a production build
// NOTE: Follow samsung rules and regulations about using in app ads
// RULE: you cannot put the ads in apps for children (I guess you're SUPPOSED to have it as a setting to let them disable it)
public const bool IS_ADS_ACTIVE = false;

// This will be false for all Android platforms, Regardless if they have the permission, vungle does not show
// fullscreen a ds...... Not sure why
public static bool isInterstitialAdSupported;

/// <summary>
/// Static, so the count outlives scene loads until Initialize or ResetPlayCounter sets it back to
/// 0.
/// </summary>
static public int currentPlayCounter = 0;
static public bool adViewIsShowing = false;
static public bool isInterstitialLoading = false;

// Singleton Bullshit to Subscribe to Events
public static event Action<bool> bannerViewDidChangeEvent;
public static event Action interstitialAdLoadedEvent;
public static event Action<string> interstitalAdFailedEvent;
public static event Action interstitialDidUnloadEvent;
public static event Action moviePlaybackCompletedEvent;


// State Management
private bool _isBannerShowing;

// Accessor Methods ******* ******************************************************** *******

	#region Accessor Methods

	public bool IsBannerShowing
	{
		get
		{
			return _isBannerShowing;
		}
	}

	public bool IsInterstitialLoading
	{
		get
		{
			return isInterstitialLoading;
		}
	}

	#endregion

// INITIALIZE ******* ******************************************************** *******
	
	// initializes Ad Manager
	#region Initializing and State

	public void Initialize()
	{
		AdManager.currentPlayCounter = 0;
	}


	#endregion

// Banner ADS ******* ******************************************************** *******

	public void adViewDidShow( string returnValue )
	{
		// Only the text "1" means shown; any other value, null included, is stored as hidden, and
		// the event is then raised with that value.
		AdManager.adViewIsShowing = ( returnValue == "1" ? true : false );
		bannerViewDidChangeEvent.fire( AdManager.adViewIsShowing );
	}

	#region Interstitial Ads

	// Interstitial ADS ******* ******************************************************** *******

	public void interstitialFailed (string error)
	{
		interstitalAdFailedEvent.fire (error);
		// Cleared after the event fires, so handlers still read isInterstitialLoading as true.
		AdManager.isInterstitialLoading = false;

		Log.Instance.Add("Interstitial failed");
	}

	public void interstitialLoaded (string empty)
	{
		interstitialAdLoadedEvent.fire ();
		// As in interstitialFailed, the loading flag is cleared only after the handlers have run.
		AdManager.isInterstitialLoading = false;
		Log.Instance.Add("Interstitial loaded");
	}

	// BANNER ADS ******* ******************************************************** *******

	public void ShowBanner(bool pBannerOnBottom = true)
	{
        if(IS_ADS_ACTIVE == false)
        {
			return;
        }
	}

	public void HideBanner()
	{
        if(IS_ADS_ACTIVE == false)
        {
			return;
        }
	}

	public bool InitInterstitial(bool pShowWhenLoaded = false)
	{
        if(IS_ADS_ACTIVE == false)
        {
			return false;
        }

		return false;
	}

	public bool IsInterstitialLoaded()
	{
        if(IS_ADS_ACTIVE == false)
        {
			return false;
        }

		return false;
	}

	public void CancelInterstitial()
	{
		AdManager.isInterstitialLoading = false;
		
		// A name-based StopCoroutine stops only coroutines that were started with the same name
		// string.
		StopCoroutine("__ShowInterstitial");
	}
	
	public void ShowInterstitial()
	{
        if(IS_ADS_ACTIVE == false)
        {
			return;
        }
	}

	#endregion

	#region Public Access ADS ******* ******************************************************** *******

	public System.Collections.IEnumerator __ShowInterstitial()
	{
		yield return new WaitForEndOfFrame();
	}

	public bool IsPlayCountMaxReached()
	{
        //IDEA: this may be too strict, but it helps developer to properly test 
        if (AdManager.currentPlayCounter > AdManager.PLAYS_BETWEEN_INTERSTITIAL)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public void IncrementPlayCounter()
	{
		// No upper bound; the counter keeps rising until it is reset.
		AdManager.currentPlayCounter++;
	}
	
	public void ResetPlayCounter()
	{
		AdManager.currentPlayCounter = 0;
	}

	#endregion

	#region MoviePlaybackEvent
	public void moviePlaybackCompleted(string empty)
	{
		moviePlaybackCompletedEvent.fire ();
	}
	#endregion
}

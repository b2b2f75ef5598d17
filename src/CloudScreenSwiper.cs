/*
 * Runs a full-screen loading overlay by fading a tip image, a background group and a loading group
 * in and out with DOTween, and exposes flags for its progress. PlayCloseSequence and
 * PlayOpenSequence form a pair guarded by isClosed. Closing first shows the transparent background
 * and fetches a random tip image, then fades in and holds. Opening waits until IsOutroAllowed is
 * set before fading out. IntroSequence instead fades in, holds, then chains into the same
 * wait-and-fade-out as OutroSequence. Tip sprites and the record of shown tips are static, so
 * every instance shares them.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.UI;


public class CloudScreenSwiper : MonoBehaviour
{
	public static float INTRO_TIME = 0.4f;
	public static float HOLD_TIME = 0.1f;
	public static float OUTRO_TIME = 0.3f;

	public static Vector3 TEXTURE_OFFSCREEN_POSITION = new Vector3(0, 18, 10);
	public static Vector3 TEXTURE_ONSCREEN_POSITION = new Vector3(0, 0, 10);
	
	private const string LOADING_TIPS_PREFIX = "Loading_";

	private const string LOADING_TIPS_FOLDER = "LoadingTips";
	
	// Hardcoded list of the tip images.
	private static string[] LOADING_TIPS_IMAGES = new string[]
	{
		"Battle_Taps",
		"Destroy_Heart",
		"Dragons",
		"Mana",
		"PVP",
		"Pets",
		"Story",
		"Upgrade_Defence",
		"Upgrade_Gear",
		"Upgrade_Heart",
		"Upgrade_Storage"
	};

	/// <summary>
	/// Indices into LOADING_TIPS_IMAGES already shown; once it holds as many entries as the array,
	/// LoadTipsImage clears it so tips cycle without repeats.
	/// </summary>
	private static List<int> _LoadingIndicesUsed = new List<int>();
	/// <summary>
	/// Sprites downloaded so far, keyed by tip index, so an index that downloaded successfully is
	/// not fetched again by any instance.
	/// </summary>
	private static Dictionary<int, Sprite> _LoadingTipsSpriteLookup = new Dictionary<int, Sprite>();

	[SerializeField]
	private SimpleTweenAnimation[] tweenObjects; // Used to tween.
	public CanvasGroup loadingImage; // Used to tween.
	public CanvasGroup whiteBackground; // Used to tween.
	public CanvasGroup loadingGroup; // Used to tween
	public Image transparentBackground; // Sometimes we want to show background, sometimes we want to see museum. This should be used for that.
	
	/// <summary>
	/// Set when a close sequence starts and cleared when an open sequence starts; each of those
	/// calls returns null without doing anything when the overlay is already in that state.
	/// </summary>
	[HideInInspector]
	public bool isClosed;
	[HideInInspector]
	public bool initialized;

	public float loadingTipDisplayTime = 5.0f;
	public float whiteBkgTweenTime = 1.0f;
	public float loadingTextTweenTime = 1.0f;

	public Ease easeType = Ease.OutBack;

	private bool _isIntroFinished;
	public bool IsIntroFinished { get { return _isIntroFinished; } }

	private bool _isOutroFinished;
	public bool IsOutroFinished { get { return _isOutroFinished; } }

	private bool _isOutroAllowed;
	/// <summary>
	/// Both __PlayOpenSequence and __OutroSequence wait frame by frame until this is true, so
	/// whoever sets it decides when the overlay may fade away.
	/// </summary>
	public bool IsOutroAllowed { get { return _isOutroAllowed; } set { _isOutroAllowed = value; } }

	private bool _isAnimationInProgress;
	public bool IsInProgress { get { return _isAnimationInProgress; } }

	// Use this for initialization
	void Awake () 
	{
		Initialize();
	}

	public void Initialize()
	{
		if(initialized)
			return;
		initialized = true;

		_isIntroFinished = false;
		_isOutroFinished = false;
		_isAnimationInProgress = false;

		transparentBackground.gameObject.SetActive(false);
	}

	/// <summary>
	/// Capture current local positions as start (here) or end (below) so the Move methods can later
	/// snap objects back to them; capture before moving anything.
	/// </summary>
	public void SetAllTweenObjectsStartPosAsCurrent()
	{
		for(int i = 0; i < tweenObjects.Length; ++i)
			tweenObjects[i].startPos = tweenObjects[i].transform.localPosition;
	}
	
	public void SetAllTweenObjectsEndPosAsCurrent()
	{
		for(int i = 0; i < tweenObjects.Length; ++i)
			tweenObjects[i].endPos = tweenObjects[i].transform.localPosition;
	}
	
	public void MoveObjectsToTheirStart()
	{
		for(int i = 0; i < tweenObjects.Length; ++i)
			tweenObjects[i].transform.localPosition = tweenObjects[i].startPos;
	}
	
	public void MoveObjectsToTheirEnd()
	{
		for(int i = 0; i < tweenObjects.Length; ++i)
			tweenObjects[i].transform.localPosition = tweenObjects[i].endPos;
	}

	public Coroutine PlayCloseSequence()
	{
		if(isClosed)
			return null;
		isClosed = true;
		_isIntroFinished = false;
		_isAnimationInProgress = true;
		return StartCoroutine(__PlayCloseSequence());
	}

	public Coroutine PlayOpenSequence()
	{
		if(!isClosed)
			return null;
		isClosed = false;
		_isIntroFinished = false;
		_isOutroFinished = false;
		_isAnimationInProgress = true;
		return StartCoroutine(__PlayOpenSequence());
	}

	// NOTE: THIS IS PLAYED IN RESPONSE TO OPEN SWIPE, I.E. WE ARE LOOKING AT THE MUSEUM.
	// IN THIS CASE WE ARE SHOWING THE BLACK BACKGROUND AND LOADING ITEMS.
	private IEnumerator __PlayCloseSequence()
	{
		transparentBackground.gameObject.SetActive(true);

		// The tip image is loaded before any fade starts, so when the image is not yet cached the
		// overlay waits for the download before fading in.
		yield return StartCoroutine(LoadTipsImage());

		loadingImage.DOFade(1.0f, INTRO_TIME);
		DOTween.To(()=>whiteBackground.alpha, x=>whiteBackground.alpha = x, 1.0f, INTRO_TIME).SetUpdate(true);
		DOTween.To(()=>{ return loadingGroup.alpha; }, x=> { loadingGroup.alpha = x; }, 1.0f, INTRO_TIME).SetUpdate(true);

		
		// Waits INTRO_TIME in unscaled time, one check per frame, so it still advances when
		// Time.timeScale is zero; at 60 frames per second the 0.4 seconds take about 24 frames.
		float time = 0;
		while(time < INTRO_TIME)
		{
			time += Time.unscaledDeltaTime;
			yield return new WaitForEndOfFrame();
		}

		// The alphas are set to 1 outright in case the tweens have not quite reached their end on
		// the frame the timer ran out.
		_isIntroFinished = true;
		whiteBackground.alpha = 1.0f;
		loadingGroup.alpha = 1.0f;

		
		time = 0;
		while(time < HOLD_TIME)
		{
			time += Time.unscaledDeltaTime;
			yield return new WaitForEndOfFrame();
		}

		_isIntroFinished = true;

		_isAnimationInProgress = false;
	}

	private IEnumerator __PlayOpenSequence()
	{
		while(!_isOutroAllowed)
			yield return new WaitForEndOfFrame();

		loadingImage.DOFade(0.0f, OUTRO_TIME);
		DOTween.To(()=>whiteBackground.alpha, x=>whiteBackground.alpha = x, 0.0f, OUTRO_TIME).SetUpdate(true);
		// The loading group fades out in half the outro time, 0.3 × 0.5 = 0.15 seconds, so it is
		// gone before the background finishes.
		DOTween.To(()=>{ return loadingGroup.alpha; }, x=> { loadingGroup.alpha = x; }, 0.0f, OUTRO_TIME*0.5f).SetUpdate(true);

		float time = 0;
		while(time < OUTRO_TIME)
		{
			time += Time.unscaledDeltaTime;
			yield return new WaitForEndOfFrame();
		}

		transparentBackground.gameObject.SetActive(false);

		whiteBackground.alpha = 0.0f;
		loadingGroup.alpha = 0.0f;
		_isOutroFinished = true;
		_isAnimationInProgress = false;
	}

	public Coroutine IntroSequence()
	{
		_isIntroFinished = false;
		_isAnimationInProgress = true;
		return StartCoroutine(__IntroSequence());
	}

	// NOTE: THIS IS PLAYED IN RESPONSE TO OPEN SWIPE (the original one), I.E. WE ARE LOOKING AT THE 3D BATTLE ENVIRONMENT.
	// IN THIS CASE WE ARE SHOWING A WHITE BACKGROUND AND LOADING ITEMS.
	private IEnumerator __IntroSequence()
	{
		whiteBackground.alpha = 0.0f;
		loadingGroup.alpha = 0.0f;

		loadingImage.DOFade(1.0f, INTRO_TIME);
		DOTween.To(()=>whiteBackground.alpha, x=>whiteBackground.alpha = x, 1.0f, INTRO_TIME).SetUpdate(true);
		DOTween.To(()=>{ return loadingGroup.alpha; }, x=> { loadingGroup.alpha = x; }, 1.0f, INTRO_TIME).SetUpdate(true);

		
		float time = 0;
		while(time < INTRO_TIME)
		{
			time += Time.unscaledDeltaTime;
			yield return new WaitForEndOfFrame();
		}

		_isIntroFinished = true;
		whiteBackground.alpha = 1.0f;
		loadingGroup.alpha = 1.0f;

		
		time = 0;
		while(time < HOLD_TIME)
		{
			time += Time.unscaledDeltaTime;
			yield return new WaitForEndOfFrame();
		}

		// Chains into the outro, which still waits for IsOutroAllowed, so _isAnimationInProgress
		// stays true until that fade-out ends.
		OutroSequence();
	}

	public void OutroSequence()
	{
		StartCoroutine(__OutroSequence());
	}

	private IEnumerator __OutroSequence()
	{
		while(!_isOutroAllowed)
			yield return new WaitForEndOfFrame();

		loadingImage.DOFade(0.0f, OUTRO_TIME);
		DOTween.To(()=>whiteBackground.alpha, x=>whiteBackground.alpha = x, 0.0f, OUTRO_TIME).SetUpdate(true);
		DOTween.To(()=>{ return loadingGroup.alpha; }, x=> { loadingGroup.alpha = x; }, 0.0f, OUTRO_TIME).SetUpdate(true);
		
		float time = 0;
		while(time < OUTRO_TIME)
		{
			time += Time.unscaledDeltaTime;
			yield return new WaitForEndOfFrame();
		}

		whiteBackground.alpha = 0.0f;
		loadingGroup.alpha = 0.0f;
		_isOutroFinished = true;
		_isAnimationInProgress = false;
	}

	private IEnumerator LoadTipsImage()
	{
		// Picks a random tip not yet shown: with the 11 names listed, the eleventh call leaves 11
		// used indices, so the twelfth clears the list and can pick any tip again.
		List<int> indicesAvailable = new List<int>();
		// If we have used up all our possible images, purge our used list.
		if(_LoadingIndicesUsed.Count >= LOADING_TIPS_IMAGES.Length)
			_LoadingIndicesUsed.Clear();
		
		// Build a list of unused indices.
		for(int i = 0; i < LOADING_TIPS_IMAGES.Length; ++i)
		{
			if(!_LoadingIndicesUsed.Contains(i))
				indicesAvailable.Add(i);
		}
		
		// Generate a random index to use from those that are still available.
		int chosenImageIndex = indicesAvailable.Count <= 0 ? 0 : indicesAvailable[Random.Range(0, indicesAvailable.Count)];
		// The index is marked used even if its download below fails, and a failed index is
		// downloaded again the next time it is picked.
		_LoadingIndicesUsed.Add(chosenImageIndex);
		
		string imageName = LOADING_TIPS_IMAGES[chosenImageIndex];
		
		if(!_LoadingTipsSpriteLookup.ContainsKey(chosenImageIndex))
		{
			// Load the image.
			string baseFolder = NetworkUpdateManager.CinematicsURI;

			string curImageName = LOADING_TIPS_PREFIX + imageName + ".jpg";
			
			// The URL is CinematicsURI followed by "LoadingTips/Loading_", the tip name and
			// ".jpg", for example ending in "LoadingTips/Loading_Mana.jpg"; no separator is added
			// after CinematicsURI.
			string fullURL = baseFolder + LOADING_TIPS_FOLDER + "/" + curImageName;
			
			using (WWW www = new WWW(fullURL))
			{
				while (!www.isDone)
				{
					yield return new WaitForEndOfFrame();
				}
				
				if (www.error == null)
				{
					Texture2D downloadedTexture = www.texture;
					Sprite newSprite = Sprite.Create(downloadedTexture, new Rect(
						0, 
						0, 
						downloadedTexture.width, 
						downloadedTexture.height), new Vector2(0.5f, 0.5f));
					newSprite.name = curImageName;
					_LoadingTipsSpriteLookup[chosenImageIndex] = newSprite;
				}
				else
				{
					// On failure nothing is cached, so the image keeps whatever sprite it already
					// showed.
					Debug.LogError("CloudScreenSwiper: Failed to load tips image: " + fullURL);
				}
			}
		}
		
		// Now we have the image so load it.
		if(_LoadingTipsSpriteLookup.ContainsKey(chosenImageIndex))
		{
			Image img = loadingImage.GetComponent<Image>();
			
			if(img != null)
			{
				img.sprite = _LoadingTipsSpriteLookup[chosenImageIndex];
			}
		}
		
		yield return null;
	}
}

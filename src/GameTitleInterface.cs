/*
 * Title screen panel that cross-fades splash images downloaded in the background and, once game
 * data has loaded, moves the player on to the next screen. Initialize resolves two image holders,
 * starts the splash coroutine and subscribes to GameManager.OnGameDataLoaded; OnDestroy removes
 * that handler. A downloader coroutine appends sprites to spriteList while a starter coroutine
 * waits for them, shows the first one, then loops timed transitions. The flags
 * _isDownloadingImages and _isTransitioning, together with _curSplashNumber, coordinate these
 * coroutines. When data loads, the panel waits for SpriteUtils and then runs the same path as the
 * Play button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GameTitleInterface : Panel
{
	public Image loadingIcon;
	
	// Buttons
	public Button btnPlay;
	public Button btnOptions;
	public Button btnComics;
	public Button btnOtherGames;
	public Button btnFacebookLike;
	
	// Splash screen sequencing
	public static int MAX_SPLASHSCREENS_LOADED = 4;
	/// <summary>
	/// Seconds between transitions, passed to WaitForSeconds, which uses scaled time.
	/// </summary>
	public static int SPLASHSCREEN_INTERVAL = 5;
	private static string SPLASHSCREEN_FOLDER = "SplashScreens";
	private static string SPLASHSCREEN_PREFIX = "SplashScreen_";
	/// <summary>
	/// Fade length in unscaled seconds, so Time.timeScale does not slow it.
	/// </summary>
	public static float TRANSITION_DURATION = 0.5f;
	
	public Transform splashImageParent;
	public GameObject splashHolder1;
	public GameObject splashHolder2;
	
	/// <summary>
	/// Downloaded sprites are appended after any entries already in the list.
	/// </summary>
	public List<Sprite> spriteList;

	private bool _isInited ;
	private bool _isLoopingSplashScreens;
	private bool _isDownloadingImages;
	private bool _isTransitioning;
	
	/// <summary>
	/// 0 means no image has been shown yet; otherwise it is a 1-based index into spriteList.
	/// </summary>
	private int _curSplashNumber;
	
	/// <summary>
	/// The current and next image and canvas group pairs are swapped after every completed
	/// transition.
	/// </summary>
	private Image _curImage;
	private Image _nextImage;

	private CanvasGroup _curCanvasGroup;
	private CanvasGroup _nextCanvasGroup;
	
	public void BtnAction_Comics(float[] pParams)
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.comic");
	}
	
	public void BtnAction_OtherGames()
	{
		Application.OpenURL("https://www.studio.example/#!games/cqsm");
	}
	
	public void BtnAction_FacebookLike()
	{
		Application.OpenURL("https://www.facebook.com/000000000000000");
	}
	
	public void BtnAction_Play()
	{
		// Players at or above the unlock level go straight to the castle builder. Others get the
		// launch coroutine, which is started on MenuManager so it keeps running if this panel is
		// deactivated.
		if (Singleton<GameManager>.Instance.playerData.PlayerLevel >= GameManager.CASTLE_EDITOR_UNLOCK_LEVEL)
			Singleton<MenuManager>.Instance.DisplayCastleBuilder( true, true );
		else
			Singleton<MenuManager>.Instance.StartCoroutine( __LaunchToMetaMap() );
	}
	
	public override void Initialize()
	{
		// The holders must be resolved before the cycling coroutine starts, because it reads them.
		_curImage = splashHolder1.GetComponent<Image>();
		_curCanvasGroup = splashHolder1.GetComponent<CanvasGroup>();
		
		_nextImage = splashHolder2.GetComponent<Image>();
		_nextCanvasGroup = splashHolder2.GetComponent<CanvasGroup>();
		
		StartCoroutine( __StartCyclingSplashScreens() );
		base.Initialize();
		GameManager.OnGameDataLoaded += ActivateScreen;
	}
	
	public void OnDestroy()
	{
		GameManager.OnGameDataLoaded -= ActivateScreen;
	}
	
	private void ActivateScreen()
	{
		Log.Instance.Add( "----------GAME TITLE INTERFACE: ACTIVATING SCREEN" );
		StartCoroutine( __WaitForSpriteContainerToLoadAndProceed() );
	}
	
	public override IEnumerator ScreenDidAppear()
	{
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Runs the same close, castle builder and map steps as __LaunchToMetaMap, then makes level 1
	/// the current level and opens its start window. It requires a LevelStartWindow in the scene
	/// once DisplayLevelStartWindow finishes, since it is located with FindObjectOfType.
	/// </summary>
	public IEnumerator __LaunchToFirstLevel()
	{
		// Swiper (Blackout)
		Log.Instance.Add( "----------GAME TITLE INTERFACE: PLAYING SWIPER CLOSE SEQUENCE" );
		yield return Singleton<MenuManager>.Instance.screenSwipper.PlayCloseSequence();
		
		// Public Castle
		Log.Instance.Add( "----------GAME TITLE INTERFACE: DISPLAY CASTLE BUILDER" );
		yield return Singleton<MenuManager>.Instance.DisplayCastleBuilder(false, false);
		
		// Push in MetaMap2D
		Log.Instance.Add( "----------GAME TITLE INTERFACE: PUSH METAMAP2D TO SCREEN" );
		yield return Singleton<MenuManager>.Instance.PushToScreenWithScreenName( "Panel_MetaMap2D" );
		
		// Here's why I'm hacking around calling BtnAction_PlaySelectedLevel() on LevelStartWindow: A) MetaMap2D.UpdateLevelNode3DViews initializes the LevelNode3D B) Those can't be spawned fast enough to register level starts, because awake() and start() must be called, and they are never called without a frame being rendered
		Singleton<GameManager>.Instance.gameRoundData.curLevelDetails = Singleton<GameManager>.Instance.GetLevelDetails(1);
		LevelDetails levelDetails = Singleton<GameManager>.Instance.gameRoundData.curLevelDetails;
		// Level Start
		Log.Instance.Add( "----------GAME TITLE INTERFACE: DISPLAY LEVEL START WINDOW" );
		yield return Singleton<MenuManager>.Instance.DisplayLevelStartWindow(levelDetails);
		
		// Level Start
		Log.Instance.Add( "----------GAME TITLE INTERFACE: PLAY SELECTED LEVEL" );
		LevelStartWindow levelStartWindow = FindObjectOfType<LevelStartWindow>();
		yield return levelStartWindow.PlaySelectedLevel();
	}
	
	/// <summary>
	/// Each step is yielded, so the screen is covered, the castle builder and the map are set up in
	/// order, and only then is it uncovered.
	/// </summary>
	public IEnumerator __LaunchToMetaMap()
	{
		// Swiper (Blackout)
		Log.Instance.Add( "----------GAME TITLE INTERFACE: PLAYING SWIPER CLOSE SEQUENCE" );
		yield return Singleton<MenuManager>.Instance.screenSwipper.PlayCloseSequence();
		
		// Public Castle
		Log.Instance.Add( "----------GAME TITLE INTERFACE: DISPLAY CASTLE BUILDER" );
		yield return Singleton<MenuManager>.Instance.DisplayCastleBuilder(false, false);
		
		// Push in MetaMap2D
		Log.Instance.Add( "----------GAME TITLE INTERFACE: PUSH METAMAP2D TO SCREEN" );
		yield return Singleton<MenuManager>.Instance.PushToScreenWithScreenName( "Panel_MetaMap2D" );
		
		// Level Swiper (Open)
		Log.Instance.Add( "----------GAME TITLE INTERFACE: PLAY OPEN SEQUENCE" );
		yield return Singleton<MenuManager>.Instance.screenSwipper.PlayOpenSequence();
	}
	
	public IEnumerator __WaitForSpriteContainerToLoadAndProceed()
	{
		Log.Instance.Add( "----------GAME TITLE INTERFACE: WAITING FOR SPRITE CONTAINER TO INITIALIZE" );
		// Polls once per frame until SpriteUtils reports it is ready.
		while( SpriteUtils.Instance.IsInitialized == false )
		{
			yield return new WaitForEndOfFrame();
		}
		
		Log.Instance.Add( "----------GAME TITLE INTERFACE: SPRITE CONTAINER INITIALIZED" );
		BtnAction_Play();
		yield break;
	}
	
	public IEnumerator __StartCyclingSplashScreens()
	{
		// Unity runs the downloader synchronously up to its first yield, so _isDownloadingImages
		// is already true when the loop below checks it.
		StartCoroutine( __DownloadAllImages() );
		// Waits until two sprites exist or downloading has stopped; the first is enough to show,
		// and transitions need a second.
		while( spriteList.Count < 2 && _isDownloadingImages )
		{
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForSeconds( SPLASHSCREEN_INTERVAL );
		yield return StartCoroutine( __ShowFirstImage() );
		yield return new WaitForSeconds( SPLASHSCREEN_INTERVAL );
		
		_isLoopingSplashScreens = true;
		yield return StartCoroutine( __LoopSplashScreens() );
	}
	
	public IEnumerator __LoopSplashScreens()
	{
		while( _isLoopingSplashScreens )
		{
			yield return StartCoroutine( __TransitionToNextImage() );
			yield return new WaitForSeconds( SPLASHSCREEN_INTERVAL );
		}
	}
	
	private IEnumerator __DownloadAllImages()
	{
		_isDownloadingImages = true;
		// Files are requested in sequence with a two-digit index: 7 becomes "SplashScreen_07.jpg"
		// and 12 becomes "SplashScreen_12.jpg". The first failed request ends the loop and is
		// treated as the end of the set.
		int curDownloadingImageIndex = 1;
		
		while( _isDownloadingImages )
		{
			while( spriteList.Count >= MAX_SPLASHSCREENS_LOADED )
			{
				// Yielding 0 waits a single frame.
				yield return 0;
			}
			
			string baseFolder = NetworkUpdateManager.CinematicsURI;
			string curImageName = SPLASHSCREEN_PREFIX + ((curDownloadingImageIndex < 10) ? "0" : string.Empty) + curDownloadingImageIndex.ToString() + ".jpg";
			string fullURL = baseFolder + SPLASHSCREEN_FOLDER + "/" + curImageName;
			
			using( WWW www = new WWW(fullURL) )
			{
				while (!www.isDone)
				{
					yield return new WaitForEndOfFrame();
				}
				
				if (www.error == null)
				{
					// Convert to Sprite
					Texture2D downloadedTexture = www.texture;
					// The sprite covers the whole texture and has a centred pivot.
					Sprite newSprite = Sprite.Create(downloadedTexture, new Rect(0,0, downloadedTexture.width, downloadedTexture.height), new Vector2(0.5f,0.5f));
					newSprite.name = curImageName;
				
					spriteList.Add(newSprite);
				}
				else
				{
					_isDownloadingImages = false;
				}
			}
			
			curDownloadingImageIndex++;
			yield return 0;
		}
	}
	
	public IEnumerator __ShowFirstImage()
	{
		// Returns at once if a transition is already running. A repeat call only logs an error and
		// then continues.
		if( _isTransitioning == true)
		{
			yield break;
		}
		else if( _curSplashNumber != 0)
		{
			Debug.LogError( "First Image has already been shown" );
		}
		
		_isTransitioning = true;
		while( _isTransitioning == true )
		{
			if( spriteList.Count > 0 )
			{
				// The next holder is hidden, and the current one fades in linearly: 0.25 s into a
				// 0.5 s fade gives alpha 0.5.
				_nextCanvasGroup.alpha = 0f;
				_curImage.sprite = spriteList[0];
				
				float startTime = Time.unscaledTime;
				while( Time.unscaledTime < startTime + TRANSITION_DURATION )
				{
					_curCanvasGroup.alpha = 0 + ((Time.unscaledTime - startTime)/TRANSITION_DURATION);
					yield return 0;
				}
				_curCanvasGroup.alpha = 1;
				// Re-parenting places the image last among its siblings, so the UI draws it on
				// top.
				_curImage.transform.parent = null;
				_curImage.transform.parent = splashImageParent;
				
				_isTransitioning = false;
				_curSplashNumber = 1;
				yield break;
			}
			else
			{
				// With no sprites and no more downloads, there is nothing to show.
				if( _isDownloadingImages == false )
				{
					yield break;
				}
				else
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}
		
		yield break;
	}
	
	public IEnumerator __TransitionToNextImage()
	{
		// Requires the first image to have been shown and no other transition to be running.
		if( _isTransitioning == true || _curSplashNumber < 1 )
		{
			yield break;
		}
		else
		{
			_isTransitioning = true;
			while( _isTransitioning == true )
			{
				if( spriteList.Count > 1 )
				{
					int newSplashNumber = _curSplashNumber;
					// Rerolls until the index differs from the current one: with 4 sprites and
					// current 2, Range(1, 5) returns 1 to 4 and a roll of 2 is repeated.
					while( newSplashNumber == _curSplashNumber )
					{
						newSplashNumber = UnityEngine.Random.Range( 1, spriteList.Count + 1 ); // Random.Range is max exclusive
					}
					
					// The current image is raised above the next one, which sits behind it at full
					// alpha, so fading the current image out reveals the next.
					_curImage.transform.parent = null;
					_curImage.transform.parent = splashImageParent;
					
					_nextImage.sprite = spriteList[ newSplashNumber - 1 ];
					_nextCanvasGroup.alpha = 1f;
					
					float startTime = Time.unscaledTime;
					while( Time.unscaledTime < startTime + TRANSITION_DURATION )
					{
						_curCanvasGroup.alpha = 1 - ((Time.unscaledTime - startTime)/TRANSITION_DURATION);
						yield return 0;
					}
					_curCanvasGroup.alpha = 0;
					_curSplashNumber = newSplashNumber;
					// After the swap, the image now showing becomes current for the next pass.
					SwapImagesAndCanvasGroups();
					_isTransitioning = false;
				}
				else
				{
					if( _isDownloadingImages == false )
					{
						// With a single sprite and downloads finished, this pass ends; the loop
						// tries again after the next interval.
						_isTransitioning = false;
						yield break;
					}
					else
					{
						yield return new WaitForEndOfFrame();
					}
				}
			}
		}
		
		yield break;
	}
	
	private void SwapImagesAndCanvasGroups()
	{
		Image tempImage = _curImage;
		CanvasGroup tempCanvasGroup = _curCanvasGroup;
		
		_curImage = _nextImage;
		_curCanvasGroup = _nextCanvasGroup;
		
		_nextImage = tempImage;
		_nextCanvasGroup = tempCanvasGroup;
	}
}

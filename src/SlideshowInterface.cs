/*
 * Plays a level cinematic as a slideshow of downloaded images. LoadStartCinematic or
 * LoadWinCinematic sets the folder and file prefix from the level id and then starts
 * __DownloadAllImages, which fetches numbered JPGs into spriteList but holds no more than
 * MAX_CINEMATICS_LOADED sprites at a time. When the panel appears, __ShowFirstImage puts
 * spriteList[0] on one holder; each Next press crossfades to spriteList[1], destroys the old
 * sprite and swaps the two holders, so the list works as a sliding window that the downloader
 * keeps topping up. Once the list runs dry and downloading has stopped, Close records the
 * cinematic as viewed and opens the next screen for the event type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SlideshowInterface : Panel
{
    
    #region Public variables
    /// <summary>
    /// Sliding window of loaded slides: index 0 is the slide on screen and index 1 the one that
    /// comes next.
    /// </summary>
    public List<Sprite> spriteList;	
    /// <summary>
    /// Upper bound on sprites held at once; the downloader waits while spriteList.Count is at or
    /// above it.
    /// </summary>
    public static int MAX_CINEMATICS_LOADED = 2;
    public Image cinematicBkg;
    public Transform cinematicImagesParent;

    /// <summary>
    /// The two holders alternate between the current and next roles; each needs an Image and a
    /// CanvasGroup.
    /// </summary>
    public GameObject cinematicHolder1;
    public GameObject cinematicHolder2;
    public Button btnNext;
    public float transitionDuration = 0.5f;

    public Panel screenToPush;
    #endregion
    
    #region Private variables
    /// <summary>
    /// Folder and file-name prefix built by the Load methods and read by __DownloadAllImages.
    /// </summary>
    string _curSlideshowFolder = string.Empty;
    string _curSlideshowPrefix = string.Empty;
    /// <summary>
    /// Set by either Load method; ScreenWillAppear closes the panel at once if this is still false.
    /// </summary>
    bool _isInited = false;
    int _curSlideshowVal = 0;
    CinematicEventType cinematicEventType;
    LevelDetails levelDetails;
    int levelID;
    /// <summary>
    /// True while the downloader may still add sprites; the show coroutines use it to choose
    /// between waiting for more and closing.
    /// </summary>
    bool isDownloadingImages = false;
    /// <summary>
    /// Blocks a second show or transition from starting while one is running.
    /// </summary>
    bool isTransitioning = false;

    /// <summary>
    /// 0 until the first image is shown; __TransitionToNextImage does nothing while it is below 1.
    /// </summary>
    int curSlideIndex = 0;
    Image curImage;
    Image nextImage;
    CanvasGroup curCanvasGroup;
    CanvasGroup nextCanvasGroup;
    #endregion
    

    //===================================
    // Public Methods
    //===================================

    void SwapImagesAndCanvasGroups()
    {
        // Swaps the current and next references, so the holder that has just faded in becomes
        // current without moving any objects.
        Image tempImage = curImage;
        CanvasGroup tempCanvasGroup = curCanvasGroup;

        curImage = nextImage;
        curCanvasGroup = nextCanvasGroup;
        
        nextImage = tempImage;
        nextCanvasGroup = tempCanvasGroup;
    }
    
    public override void Initialize()
    {
        // Holder 1 starts as current and holder 2 as next; the Next button stays disabled until
        // the first image is shown.
        curImage = cinematicHolder1.GetComponent<Image>();
        curCanvasGroup = cinematicHolder1.GetComponent<CanvasGroup>();

        nextImage = cinematicHolder2.GetComponent<Image>();
        nextCanvasGroup = cinematicHolder2.GetComponent<CanvasGroup>();

        btnNext.interactable = false;

        base.Initialize();
    }

    public void LoadStartCinematic(LevelDetails pLevelDetails)
    {
        cinematicEventType = CinematicEventType.Start;
        levelDetails = pLevelDetails;
        levelID = pLevelDetails.levelID;
        // Worked case: levelID 3 gives folder "Level_03" and prefix "Level_03_Start_Image_",
        // levelID 12 gives "Level_12", and any id below 1 gives "Intro".
        _curSlideshowVal = levelDetails.levelID;
        _curSlideshowFolder = (_curSlideshowVal < 1) ? "Intro" :  "Level_" + ((_curSlideshowVal < 10) ? "0" : string.Empty) + (_curSlideshowVal).ToString();
        _curSlideshowPrefix = ((_curSlideshowVal < 1) ? "Intro" :  "Level_" + ((_curSlideshowVal < 10) ? "0" : string.Empty) + (_curSlideshowVal).ToString()) + "_" + cinematicEventType.ToString() + "_Image_";
        
        StartCoroutine(__DownloadAllImages());
        _isInited = true;
    }

    public void LoadWinCinematic(int pLevelID, bool pOpenNextLevel=false)
    {
        // Win and WinAndShowNext both use "Win" in the file prefix, so they fetch the same images;
        // only Close tells the two apart.
        string gridCinematicName = "Win";


        cinematicEventType = (pOpenNextLevel) ? 
            CinematicEventType.WinAndShowNext :
            CinematicEventType.Win;
        
        levelID = pLevelID;
        _curSlideshowVal = levelID;
        _curSlideshowFolder = (_curSlideshowVal < 1) ? "Intro" :  "Level_" + ((_curSlideshowVal < 10) ? "0" : string.Empty) + (_curSlideshowVal).ToString();
        _curSlideshowPrefix = ((_curSlideshowVal < 1) ? "Intro" :  "Level_" + ((_curSlideshowVal < 10) ? "0" : string.Empty) + (_curSlideshowVal).ToString()) + "_" + gridCinematicName + "_Image_";

        StartCoroutine(__DownloadAllImages());
        _isInited = true;
    }
    #region Coroutines
    
    /// <summary>
    /// Waits frame by frame until the first sprite has arrived, then shows it on the current
    /// holder. If the list is empty and downloading has stopped, it closes the panel.
    /// </summary>
    public IEnumerator __ShowFirstImage()
    {
        if (isTransitioning)
            yield break;

        if (curSlideIndex != 0)
            Debug.LogError("First Image has already been shown");

        isTransitioning = true;
        btnNext.interactable = false;
            
            
        while (isTransitioning)
        {
            if (spriteList.Count > 0)
            {
                nextCanvasGroup.alpha = 0;
                curImage.sprite = spriteList[0];
                curCanvasGroup.alpha = 1;
                LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_SHOW_NEXT_CINEMATIC, new Dictionary<string, string>() 
                { 
                    {"cinematic_name", curImage.sprite.name}
                }, true);
                // Re-parenting moves the holder to the end of its parent's child list, so it draws
                // on top of the other holder.
                curImage.transform.parent = null;
                curImage.transform.parent = cinematicImagesParent;

                // Opens the screen swiper if it is closed, so the first slide is revealed.
                if (Singleton<MenuManager>.Instance.screenSwipper.isClosed)
                {
                    Singleton<MenuManager>.Instance.screenSwipper.PlayOpenSequence();
                }
                
                isTransitioning = false;
                btnNext.interactable = true;
                
                // Marks the first slide as shown, which lets __TransitionToNextImage run.
                curSlideIndex = 1;
            }
            else
            {
                if (!isDownloadingImages)
                {
                    Close();
                    yield break;
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    public void BtnAction_NextImage()
    {
        StartCoroutine(__TransitionToNextImage());
    }

    /// <summary>
    /// Needs two sprites in the list. It brings the current holder to the front, puts the next
    /// sprite fully opaque behind it and fades the current one out. It then frees the old sprite
    /// and swaps the holders. While only one sprite is loaded it waits for the downloader, and once
    /// downloading has stopped it closes the panel.
    /// </summary>
    public IEnumerator __TransitionToNextImage()
    {
        if (isTransitioning || curSlideIndex < 1)
            yield break;

        isTransitioning = true;
        btnNext.interactable = false;
        
        while (isTransitioning)
        {
            if (spriteList.Count > 1)
            {
                curImage.transform.parent = null;
                curImage.transform.parent = cinematicImagesParent;

                nextImage.sprite = spriteList[1];

                nextCanvasGroup.alpha = 1;
                LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_SHOW_NEXT_CINEMATIC, new Dictionary<string, string>() 
                { 
                    {"cinematic_name", nextImage.sprite.name}
                }, true);
                // The fade uses unscaled time so it still runs when timeScale is 0. With
                // transitionDuration 0.5, after 0.25 seconds alpha is 1 - 0.25/0.5 = 0.5.
                float startTime = Time.unscaledTime;
                while (Time.unscaledTime < startTime + transitionDuration)
                {
                    curCanvasGroup.alpha = 1 - (Time.unscaledTime - startTime) / transitionDuration;
                
                    yield return 0;
                }
                // Sets alpha to exactly 0, because the last loop frame can stop just short of it.
                curCanvasGroup.alpha = 0;

                // Removing index 0 moves the shown sprite to the front of the list, and freeing
                // the texture lets the downloader fetch the next image.
                if (spriteList[0] != null)
                {
                    curImage.sprite = null;
                    Sprite spriteToDestroy = spriteList[0];
                    spriteList.Remove(spriteToDestroy);
                    Destroy(spriteToDestroy.texture);
                    Destroy(spriteToDestroy);
                    Resources.UnloadUnusedAssets();
                }

                SwapImagesAndCanvasGroups();

                isTransitioning = false;
                btnNext.interactable = true;

                curSlideIndex++;
            }
            else
            {
                if (!isDownloadingImages)
                {
                    Close();
                    yield break;
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    public void Close()
    {
        // Routes by event type: Start loads the level's dungeon; Win and WinAndShowNext first give
        // priority to the castle-builder unlock window and then to the casino unlock window.
        Singleton<GameManager>.Instance.playerData.SetCinematicAsViewed(levelID, cinematicEventType);

        // True only when the finished level is the one just before the unlock level and the player
        // has reached it: with unlock level 5, levelID 4 and PlayerLevel 5.
        bool openCastleBuilderUnlockWindow = (levelID +1 == GameManager.CASTLE_EDITOR_UNLOCK_LEVEL &&
                                              Singleton<GameManager>.Instance.playerData.PlayerLevel == 
                                              GameManager.CASTLE_EDITOR_UNLOCK_LEVEL);

         bool openCasinoUnlock = (levelID +1 == GameManager.CASINO_UNLOCK_LEVEL &&
                                              Singleton<GameManager>.Instance.playerData.PlayerLevel == 
                                              GameManager.CASINO_UNLOCK_LEVEL);

        if (cinematicEventType == CinematicEventType.Start)
        {
            Singleton<MenuManager>.Instance.StartCoroutine(LoadDungeon(levelDetails));
        }
        else if (cinematicEventType == CinematicEventType.Win)
        {
            if (openCastleBuilderUnlockWindow)
            {
                Singleton<MenuManager>.Instance.DisplayCastleBuilderUnlockWindow();
            }
            else if (openCasinoUnlock)
            {
                Singleton<MenuManager>.Instance.DisplayCasinoUnlock();
            }
            else
            {
                Singleton<MenuManager>.Instance.PopToScreen(typeof(MetaMap2dInterface), true, true);
            }
        }
        else if (cinematicEventType == CinematicEventType.WinAndShowNext)
        {
            if (openCastleBuilderUnlockWindow)
            {
                Singleton<MenuManager>.Instance.DisplayCastleBuilderUnlockWindow();
            }
            else if (openCasinoUnlock)
            {
                Singleton<MenuManager>.Instance.DisplayCasinoUnlock();
            }
            else
            {
                Singleton<GameManager>.Instance.ExitBattlefield(PanelNames.MetaMap, levelID, true, true);
            }
        }
    }

    /// <summary>
    /// Waits until the "Main" scene is loaded, which ScreenDidAppear requests, then loads the
    /// castle layout for the level and passes it to GameManager.LoadDungeon.
    /// </summary>
    public IEnumerator LoadDungeon(LevelDetails pLevelDetails)
    {
        while (Application.loadedLevelName != "Main")
        {
            yield return new WaitForEndOfFrame();
        }

        yield return Singleton<MenuManager>.Instance.StartCoroutine(Singleton<XMLLayoutManager>.Instance.__LoadCastleLayout(pLevelDetails.levelID));
        CastleLayout newData = Singleton<XMLLayoutManager>.Instance.allXMLLayouts.Find(el => el.castleID == pLevelDetails.levelID);

        Singleton<GameManager>.Instance.LoadDungeon(pLevelDetails, null, false, newData);
    }

    /// <summary>
    /// Fetches images numbered from 01 upward until the first request returns an error, which ends
    /// the slideshow's source. The first file for Level_03 Start is "Level_03_Start_Image_01.jpg".
    /// </summary>
    private IEnumerator __DownloadAllImages()
    {
        isDownloadingImages = true;
        int curDownloadingImageIndex = 1;

        while (isDownloadingImages)
        {
            // If we already have all of the images loaded, progress until we need more
            while (spriteList.Count >= MAX_CINEMATICS_LOADED)
                yield return 0;

            
            string baseFolder = NetworkUpdateManager.CinematicsURI;

            // Pads the index to two digits: 7 gives "07" and 12 gives "12".
            string curImageName = _curSlideshowPrefix + ((curDownloadingImageIndex < 10) ? "0" : string.Empty) + (curDownloadingImageIndex).ToString() + ".jpg";
            string fullURL = baseFolder + _curSlideshowFolder + "/" + curImageName;

            using (WWW www = new WWW(fullURL))
            {
                while (!www.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }
                if (www.error == null)
                {
                    Texture2D newTexture = www.texture;
                    // Builds a sprite from the whole texture with its pivot at the centre, named
                    // after the file so the analytics events can report it.
                    Sprite newSprite = Sprite.Create(newTexture, new Rect(0f, 0f, newTexture.width, newTexture.height), new Vector2(0.5f, 0.5f));
                    newSprite.name = curImageName;
                    spriteList.Add(newSprite);
                }
                else
                {
                    isDownloadingImages = false;
                }

            }

            curDownloadingImageIndex++;
            yield return 0;
        }


    }
    #endregion

	//===================================
    // Panel Events

	//===================================
    
    public override IEnumerator ScreenWillAppear()
    {
        if (_isInited)
        {
            // Waits until the first image is up (or the panel has closed) before running the base
            // appear logic.
            yield return StartCoroutine(__ShowFirstImage());    // get the cinematic faded in
        }
        else
        {
            Debug.LogError("SlideShowInterface was not initialized");
            Close();
        }

        yield return StartCoroutine(base.ScreenWillAppear());

    }

    public override IEnumerator ScreenDidAppear()
    {
        yield return StartCoroutine(base.ScreenDidAppear());
        // Starts loading the "Main" scene while the slideshow is on screen; LoadDungeon waits for
        // this.
        Application.LoadLevel("Main");
        yield break;
    }

    public override IEnumerator ScreenDidDisappear()
    {
        

        // Frees every sprite and texture still held, including the ones the downloader fetched
        // ahead.
        while (spriteList.Count > 0)
        {
            Sprite spriteToDestroy = spriteList[0];
            spriteList.Remove(spriteToDestroy);
            Destroy(spriteToDestroy.texture);
            Destroy(spriteToDestroy);
        }

        yield return StartCoroutine(base.ScreenDidDisappear());
    }
}

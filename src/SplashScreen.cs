using UnityEngine;
using Utilities;

public enum SplashType
{
	FadeThenLoadNextLevel,
	FadeOutThenLoadNextLevel
}

public class SplashScreen : MonoBehaviour {

	public string levelToLoad = string.Empty;
	
	// how transparent the GUI color is (changed every frame based on fadeStatus)
	private float alpha;
	
	// fade affects how transparent GUI color gets each second
	public float fadeSpeed = 0.3f;
	
	public Texture2D splashLogo;
	public Texture2D loadingTexture;
	
	// holds the fade status (to determine whether to wait to fade in or out)
	private FadeStatus status = FadeStatus.FadeIn;
	
	// how long to wait after fading in is done before fading OUT
	public float waitTime = 0.5f;
	
	public bool waitForInput = false;
	public bool startAutomatically = true;
	public float timeFadingInFinished;

	public int guiDepth;

	public LogoPositioning logoPositioning;

	public SplashType splashType;

	private Camera oldCam;
	private GameObject oldCamGO;

	public Rect splashLogoPos;
	public Rect loadingTexturePos;
	
	//display if we are loading the next level
	private bool loadingNextLevel = false;

	private void Awake()
	{
	}

	private void Start()
	{
		if (startAutomatically == true)
		{
			status = FadeStatus.FadeIn;
		} else {
			status = FadeStatus.Paused;
		}

		oldCam = Camera.main;
		oldCamGO = Camera.main.gameObject;

		// Set up positioning of the rect
		if (logoPositioning == LogoPositioning.Fill)
		{
			splashLogoPos.x = 0;
			splashLogoPos.y = 0;
			splashLogoPos.width = Screen.width;
			splashLogoPos.height = Screen.height;
		} else {
			ConfigSplashRect();
		}
		
		// make this object persist across level loads (so it can load the next level)
		// only if it's fading in then loading the level
		if (splashType == SplashType.FadeThenLoadNextLevel)
		{
		    DontDestroyOnLoad(this);
			DontDestroyOnLoad(Camera.main);
		}

		if (Application.levelCount <= 1 || levelToLoad == string.Empty)
		{
			Debug.LogWarning("Invalid levelToLoad value.");
		}
	}

	private void Update() 
	{
		// if we are fading in, progressively increase alpha based on speed
		if(status == FadeStatus.FadeIn) {
			alpha += fadeSpeed * Time.deltaTime;
		}
		else if(status == FadeStatus.FadeWaiting) 
		{
			// wait (don't change alpha) for waitTime seconds or until we hit a key/mouse button (if waitForInput is true)
			if ((waitForInput == false && Time.time >= (timeFadingInFinished + waitTime)) || 
			    (waitForInput == true && Input.anyKey))
			{
				status = FadeStatus.FadeOut;
			}
		}
		else if(status == FadeStatus.FadeOut) 
		{
			// if we are fading out, progressively decrease alpha based on speed
			alpha += -fadeSpeed * Time.deltaTime;
		}
	}
	
	private void OnGUI() 
	{
		GUI.depth = guiDepth;

		if (splashLogo != null)
		{
			// configure the splash logo's position for this screen size/resolution
			if (logoPositioning == LogoPositioning.Fill)
			{
				splashLogoPos.x = 0;
				splashLogoPos.y = 0;
				splashLogoPos.width = Screen.width;
				splashLogoPos.height = Screen.height;
			} else {
				ConfigSplashRect();
			}
			
			GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, Mathf.Clamp01(alpha));
			GUI.DrawTexture(splashLogoPos, splashLogo);
			
			//draw the loading label if we are loading the next level
			if (loadingNextLevel == true)
				GUI.DrawTexture(loadingTexturePos, loadingTexture);
			
			// if the texture is completely visible, prepare to fade out (if configured to do so)
			if (alpha > 1)
			{
				status = FadeStatus.FadeWaiting;
				timeFadingInFinished = Time.time;
				alpha = 1;

				if(splashType == SplashType.FadeThenLoadNextLevel)
				{
					oldCam.depth = -1000;
					loadingNextLevel = true;
					
					if(Application.levelCount >= 1 && levelToLoad != string.Empty)
					{
						Application.LoadLevel (levelToLoad);
					}
				}					
			}
			
			// fading procedure is complete; either load new level or destroy the old camera
			if(alpha < 0) {
				if (splashType == SplashType.FadeOutThenLoadNextLevel)
				{
					if(Application.levelCount >= 1 && levelToLoad != string.Empty)
					{
						Application.LoadLevel (levelToLoad);
					}
				} 
				else 
				{
					Destroy(oldCamGO);
				}
			}
		}
	}
	
	public void OnLevelWasLoaded(int lvlIdx) 
	{
		if(loadingNextLevel)
		{
			Destroy(oldCamGO);
		}
	}

	public void StartSplash() {
		status = FadeStatus.FadeIn;
	}

	public void ConfigSplashRect()
	{
		float screenWidth = Screen.width;
		float logoWidth = splashLogo.width;
		float logoHeight = splashLogo.height;
		
		if (screenWidth <= 320)
		{
			logoWidth *= 0.5f;
			logoHeight *= 0.5f;
		} 
		else if (screenWidth < 512)
		{
			logoWidth *= 0.75f;
			logoHeight *= 0.75f;
		}
		
		splashLogoPos.x = (Screen.width * 0.5f) - (logoWidth * 0.5f);
		splashLogoPos.y = (Screen.height * 0.5f) - (logoHeight * 0.5f);
		splashLogoPos.width = logoWidth;
		splashLogoPos.height = logoHeight;
		
		loadingTexturePos.x = (Screen.width * 0.5f) - (loadingTexture.width * 0.5f);
		loadingTexturePos.y = splashLogoPos.y + splashLogoPos.height;
		loadingTexturePos.width = loadingTexture.width;
		loadingTexturePos.height = loadingTexture.height;
	}
}

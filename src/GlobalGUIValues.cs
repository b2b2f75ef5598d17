using System;
using UnityEngine;

/* Summary
     * Variables that hold GUI specific values like loalytics layer declarations and calculations.
     * 
*/
public class GlobalGUIValues
{
    public static string LAYER_GAMESPRITES = "GameSprites";
    public static string LAYER_META_MAP = "MetaMap";
    public static string LAYER_META_MAP_CITY = "MetaMapCity";
    public static string LAYER_IMAGE_EFFECT = "ImageEffect";
    public static string LAYER_PARTICLE = "Particle";
    public static string LAYER_PLAYER = "Player";
    public static string LAYER_ENEMY = "Enemy";
    public static string LAYER_PLAYERMENU = "PlayerMenu";
    public static string LAYER_WALKABLE = "Walkable";
    public static string LAYER_PLAYER_HANDLE = "PlayerHandle";
    public static string LAYER_ENEMY_HANDLE = "EnemyHandle";
    public static string LAYER_PLAYER_PROJECTILE = "PlayerProjectile";
    public static string LAYER_ENEMY_PROJECTILE = "EnemyProjectile";
    public static string LAYER_BACK_DECOR = "BkgDecor";
    public static string LAYER_FRONT_DECOR = "FrgDecor";
    public static string LAYER_META_MAP_NEWZONE = "MetaMapNewZoneAsset";
    public static string LAYER_TUTORIAL = "Tutorial";
    public static string LAYER_IGNORE_RAYCAST = "Ignore Raycast";
    public static string LAYER_DEFAULT = "Default";
    public static string LAYER_UI = "UI";
    public static string LAYER_UI_ADDITIVE_0 = "UIAdditive_0";
    public static string LAYER_UI_ADDITIVE_1 = "UIAdditive_1";
    public static string LAYER_UI_ADDITIVE_2 = "UIAdditive_2";
    public static string LAYER_UI_ADDITIVE_3 = "UIAdditive_3";
    public static string LAYER_UI_ADDITIVE_4 = "UIAdditive_4";
    public static string LAYER_UI_GAMEROUND = "GameRoundUI";
    public static string LAYER_SCREEN_SWIPER = "SreenSwiper";
    public const int GUI_LAYER_BASE = 0;

    public static string TAG_ENVIRONMENT = "Environment";
    public static string TAG_CASTLE_HEART = "CastleHeart";
    public static string TAG_OBJECT_GRID_TILE = "ObjectGridTile";
    public static string TAG_ROOM_GRID_TILE = "RoomGridTile";
    public static string TAG_PLACEABLE_ITEM = "PlaceableItem";
    public static string TAG_BOUNDS = "Bounds";

    private static RuntimePlatform gamePlatform = RuntimePlatform.IPhonePlayer;
    public static RuntimePlatform GamePlatform { get { return gamePlatform; } }

    private static ScreenSizeType screenSize = ScreenSizeType.WEB;
    private static float orthoCamSize = 1f;
    public static float OrthoCamSize { get { return orthoCamSize; } }

    private static Vector3 orthoPanelPosition = Vector3.zero;
    public static Vector3 OrthoPanelPosition { get { return orthoPanelPosition; } }

    private static float orthoCamOffset = 0f;
    public static float OrthoCamOffset { get { return orthoCamOffset; } }

    // --------------------------------------
    // MARK: - SCREEN/ASPECT CHECK
    // --------------------------------------

    public static bool IsRunningOnIPhone
    {
        get
        {
            if (screenSize == ScreenSizeType.IPHONE_LEGACY || screenSize == ScreenSizeType.IPHONE4 || screenSize == ScreenSizeType.IPHONE5)
                return true;
            else return false;
        }
    }

    public static bool IsRunningOnIPad
    {
        get
        {
            if (screenSize == ScreenSizeType.IPAD1 || screenSize == ScreenSizeType.IPAD3)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// Initial GUI panel Initialize function
    /// Call after Awake();
    /// </summary>
    public static void Initialize()
    {
        GetScreenSizeType();
        SetRunningPlatform(Application.platform);

        screenSize = ScreenSizeType.IPHONE5;
        gamePlatform = RuntimePlatform.IPhonePlayer;
    }

    // --------------------------------------
    // MARK: - SCREEN CHECKING FUNCTIONS
    // --------------------------------------

    /// <summary>
    /// Check whether device is a tiny device.
    /// </summary>
    /// <returns></returns>
    public static bool IsRunningOnTinyScreen()
    {
        bool isTiny = false;

        if (Screen.width <= 320 || Screen.height <= 320)
            isTiny = true;

        return isTiny;
    }

    /// <summary>
    /// Check whether device is a small screen device.
    /// </summary>
    /// <returns></returns>
    public static bool IsRunningOnSmallScreen()
    {
        bool a = false;

        if (Screen.width < 500 || Screen.height < 500)
            a = true;

        return a;
    }

    /// <summary>
    /// Check whether the device is a mid-res screen device.
    /// </summary>
    /// <returns></returns>
    public static bool IsRunningOnMidResScreen()
    {
        bool a = false;

        if (Screen.height <= 768 || Screen.width <= 768)
            if (screenSize != ScreenSizeType.IPHONE5)
                a = true;

        return a;
    }

    /// <summary>
    /// Check whether the screen is a hi-resolution screen device.
    /// Retina ipads are considered hi-res screen devices
    /// </summary>
    /// <returns></returns>
    public static bool IsRunningOnHiResScreen()
    {
        bool a = false;

        if (screenSize == ScreenSizeType.IPAD3 || 
            Screen.height >= 1536 || Screen.width >= 1536 && screenSize != ScreenSizeType.IPHONE5)
                a = true;
                
        return a;
    }

    public static ScreenSizeType GetScreenSizeType()
    {
        if (Screen.height == 480 && Screen.width == 320 || Screen.height == 320 && Screen.width == 480)
        {
            screenSize = ScreenSizeType.IPHONE_LEGACY;
        }
        else if (Screen.height == 800 && Screen.width == 480 || Screen.height == 480 && Screen.width == 800)
        {
            screenSize = ScreenSizeType.ANDROID_PHONE;
        }
        else if (Screen.height == 800 && Screen.width == 750 || 
            (Screen.height == 800 && Screen.width == 760) || 
            (Screen.height == 750 && Screen.width == 800) || 
            (Screen.height == 760 && Screen.width == 800) )
        {
            screenSize = ScreenSizeType.WEB;
        }
        else if (Screen.height == 1024 && Screen.width == 600 || Screen.height == 600 && Screen.width == 1024)
        {
            screenSize = ScreenSizeType.ANDROID_TABLET;
        }
        else if (Screen.height == 960 && Screen.width == 640 || Screen.height == 640 && Screen.width == 960)
        {
            screenSize = ScreenSizeType.IPHONE4;
        }
        else if (Screen.height == 1136 && Screen.width == 640 || Screen.height == 640 && Screen.width == 1136)
        {
            screenSize = ScreenSizeType.IPHONE5;
        }
        else if (Screen.height == 1024 && Screen.width == 768 || Screen.height == 768 && Screen.width == 1024)
        {
            screenSize = ScreenSizeType.IPAD1;
        }
        else if (Screen.height == 2048 && Screen.width == 1536 || Screen.height == 1536 && Screen.width == 2048)
        {
            screenSize = ScreenSizeType.IPAD3;
        }
        else
        {
            screenSize = ScreenSizeType.IPHONE6; // this is in reference to 750/1334.
        }

        return screenSize;
    }

    // --------------------------------------
    // MARK: - CAM VALUES CHECK
    // --------------------------------------
    /// <summary>
    /// DEPRECATED.  We teach designers to use ortho size so we can handle cross device compatability
    /// We change the assumptions for the larger devices, and then adly, we have modified the Camera.Main orthographic size
    /// 
    /// This set of functions is deprecated.  
    ///     - If you need old functionality use Main camera.
    ///     - If you need to get gui panels to sorted layers, use Camera.Main + a gui camera.
    ///     - But to DO anything with Camera.Main, you probalby want to use an ortho size.
    /// </summary>
    public static void SetOrthoCamOffsets(float pAspectRatio)
    {
        float width = (Screen.width < Screen.height ? Screen.width : Screen.height);
        float height = (Screen.height > Screen.width ? Screen.height : Screen.width);
        float aspectRatio = width / height;

        if (pAspectRatio <= 1.4f)
        {
            orthoCamSize = 1.25f;
        }
    }
    /// <summary>
    /// Used for internal purposes.
    /// Stores the device type (mobile platform)
    /// </summary>
    /// <param name="pPlatformType"></param>
    public static void SetRunningPlatform(RuntimePlatform pPlatformType)
    {
        gamePlatform = pPlatformType;
    }
}

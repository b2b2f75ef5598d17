/*
 * Brings locally stored CSV data and asset bundles up to date with version maps delivered through
 * PHPConnectManager, once Initialize has wired its callbacks. For each CSV key, the version stored
 * in PlayerPrefs under that key is compared with the server's. Outdated files are downloaded one
 * at a time into persistentDataPath, and the new version is recorded only when the file was
 * written. Asset bundles follow the same PlayerPrefs scheme keyed by asset name, but only names on
 * a fixed per-category allow-list are fetched, and LoadingProgress advances after each one.
 * isCSVsUpToDate and isAssetsUpToDate are set when the matching pass ends, and all server URIs
 * come from the GAME_SERVER_URL environment variable or the constants below.
 */
#pragma warning disable 0219
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;

public class NetworkUpdateManager : Singleton<NetworkUpdateManager>
{
    /// <summary>
    /// Fallback base for S3URI and everything built on it when GAME_SERVER_URL is not set.
    /// </summary>
    private const string S3_REMOTE_URI = "http://cdn.example/300_mpindev_ab";
    
    private const string EC2_REMOTE_URI_OLD = "http://legacy.example/ProjectDF3/300_mpindev_phpupdate_csv";

    private const string EC2_REMOTE_URI_LIVE = "http://live.example";
    private const string EC2_REMOTE_URI_LIVE1 = "http://live.example/df-prod1";
    private const string EC2_REMOTE_URI_LIVE2 = "http://live.example/df-prod2";
    private const string EC2_REMOTE_URI_LIVE3 = "http://live.example/df-prod3";

    private const string EC2_REMOTE_URI_STAGE = "http://stage.example";
    private const string EC2_REMOTE_URI_STAGE_DEV1 = "http://stage.example/df-dev1";
    private const string EC2_REMOTE_URI_STAGE_DEV2 = "http://stage.example/df-dev2";
    private const string EC2_REMOTE_URI_STAGE_DEV3 = "http://stage.example/df-dev3";
    private const string EC2_REMOTE_URI_STAGE_DEV4 = "http://stage.example/df-dev4";
    
    // The following version codes are set through the PHPConnectManager callbacks
    public Dictionary<string, float> curCSVVersionCode;
    /// <summary>
    /// Outer key is an asset category such as "CastleSkins", inner key an asset name mapped to its
    /// server version; it is set only when OnAssetVersionCodeReceive gets a non-null map.
    /// </summary>
    public Dictionary<string, Dictionary<string, float>> remoteAssetVersionData;

    // When network update is finished, these flags are set
    public bool isActive = false;
    /// <summary>
    /// Becomes true only after the CSV pass finishes, even if some downloads failed.
    /// </summary>
    public bool isCSVsUpToDate = false;
    public bool isAssetsUpToDate = false;
    public bool _isDataStoredLocal = false;

    /// <summary>
    /// Runs from 0 to 1 during an asset pass; 3 of 4 assets done gives 0.75.
    /// </summary>
    private float _loadingProgress = 0f;
    public float LoadingProgress
    {
        get { return _loadingProgress; }
    }

    public static string[] ASSET_VERSION_DATA_FILE_NAMES = new string[] { "AssetVersionData_PlayerCharacters", "AssetVersionData_MonsterCharacters", "AssetVersionData_StageBkgs" };

    // Asset updating
    private bool isAssetsUpdating = false;
    private int curTotalAssetsUpdated = 0;
    private int curTotalAssetsToUpdate = 0;

    // Set by __DownloadAndCacheCSVFile to report whether the last CSV was stored
    private bool _lastCSVDownloadSucceeded = false;

    /// <summary>
    /// When true, both passes ignore the stored versions and fetch every candidate; it is read at
    /// the moment each callback fires.
    /// </summary>
    public static bool FORCE_UPDATE = false;

    public static string S3URI
    {
        // S3URI and EC2URI read the same variable, so once it is set both resolve to the same
        // base.
        get { return Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? S3_REMOTE_URI; }
    }

    public static string CinematicsURI
    {
        get { return (S3URI + "/cinematics/"); }
    }

    public static string AssetBundlesURI
    {
        get { return (S3URI + "/assetbundles/android/"); }
    }

    public static string EC2URI
    {
        get { return Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? EC2_REMOTE_URI_LIVE; }
    }

    public static string DataURI
    {
        get { return EC2URI + "/data/"; }
    }

    public static string XMLLayoutURI
    {
        get { return DataURI + "layouts/"; }
    }

    public static string CSVURI
    {
        get { return DataURI + "csvs/"; }
    }

    public static string AssetVersionURI
    {
        // With no variable set this is EC2_REMOTE_URI_LIVE + "/data/csvs/assetversiondata/".
        get { return CSVURI + "assetversiondata/"; }
    }

    public static string CallHandlerURI
    {
        get { return EC2URI + "/MultiCallHandler.php"; }
    }
    // Gets the communication done for csv version udpate
    public void OnCSVVersionCodeReceive(Dictionary<string, float> pVersionCode)
    {
        // A null map starts no coroutine, so isCSVsUpToDate stays false.
        if (pVersionCode != null)
        {
            curCSVVersionCode = pVersionCode;
            StartCoroutine(__CSVVersionUpdate(pVersionCode, FORCE_UPDATE));
        }
    }

    // Get the communication done for asset bundle version update
    public void OnAssetVersionCodeReceive(Dictionary<string, Dictionary<string, float>> pMainVersionDict)
    {
        if (pMainVersionDict != null)
        {
            remoteAssetVersionData = pMainVersionDict;
            StartCoroutine(__AssetVersionUpdate(pMainVersionDict, FORCE_UPDATE));
        }
    }

    public void Initialize()
    {
        // Must run before PHPConnectManager delivers version codes, since the callbacks are only
        // wired here.
        _instance = this;
        isCSVsUpToDate = false;
        DontDestroyOnLoad(gameObject);
        PHPConnectManager.Instance.onCSVVersionCodeReceive = OnCSVVersionCodeReceive;
        PHPConnectManager.Instance.onAssetVersionCodeReceive = OnAssetVersionCodeReceive;
    }

    #region CSV UPDATE, Dynamic Downloads
    /// <summary>
    /// Checks version codes from CSV PHP and download updated csvs if needed
    /// </summary>
    IEnumerator __CSVVersionUpdate(Dictionary<string, float> pServerVersionCode, bool pForceUpdate)
    {
        foreach (KeyValuePair<string, float> entry in pServerVersionCode)
        {
            // A missing key reads as 0, so on first run every CSV with a positive server version
            // is downloaded; local 2 against server 3 also downloads.
            float localVer = PlayerPrefs.GetFloat(entry.Key, 0);
            if (pForceUpdate || localVer < entry.Value)
            {
                Log.Instance.Add("Updating " + entry.Key, Log.EntryType.RequestMsg);
                // Waiting on the nested coroutine keeps downloads sequential and makes
                // _lastCSVDownloadSucceeded describe this file when it is read next.
                yield return StartCoroutine(__DownloadAndCacheCSVFile(entry.Key + ".csv", entry.Key + ".dat", true));
                // Leaving the stored version unchanged on failure makes the same file be retried
                // on the next update.
                if (_lastCSVDownloadSucceeded)
                    PlayerPrefs.SetFloat(entry.Key, entry.Value);
            }
        }
        yield return new WaitForEndOfFrame();

        isCSVsUpToDate = true;
    }
    #endregion

    #region ASSET BUNDLE UPDATE, Dynamic Download
    IEnumerator __AssetVersionUpdate(Dictionary<string, Dictionary<string, float>> pAssetVersionDict, bool pForceUpdate = false)
    {
        print("ASSET UPDATING...");
        _loadingProgress = 0f;
        // Get the total number of assets to update, here to calculate download progress
        // Use the key value pairs
        int numAssetsToUpdate = 0;
        string pathFolder = string.Empty;
        // Allow-list: only these categories, and only these names within them, are ever
        // downloaded; anything else in the server map is skipped.
        Dictionary<string, string[]> filteredAssets = new Dictionary<string, string[]>();
        filteredAssets.Add("MapZones", new string[] { "MapZone_1" });
        filteredAssets.Add("RevGens", new string[] { "GoldMine-01" });
        filteredAssets.Add("CastleSkins", new string[] {"DefaultCastle_CastleHeartRoom",
                                                        "DefaultCastle_Dock",
                                                        "DefaultCastle_FourDoorEmpty",
                                                        "DefaultCastle_OneDoorDeadEnd",
                                                        "DefaultCastle_ThreeDoorBackDoor",
                                                        "DefaultCastle_ThreeDoorEmpty",
                                                        "DefaultCastle_TwoDoorCorner",
                                                        "DefaultCastle_TwoDoorLongHall",
                                                        "DefaultCastle_TwoDoorPassThrough",
                                                        "DefaultCastle_TwoDoorTheCross",
                                                        "DefaultCastle_TwoDoorTheWall"});

        // First pass counts only the downloads the second pass will make, giving the denominator
        // for LoadingProgress.
        foreach (KeyValuePair<string, Dictionary<string, float>> mainEntry in pAssetVersionDict)
        {
            if (filteredAssets.ContainsKey(mainEntry.Key))
            {
                foreach (KeyValuePair<string, float> innerEntry in mainEntry.Value)
                {
                    if (filteredAssets[mainEntry.Key].Contains(innerEntry.Key))
                    {
                        float localVer = PlayerPrefs.GetFloat(innerEntry.Key, 0);
                        if (pForceUpdate || localVer < innerEntry.Value)
                        {
                            numAssetsToUpdate += 1;
                        }
                    }
                }
            }
        }

        // Counters are reset per pass so progress from an earlier pass does not carry over.
        isAssetsUpdating = true;
        curTotalAssetsToUpdate = numAssetsToUpdate;
        curTotalAssetsUpdated = 0;
        
        foreach (KeyValuePair<string, Dictionary<string, float>> mainEntry in pAssetVersionDict)
        {
            if (filteredAssets.ContainsKey(mainEntry.Key))
            {
                // Folder comes from the category, e.g. "CastleSkins" becomes "castleskins/".
                pathFolder = mainEntry.Key.Replace(" ", string.Empty).ToLower() + "/";

                foreach (KeyValuePair<string, float> innerEntry in mainEntry.Value)
                {
                    float localVer = PlayerPrefs.GetFloat(innerEntry.Key, 0);
                    // Same conditions as the counting pass, checked in a different order, so each
                    // download here was counted there.
                    if (pForceUpdate || localVer < innerEntry.Value)
                    {
                        if (filteredAssets[mainEntry.Key].Contains(innerEntry.Key))
                        {
                            bool assetBundleLoaded = false;
                            string assetBundleError = null;
                            // The version is cast to int, so 2.5 is requested as 2; the callback
                            // only records the error and marks completion.
                            AssetBundleManager.Instance.GetAssetBundle(innerEntry.Key.Replace(" ", string.Empty), pathFolder, (int)innerEntry.Value,
                            (string error, GameObject loadedObject) =>
                            {
                                assetBundleError = error;
                                assetBundleLoaded = true;
                            });

                            // The coroutine stays here, one frame at a time, until the callback
                            // has run.
                            while (!assetBundleLoaded)
                            {
                                yield return new WaitForEndOfFrame();
                            }
                            // Only an error-free load records the new version, but the progress
                            // count advances either way.
                            if (string.IsNullOrEmpty(assetBundleError))
                                PlayerPrefs.SetFloat(innerEntry.Key, innerEntry.Value);

                            curTotalAssetsUpdated += 1;
                            // Every asset reaching this line was counted in the first pass, so the
                            // divisor is at least 1 here; 11 outdated castle skins advance
                            // progress by about 0.09 each.
                            _loadingProgress = (float)curTotalAssetsUpdated / (float)curTotalAssetsToUpdate;

                            // Frees assets left unreferenced after each bundle rather than only at
                            // the end of the pass.
                            Resources.UnloadUnusedAssets();
                        }
                    }
                }
            }
        }
        // Reports the number of assets attempted, not the number that loaded without error.
        Log.Instance.Add("Asset Version Data Updated. Number of Assets updated: " + numAssetsToUpdate);
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();

        isAssetsUpToDate = true;
    }

    /// <summary>
    /// Returns 1 whatever name is passed.
    /// </summary>
    public int GetAssetBundleVersion(string pAssetBundleName)
    {
        return 1;
    }

    public float GetAssetBundleVersion(string pAssetBundleType, string pAssetBundleName)
    {
        // Returns 0 when either the category or the name is absent.
        float result = 0;
        if (remoteAssetVersionData.ContainsKey(pAssetBundleType) &&
            remoteAssetVersionData[pAssetBundleType].ContainsKey(pAssetBundleName))
        {
            result = remoteAssetVersionData[pAssetBundleType][pAssetBundleName];
        }
        return result;
    }
    #endregion

    #region PRIVATE METHODS

    IEnumerator __DownloadAndCacheCSVFile(string pRemoteFile, string pSaveFile, bool pUpdate)
    {
        // The random query value makes each request URL differ, so a cache keyed on the URL does
        // not return an older copy.
        string remotePath = (CSVURI + pRemoteFile) + "?t=" + UnityEngine.Random.Range(0f, 100000f);
        // A save name of "Items.dat" becomes persistentDataPath/GameData_Items.dat.
        string localPath = ((Application.persistentDataPath + "/") + "GameData_") + pSaveFile;
        // Cleared before any early exit so the caller never reads the result of a previous file.
        _lastCSVDownloadSucceeded = false;

        // Rejects save names whose resolved path leaves persistentDataPath, such as ones
        // containing "../".
        if (!IsInsideFolder(Application.persistentDataPath, localPath))
        {
            Log.Instance.Add("Invalid file name: " + pSaveFile, Log.EntryType.Error);
            yield break;
        }

        // The CSV pass always passes true, so an existing file is overwritten.
        if ((!File.Exists(localPath) || pUpdate))
        {
            Log.Instance.Add("Starting download: " + pRemoteFile);
            Log.Instance.Add(" - " + remotePath);

            using (WWW www = new WWW(remotePath))
            {
                yield return www;
                // The loading screen is hidden after every response, whether or not it succeeded.
                Singleton<MenuManager>.Instance.HideLoadingScreen();
                if (www.error == null || www.error == string.Empty)
                {
                    // WriteAllText replaces any previous contents of the file.
                    File.WriteAllText(localPath, www.text);
                    Log.Instance.Add("File saved to local drive.");
                    _lastCSVDownloadSucceeded = true;
                }
                else
                {
                    Debug.Log(www.error);
                    Log.Instance.Add(www.error, Log.EntryType.Error);
                }
            }
        }
        else
        {
            Log.Instance.Add("File exists already");
            // An existing file counts as success when no update was asked for.
            _lastCSVDownloadSucceeded = true;
        }
    }

    private static bool IsInsideFolder(string pBaseFolder, string pPath)
    {
        // The trailing separator stops a sibling such as "/dataX/file" from matching a base of
        // "/data".
        string basePath = Path.GetFullPath(pBaseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(pPath);
        // Ordinal comparison is case-sensitive, so a path differing only in letter case is treated
        // as outside.
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }
    #endregion
}

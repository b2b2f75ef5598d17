/*
 * Fetches one asset from a versioned AssetBundle at folder URL + name + "_v" + version +
 * ".unity3d" and exposes progress, ready and error flags for polling. The class is not a
 * component, so a MonoBehaviour must run its coroutines. __LoadFromCacheAsync uses only bundles
 * already in Unity's cache, stepping back through older versions. __DownloadAndCacheAsync fetches
 * the exact version and repeats until it succeeds. UnloadAssets releases the bundle and clears the
 * ready flag.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class AssetBundleLoader
{
    // It's public so other may grab this easily.
    public UnityEngine.Object   asset;
    public AssetBundle assetBundle;
    private float _downloadProgress;
    private bool _isAssetReady;
    private bool _isAssetLoading;
    private bool _assetLoadError;
    /// <summary>
    /// Static, so PauseDownload holds back every loader at once.
    /// </summary>
    private static bool _downloadPaused = false;

    public float Progress { get { return _downloadProgress; } }
    public bool IsAssetObjectReady { get { return _isAssetReady; } }
    public bool IsLoadingAsset { get { return _isAssetLoading; } }
    public bool IsLoadError { get { return _assetLoadError; } }
    public static bool PauseDownload { get { return _downloadPaused; } set { _downloadPaused = value; } }

    public AssetBundleLoader()
    {
        _downloadProgress = 0f;
        _isAssetReady = false;
        _isAssetLoading = false;
        _assetLoadError = false;
    }

    public void UnloadAssets(bool pUnloadAllLoadedObjects)
    {
        if(assetBundle != null)
        {
            assetBundle.Unload(pUnloadAllLoadedObjects);
            _isAssetReady = false;
            _isAssetLoading = false;
        }
    }

    /// <summary>
    /// Checks up to five versions from pVersion downward and stops at the first cached one. With
    /// pVersion 7 and only v5 cached it checks 7 and 6, then finds 5 and loads _v5. With pVersion 2
    /// and nothing cached it checks 2 and 1, reaches 0 and sets the error flag.
    /// </summary>
    public IEnumerator __LoadFromCacheAsync<T>(string pAssetName, string pFolderURL, int pVersion) where T : UnityEngine.Object
    {
        //---------------------------------------
        //try to load 5 times with decremented versions from cache
        //---------------------------------------
        int versionToLoad = pVersion;
        string strVersion = string.Empty;
        for (int i = 0; i < 5; i++)
        {
            if(versionToLoad < 1)
            {
                versionToLoad = 0;
                break;
            }
            strVersion = "_v" + versionToLoad.ToString() + ".unity3d";
            if(Caching.IsVersionCached(pFolderURL + pAssetName + strVersion,versionToLoad))
            {
                break;
            }
            else
            {
                versionToLoad--;
                if (i == 4) versionToLoad = 0;
            }
        }

        //---------------------------------------
        //if found, then proceed to load lower version from cache
        //---------------------------------------
        if (versionToLoad > 0)
        {
            using (WWW www = WWW.LoadFromCacheOrDownload(pFolderURL + pAssetName + strVersion, versionToLoad))
            {
                www.threadPriority = ThreadPriority.Low;

                while (!www.isDone)
                {
                    // Copied once per frame so callers can poll Progress.
                    _downloadProgress = www.progress;
                    yield return new WaitForEndOfFrame();
                }

                yield return www;
                
                if(www.error == null)
                {
                    assetBundle = www.assetBundle;
                    // The asset is loaded by pAssetName, limited to type T, and awaited frame by
                    // frame before the ready flag is set.
                    AssetBundleRequest request = assetBundle.LoadAssetAsync<T>(pAssetName);

                    while (!request.isDone)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    asset = request.asset;
                    _isAssetReady = true;
                    _isAssetLoading = false;

                    Caching.MarkAsUsed(pFolderURL + pAssetName + strVersion, versionToLoad);
                }
                else
                {
                    Debug.LogError("Error With: " + pAssetName + " Path: " + pFolderURL);
                    Debug.LogError("Asset Bundle Error:" + www.error);

                    // This error only waits briefly and leaves the error flag clear; the method
                    // does not retry.
                    if (www.error.Contains("A file of the same name is already loaded from another AssetBundle"))
                    {
                        yield return new WaitForSeconds(0.2f);
                    }
                    else
                    {
                        _assetLoadError = true;
                    }
                }

                www.Dispose();
            }
        }
        else
        {
            _assetLoadError = true;
        }

        yield return new WaitForEndOfFrame();
    }

    public IEnumerator __DownloadAndCacheAsync<T>(string pAssetName, string pFolderURL, int pVersion) where T : UnityEngine.Object
    {
        bool isDownloaded = false;
        asset = null;

        // Waits until Unity's cache system reports ready before any request is made.
        while (!Caching.ready)
        {
            yield return null;
        }
        
        while (!isDownloaded)
        {
            // The URL uses the lowercased name, while the asset inside the bundle is still loaded
            // by pAssetName as given.
            string version = "_v" + pVersion.ToString() + ".unity3d";

            Debug.Log(pFolderURL + pAssetName.ToLower() + version);

            using (WWW www = WWW.LoadFromCacheOrDownload(pFolderURL + pAssetName.ToLower() + version, pVersion))
            {
                www.threadPriority = ThreadPriority.Low;

                // Checked once per attempt, after the request is created. It holds the method in
                // half-second steps until PauseDownload is cleared.
                while (_downloadPaused)
                {
                    yield return new WaitForSeconds(0.5f);
                }

                while (!www.isDone)
                {
                    _downloadProgress = www.progress;
                    yield return new WaitForEndOfFrame();
                }

                yield return www;

                if (www.error == null)
                {
                    assetBundle = www.assetBundle;
                    if (assetBundle != null)
                    {
                        AssetBundleRequest request = assetBundle.LoadAssetAsync<T>(pAssetName);
                        // Reading asset right away makes Unity finish the load synchronously
                        // instead of frame by frame.
                        asset = request.asset;

                        _isAssetReady = true;
                        _isAssetLoading = false;
                        _assetLoadError = false;
                        isDownloaded = true;

                        Caching.MarkAsUsed(pFolderURL + pAssetName.ToLower() + version, pVersion);
                    }
                    else
                    {
                        // A null bundle leaves isDownloaded false, so the same URL is requested
                        // again on the next pass.
                        Log.Instance.Add("No Asset Bundle located at " + pFolderURL);
                    }
                }
                else
                {
                    Debug.LogError("Error With: " + pFolderURL + pAssetName + version);
                    Debug.LogError("Asset Download Error:" + www.error);

                    // A name clash with an already loaded bundle waits 0.5 seconds. Any other
                    // error sets the error flag, and either way the loop requests the URL again.
                    if (www.error.Contains("A file of the same name is already loaded from another AssetBundle"))
                    {
                        yield return new WaitForSeconds(0.5f);
                    }
                    else
                    {
                        _assetLoadError = true;
                    }

                    isDownloaded = false;
                }

                www.Dispose();
            }
        }
    }
}

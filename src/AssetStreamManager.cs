using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// %AssetStreamingManager%
/// >>>>>>
/// 
/// \version 0.5
/// \class AssetStreamingManager
/// 
/// This class holds all data about asset streaming. It is a singleton class, 
/// so via "AssetStreamingManager.Instance" you can access it.
[Serializable]
public class AssetStreamingManager : MonoBehaviour {

    #region [----PUBLIC MEMBERS]----

    public String currSceneString = String.Empty;
    public AssetBundle currSceneBundle;
    public AssetBundle currAssetBundle;
    public UnityEngine.Object currInstanced;

    public List<AssetBundleContainer> assetBundles = new List<AssetBundleContainer>(0);

    public bool isCurrSceneLoaded;
    public bool isCurrAssetLoaded;
    public bool isCurrAssetExisting;
    public bool isDownloading;

    public int sceneProgPercent = 0;
    public int assetProgPercent = 0;

    #endregion

    #region [----SINGLETON BEHAVIOUR (ACCESS ONLY VIA AssetStreamingManager.Instance)----]

    private static AssetStreamingManager _instance = null;
    public static AssetStreamingManager Instance {
        get {
            if (_instance == null) {
                Debug.Log("Could not locate a AssetStreamingManager object. You must have exactly one AssetStreamingManager in the scene.");
            }

            return _instance;
        }
    }

    #endregion

    #region [----CONSTRUCTOR/DESTRUCTOR----]

    void Awake() {
        DontDestroyOnLoad(this);
        _instance = this;

        isCurrSceneLoaded = false;
        isCurrAssetLoaded = false;
        isCurrAssetExisting = false;
        isDownloading = false;

        sceneProgPercent = 0;

        assetBundles = new List<AssetBundleContainer>();
    }

    #endregion

    #region [---SCENE LOADING----]

    /// DownloadAndLoadLevel()
    /// >>>
    /// 
    /// \brief 
    /// 
    /// Loads the specified scene.
    /// 
    /// \param pScene Specifies the scene which should be downloaded and loaded.
    public void DownloadAndLoadLevel(String pScene) {
        if (currSceneString != pScene)
            StartCoroutine(this._DownloadAndLoadLevel(pScene));
    }

    /// _DownloadAndLoadLevel()
    /// >>>
    /// 
    /// \brief 
    /// 
    /// Loads the specified scene.
    /// 
    /// \param pScene Specifies the scene which should be downloaded and loaded.
    public IEnumerator _DownloadAndLoadLevel(String pScene) {
        while (isDownloading) {
            yield return new WaitForSeconds(0.0f);
        }

        isDownloading = true;
        isCurrSceneLoaded = false;
        currSceneString = pScene;

        // Start the downloding of the assetbundle
        // At time the scene is only stored unter "file:///"+Application.path+"/AssetBundles"  
        StartCoroutine(_DownloadSceneAssetBundle(pScene));

        // Wait till scene is fully downloaded
        while (!isCurrSceneLoaded) {
            yield return new WaitForSeconds(0.0f);
        }

        isDownloading = false;

        try {
            Application.LoadLevel(pScene);
        } catch (UnityException e) {
            Debug.LogError("Error loading level: " + e.ToString());
        }

        // Wait for the end of the frame so the scene switch should have happened
        yield return new WaitForSeconds(0.0f);
    }

    /// _DownloadSceneAssetBundle()
    /// >>>
    /// 
    /// \brief 
    /// 
    /// Downloads the specified scene as an asset bundle and stores it in the AssetStreamingManager.
    /// 
    /// \param pURL Specifies the file name of the scene which should be downloaded.
    public IEnumerator _DownloadSceneAssetBundle(String pURL) {
        WWW download = null;
        
        pURL += ".unity3d";

        if (pURL.IndexOf("file://") == 0 || pURL.IndexOf("http://") == 0) {
            // WEBPLAYER
            download = new WWW(pURL);
        }
        else if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer) {
            // WEB PLAYERS
            download = new WWW("../AssetBundles/" + pURL);
        } else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
            // EDITOR
            download = new WWW("file://" + Application.dataPath + "/../AssetBundles/Scenes/" + pURL);
        }

        if (download == null) {
            Log.Instance.Add("Couldnt load scene.", Log.EntryType.Warning);
            isCurrSceneLoaded = true;
            yield break;
        }

        // Wait till downloading is finished
        while (!download.isDone) {
            sceneProgPercent = (int)(download.progress * 100.0f);
            yield return new WaitForSeconds(0.0f);
        }

        // Unload the old currSceneBundle
        if (currSceneBundle != null)
            currSceneBundle.Unload(false);

        currSceneBundle = download.assetBundle;
        isCurrSceneLoaded = true;
        download.Dispose();

        if (currSceneBundle != null)
            Log.Instance.Add("Scene asset downloaded.", Log.EntryType.Message);
        else
            Log.Instance.Add("Couldnt load scene.", Log.EntryType.Warning);

        // Wait for the end of the frame so everything should have been downloaded
        yield return new WaitForSeconds(0.0f);
    }

    #endregion

    #region [---ASSET LOADING----]

    /// GetAssetBundleContainer
    /// >>>
    /// 
    /// \brief 
    /// 
    /// Returns the AssetBundle
    /// 
    /// \param pBundleName Specifies the name of the bundle.
    public AssetBundleContainer GetAssetBundleContainer(string pBundleName) {
        AssetBundleContainer tempBundle = assetBundles.Find(element => element.bundleName == pBundleName);
        
        if (tempBundle == null) {
            tempBundle = new AssetBundleContainer();

            tempBundle.bundleName = pBundleName;
            tempBundle.isBundleLoaded = false;
            tempBundle.assets = null;

            StartCoroutine(_GetAssetBundle(tempBundle));
        }
        
        return tempBundle;
    }

    /// _GetAssetBundle()
    /// >>>
    /// 
    /// \brief 
    /// 
    /// Loads the specified asset.
    /// 
    /// \param pAsset Specifies the asset which should be downloaded and loaded.
    public IEnumerator _GetAssetBundle(AssetBundleContainer pBundleContainer) {
        while (isDownloading) {
            yield return new WaitForSeconds(0.0f);
        }

        pBundleContainer.isBundleLoaded = isCurrAssetLoaded = false;

        isDownloading = true;

        // Start the downloding of the assetbundle
        // At time the scene is only stored unter "file:///"+Application.path+"/AssetBundles"  
        StartCoroutine(_DownloadAssetBundle("Something", pBundleContainer));

        // Wait till the object is fully downloaded
        while (!isCurrAssetLoaded) {
            yield return new WaitForSeconds(0.0f);
        }

        pBundleContainer.isBundleLoaded = true;
        isCurrAssetLoaded = false;

        isDownloading = false;
    }

    /// _DownloadAssetBundle()
    /// >>>
    /// 
    /// \brief 
    /// 
    /// Downloads the specified asset as an asset bundle and stores it in the AssetStreamingManager.
    /// 
    /// \param pURL Specifies the file name of the asset which should be downloaded.
    public IEnumerator _DownloadAssetBundle(String pFolderName, AssetBundleContainer pBundleContainer) {
        Debug.Log("bundle name: " + pBundleContainer.bundleName);

        WWW download = null;


        if (pBundleContainer.bundleName.IndexOf("file://") == 0 || pBundleContainer.bundleName.IndexOf("http://") == 0) {
            // WEBPLAYER
            download = new WWW(pBundleContainer.bundleName + ".unity3d");
        } 
        else if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer) {
            // WEB PLAYERS
            download = new WWW("../AssetBundles/" + pBundleContainer.bundleName + ".unity3d");
        } else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
            // EDITOR
            download = new WWW("file://" + Application.dataPath + "/../AssetBundles/Shared/" + pBundleContainer.bundleName + ".unity3d");
        }
        Debug.Log(pBundleContainer.bundleName + ".unity3d");

        if (download == null) {
            isCurrAssetLoaded = true;
            yield break;
        }

        // Wait till the download is finished
        while (!download.isDone) {
            assetProgPercent = (int)(download.progress * 100.0f);
            yield return new WaitForSeconds(0.0f);
        }




        if (assetBundles.Find(element => element.bundleName == pBundleContainer.bundleName) == null) {

            currAssetBundle = download.assetBundle;
            download.Dispose();

            if (currAssetBundle != null) {
                Log.Instance.Add("Asset downloaded.", Log.EntryType.Message);

                List<GameObject> tempGOList = new List<GameObject>(0);

                UnityEngine.Object[] tempObjs = currAssetBundle.LoadAllAssets();
                GameObject tempGO = null;

                for (int i = 0; i < tempObjs.Length; i++) {
                    tempGO = tempObjs[i] as GameObject;

                    if (tempGO) {

                        GameObject assetBundleStorage = GameObject.Find("AssetBundleStorage");

                        if ( assetBundleStorage == null ) {
                            assetBundleStorage = new GameObject("AssetBundleStorage");
                        }

                        tempGO.transform.parent = assetBundleStorage.transform;
                        tempGO.transform.position = Vector3.zero;

                        tempGO.SetActiveRecursively(true);
                        tempGOList.Add(tempGO);
                    }
                }
                pBundleContainer.assets = tempGOList;

                assetBundles.Add(pBundleContainer);
                isCurrAssetLoaded = true;

            } else {
                Log.Instance.Add("Tried to download existing asset.", Log.EntryType.Warning);

                isCurrAssetExisting = true;
                isCurrAssetLoaded = true;
            }
        } else {

            download.Dispose();
            pBundleContainer = assetBundles.Find(element => element.bundleName == pBundleContainer.bundleName);
            Debug.Log("Tried to download existing asset." + pBundleContainer.bundleName);

            isCurrAssetLoaded = true;

        }

        // Wait for the end of the frame so everything should have been downloaded
        yield return new WaitForSeconds(0.0f);
    }

    #endregion

}

[Serializable]
public class AssetBundleContainer {

    #region [----PUBLIC MEMBERS]----

    public String bundleName;
    public List<GameObject> assets;

    public bool isBundleLoaded = false;

    #endregion

    #region [----CONSTRUCTOR/DESTRUCTOR]----

    public AssetBundleContainer() {
        bundleName = String.Empty;
        assets = new List<GameObject>(0);
        isBundleLoaded = false;
    }

    public AssetBundleContainer(String pBundleName, GameObject[] pAssetArray) {
        this.bundleName = pBundleName;
        this.assets = new List<GameObject>(0);
        this.assets.AddRange(pAssetArray);

        this.isBundleLoaded = true;
    }

    public AssetBundleContainer(String pBundleName, List<GameObject> pAssetList) {
        this.bundleName = pBundleName;
        this.assets = pAssetList;
        this.isBundleLoaded = true;
    }

    #endregion

    #region [----FUNCTIONS]----

    public GameObject GetAsset(String pAssetName) {
        if (assets != null) {
            return assets.Find(element => element.name == pAssetName);
        } else {
            return null;
        }
    }

    #endregion

}

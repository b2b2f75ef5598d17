/*
 * Loads GameObjects out of versioned asset bundles fetched over HTTPS, keyed by a URL built from
 * path, name and version. GetAssetBundle queues each callback under its URL, and only the first
 * queued request starts a load. That load comes from a bundle already held in memory or from the
 * __LoadAssetBundleFromServer coroutine, and __ReturnLoadedObject then fires and empties the
 * queue. Loaded bundles and objects stay in URL and name dictionaries until __ClearCacheIfNeeded
 * unloads them, which happens only while the clear flag is on. Start must run before any request,
 * since it creates the URI builder.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AssetBundleManager : MonoBehaviour {

	/// <summary>
	/// Reset to 0 when a request begins, copied from the download's progress while it runs, and set
	/// to 1 whenever results are handed out, whether they succeeded or failed.
	/// </summary>
	public float downloadProgress;
	
	/// <summary>
	/// Write-only: setting it also runs __ClearCacheIfNeeded at once, so assigning true unloads
	/// every held bundle straight away.
	/// </summary>
	public bool shouldClearCachedAssetBundles {
		set { 
			__shouldClearCachedAssetBundles = value;
			__ClearCacheIfNeeded();
		}
	}

	[Header("For Testing (should normally be empty)")]
	public GameObject[] localAssetBundlesForTesting = {};

	private string 				__pathPrefix = "300_mpindev_ab/assetbundles/android/";
	/// <summary>
	/// Start sets this to false, so clearing happens only after the setter turns it back on.
	/// </summary>
	private bool 				__shouldClearCachedAssetBundles = true;
	private static 				AssetBundleManager _instance = null;
	private UriBuilder 			__uriBuilder;

	// dictionary of all AssetBundle requests, by url
	private Dictionary<string, AssetBundle> __assetBundlesByURL = new Dictionary<string, AssetBundle>();
	// request records by url
	private Dictionary<string, string> __assetBundleNameByURL = new Dictionary<string, string>();
	// callback requests by url to fire when results are received
	private Dictionary<string, List<Action<string, GameObject>>> __assetBundleRequests =
												new Dictionary<string, List<Action<string, GameObject>>>();
	// local assets for testing
	private Dictionary<string, GameObject> __localAssetBundleDictionary = new Dictionary<string, GameObject>();

	/// <summary>
	/// Finds the scene's instance on first use and caches it; if none exists it logs and returns
	/// null, so callers must check the result.
	/// </summary>
	public static AssetBundleManager Instance {
		get {
			if (_instance == null) {	
				_instance = FindObjectOfType(typeof(AssetBundleManager)) as AssetBundleManager;
				if (_instance == null) {
					Debug.Log("Could not locate a AssetBundleManager object. You must have exactly one AssetBundleManager in the scene.");
				}
			}
			return _instance; 
		}
	}
	
	void Start () {
		__shouldClearCachedAssetBundles = false;
		__uriBuilder 			= new UriBuilder();
		__uriBuilder.Scheme 	= "https";
		__uriBuilder.Host 		= "bundles.example";
		// When the variable is set, its URL replaces the whole builder, scheme and host included;
		// GetAssetBundle still overwrites the path on every request.
		if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") != null) { __uriBuilder = new UriBuilder(Environment.GetEnvironmentVariable("GAME_SERVER_URL")); }
		downloadProgress = 0;
		__localAssetBundleDictionary = new Dictionary<string, GameObject>();
		if (localAssetBundlesForTesting.Length > 0) {
			Debug.LogError("DO NOT COMMIT THE ROOT SCENE! Adding local assests to the AssetBundleManager is for testing only.");
			for (int i = 0; i < localAssetBundlesForTesting.Length; i++) {
				// Each test object is stored under its exact name and again under its lower-cased
				// name, so lookups match either form; a repeated name makes Add throw.
				__localAssetBundleDictionary.Add(localAssetBundlesForTesting[i].name, localAssetBundlesForTesting[i]);
				__localAssetBundleDictionary[localAssetBundlesForTesting[i].name.ToLower()] = localAssetBundlesForTesting[i];
			}
		}
	}
	
	public void GetAssetBundle(string name, string path, int version, Action<string, GameObject> onDone = null) {
		if (!Caching.ready) {
			var result = "Caching not ready";
			__LogError(result);
			if (onDone != null)
				onDone(result, null);
			return;
		}

		// For name "Sword", path "Items" and version 3, the prefix is followed by
		// "items/sword_v3.unity3d"; lower-casing makes callers that differ only in casing share
		// one URL.
		__uriBuilder.Path 		= __pathPrefix + path.ToLower() + "/" + name.ToLower() + "_v" + version + ".unity3d";
		var aURL 				= __uriBuilder.Uri.AbsoluteUri;
		if (!__assetBundleNameByURL.ContainsKey(aURL))
			__assetBundleNameByURL.Add(aURL, name);
		// if testing local asset bundles
		if (__localAssetBundleDictionary.Count > 0) {
			GameObject go = null;
			if (__localAssetBundleDictionary.TryGetValue(name, out go)) {
				if (onDone != null)
					onDone(null, go);
				return;
			}
		}
		AssetBundle aBundle = null;
		downloadProgress = 0;
		List<Action<string, GameObject>> aRequestList;
		if (!__assetBundleRequests.TryGetValue(aURL, out aRequestList)) {
			aRequestList = new List<Action<string, GameObject>>();
			__assetBundleRequests[aURL] = aRequestList;
		}
		// A null callback is still queued and counts toward the in-flight check;
		// __ReturnLoadedObject skips null entries when it fires.
		aRequestList.Add(onDone);
		if (aRequestList.Count > 1)
			return;             	// if the bundle is already loading, only register the callback for it
		// A bundle still held for this URL is reused, and the queued callbacks get its asset
		// without a download.
		if (__assetBundlesByURL.TryGetValue(aURL, out aBundle)) { 
			var aAssetBundleRequest = aBundle.LoadAssetAsync(name);
			__ReturnLoadedObject(aURL, (GameObject)aAssetBundleRequest.asset);
			__ClearCacheIfNeeded();
		} else
			StartCoroutine(__LoadAssetBundleFromServer (aURL, name, path, version, onDone));
	}

	private IEnumerator __LoadAssetBundleFromServer (string url, string name, string path, int version, Action<string, GameObject> onDone = null) {
		// The version picks the cache entry: a new version downloads again, while a cached one
		// loads locally.
		using (WWW www = WWW.LoadFromCacheOrDownload (url, version)) {
			www.threadPriority = ThreadPriority.Low;
			while (!www.isDone) {
                downloadProgress = www.progress;
				yield return new WaitForEndOfFrame ();
    		}
			// On error, every callback queued for the URL receives a null object together with the
			// error text.
			if (www.error != null) {
				__LogError("Requested url - " + url);
	      		__LogError(www.error);
				__ReturnLoadedObject(url, null, www.error);
	      		yield break;
	    	}
	    	Caching.MarkAsUsed(url, version);	
	    	var request = www.assetBundle.LoadAssetAsync (name);
			if (!__assetBundleNameByURL.ContainsKey(url))
				__assetBundleNameByURL.Add(url, name);
			// The bundle is kept by URL and the loaded object by name; the name entry lets later
			// requests for that name return through the dictionary check in GetAssetBundle.
			__assetBundlesByURL.Add(url, www.assetBundle);
			__localAssetBundleDictionary.Add(name, (GameObject)request.asset);
			__ReturnLoadedObject(url, (GameObject)request.asset);
			__ClearCacheIfNeeded();
        }
    }

	/// <summary>
	/// Invokes each queued callback for the URL with (error, object), then empties the list, so the
	/// next request for that URL starts a fresh load.
	/// </summary>
	private void __ReturnLoadedObject(string url, GameObject loadedObject, string error = null) {
		downloadProgress = 1;
		List<Action<string, GameObject>> aRequestList;
		if (!__assetBundleRequests.TryGetValue(url, out aRequestList))
			return;
		for(int i = 0; i < aRequestList.Count; i++) {
			var completionAction = aRequestList[i];
			if (completionAction != null) 
				completionAction(error, loadedObject);
		}
		aRequestList.Clear();
	}

	private void __ClearCacheIfNeeded() {
		if (!__shouldClearCachedAssetBundles)
			return;
		var mList = new List<string>();
		// Keys are gathered first because removing entries from a dictionary while enumerating it
		// throws.
		foreach (KeyValuePair<string, AssetBundle> mEntry in __assetBundlesByURL) {
			if (__assetBundlesByURL[mEntry.Key] != null) 
				mList.Add(mEntry.Key);
		}
		for (var j = 0; j < mList.Count; j++) {
			var k = mList[j];
			__Log("Unloading " + k);
			// Unload(false) frees the bundle but leaves already loaded assets alive, so the
			// matching object is destroyed separately below.
			__assetBundlesByURL[k].Unload(false);
			__assetBundlesByURL[k] = null;
			__assetBundlesByURL.Remove(k);
			var name = string.Empty;
			if (__assetBundleNameByURL.TryGetValue(k, out name)) {
				if (__localAssetBundleDictionary.ContainsKey(name)) {
					var unloadedObject = __localAssetBundleDictionary[name];
					Destroy(unloadedObject);
					__localAssetBundleDictionary[name] = null;
					__localAssetBundleDictionary.Remove(name);
					__assetBundleNameByURL.Remove(k);
				} else {
					// When the object is not found, the name mapping for the URL is kept and only
					// an error is logged.
					Debug.LogError("ClearCacheIfNeeded: Missing key: " + k + " name: " + name);
				}
			}
		}
	}

	/// <summary>
	/// Writes to the Unity console with the class name as a prefix and also adds the bare message
	/// to Log.Instance; __LogError does the same at error level.
	/// </summary>
	private void __Log(string message) {
		Debug.LogFormat ("[{0}]: {1}", this.GetType ().ToString (), message);
		Log.Instance.Add(message);
	}

	private void __LogError(string message) {
		Debug.LogErrorFormat ("[{0}]: {1}", this.GetType ().ToString (), message);
		Log.Instance.Add(message, Log.EntryType.Error);
	}
}

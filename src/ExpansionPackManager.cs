/*
 * Builds lists of asset-bundle descriptors for each expansion pack, for hero characters and for
 * zones. It then downloads those bundles into Unity's Caching system and records finished packs in
 * PlayerPrefs. Initialize must run first, because it creates the outer lists that the Build
 * methods fill. The download and update coroutines index those lists by pack ID, so they work only
 * after the Build methods have run. The active download is exposed through _isDownloading and its
 * type/ID pair, while _isUpdatingExpansion queues update passes so they run one after another.
 * Every file goes through __DownloadAndCacheExpansionFile, which flags its data as loaded on
 * success and unloads the bundle at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExpansionPackManager : Singleton<ExpansionPackManager>
{

	#region == VARIABLES ==
	//Only for PC
	public List<List<ExpansionPackContentData>> binaryContents_Chars;
	public List<List<ExpansionPackContentData>> binaryContents_Zones;

	//Final versions:
	public List<List<ExpansionPackContentData>> expansionPackContents_Chars;
	/// <summary>
	/// Outer index i holds the content for zone ID i + 1, because zone IDs start at 1. The
	/// character list is indexed directly by character pack ID.
	/// </summary>
	public List<List<ExpansionPackContentData>> expansionPackContents_Zones;
	#endregion

	#region == PROPERTIES ==
	/// <summary>
	/// Together with _expTypeDownloading and _expIDDownloading, this describes the one pack being
	/// downloaded. __DownloadExpansionPackAsync sets all three at its start and resets them to
	/// false, -1 and Character at its end.
	/// </summary>
	bool _isDownloading;
	ExpansionType _expTypeDownloading;
	int _expIDDownloading;

	/// <summary>
	/// Set by the Build methods to the number of consecutive pack IDs found in the data passed in.
	/// </summary>
	public int totalCharacterExpansionPacks;
	public int totalZoneExpansionPacks;

	/// <summary>
	/// Lets only one __UpdateExpansionPackFiles pass work at a time; later passes wait frame by
	/// frame until it is cleared.
	/// </summary>
	bool _isUpdatingExpansion = false;

	public bool CanDownload
	{
		get { return !_isDownloading; }
	}

	/// <summary>
	/// The full key is this prefix + the type name + "_" + the pack ID, so Zone pack 2 uses the
	/// prefix followed by "Zone_2". A stored value of 1 means the pack is downloaded.
	/// </summary>
	static string PPREFS_PACK_DOWNLOADED = "DF2_PACK_DOWNLOADED_"; //+ type + "_" + expansion packID.
	float _downloadProgress;
	public float DownloadProgress
	{
		get { return _downloadProgress; }
	}
	public bool IsDownloadingExpansion
	{
		get { return _isDownloading; }
	}
	#endregion

	#region == MAIN ==
	public void Initialize()
	{
		expansionPackContents_Chars = new List<List<ExpansionPackContentData>>();
		expansionPackContents_Zones = new List<List<ExpansionPackContentData>>();
	}

	public bool IsExpansionPackDownloaded(ExpansionType pType, int pExpansionPackID)
	{
		// PlayerPrefs.GetInt returns 0 for a missing key, so a pack that was never recorded counts
		// as not downloaded.
		return (PlayerPrefs.GetInt(PPREFS_PACK_DOWNLOADED + pType.ToString() + "_" + pExpansionPackID.ToString()) == 1);
	}

	public bool IsExpansionPackCurrentlyDownloading(ExpansionType pType, int pExpansionPackID)
	{
		// True only while a download is running and both the type and the ID match the pack being
		// downloaded.
		if (_isDownloading && pType == _expTypeDownloading && pExpansionPackID == _expIDDownloading)
			return true;
		return false;
	}

	public bool IsFileCached(ExpansionPackContentData pContentData)
	{
		// The cache key is the folder URL + asset name + "_v<version>.unity3d", checked against
		// that version. Asset "Foo" at version 3 becomes folder + "Foo_v3.unity3d", so a new
		// version number from the server makes the file count as uncached.
		string version = "_v" + pContentData.assetVersion.ToString() + ".unity3d";
		return Caching.IsVersionCached(pContentData.assetFolderURL + pContentData.assetName + version, pContentData.assetVersion);
	}
	#endregion

	#region == HERO CHARS ==
	public void BuildHeroContentDataList(List<CharacterData> pCharacterList)
	{
		string baseURL = NetworkUpdateManager.AssetBundlesURI;

		int totalExpansions = 0;
		bool isSearching = true;

		// Counts pack IDs from 0 upward and stops at the first ID that no character uses. If
		// characters use IDs 0, 1 and 3, the total is 2 and pack 3 gets no content list.
		while (isSearching)
		{
			if (pCharacterList.Find(element => element.expansionPackID == totalExpansions) == null)
			{
				isSearching = false;
			}
			else
			{
				totalExpansions++;
			}
		}
		totalCharacterExpansionPacks = totalExpansions;
		List<CharacterData> characterList = new List<CharacterData>();
		List<ExpansionPackContentData> contentList = new List<ExpansionPackContentData>();

		// Inner lists are only created when missing and are otherwise reused, so a second call
		// appends to the content built by the first.
		for (int i = 0; i < totalExpansions; i++)
		{
			//If we need to setup the list for this expansion ID:
			if (expansionPackContents_Chars.Count <= i)
				expansionPackContents_Chars.Add(new List<ExpansionPackContentData>());

			//Now cache the list of loaded characters for this expansion ID:
			characterList = pCharacterList.FindAll(element => element.expansionPackID == i);
			contentList = expansionPackContents_Chars[i];

			//Loop CHARACTERS and add CONTENT:
			for (int j = 0; j < characterList.Count; j++)
			{
				//Build the content item first:
				ExpansionPackContentData contentData = new ExpansionPackContentData();
				// The asset name is the class type name followed by the internal name with spaces
				// removed. Class "Knight" with name "Sir Bob" becomes "KnightSirBob".
				contentData.assetName = characterList[j].classType.ToString() + characterList[j].internalName.Replace(" ", string.Empty);
				contentData.assetVersion = Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(contentData.assetName);
				contentData.assetFileName = contentData.assetName; //Offline use only
				// Each class type has its own folder, named by the lowercased class type under
				// characters/.
				contentData.assetFolderURL = baseURL + "characters/" + characterList[j].classType.ToString().ToLower() + "/";
				contentData.myData = characterList[j];

				if (!contentList.Contains(contentData))
				{
					contentList.Add(contentData);
				}
			}
		}
	}
	#endregion

	#region == ZONE ==
	public void BuildZoneContentDataList(List<LevelDetails> pLevelDetailsList, List<CharacterData> pCharDataList)
	{
		string baseURL = NetworkUpdateManager.AssetBundlesURI;

		#region LEVELS: Build level data:
		int totalExpansions = 0;
		bool isSearching = true;

		while (isSearching)
		{
			//Zone ID starts at 1.
			if (pLevelDetailsList.Find(element => element.zoneID == (totalExpansions + 1)) == null)
			{
				isSearching = false;
			}
			else
			{
				totalExpansions++;
			}
		}
		totalZoneExpansionPacks = totalExpansions;
		List<LevelDetails> levelList = new List<LevelDetails>();
		List<ExpansionPackContentData> contentList = new List<ExpansionPackContentData>();

		for (int i = 0; i < totalExpansions; i++)
		{
			//If we need to setup the list for this expansion ID:
			if (expansionPackContents_Zones.Count <= i)
				expansionPackContents_Zones.Add(new List<ExpansionPackContentData>());

			//Now cache the list of loaded levels for this expansion ID:
			levelList = pLevelDetailsList.FindAll(element => element.zoneID == i + 1);
			contentList = expansionPackContents_Zones[i];

			#region ZONES:
			//Loop ZONES and add CONTENT for the Zone AB:
			ZoneData zData = _BuildZoneData(pLevelDetailsList, pCharDataList, i + 1);
			ExpansionPackContentData contentData = new ExpansionPackContentData();
			contentData.assetName = "ZoneEnviron_" + zData.zoneID.ToString();	//Zone IDs are 1-based for some reason.
			contentData.assetVersion = Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(contentData.assetName);
			contentData.assetFileName = contentData.assetName; //Offline use only
			contentData.assetFolderURL = baseURL + "zones/";
			contentData.myData = zData;
			contentList.Add(contentData);
			#endregion

			#region CITIES:
			for (int j = 0; j < zData.cityIDs.Length; j++)
			{
				//Build the content item first:
				contentData = new ExpansionPackContentData();
				// City IDs below 10 get a leading zero, so 7 becomes "MapCity_07" and 12 stays
				// "MapCity_12".
				contentData.assetName = "MapCity_" + (zData.cityIDs[j] < 10 ? "0": string.Empty)+ zData.cityIDs[j].ToString();
				contentData.assetVersion = Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(contentData.assetName);
				contentData.assetFileName = contentData.assetName; //Offline use only
				contentData.assetFolderURL = baseURL + "cities/";
				// levelList holds this zone's levels, and cityIDs were taken from those same
				// levels, so this finds the matching LevelDetails.
				contentData.myData = levelList.Find(element => element.levelID == zData.cityIDs[j]);
				if (!contentList.Contains(contentData))
				{
					contentList.Add(contentData);
				}
			}
			#endregion

			#region BATTLEFIELD:
			for (int j = 0; j < zData.battlefieldIDs.Length; j++)
			{
				//Build the content item first:
				contentData = new ExpansionPackContentData();
				contentData.assetName = "WorldBkg_Stage_" + zData.battlefieldIDs[j].ToString();
				contentData.assetVersion = Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(contentData.assetName);
				contentData.assetFileName = contentData.assetName; //Offline use only
				contentData.assetFolderURL = baseURL + "battlefields/";
				// Each battlefield descriptor gets its own new data object, so its IsLoading and
				// IsLoaded flags are not shared with any level or character.
				contentData.myData = new BaseAssetBundleData();

				if (!contentList.Contains(contentData))
				{
					contentList.Add(contentData);
				}
			}
			#endregion

			#region DRAGON:
			// dragonData holds every character that any level of the zone references, and all of
			// them are fetched from the characters/dragon/ folder.
			for (int j = 0; j < zData.dragonData.Length; j++)
			{
				//Build the content item first:
				contentData = new ExpansionPackContentData();
				contentData.assetName = zData.dragonData[j].classType.ToString() + zData.dragonData[j].internalName.Replace(" ", string.Empty);
				contentData.assetVersion= Singleton<NetworkUpdateManager>.Instance.GetAssetBundleVersion(contentData.assetName);
				contentData.assetFileName = contentData.assetName; //Offline use only
				contentData.assetFolderURL = baseURL + "characters/dragon/";
				contentData.myData = zData.dragonData[j];

				if (!contentList.Contains(contentData))
				{
					contentList.Add(contentData);
				}
			}
			#endregion
		}
		#endregion
	}

	/// <summary>
	/// Gathers three things for one zone: its level IDs as city IDs, its distinct battlefield IDs
	/// in first-seen order, and the distinct CharacterData for each character ID its levels list.
	/// Battlefields 5, 5, 6 give [5, 6], and character IDs with no match in pEnemyCharList are
	/// skipped.
	/// </summary>
	ZoneData _BuildZoneData(List<LevelDetails> pLevelDetailsList, List<CharacterData> pEnemyCharList, int pZoneID)
	{
		ZoneData zData = new ZoneData();
		zData.zoneID = pZoneID;

		List<LevelDetails> myLvsList = pLevelDetailsList.FindAll(element => element.zoneID == pZoneID);
		int[] cityLvIDs = new int[myLvsList.Count];
		for (int i = 0; i < myLvsList.Count; i++)
		{
			cityLvIDs[i] = myLvsList[i].levelID;
		}
		zData.cityIDs = cityLvIDs;

		List<int> battlefieldIDs = new List<int>();
		for (int i = 0; i < myLvsList.Count; i++)
		{
			if (!battlefieldIDs.Contains((myLvsList[i].battlefieldID)))
			{
				battlefieldIDs.Add(myLvsList[i].battlefieldID);
			}
		}
		zData.battlefieldIDs = battlefieldIDs.ToArray();

		List<CharacterData> list = new List<CharacterData>();

		for (int i = 0; i < myLvsList.Count; i++)
		{
			//At this level ID:
			int[] charIDsInThisBattlefield = myLvsList[i].GetAllCharIDsInLevel();
			//Find that char data:
			for (int j = 0; j < charIDsInThisBattlefield.Length; j++)
			{
				//Existing char data:
				CharacterData data = pEnemyCharList.Find(element => element.id ==charIDsInThisBattlefield[j]);
				if (data != null && !list.Contains(data))
				{
					//add this character for this zone:
					list.Add(data);
				}
			}
		}
		zData.dragonData = list.ToArray();

		return zData;
	}
	#endregion

	#region == FILE MANAGEMENT ==
	/// <summary>
	/// Marks pack 0 of both types as downloaded in PlayerPrefs and does no file work.
	/// </summary>
	public IEnumerator __CacheBinaryExpansion(GameTitleInterface pGtInterface = null)
	{
		// all expansions contain a "Base Game" expansion in case an error ever occurs when downloading, just use the "Base Game" files:
		PlayerPrefs.SetInt(PPREFS_PACK_DOWNLOADED + ExpansionType.Character.ToString() + "_0", 1);		// 1 == True
		PlayerPrefs.SetInt(PPREFS_PACK_DOWNLOADED + ExpansionType.Zone.ToString() + "_0", 1);		// 1 == True

		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Downloads one bundle, waits until its asset object is ready, then unloads it along with its
	/// loaded objects.
	/// </summary>
	IEnumerator __LoadTheBundle(string pAssetName, string pAssetFolderURL, int pVersion)
	{
		AssetBundleLoader charAssetLoader = new AssetBundleLoader();
		yield return StartCoroutine(charAssetLoader.__DownloadAndCacheAsync<UnityEngine.Object>(pAssetName, pAssetFolderURL, pVersion));

		while (!charAssetLoader.IsAssetObjectReady)
		{
			yield return new WaitForEndOfFrame();
		}
		charAssetLoader.UnloadAssets(true);
	}

	public void UpdateExpansionPackFiles(ExpansionType pType, int pExpansionPackID)
	{
		StartCoroutine(__UpdateExpansionPackFiles(pType, pExpansionPackID));
	}

	IEnumerator __UpdateExpansionPackFiles(ExpansionType pType, int pExpansionPackID)
	{
		// Waits for any update pass already running before claiming the flag.
		while (_isUpdatingExpansion)
		{
			yield return new WaitForEndOfFrame();
		}
		_isUpdatingExpansion = true;
		// Only packs recorded as downloaded are refreshed. Files that fail IsFileCached, for
		// example after a version change, are downloaded again one at a time, and cached files are
		// marked as used.
		if (IsExpansionPackDownloaded(pType, pExpansionPackID))
		{
			// pExpansionPackID is used directly as the list index, so it must be below the count
			// the Build methods created for that type.
			List<ExpansionPackContentData> contentList = (pType == ExpansionType.Zone) ? expansionPackContents_Zones[pExpansionPackID] : expansionPackContents_Chars[pExpansionPackID];
			for (int i = 0; i < contentList.Count; i++)
			{
				if (IsFileCached(contentList[i]) == false)
				{
					Debug.Log("Updating: " + contentList[i].assetName + ", v: " + contentList[i].assetVersion);
					Debug.Log("---Folder: " + contentList[i].assetFolderURL);
					yield return StartCoroutine(__DownloadAndCacheExpansionFile(contentList[i]));
				}
				else
				{
					Caching.MarkAsUsed(contentList[i].assetFolderURL, contentList[i].assetVersion);
				}
			}
		}
		_isUpdatingExpansion = false;
	}

	public void DownloadExpansionPackAsync(ExpansionType pType, int pExpansionID, Action<bool> pOnCompleteCallback)
	{
		StartCoroutine(__DownloadExpansionPackAsync(pType, pExpansionID, pOnCompleteCallback));
	}

	IEnumerator __DownloadExpansionPackAsync(ExpansionType pType, int pExpansionID, Action<bool> pOnCompleteCallback)
	{
		// Starts out successful; any empty list or failed file turns it false.
		bool downloadSuccessful = true;
		_isDownloading = true;
		_expIDDownloading = pExpansionID;
		_expTypeDownloading = pType;

		List<ExpansionPackContentData> expContents = new List<ExpansionPackContentData>();
		// A type other than Character or Zone leaves the list empty, which is then treated as a
		// failure.
		switch (pType)
		{
			case ExpansionType.Character:
				expContents = expansionPackContents_Chars[pExpansionID];
				break;

			case ExpansionType.Zone:
				expContents = expansionPackContents_Zones[pExpansionID];
				break;
		}

		// An empty list still runs through to the callback with false, so the caller always gets
		// an answer.
		if (expContents.Count == 0)
		{
			downloadSuccessful = false;
			Debug.LogWarning("Expansion Pack #" + pExpansionID.ToString() + " Content List<> not populated.");
		}

		/* Use the caching manager to init the amount of remaining packs to download, then download remaining. */
		List<ExpansionPackContentData> downloadList = new List<ExpansionPackContentData>();
		// Splits the content into files already cached, which are only marked as used, and files
		// to download.
		for (int i = 0; i < expContents.Count; i++)
		{
			if (IsFileCached(expContents[i]))
			{
				Caching.MarkAsUsed(expContents[i].assetFolderURL + expContents[i].assetName + "_v" + expContents[i].assetVersion.ToString() + ".unity3d", expContents[i].assetVersion);
			}
			else
			{
				downloadList.Add(expContents[i]);
			}
		}///END for:

		// Every pending item is flagged as loading before the first download starts.
		for (int i = 0; i < downloadList.Count; i++)
		{
			downloadList[i].myData.IsLoading = true;
		}
		for (int i = 0; i < downloadList.Count; i++)
		{
			// Downloads run one after another. A file that does not end up IsLoaded fails the
			// whole pack, but the remaining files are still attempted.
			yield return StartCoroutine(__DownloadAndCacheExpansionFile(downloadList[i]));
			if (!downloadList[i].myData.IsLoaded)
				downloadSuccessful = false;
			downloadList[i].myData.IsLoading = false;
		}

		// Only a full success writes the PlayerPrefs key. A failed pack can be requested again,
		// and its already-cached files are skipped next time.
		if (downloadSuccessful)
		{
			PlayerPrefs.SetInt(PPREFS_PACK_DOWNLOADED + pType.ToString() + "_" + pExpansionID,	1);		// record success.
		}
		// The callback runs before the state is reset, so inside it IsDownloadingExpansion still
		// reports true.
		if (pOnCompleteCallback != null)
		{
			pOnCompleteCallback.Invoke(downloadSuccessful);
		}
		_isDownloading = false;
		_expIDDownloading = -1;
		_expTypeDownloading = ExpansionType.Character;
	}

	/// <summary>
	/// Waits one frame and does nothing else.
	/// </summary>
	public IEnumerator __LoadExpansionFileFromCache(string pAssetName, string pURL, int pVersion)
	{
		yield return new WaitForEndOfFrame();
	}

	IEnumerator __DownloadAndCacheExpansionFile(ExpansionPackContentData pContentData)
	{
		AssetBundleLoader abLoader = new AssetBundleLoader();
		yield return StartCoroutine(abLoader.__DownloadAndCacheAsync<UnityEngine.Object>(pContentData.assetName, pContentData.assetFolderURL, pContentData.assetVersion));

		// Stops waiting once the loader is either ready or reports an error.
		while (!abLoader.IsAssetObjectReady && !abLoader.IsLoadError)
		{
			yield return new WaitForEndOfFrame();
		}
		// IsLoaded is set only when the asset loaded and is non-null. On error it is left as it
		// was, which the caller reads as failure.
		if (abLoader.IsAssetObjectReady && abLoader.asset != null)
		{
			pContentData.myData.IsLoaded = true;

			abLoader.UnloadAssets(true);	//Unloads immediately after caching.... should just clear memory for next asset load.
		}

		yield return new WaitForEndOfFrame();
	}
	#endregion
}

#region == DATA STRUCTURES ==
/// <summary>
/// Describes one downloadable bundle: its name, version and folder URL. myData is the game data
/// whose IsLoading and IsLoaded flags track it, and the parameterless constructor leaves myData
/// null until a Build method sets it.
/// </summary>
[System.Serializable]
public class ExpansionPackContentData
{
	public string assetName;
	public string assetFileName;	//only used for binary asset load.
	public int assetVersion;
	public string assetFolderURL;
	public BaseAssetBundleData myData;

	public ExpansionPackContentData()
	{
		assetName = string.Empty;
		assetFileName = string.Empty;
		assetVersion = 0;
		assetFolderURL = string.Empty;
	}

	public ExpansionPackContentData(string pAssetName, string pAssetFileName, int pAssetVersion, string pUrlPath, BaseAssetBundleData pAssetData)
	{
		assetName = pAssetName;
		assetFileName = pAssetFileName;
		assetVersion = pAssetVersion;
		assetFolderURL = pUrlPath;
		myData = pAssetData;
	}

	/// <summary>
	/// Builds a multi-line, tab-separated dump; the expansion ID line appears only when myData is
	/// set.
	/// </summary>
	public override string ToString()
	{
		string toReturn = string.Empty;
		toReturn += "Name: \t" + assetName + "\n";
		if (myData != null)
			toReturn += "EXP ID: \t" + myData.expansionPackID + "\n";
		toReturn += "FileName: \t" + assetFileName + "\n";
		toReturn += "Version: \t" + assetVersion + "\n";
		toReturn += "FolderPath: \t" + assetFolderURL + "\n";
		return toReturn;
	}
}
#endregion

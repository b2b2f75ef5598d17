/*
 * Fills a scrollable window with one entry per badge from DataManager's BadgeList and tears the
 * entries down on close. Initialize must run before BtnAction_CloseWindow, which destroys what
 * Initialize built.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PVPBadgesWindow : Panel
{
    #region Members

	public Text lblNoneAvailable;
	public ScrollRect scrollRect;

	public List<UIBadgeObject> badgeEntries;
	public Transform badgeEntrySpawn;
    #endregion

    #region Methods

    #region AddFriends

    public void BtnAction_CloseWindow()
    {
		for ( int i = 0; i < badgeEntries.Count; ++i)
		{
			Destroy( badgeEntries[i].gameObject );
		}
		badgeEntries.Clear();

        Resources.UnloadUnusedAssets();
		PopScreen();
    }

	public override void Initialize()
	{
		base.Initialize();

		if (Singleton<AdManager>.Instance)
		{
			Singleton<AdManager>.Instance.HideBanner();
		}

		lblNoneAvailable.enabled = true;

		badgeEntries = new List<UIBadgeObject>();
		
		List<BadgeData> dataList = Singleton<DataManager>.Instance.BadgeList;
		GameObject badgeEntryPrefab = Resources.Load( "InterfaceObjects_New/Object_BadgeEntry" ) as GameObject;

		// Walks the list backwards, so the last badge is spawned first, but each entry still gets
		// its original index.
		for ( int i = dataList.Count - 1; i >= 0; --i )
		{
			GameObject curEntry = Instantiate( badgeEntryPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
			// SetParent keeps world scale by default, so the prefab's own local scale is put back
			// afterwards.
			Vector3 originalScale = curEntry.transform.localScale;
			curEntry.transform.SetParent( badgeEntrySpawn );
			curEntry.transform.localPosition = Vector3.zero;
			curEntry.transform.localScale = originalScale;

			UIBadgeObject badgeEntry = curEntry.GetComponent<UIBadgeObject>();
			if (badgeEntry != null)
			{
				badgeEntry.Initialize( dataList[i], i );
				badgeEntries.Add( badgeEntry );
			}
		}

		// The none-available label stays visible only when no entry was created.
		lblNoneAvailable.enabled = badgeEntries.Count == 0;

		// Starts the scroll at 4 divided by the entry count, so eight entries give 0.5, then
		// tweens it to 1, the top, over one second.
		scrollRect.verticalNormalizedPosition = badgeEntries.Count > 0 ? 4F / badgeEntries.Count : 1F;
		DOTween.To( () => scrollRect.verticalNormalizedPosition, x => scrollRect.verticalNormalizedPosition = x, 1F, 1F );
	}

	#endregion

    #endregion
}

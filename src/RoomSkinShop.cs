/*
 * Fills the shared shop interface with a single Skins tab holding one object per skin in the data
 * manager's skin list, each linked to the map editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomSkinShop : UniversalShop
{
	private MapEditorInterface mapEditorInterface;

    /// <summary>
    /// Static, so the narrator text is shared by every instance and is read each time Initialize
    /// runs.
    /// </summary>
    public static string narratorMeassageText = string.Empty;

    public void Initialize( UniversalShopInterface pUniversalShopInterface, MapEditorInterface pMapEditorInterface )
	{
		mapEditorInterface = pMapEditorInterface;
		// Called before shopInterface is used below.
		Initialize( pUniversalShopInterface );
		shopInterface.SetActiveTabs( 1 );
		shopInterface.shopTabs[0].SetTabNameAndIcon( "Skins", shopInterface.GetIconSprite( "df3_icon_skin" ) );

        shopInterface.SetNarratorMessageText(narratorMeassageText);

        GameObject roomSkinObjectPrefab = Resources.Load( "InterfaceObjects_New/RoomSkinObject" ) as GameObject;
		// Each skin entry gets its own instantiated object, with its data and editor reference set
		// before UpdateState runs.
		for( int i = 0; i < DataManager.Instance._skinsDataList.Count; i++ )
		{
			GameObject roomSkinObject = Instantiate( roomSkinObjectPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
			RoomSkinObject skinObject = roomSkinObject.GetComponent<RoomSkinObject>();
			skinObject.skinData = DataManager.Instance._skinsDataList[i];
			skinObject.mapEditorInterface = mapEditorInterface;
			skinObject.UpdateState( null );
			// Passing false keeps the prefab's local layout values under the scroll content.
			roomSkinObject.transform.SetParent( shopInterface.scrollRect.content, false );
		}
		// Scrolls the list back to its left end.
		shopInterface.scrollRect.horizontalNormalizedPosition = 0f;
		shopInterface.ChangeSelectedTab( 0 );
	}
}

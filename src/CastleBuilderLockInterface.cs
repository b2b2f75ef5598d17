/*
 * Shows a panel that either tells the player the personal castle opens at
 * GameManager.CASTLE_EDITOR_UNLOCK_LEVEL or announces that it has just unlocked. A caller picks
 * the mode with InitializeAsLocked or InitializeAsUnlocked before the panel is used. Each of these
 * sets the three texts, shows exactly one of the two buttons and records the mode in _didUnlock.
 * The Go button pops the menu and, once the pop has finished, asks the meta map interface found in
 * the scene to open the castle builder.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Holoville.HOTween;

public class CastleBuilderLockInterface : Panel
{
	public static string						LOCKED_TITLE_TEXT		= "Personal Castle";
	/// <summary>
	/// Built once when the class is initialised, so the level number is read from GameManager at
	/// that time; the leading newline puts the level on its own line.
	/// </summary>
	public static string						LOCKED_SUBTITLE_TEXT	= "\nLevel " + GameManager.CASTLE_EDITOR_UNLOCK_LEVEL;
	public static string						LOCKED_BODY_TEXT		= "Reach level " + GameManager.CASTLE_EDITOR_UNLOCK_LEVEL + " and build your own castle to earn resources and battle other players!";

	public static string						UNLOCKED_TITLE_TEXT		= "UNLOCKED:"; 
	public static string						UNLOCKED_SUBTITLE_TEXT	= "PERSONAL CASTLE";
	public static string						UNLOCKED_BODY_TEXT		= "You can now build and customize your \ncastle and battle other players!"; 


	public TextMeshProUGUI						titleText;
	public TextMeshProUGUI						subTitleText;
	public TextMeshProUGUI						bodyText;

	public NarrativeModelControl				narratorControl;

	public UnityEngine.UI.Button				btnGo;
	public UnityEngine.UI.Button				btnClose;


	/// <summary>
	/// True only after InitializeAsUnlocked and false after InitializeAsLocked; BtnAction_Close
	/// reads it to decide whether to pop the screen.
	/// </summary>
	private						bool			_didUnlock							= false;


	public void BtnAction_Close()
	{
			// In the unlocked mode the close button is hidden and this action returns without
			// popping, so the way out is the Go button.
			if(_didUnlock) { return; }

			PopScreen();

			if(_didUnlock) { playUnlockEffects(); }
	}


	public void BtnAction_GoToCastleBuilder()
	{
			// The callback runs after the pop completes, so the builder is opened from the meta
			// map rather than over this panel; if no MetaMap2dInterface is found, the pop still
			// happens and nothing opens.
			Singleton<MenuManager>.Instance.PopScreen(delegate () {

					MetaMap2dInterface metaMapInterface = GameObject.FindObjectOfType<MetaMap2dInterface>();
					if(metaMapInterface != null)
					{
						metaMapInterface.BtnAction_OpenCastleBuilder();
					}
			}, true);
	}


	/// <summary>
	/// Centres the meta map on the active castle's RectTransform, and does nothing if the castle
	/// element, its active castle or the map interface is missing.
	/// </summary>
	private void playUnlockEffects()
	{
			MetaMap2dCastle castleMapElement = GameObject.FindObjectOfType<MetaMap2dCastle>();
			if(castleMapElement != null && castleMapElement.ActiveCastle != null)
			{
					MetaMap2dInterface metaMapInterface = GameObject.FindObjectOfType<MetaMap2dInterface>();
					if(metaMapInterface != null) { metaMapInterface.CenterMapOnPosition(castleMapElement.ActiveCastle.transform as RectTransform, true, true); }
			}
	}




	public void InitializeAsLocked()
	{
			titleText.text 		= LOCKED_TITLE_TEXT;
			subTitleText.text 	= LOCKED_SUBTITLE_TEXT;
			bodyText.text 		= LOCKED_BODY_TEXT;

			btnGo.gameObject.SetActive(false);
			btnClose.gameObject.SetActive(true);

			_didUnlock 	= false;
	}


	public void InitializeAsUnlocked()
	{
			titleText.text 		= UNLOCKED_TITLE_TEXT;
			subTitleText.text 	= UNLOCKED_SUBTITLE_TEXT;
			bodyText.text 		= UNLOCKED_BODY_TEXT;

			btnGo.gameObject.SetActive(true);
			btnClose.gameObject.SetActive(false);

			_didUnlock	= true;
	}
}

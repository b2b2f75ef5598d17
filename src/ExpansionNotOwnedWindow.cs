/*
 * Prompt shown when content isn't on the device. Confirm starts a character expansion download if
 * one can begin and the pack isn't already present. It then shows a notification window and
 * registers the done window as the completion handler. The prompt closes itself in every case.
 */
using UnityEngine;

/// <summary>
/// Download Component Hard Gate: "It seems we don't have all the game content on your device. Would you like to download now?"
/// </summary>
public class ExpansionNotOwnedWindow : MonoBehaviour
{

	public UISprite itemSprite;

	public NarrativeModelControl narAnimControl;

	int expansionID;

	public void BtnAction_CloseWindow()
	{
		Destroy(gameObject);
		Resources.UnloadUnusedAssets();
	}

	public void BtnAction_Confirm()
	{
		// If a download cannot start, an alert tells the player to wait, and no request is made.
		if (Singleton<ExpansionPackManager>.Instance.CanDownload)
		{
			// An already-downloaded pack needs no request, so the window just closes.
			if (!Singleton<ExpansionPackManager>.Instance.IsExpansionPackDownloaded(ExpansionType.Character, expansionID))
			{

				Singleton<ExpansionPackManager>.Instance.DownloadExpansionPackAsync(ExpansionType.Character, expansionID, Singleton<MenuManager>.Instance.DisplayExpansionDownloadDoneWindow);
				Singleton<MenuManager>.Instance.DisplayExpansionDownloadNotificationWindow();
			}

		}
		else
		{
			AlertText.Show("Download is in progress. Please wait a moment");
		}
		// Runs after every branch, so the prompt always closes on confirm.
		this.BtnAction_CloseWindow();
	}

	/// <summary>
	/// This overload sets only the ID and leaves the sprite and animation untouched.
	/// </summary>
	public void Initialize(int pExpansionID)
	{
		expansionID = pExpansionID;
	}

	public void Initialize(CharacterData pCharacterData)
	{
		this.expansionID = pCharacterData.ExpansionPackID;
		// Spaces are removed from the name. For example, "Big Hero" becomes "Mugshot_BigHero".
		this.itemSprite.spriteName = "Mugshot_" + pCharacterData.internalName.Replace(" ", string.Empty);
		this.narAnimControl.Initialize();
		this.narAnimControl.PlayAnimation("Gesture");
	}
}

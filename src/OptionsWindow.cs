/*
 * Settings panel with music, sound and vibration toggles, the player's support key and name, and
 * links to credits, account recovery and the level editor. The toggle handlers only write the
 * preference. The buttons catch up through GamePreferences.OnPreferencesChange, which this window
 * subscribes to in Start and leaves in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OptionsWindow : Panel
{
	public SwapButton buttonMusic;
	public SwapButton buttonSound;
	public SwapButton buttonVibration;
	public TextMeshProUGUI textSupportKey;
	public TextMeshProUGUI textPlayerName;

	public Button levelEditorButton;

	public void BtnAction_RecoverAccount()
	{
		DisplayRecoverAccountWindow();
	}

	public void BtnAction_Credits()
	{
		Singleton<MenuManager>.Instance.PresentModalScreenWithScreenName("Panel_Credits");
	}

	public void BtnAction_YouTube()
	{
		Application.OpenURL("https://www.youtube.com/playlist?list=PLAYLIST_ID");
	}

	public void BtnAction_ToggleMusic()
	{
		GamePreferences.TogglePreferance(GamePreference.Music);
	}

	public void BtnAction_ToggleSound()
	{
		GamePreferences.TogglePreferance(GamePreference.Sound);
	}

	public void BtnAction_ToggleVibration()
	{
		GamePreferences.TogglePreferance(GamePreference.Vibration);
	}

	public void BtnAction_LevelEditor()
	{
		Singleton<MenuManager>.Instance.DisplayLevelEditorLevelSelectWindow();
	}

	public override IEnumerator ScreenWillAppear()
	{
		// The support key shown is the player's UID.
		textSupportKey.text = Singleton<GameManager>.Instance.playerData.UID;
		textPlayerName.text = Singleton<GameManager>.Instance.playerData.PlayerName;
		yield return new WaitForEndOfFrame();
	}

	public void Start()
	{
		UpdateButtons();
		// The event is static, so OnDestroy must unsubscribe or the event would keep calling
		// UpdateButtons on a destroyed window.
		GamePreferences.OnPreferencesChange += UpdateButtons;
	}

	public void OnDestroy()
	{
		GamePreferences.OnPreferencesChange -= UpdateButtons;
	}

	public void UpdateButtons()
	{
		// Each SwapButton shows its second state when the stored preference is true.
		buttonMusic.secondaryStateIsActive = GamePreferences.Instance.GetBool(GamePreference.Music);
		buttonSound.secondaryStateIsActive = GamePreferences.Instance.GetBool(GamePreference.Sound);
		buttonVibration.secondaryStateIsActive = GamePreferences.Instance.GetBool(GamePreference.Vibration);
	}

	public void DisplayRecoverAccountWindow()
	{
		// The username panel opens as a modal and is switched straight to its existing-player
		// login view.
		Panel recoveryPanel = Panel.LoadPanel("Panel_UsernameWindow");
		Singleton<MenuManager>.Instance.PresentModalScreen(recoveryPanel);
		UsernameInterface usernameInterface = recoveryPanel.GetComponent<UsernameInterface>();
		usernameInterface.DisplayExistingPlayerLogin();
	}
}

/*
 * Gem reward window shown after a download finishes. Initialize plays the narrator gesture, counts
 * the gem label up from 0 to the download reward, and pauses a running round. Closing awards the
 * gems, resumes the round only if this window paused it, and destroys the window. Confirm goes
 * through the same close path.
 */
using UnityEngine;

/// <summary>
/// Download Gem Amount Claiming Window.
/// </summary>
public class ExpansionDownloadDoneWindow : MonoBehaviour
{

	public TypeWriterNumber lblGemAmount;

	public NarrativeModelControl narAnimControl;

	/// <summary>
	/// Set only when Initialize paused a running round. It prevents resuming a round that was
	/// already paused before this window appeared.
	/// </summary>
	private bool pausedRound;

	public void BtnAction_CloseWindow()
	{
		// Gems are awarded on every call, and closing destroys the window right after.
		Singleton<GameManager>.Instance.AwardHardCash(GameManager.HARD_CASH_AMOUNT_DOWNLOAD, true);

		// resume if we're in a level
		if (this.pausedRound && (
			(Singleton<GameManager>.Instance.gameState == GameState.RoundRunning)
			|| (Singleton<GameManager>.Instance.gameState == GameState.RoundPaused)
			))
		{
			// Resumes when the state is RoundRunning or RoundPaused, as long as this window did
			// the pausing.
			Singleton<GameManager>.Instance.currentGameplay.ResumeGameRound();
		}

		Destroy(gameObject);
		Resources.UnloadUnusedAssets();
	}

	public void BtnAction_Confirm()
	{
		this.BtnAction_CloseWindow();
	}

	public void Initialize()
	{
		if (!Singleton<MenuManager>.Instance.IsCharPreviewStageShowing)
		{
			Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
		}
		// Set up the character gesture
		this.narAnimControl.Initialize();
		this.narAnimControl.PlayAnimation("Gesture");

		this.lblGemAmount.ChangeNumber(0, GameManager.HARD_CASH_AMOUNT_DOWNLOAD, string.Empty, string.Empty);

		// Pause if we're in a level
		if (Singleton<GameManager>.Instance.gameState == GameState.RoundRunning)
		{
			Singleton<GameManager>.Instance.currentGameplay.PauseGameRound();
			this.pausedRound = true;
		}
	}
}

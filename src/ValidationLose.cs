/*
 * Runs the lose screen of a battle. Initialize stores the gameplay session, plays the lose melody
 * if one is set and locks the exit button during the map-editor tutorial. The buttons then either
 * restart the round or leave the battlefield.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValidationLose : Panel
{
    public AudioClip sfxLoseMelody;
    public Button exitButton;

    private Gameplay gameplay;

    public void BtnAction_TryAgain()
    {
        // The screen is popped before the round restarts.
        this.PopScreen();
        gameplay.RestartGameRound(true);
    }

    public void BtnAction_Exit()
    {
        if(gameplay != null)
        {
            // Players return to the castle builder after a battle in their own castle, and to the
            // multiplayer map otherwise.
            if (gameplay.CurrentLevelDetails.isOwnPlayerCastle)
            {
				Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.CastleBuilder, 0, false, true);
			}
            else
            {
				Singleton<GameManager>.Instance.ExitBattlefield(Panel.PanelNames.MultiplayerMap, 0, false, true);
			}
        }
    }

    public void Initialize( Gameplay pGameplay )
    {
        this.gameplay = pGameplay;

        if (sfxLoseMelody != null)
            Singleton<AudioManager>.Instance.PlaySFXClip(sfxLoseMelody, AudioPriority.Player);

        if (exitButton != null && Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.MapEditor))
        {
            exitButton.interactable = false;
        }
    }
}

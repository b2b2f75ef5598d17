/*
 * Pause panel for a running round. Continue resumes the round and closes the panel, while Exit
 * pops the panel and then either ends a PvP round with a retreat analytics event or leaves the
 * battlefield to a menu. The menu to leave to is chosen in ScreenDidAppear from the active round:
 * the castle builder for the player's own castle, the multiplayer map when a battle log exists,
 * and the meta map otherwise. The quit button is made non-interactable while a map editor or
 * single-player tutorial is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ValidationPauseScreen : Panel
{
	public Button quitButton;
    /// <summary>
    /// Set only by ScreenDidAppear, and only when a GameRoundControl is found in the scene.
    /// </summary>
    protected PanelNames menuToQuitTo;

	public void BtnAction_ContinueLevel()
	{
		GameManager.Instance.currentGameplay.ResumeGameRound();
		PopScreen();
	}

	public void BtnAction_Exit()
	{
        // The exit work runs in the callback handed to PopScreen.
        MenuManager.Instance.PopScreen(
    		() => 
            {
                if( GameManager.Instance.currentGameplay.IsPVP )
                {
                    // A PvP round is ended with false instead of exiting directly, and the retreat
                    // event records the level id, type and name.
                    GameManager.Instance.currentGameplay.EndGameRound(false);

                    // Log to Localytics
                    string localyticEvent = LocalyticsManager.EVENT_LEVEL_RETREAT;
                    Dictionary<string, string> localyticAttributes = new Dictionary<string, string> ();
                    localyticAttributes.Add( "level_index", GameManager.Instance.currentGameplay.CurrentLevelDetails.levelID.ToString() );
                    localyticAttributes.Add( "level_type", GameManager.Instance.currentGameplay.IsPVP ? "pvp" : "pve" );
                    localyticAttributes.Add( "level_name", GameManager.Instance.currentGameplay.CurrentLevelDetails.levelName );
                    LocalyticsManager.TrackEvent( localyticEvent, localyticAttributes );
                }
                else
                {
                    if( GameManager.Instance.IsDevLevelEditorActive )
                    {
                        // For some reason the dev panel did not go back to the multiplayer map, so leave it here for safety
                        if( menuToQuitTo == PanelNames.MultiplayerMap)
                        {
                            GameManager.Instance.ExitBattlefield( PanelNames.MultiplayerMap );
                        }
                        else
                        {                        
                            GameManager.Instance.ExitBattlefield( menuToQuitTo );
                        }

                        // The dev editor flag is cleared once the battlefield has been exited.
                        GameManager.Instance.IsDevLevelEditorActive = false;
                    }
                    else
                    {
                        GameManager.Instance.ExitBattlefield( menuToQuitTo );
                    }
                }
            }, true
        );
	}

    public override IEnumerator ScreenWillAppear()
    {
        yield return StartCoroutine(base.ScreenWillAppear());

        if (quitButton != null)
        {
            if ((TutorialManager.Instance.IsTutorialActive(TutorialType.MapEditor))
                || (TutorialManager.Instance.IsTutorialActive(TutorialType.SinglePlayer)))
            {
                // Only ever disabled here; nothing in this class makes it interactable again.
                quitButton.interactable = false;
            }
        }
    }

    public override IEnumerator ScreenDidAppear()
    {
        yield return StartCoroutine(base.ScreenDidAppear());

        // If no round is found, menuToQuitTo keeps whatever value it already had.
        GameRoundControl gameround = GameObject.FindObjectOfType<GameRoundControl>();
        if( gameround != null )
        {
            if( gameround.CurrentLevelDetails.isOwnPlayerCastle )
            {
                menuToQuitTo = PanelNames.CastleBuilder;
            }
            else
            {
                if( gameround.GameRoundBattleLog != null )
                {
                    menuToQuitTo = PanelNames.MultiplayerMap;
                }
                else
                {
                    menuToQuitTo = PanelNames.MetaMap;
                }
            }
        }
    }
}

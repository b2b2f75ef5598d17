/*
 * During a game round, a world tracker and a speech bubble point at a living Cannon. Once no live
 * Cannon is found, the display switches to the castle heart bubble. The step ends only when
 * onEndGameRound reports a won round, so a loss leaves it running.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part4V2Step26TutorialPanel : TutorialPanel
{
	public GameObject gatlingBowSpeechBubble;
	public GameObject castleHeartSpeechBubble;

	private Gameplay gameplay;
	private Cannon gatlingBow;
	private WorldTutorialObjectTracker tracker;

	private void
		Update()
	{
		if( isActive )
		{
			// The Cannon is looked up lazily each frame until one exists. A destroyed Unity object
			// compares equal to null, so it is then searched for again.
			if( gatlingBow == null )
			{
				gatlingBow = FindObjectOfType< Cannon >();
			}

			if( gatlingBow == null
				|| gatlingBow.IsDead
				)
			{
				gatlingBowSpeechBubble.SetActive( false );
				castleHeartSpeechBubble.SetActive( true );
				tracker.gameObject.SetActive( false );
			}
			else
			{
				gatlingBowSpeechBubble.SetActive( true );
				castleHeartSpeechBubble.SetActive( false );
				tracker.gameObject.SetActive( true );
				tracker.SetTarget( gatlingBow.gameObject );
			}
		}
	}

	protected override void 
		StepStarting()
	{
		gatlingBowSpeechBubble.SetActive( true );

		gameplay.onEndGameRound += OnEndGameRound;
	}

	protected override void 
		StepEnding()
	{
		gameplay.onEndGameRound -= OnEndGameRound;
	}

	protected override bool 
		CanStartStep()
	{
		doDisableAllSelectables = false;

		gameplay = FindObjectOfType<Gameplay>();
		if( gameplay == null ) return false;

		tracker = GetComponentInChildren< WorldTutorialObjectTracker >();
		if( tracker == null ) return false;

		return true;
	}

	private void
		OnEndGameRound( bool pRoundWon )
	{
		if( pRoundWon )
		{
			EndStep();
		}
	}

}

/*
 * Ends when the linked button is clicked. Its arrow, speech bubble, narrator and glow are shown
 * only while that button is interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoundWinNextTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public string buttonLinkName;
	public bool setTutorialObjectTrackers;

	public GameObject arrowGO;
	public GameObject speechBubbleGO;
	public GameObject narratorGO;
	public GameObject glowGO;

	private Button button;

	private void
		Update()
	{
		if( isActive )
		{
			// When the button becomes interactable while the arrow is hidden, all four objects
			// appear and the Show animation restarts from time zero. Otherwise they simply follow
			// interactable, so the animation plays once each time they reappear.
			if( !arrowGO.activeInHierarchy && button.interactable )
			{
				arrowGO.SetActive( true );
				speechBubbleGO.SetActive( true );
				narratorGO.SetActive( true );
				glowGO.SetActive( true );

				_animatorComponent.Play( "Show" , -1 , 0 );
			}
			else
			{
				arrowGO.SetActive( button.interactable );
				speechBubbleGO.SetActive( button.interactable );
				narratorGO.SetActive( button.interactable );
				glowGO.SetActive( button.interactable );
			}
		}
	}

	protected override void 
		StepStarting()
	{
		button.enabled = true;
		button.onClick.AddListener( EndStep );

		TutorialObjectTracker[] uiTrackers = GetComponentsInChildren<TutorialObjectTracker>();
		foreach( TutorialObjectTracker tracker in uiTrackers )
		{
			tracker.targetGameObject = button.gameObject;
		}
	}

	protected override void 
		StepEnding()
	{
		button.onClick.RemoveListener( EndStep );
		button.enabled = false;
	}

	protected override bool 
		CanStartStep()
	{
		button = TutorialManager.FindTutorialLinkComponent<Button>( linkedPanel , buttonLinkName );
		if( button == null ) return false;

		return true;
	}
}

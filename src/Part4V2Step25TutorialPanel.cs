using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Part4V2Step25TutorialPanel : TutorialPanel
{
	public Button button;

	private Gameplay gameplay;

	protected override void 
		StepStarting()
	{
		gameplay.PauseGameRound();

		button.enabled = true;
		button.interactable = true;
		button.onClick.AddListener( WaitAFrameBeforeEnding );
	}

	public void 
		WaitAFrameBeforeEnding()
	{
		button.onClick.RemoveListener( WaitAFrameBeforeEnding );
		button.enabled = false;

		// must wait one frame before ending step because
		// tutorial performs StepStarting action before StepEnding action
		// if we end it on the same frame, StepStarting won't unpause
		StartCoroutine( __WaitAFrameBeforeEnding() );
	}
	public IEnumerator
		__WaitAFrameBeforeEnding()
	{
		yield return 0;
		EndStep();
	}

	protected override void 
		StepEnding()
	{
		gameplay.ResumeGameRound();
	}

	protected override bool 
		CanStartStep()
	{
		if( button == null ) return false;

		gameplay = FindObjectOfType<Gameplay>();
		if( gameplay == null ) return false;

		return true;
	}
}

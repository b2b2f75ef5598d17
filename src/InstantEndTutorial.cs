/*
 * Ends the step one frame after it starts, so EndStep never runs inside StepStarting itself.
 */
using System.Collections;

public class InstantEndTutorial : TutorialPanel
{
	protected override void StepStarting()
	{
		base.StartCoroutine(this.__EndStep());
	}

	private IEnumerator __EndStep()
	{
		yield return 0;
		this.EndStep();
		yield break;
	}

	protected override void StepEnding()
	{
	}

	protected override bool CanStartStep()
	{
		return true;
	}
}

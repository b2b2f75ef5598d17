/*
 * Ends the step when the Inspector-assigned button is pressed, and can fill in the narrator's
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonTutorialPanel : TutorialPanel {
		[Header("Step Specific")]
		public Button button;
		public Text narratorText;

		protected override void StepStarting() {
		button.enabled = true;
		button.interactable = true;
		button.onClick.AddListener(EndStep);


		// Replaces every [username] token with the stored player name; once replaced, later runs
		// find no token to change.
		if(narratorText != null) {
			narratorText.text = narratorText.text.Replace("[username]", GameManager.Instance.playerData._playerName);
		}

	}

	protected override void StepEnding() {
		button.onClick.RemoveListener(EndStep);
		button.enabled = false;
	}

	protected override bool CanStartStep() {
		if (button == null) {
			return false;
		}
		return true;

	}
}

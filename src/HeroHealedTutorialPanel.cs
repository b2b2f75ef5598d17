/*
 * Shows a narrator line naming the hero selected in the HeroInterface and ends the step when the
 * serialized button is clicked; CanStartStep must succeed first because it supplies the character
 * data StepStarting reads.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HeroHealedTutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public Button button;

	public Text narratorText;

	private CharacterData characterData;

	protected override void StepStarting()
	{
		// The token is replaced in the text itself, so it is gone afterwards and a later start
		// keeps the first hero's name.
		this.narratorText.text = this.narratorText.text.Replace("[hero_name]", this.characterData.displayName);
		this.button.enabled = true;
		this.button.interactable = true;
		this.button.onClick.AddListener(new UnityEngine.Events.UnityAction(this.EndStep));
	}

	protected override void StepEnding()
	{
		this.button.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.EndStep));
		this.button.enabled = false;
	}

	protected override bool CanStartStep()
	{
		if (this.button == null)
		{
			return false;
		}
		HeroInterface heroInterface = UnityEngine.Object.FindObjectOfType<HeroInterface>();
		if (heroInterface == null || heroInterface.SelectedHero == null)
		{
			return false;
		}
		this.characterData = heroInterface.SelectedHero.myCharacterData;
		return !(this.characterData == null);
	}
}

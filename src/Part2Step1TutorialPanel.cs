/*
 * Freezes the fight while the player walks forward: StepStarting pauses enemy actions and
 * targeting, disables player mana, hides the castle heart and places the world arrow, and
 * StepEnding undoes each of those four changes.
 */
using System;
using UnityEngine;

public class Part2Step1TutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public float zPosition = -10f;

	public Vector3 arrowLocation = new Vector3(-5f, 0f, -5f);

	private Gameplay gameplay;

	protected override void StepStarting()
	{
		this.gameplay.PauseEnemyActions(true);
		this.gameplay.PreventEnemyTargeting = true;
		this.gameplay.DisablePlayerMana(true);
		this.gameplay.castleHeart.gameObject.SetActive(false);
		WorldTutorialObjectTracker componentInChildren = base.GetComponentInChildren<WorldTutorialObjectTracker>();
		if (componentInChildren != null)
		{
			componentInChildren.SetTarget(this.arrowLocation);
		}
	}

	private void Update()
	{
		if (!this.isActive)
		{
			return;
		}
		PlayerCharacter[] allPlayers = this.gameplay.AllPlayers;
		for (int i = 0; i < allPlayers.Length; i++)
		{
			PlayerCharacter playerCharacter = allPlayers[i];
			if (playerCharacter != null)
			{
				// Any one non-null player crossing the line ends the step; e.g. with zPosition -10
				// a player at z -9.5 ends it, while one at exactly -10 does not.
				if (playerCharacter.transform.position.z > this.zPosition)
				{
					this.EndStep();
				}
			}
		}
	}

	protected override void StepEnding()
	{
		this.gameplay.PauseEnemyActions(false);
		this.gameplay.PreventEnemyTargeting = false;
		this.gameplay.DisablePlayerMana(false);
		this.gameplay.castleHeart.gameObject.SetActive(true);
	}

	protected override bool CanStartStep()
	{
		this.gameplay = UnityEngine.Object.FindObjectOfType<Gameplay>();
		return !(this.gameplay == null);
	}
}

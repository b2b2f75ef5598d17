/*
 * An autonomous aggressive structure that, once activated, keeps damaging every living opposing
 * actor within its detection range. It also freezes its animator while the game is frozen or
 * paused. Activate starts the AI, whose idle coroutine alternates a detection refresh with a
 * damage pulse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FaceMacer : Structure 
{
	public Animator myAnimator;
	private bool prevFrameIsFrozenOrPaused = false;

	public override void Initialize(Gameplay pGameplay, ActorData pCharacterData)
	{
		base.Initialize (pGameplay, pCharacterData);
		unitType = UnitType.AggressiveStructure;
	}

	public override void Activate()
	{
		base.Activate ();
		// Falls back to the first Animator found under this object when none is assigned in the
		// inspector.
		if(myAnimator == null)
		{
			myAnimator = GameManager.FindObjectTypeRecursively<Animator>(gameObject);
		}
		isAutonomous = true;
		unitType = UnitType.AggressiveStructure;
		StartAIBehaviour ();
	}

	public override void Update()
	{
		if (myAnimator != null)
		{
			// The animator is toggled only when the frozen state changes, so animations stop and
			// resume together with the actor.
			if (prevFrameIsFrozenOrPaused != IsFrozenOrPaused)
			{
				if (IsFrozenOrPaused)
				{
					myAnimator.enabled = false;
				}
				else
				{
					myAnimator.enabled = true;
				}
			}
		}
		prevFrameIsFrozenOrPaused = IsFrozenOrPaused;
		base.Update ();
	}

	protected override IEnumerator __IdleBehaviour ()
	{
		myAnimator.Play ("Shoot");
		while (!IsDead && !IsFrozenOrPaused)
		{
			CheckDetectionRadius ();
			DamageActorsInRadius ();
			// baseAttackSpeed is the pause in seconds between pulses, so 1.5 gives one pulse every
			// 1.5 seconds; the loop ends once the structure dies or is frozen or paused.
			yield return new WaitForSeconds (myActorData.baseAttackSpeed);
		}
	}

	public override void CheckDetectionRadius ()
	{
		List<Actor> opposingTeamList = new List<Actor>();
		if (_gameplay != null)
		{
			opposingTeamList = _gameplay.GetOpposingTeamList (this);
		}
		for (int i = 0; i < opposingTeamList.Count; i++)
		{
			bool canDetectExecution = !opposingTeamList[i].IsDead;
			if(canDetectExecution && Vector3.Distance(opposingTeamList[i].transform.position, transform.position) <= myActorData.detectRange)
			{
				// The Contains check keeps each actor listed once, so an actor takes damage only
				// once per pulse.
				if(!actorsInDetectRadius.Contains(opposingTeamList[i]))
				{
					actorsInDetectRadius.Add(opposingTeamList[i]);
				}
			}
			else
			{				
				actorsInDetectRadius.Remove(opposingTeamList[i]);
			}
		}
	}

	protected void DamageActorsInRadius()
	{
		for(int i=0; i<actorsInDetectRadius.Count; i++)
		{
			if(actorsInDetectRadius[i] != null)
			{
				actorsInDetectRadius[i].ApplyDamage(this, actorsInDetectRadius[i].transform.position, totalDamage);
			}
		}
	}
}

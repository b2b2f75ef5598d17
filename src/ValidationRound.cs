/*
 * A test round in which the player fights their own castle. Winning marks rooms and placed objects
 * as validated, records publish tiles and the clear time, and sends each affected placeable to the
 * server. EnemyDied collects the data of enemies killed during the round. RoundWin combines that
 * data with the enemies still present to set each object's validated flag, then uploads the
 * objects one per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;

public class ValidationRound : Gameplay 
{
	public List<PlaceableData> aliveEnemies = new List<PlaceableData>(0);
	public List<PlaceableData> deadEnemies = new List<PlaceableData>(0);

	public override void EnemyDied(Actor pEnemy)
	{
		// Castle hearts and passive structures are never recorded as dead here; only enemies
		// carrying a CastleObject are recorded, and each only once.
		if (pEnemy.myActorData.actorType != ActorType.CastleHeart && pEnemy.unitType != UnitType.PassiveStructure) 
		{
			CastleObject co = pEnemy.GetComponent<CastleObject> ();
			if (co != null) 
			{
				PlaceableData pd = co.PlaceableObjData;
				if (!deadEnemies.Contains (pd)) 
				{
					deadEnemies.Add (pd);
				}
			}
		}
		base.EnemyDied (pEnemy);
	}

	public override void RoundWin ()
	{
		RoundOverDetails rovDeets = new RoundOverDetails ();
		rovDeets.charactersInRound = AllPlayers;
		rovDeets.didWin = true;
		rovDeets.cityStarLevel = new CityStarLevel (true, true, true, true);
		rovDeets.totalTime = (float)timeSinceStart.TotalSeconds;
		rovDeets.timeLeft = (float)timeLeft.TotalSeconds;
		GetDefensesDestroyedStarProgress (out rovDeets.defensesDestroyed, out rovDeets.totalDefenses);
		Singleton<MenuManager>.Instance.DisplayValidationWinWindow (rovDeets);
		//mark rooms as validated
		Singleton<GameManager>.Instance.playerData.MyCastleLayout.heartRoomLayout.roomData.isValidated = true;
		Singleton<GameManager>.Instance.playerData.MyCastleLayout.dockRoomLayout.roomData.isValidated = true;
		for (int i = 0; i < Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms.Count; i++) 
		{
			Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms[i].roomData.isValidated = true;
		}
		// Copies each object's current tile into its publish tile, for the heart room and for
		// every room in theOtherRooms.
		PlaceableData[] pdArray = Singleton<GameManager>.Instance.playerData.MyCastleLayout.heartRoomLayout.roomObjects.ToArray();
		for (int j = 0; j < pdArray.Length; j++) 
		{
			pdArray [j].publishTileID = pdArray[j].currentTileID;
		}
		for (int i = 0; i < Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms.Count; i++) 
		{
			pdArray = Singleton<GameManager>.Instance.playerData.MyCastleLayout.theOtherRooms [i].roomObjects.ToArray ();
			for (int j = 0; j < pdArray.Length; j++) 
			{
				pdArray [j].publishTileID = pdArray [j].currentTileID;
			}
		}
		Singleton<GameManager>.Instance.playerData.ValidationTime = TimeSpan.FromSeconds ((double)rovDeets.totalTime);
		//mark enemies as being validated (if alive)
		//mark all dead units and structures as validated
		for (int i = 0; i < _enemies.Count; i++) 
		{
			CastleObject co = _enemies[i].GetComponent<CastleObject>();
			if (co == null)
			{
				continue;
			}
			// Looks up the layout's entry by placeable ID; an enemy with no entry in the layout is
			// skipped.
			PlaceableData pd = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetPlaceableData (co.PlaceableObjData.placeableID);
			if (pd != null)
			{
				// A surviving enemy stays validated only if it is a passive structure; any other
				// surviving unit or structure is flagged unvalidated.
				if (_enemies[i].unitType == UnitType.PassiveStructure)
				{
					pd.isValidated = true;
				}
				else
				{
					pd.isValidated = false;
				}
				if (!aliveEnemies.Contains(pd))
				{
					aliveEnemies.Add(pd);
				}
			}
		}
		// Anything killed during the round is marked validated, whatever its type.
		for (int i = 0; i < deadEnemies.Count; i++) 
		{
			PlaceableData pd = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetPlaceableData (deadEnemies[i].placeableID);
			if (pd != null)
			{
				pd.isValidated = true;
			}
		}
		// The uploads start as a coroutine and continue over later frames; the game loop is
		// stopped without waiting for them.
		StartCoroutine (__UpdatePlaceableValidation());
		_isGameLoopRunning = false;
		int trackInt = 0;
		// The achievement value counts defences and monsters across both lists, so 4 surviving and
		// 3 killed sends "7".
		for (int i = 0; i < aliveEnemies.Count; i++)
		{
			if (aliveEnemies[i].objectType == ActorType.Defense || aliveEnemies[i].objectType == ActorType.Monster) 
			{
				trackInt += 1;
			}
		}
		for (int i = 0; i < deadEnemies.Count; i++)
		{
			if (deadEnemies[i].objectType == ActorType.Defense || deadEnemies[i].objectType == ActorType.Monster) 
			{
				trackInt += 1;
			}
		}
		Singleton<AchievementManager>.Instance.TrackAction (AchievementActionType.BeatOwnCastle, trackInt.ToString ());
	}

	public override void RoundLose ()
	{
		Singleton<MenuManager>.Instance.DisplayValidationLoseWindow (this);
	}

	public IEnumerator __UpdatePlaceableValidation()
	{
		// Sends one request per frame, alive entries first, then the dead ones after one extra
		// frame.
		for (int i = 0; i < aliveEnemies.Count; i++) 
		{
			PHPConnectManager.Instance.SendRequest_PutPlaceableData (aliveEnemies[i]);
			yield return new UnityEngine.WaitForEndOfFrame ();
		}
		yield return new UnityEngine.WaitForEndOfFrame ();
		for (int i = 0; i < deadEnemies.Count; i++) 
		{
			PHPConnectManager.Instance.SendRequest_PutPlaceableData (deadEnemies[i]);
			yield return new UnityEngine.WaitForEndOfFrame ();
		}
		yield return new UnityEngine.WaitForEndOfFrame ();
	}
}

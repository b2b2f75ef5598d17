/*
 * Tracks player progress toward achievements and moves each through NotStarted, NotComplete,
 * ReadyToPassIn and Completed. CheckAchievementsStatus unlocks untimed achievements whose
 * prerequisite is met, then checks inventory, castle layout and player data to mark finished ones
 * ready. TrackAction instead adds an action's amount to stored counters and tests the matching
 * achievements against the new total. Timed achievements keep their own progress in
 * timedAchievementsList, which LoadTimedAchievements rebuilds from saved times and
 * StartTimedAchievement adds to. PassInAchievement pays the rewards and marks an achievement
 * Completed. Status lives in GameManager's player data, set in memory through AchievementData and
 * written by separate save calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AchievementManager : Singleton<AchievementManager>
{
	//- Members -//
	public List<TimedAchievementData> timedAchievementsList;

	//- Constructors -//
	public AchievementManager()
    {
    }

	//- Functions -//
	public TimedAchievementData GetTimedAchievementData(int pAchievementID)
	{
		// Finds the in-progress entry by achievement ID; returns null when the achievement has no
		// entry, and every caller here checks for null before use.
		TimedAchievementData tAchievementData = timedAchievementsList.Find(delegate(TimedAchievementData element) {return element.achievementData.id == pAchievementID;});
		return tAchievementData;
	}

	public void Initialize()
	{
		// Assigns this object to the inherited _instance field; neither this method nor the
		// constructor creates timedAchievementsList, so that list must already be set before any
		// timed lookup.
		_instance = this;
	}

	/// <summary>
	/// Returns true if list of achievements contains any that are ready to pass in
	/// </summary>
	/// <returns></returns>
	public bool CheckAchievementsStatus()
	{
		// Becomes true when any achievement is unlocked to NotComplete or moved to ReadyToPassIn
		// during this call, so an unlock alone also makes the method return true.
		bool pReadyToPassIn = false;
		for (int q = 0; q < Singleton<DataManager>.Instance._achievementsList.Count; q++)
		{
			AchievementData thisData = Singleton<DataManager>.Instance._achievementsList[q];

			// prerequisiteID is range-checked against the list's count rather than matched to an
			// ID: with 10 achievements, -1 or 10 means no prerequisite, while 0 through 9 count as
			// one.
			bool pHasPrerequisite = thisData.prerequisiteID > -1 && thisData.prerequisiteID < Singleton<DataManager>.Instance._achievementsList.Count ? true : false;
			// A prerequisite that is ReadyToPassIn counts as met, the same as one that is
			// Completed.
			bool pMetPrerequisite = !pHasPrerequisite ||	thisData.GetPrerequisitePlayerAchievementStatus() == AchievementStatus.Completed ||
															thisData.GetPrerequisitePlayerAchievementStatus() == AchievementStatus.ReadyToPassIn;

			//Sets achievements to notComplete (Doesn't unlock timed achievements) (Only sets those that have no prerequisite and those that have a prerequisite that is complete
			if (thisData.isTimed == false && thisData.GetPlayerAchievementStatus() == AchievementStatus.NotStarted) //Normal achievements that haven't been set on
			{
				// Equivalent to pMetPrerequisite alone. Timed achievements never pass the check
				// above, so this pass leaves them untouched.
				if (!pHasPrerequisite || (pHasPrerequisite && pMetPrerequisite)) //Change to notComplete if the achievement has no prerequisite or has one that's completed
				{
					// Sets the status in memory, then saves it to the player's save data.
					thisData.SetPlayerAchievementStatus(AchievementStatus.NotComplete);
					Singleton<GameManager>.Instance.playerData.SavePlayerAchievementStatus(thisData.id, AchievementStatus.NotComplete);
					pReadyToPassIn = true;
				}
			}
		}

		// Runs after the unlock pass, so achievements unlocked above are tested for completion in
		// the same call.
		for (int q = 0; q < Singleton<DataManager>.Instance._achievementsList.Count; q++)
		{
			AchievementData thisData = Singleton<DataManager>.Instance._achievementsList[q];

			if (thisData.isTimed == false)
			{
				// NotStarted is accepted as well, so an untimed achievement whose prerequisite is
				// unmet can still move straight to ReadyToPassIn once its condition holds.
				if (thisData.GetPlayerAchievementStatus() == AchievementStatus.NotComplete || (int)thisData.GetPlayerAchievementStatus() == (int)AchievementStatus.NotStarted)
				{
					bool pCompleted = false;
					int pLevelValue = 0;
					BaseEquipmentData tEquipment = null;
					List<PlaceableData> achievementLayoutObjects = null;
					// Action types with no case here leave pCompleted false.
					switch (thisData.action)
					{
						#region EQUIPMENT
						//Specifc pieces
						case AchievementActionType.UpgradeHead:
							// Specific-piece cases need the owned item whose ID is objectID, and
							// optionalValue holds the target level as an integer; int.Parse throws
							// if it is not one. Example: optionalValue "3" completes at upgradeLvl
							// 3 but not at 2, and an item not owned never completes.
							tEquipment = InventoryManager.Instance.headArmoursOwned.Find(delegate(ArmourData el) { return el.id == thisData.objectID;});
							if (tEquipment != null)
							{
								pLevelValue = tEquipment.upgradeLvl;
								if (pLevelValue >= int.Parse(thisData.optionalValue))
								{
									pCompleted = true;
								}
							}
							break;
						case AchievementActionType.UpgradeTop:
							// Same rule as the head case, over owned top armour.
							tEquipment = InventoryManager.Instance.topArmoursOwned.Find(delegate(ArmourData el) { return el.id == thisData.objectID; });
							if (tEquipment != null)
							{
								pLevelValue = tEquipment.upgradeLvl;
								if (pLevelValue >= int.Parse(thisData.optionalValue))
								{
									pCompleted = true;
								}
							}
							break;
						case AchievementActionType.UpgradeBottom:
							tEquipment = InventoryManager.Instance.bottomArmoursOwned.Find(delegate(ArmourData el) { return el.id == thisData.objectID; });
							if (tEquipment != null)
							{
								pLevelValue = tEquipment.upgradeLvl;
								if (pLevelValue >= int.Parse(thisData.optionalValue))
								{
									pCompleted = true;
								}
							}
							break;
						case AchievementActionType.UpgradeWeapon:
							// Same rule over owned weapons.
							tEquipment = InventoryManager.Instance.weaponsOwned.Find(delegate(WeaponData el) { return el.id == thisData.objectID;});
							if (tEquipment != null)
							{
								pLevelValue = tEquipment.upgradeLvl;
								if (pLevelValue >= int.Parse(thisData.optionalValue))
								{
									pCompleted = true;
								}
							}
							break;
						case AchievementActionType.UpgradePet:
							tEquipment = InventoryManager.Instance.petsOwned.Find(delegate(PetData el) { return el.id == thisData.objectID;});
							if (tEquipment != null)
							{
								pLevelValue = tEquipment.upgradeLvl;
								if (pLevelValue >= int.Parse(thisData.optionalValue))
								{
									pCompleted = true;
								}
							}
							break;

						//Level value
						case AchievementActionType.UpgradeCastleHeart:
							// Compares the castle heart level directly; objectID is not used.
							pLevelValue = Singleton<GameManager>.Instance.playerData.CastleHeartLevel;
							if (pLevelValue >= int.Parse(thisData.optionalValue))
							{
								pCompleted = true;
							}
							break;
						case AchievementActionType.UpgradeDefence:
							// One placed defence with this ID at or above the target level is
							// enough: levels 2 and 4 with optionalValue "4" complete. The target
							// is parsed again for each object tested.
							achievementLayoutObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetObjectsOfTypeAndID(ActorType.Defense, thisData.objectID);
							if (achievementLayoutObjects.Find(delegate(PlaceableData el) {return el.upgradeLvl >= int.Parse(thisData.optionalValue);}) != null)
							{
								pCompleted = true;
							}
							break;
						case AchievementActionType.UpgradeMonster:
							achievementLayoutObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetObjectsOfTypeAndID(ActorType.Monster, thisData.objectID);
							if (achievementLayoutObjects.Find(delegate(PlaceableData el) {return el.upgradeLvl >= int.Parse(thisData.optionalValue);}) != null)
							{
								pCompleted = true;
							}
							break;
						case AchievementActionType.UpgradeRevGen:
							achievementLayoutObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetObjectsOfTypeAndID(ActorType.RevGen, thisData.objectID);
							if (achievementLayoutObjects.Find( delegate(PlaceableData el) {return el.upgradeLvl >= int.Parse(thisData.optionalValue);}) != null)
							{
								pCompleted = true;
							}
							break;
						case AchievementActionType.UpgradeRoom:
							achievementLayoutObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetObjectsOfTypeAndID(ActorType.Room, thisData.objectID);
							if (achievementLayoutObjects.Find( delegate(PlaceableData el) {return el.upgradeLvl >= int.Parse(thisData.optionalValue);}) != null)
							{
								pCompleted = true;
							}
							break;
						#endregion
						#region BUILD
						case AchievementActionType.BuyMonster:
							// Build cases count the placed objects of this type and ID against
							// amount: amount 3 with two placed stays incomplete.
							achievementLayoutObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetObjectsOfTypeAndID(ActorType.Monster, thisData.objectID);
							if (achievementLayoutObjects.Count >= thisData.amount)
							{
								pCompleted = true;
							}
							break;
						case AchievementActionType.BuyDefence:
							achievementLayoutObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetObjectsOfTypeAndID(ActorType.Defense, thisData.objectID);
							if (achievementLayoutObjects.Count >= thisData.amount)
							{
								pCompleted = true;
							}
							break;
						case AchievementActionType.BuyRevGen:
							achievementLayoutObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetObjectsOfTypeAndID(ActorType.RevGen, thisData.objectID);
							if (achievementLayoutObjects.Count >= thisData.amount)
							{
								pCompleted = true;
							}
							break;
						case AchievementActionType.BuyRoom:
							achievementLayoutObjects = Singleton<GameManager>.Instance.playerData.MyCastleLayout.GetObjectsOfTypeAndID(ActorType.Room, thisData.objectID);
							if (achievementLayoutObjects.Count >= thisData.amount)
							{
								pCompleted = true;
							}
							break;
						#endregion
						#region MISC
						case AchievementActionType.KillDragon:							
							// Reads the lifetime counter that TrackAction increments for
							// KillDragon, without an object ID argument.
							int killCount = Singleton<GameManager>.Instance.playerData.GetQuestAmount(AchievementActionType.KillDragon);
							if (killCount >= thisData.amount)
							{
								pCompleted = true;
							}
							break;
						
						case AchievementActionType.HireHero:
							// Completes only when the hero with ID objectID is in the player's
							// character list and is Recruited.
							CharacterData tCharData = Singleton<DataManager>.Instance._playerCharDataList.Find(delegate(CharacterData el) { return el.id == thisData.objectID; });
							if (tCharData != null)
							{
								RecruitState pState = tCharData.charState;
								if (pState == RecruitState.Recruited)
								{
									pCompleted = true;
								}
							}
							break;
						case AchievementActionType.SPLevelUnlock:
							// Here objectID, not amount, holds the player level required.
							if (Singleton<GameManager>.Instance.playerData.PlayerLevel >= thisData.objectID)
							{
								pCompleted = true;
							}
							break;
						#endregion
					}

					//Set status to ready to pass in
					if (pCompleted)
					{
						// ReadyToPassIn does not pay rewards; that happens later in
						// PassInAchievement.
						thisData.SetPlayerAchievementStatus(AchievementStatus.ReadyToPassIn);
						Singleton<GameManager>.Instance.playerData.SavePlayerAchievementStatus(thisData.id, AchievementStatus.ReadyToPassIn);
						pReadyToPassIn = true;
					}
				}
			}
		}

		return pReadyToPassIn;
	}

	/// <summary>
	/// Load all timed quests accepted by the player.
	/// </summary>
	public void LoadTimedAchievements()
	{
		// Rebuilds timed progress from save data; entries are appended to whatever the list
		// already holds.
		for (int q = 0; q < Singleton<DataManager>.Instance._achievementsList.Count; q++)
		{
			AchievementData thisData = Singleton<DataManager>.Instance._achievementsList[q];

			// Only timed achievements in NotComplete are considered; all others are left as they
			// are.
			if (thisData.isTimed == true && thisData.GetPlayerAchievementStatus() == AchievementStatus.NotComplete)
			{
				TimedAchievementData tData = new TimedAchievementData();

				// The loaded time plus the achievement's timer is the deadline, compared with
				// netSyncClock: loaded 10:00 with a 1-hour timer resumes when the clock reads
				// 10:30, but at 11:30 the achievement reverts to NotStarted.
				DateTime savedEndTime = Singleton<GameManager>.Instance.playerData.LoadTimedAchievementsTime(thisData.id);
				savedEndTime += thisData.timer;
				if (savedEndTime > Singleton<GameManager>.Instance.netSyncClock.NowTime)
				{
					tData.achievementData = thisData;
					tData.isStarted = true;
					thisData.SetPlayerAchievementStatus(AchievementStatus.NotComplete);
					// Restores saved progress so counting resumes where it stopped.
					tData.currentAmount = Singleton<GameManager>.Instance.playerData.LoadTimedAchievementsValues(thisData.id);
					timedAchievementsList.Add(tData);
				}
				else
				{
					// An expired run is reset in memory only; this method makes no save call.
					thisData.SetPlayerAchievementStatus(AchievementStatus.NotStarted);				
				}
			}
		}
	}

	public void ResetAchievements()
	{
	}

	/// <summary>
	/// Uses optional value "Total" and, through the chain below, object ID -1, an increment of 1
	/// and EqualTo matching.
	/// </summary>
	public void TrackAction(AchievementActionType pAction)
	{
		TrackAction(pAction, "Total");
	}
	
	/// <summary>
	/// Same defaults as above, with a given increment.
	/// </summary>
	public void TrackAction(AchievementActionType pAction, int pIncrementAmount)
	{
		TrackAction(pAction, "Total", pIncrementAmount);
	}
    
    /// <summary>
    /// Keeps the given object ID but still matches only achievements whose optionalValue is
    /// "Total".
    /// </summary>
    public void TrackAction(AchievementActionType pAction, int pObjectID, int pIncrementAmount)
    {
        TrackAction(pAction, "Total", pObjectID, pIncrementAmount);
    }

	/// <summary>
	/// To be used by the achievement manager to increment and quest timer whose conditions match the action tracked.
	/// </summary>
	public void TrackAction(AchievementActionType pAction, string pOptionalValue)
	{
		TrackAction(pAction, pOptionalValue, 1);
	}


	/// <summary>
	/// To be used by the achievement manager to increment and quest timer whose conditions match the action tracked.
	/// </summary>
	public void TrackAction(AchievementActionType pAction, string pOptionalValue, int pIncrementAmount)
	{
		// -1 is the object ID used when none is given, so only achievements with objectID -1
		// match.
		TrackAction(pAction, pOptionalValue, -1, pIncrementAmount);
	}

	/// <summary>
	/// To be used by the achievement manager to increment and quest timer whose conditions match the action tracked.
	/// </summary>
	public void TrackAction(AchievementActionType pAction, string pOptionalValue, int pObjectID, int pIncrementAmount)
	{
		TrackAction(pAction, pOptionalValue, pObjectID, pIncrementAmount, AchievementOptionalValueTreatment.EqualTo);
	}


	/// <summary>
	/// To be used by the achievement manager to increment and quest timer whose conditions match the action tracked.
	/// </summary>
	public void TrackAction(AchievementActionType pAction, string pOptionalValue, int pObjectID, int pIncrementAmount, AchievementOptionalValueTreatment pOptionalValTreatment)
	{
		// Keeps achievements for this action whose objectID matches exactly and whose
		// requiredLevel is at most the player's level; the treatment decides how optionalValue is
		// compared.
		List<AchievementData> applicableQuests = null;
		bool pOnlyActive = true; //Used to see if a quest is completed, completing a quest starts a new quest, looking for total matches every action type and Total objects.

		int pPreviousQuestAmount = 0;
		int pCurrentQuestAmount = 0;

		if (pOptionalValTreatment == AchievementOptionalValueTreatment.EqualTo)
		{
			// EqualTo compares the strings ordinally, so "05" and "5" do not match.
			applicableQuests = Singleton<DataManager>.Instance._achievementsList.FindAll( delegate(AchievementData element) { return element.action == pAction && element.optionalValue == pOptionalValue && element.objectID == pObjectID && element.requiredLevel <= Singleton<GameManager>.Instance.playerData.PlayerLevel; });
		}
		else if (pOptionalValTreatment == AchievementOptionalValueTreatment.GreaterThanOrEqualTo)
		{
			// GreaterThanOrEqualTo parses both sides as integers and keeps achievements whose
			// value does not exceed the tracked one: tracking "5" matches "3" and "5" but not "7".
			// A non-numeric optionalValue on any achievement with this action throws.
			applicableQuests = Singleton<DataManager>.Instance._achievementsList.FindAll( delegate(AchievementData element) { return element.action == pAction && int.Parse(element.optionalValue) <= int.Parse(pOptionalValue) && element.objectID == pObjectID && element.requiredLevel <= Singleton<GameManager>.Instance.playerData.PlayerLevel; });
		}
		

		// Logged before the match check, so actions that match nothing are logged too.
		Log.Instance.Add("Tracked Action: " + pAction.ToString() + " , ID: " + pObjectID + ", Optional Value: " + pOptionalValue + ", Amount: " + pIncrementAmount);

		// With no match the action is not counted at all, because the counter increment below is
		// skipped.
		if (applicableQuests.Count < 1)
		{
			Debug.Log("NO APPLICABLE ACHIEVEMENTS FOR " + pAction);
			return;
		}

		// The lifetime counter is keyed by action and object ID, and SavePlayerAchievementData is
		// called before any achievement is tested.
		Singleton<GameManager>.Instance.playerData.IncrementQuestAmount(pAction, pIncrementAmount, pObjectID);
		pCurrentQuestAmount = Singleton<GameManager>.Instance.playerData.GetQuestAmount(pAction, pObjectID);

		// If the stored total reads lower than this increment, the increment is used instead: a
		// total of 0 after adding 2 is treated as 2.
		if (pCurrentQuestAmount < pIncrementAmount)
		{
			pCurrentQuestAmount = pIncrementAmount;
		}

		Singleton<GameManager>.Instance.playerData.SavePlayerAchievementData();
        
		// A total of zero or less skips testing; the Count check always holds at this point.
		if (pCurrentQuestAmount > 0 && applicableQuests.Count > 0)
		{
			//Increment all the applicable quests and save immediately if this is a collect quest
			for (int q = 0; q < applicableQuests.Count; q++)
			{
				// Timed achievements count only progress made during their run, in currentAmount,
				// not the lifetime total, and advance only when started and not yet Completed.
				if (applicableQuests[q].isTimed == true)
				{
					TimedAchievementData tQuestValues = GetTimedAchievementData(applicableQuests[q].id);
					if (tQuestValues != null && tQuestValues.isStarted == true && tQuestValues.achievementData.GetPlayerAchievementStatus() != AchievementStatus.Completed)
					{
						tQuestValues.currentAmount += pIncrementAmount;
						// Progress is saved on every increment so LoadTimedAchievements can
						// restore it.
						Singleton<GameManager>.Instance.playerData.SaveTimedAchievementsValue(tQuestValues.achievementData.id, tQuestValues.currentAmount);
						CheckForAchievementCompletion(tQuestValues);
					}
					else
					{
						Debug.Log("TIMED ACHIEVEMENT NOT STARTED");
					}
				}
				else if (applicableQuests[q].GetPlayerAchievementStatus() == AchievementStatus.NotComplete)
				{
					// Untimed achievements are tested against the lifetime total only while
					// NotComplete, so those still NotStarted and those already ReadyToPassIn or
					// Completed are skipped.
					CheckForAchievementCompletion(applicableQuests[q], pCurrentQuestAmount);
				}
				else //achievement already complete
				{
				}
			}
		}
	}

	public bool CheckForAchievementCompletion(AchievementData pData)
	{
		// Uses the stored lifetime counter for the achievement's own action and objectID.
		int pCurrentQuestAmount = Singleton<GameManager>.Instance.playerData.GetQuestAmount(pData.action, pData.objectID);

		return CheckForAchievementCompletion(pData, pCurrentQuestAmount);
	}

	public bool CheckForAchievementCompletion(AchievementData pData, int pAmount)
	{
		// Reaching amount exactly is enough: amount 10 with a total of 10 returns true. The status
		// becomes ReadyToPassIn in memory, SavePlayerCompletedAchievements is called, then an
		// analytics event carrying the title is sent.
		if (pAmount >= pData.amount)
		{
			Log.Instance.Add(pData.title + " done! ", Log.EntryType.Message);

			pData.SetPlayerAchievementStatus(AchievementStatus.ReadyToPassIn);
			Singleton<GameManager>.Instance.playerData.SavePlayerCompletedAchievements();
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_COMPLETE_ACHIEVEMENT + ": " + pData.title);
			return true;
		}

		return false;
	}

	public bool CheckForAchievementCompletion(TimedAchievementData pData)
	{
		// Compares the run's own currentAmount against amount, not the lifetime counter.
		if (pData.currentAmount >= pData.achievementData.amount)
		{
			pData.achievementData.SetPlayerAchievementStatus(AchievementStatus.ReadyToPassIn); 
			Singleton<GameManager>.Instance.playerData.SavePlayerCompletedAchievements();						//SAVE PROGRESS!!!!
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_COMPLETE_TIMED_ACHIEVEMENT + ": " + pData.achievementData.title);
			return true;
		}

		return false;
	}

	public void PassInAchievement(AchievementData pData)
	{		
		//Give rewards
		if (pData.rewardHC > 0)
		{	Singleton<GameManager>.Instance.AwardHardCash(pData.rewardHC, true); }
		// Each reward field above zero is paid through GameManager; a zero or negative value pays
		// nothing.
		if (pData.rewardSC > 0)
		{	Singleton<GameManager>.Instance.AwardSoftCash(pData.rewardSC, true); }

		if (pData.rewardWood > 0)
		{	Singleton<GameManager>.Instance.AwardWood(pData.rewardWood, true); }
		if (pData.rewardIron > 0)
		{	Singleton<GameManager>.Instance.AwardIron(pData.rewardIron, true); }
		if (pData.rewardElixir > 0)
		{	Singleton<GameManager>.Instance.AwardElixir(pData.rewardElixir, true); }

		// Marked Completed only after the rewards are paid, then the completed achievements are
		// saved.
		pData.SetPlayerAchievementStatus(AchievementStatus.Completed);
		Singleton<GameManager>.Instance.playerData.SavePlayerCompletedAchievements();
		
		// A timed entry has its progress zeroed and saved but stays in timedAchievementsList with
		// isStarted still true; the analytics event name tells timed from untimed.
		TimedAchievementData tTimedAchievementData = GetTimedAchievementData(pData.id);
		if (tTimedAchievementData != null)
		{	
			tTimedAchievementData.currentAmount = 0;
			Singleton<GameManager>.Instance.playerData.SaveTimedAchievementsValue(tTimedAchievementData.achievementData.id, tTimedAchievementData.currentAmount);
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_PASSEDIN_TIMED_ACHIEVEMENT + ": " + pData.title); 
		}
		else
		{
			FlurryManager.Instance.LogEvent(FlurryManager.EVENT_PASSEDIN_ACHIEVEMENT + ": " + pData.title);
		}
	}

	public TimedAchievementData StartTimedAchievement(int pAchievementID)
	{
		// Resolves the ID through DataManager and hands the result to the overload below.
		AchievementData newAchievement = Singleton<DataManager>.Instance.GetAchievementData(pAchievementID);
		return StartTimedAchievement(newAchievement);
	}

	public TimedAchievementData StartTimedAchievement(AchievementData pAchieveData)
	{
		// Starting an achievement already in the list logs an error and returns the existing
		// entry, with its progress and status unchanged.
		TimedAchievementData oldTimedAchievementData = timedAchievementsList.Find( delegate(TimedAchievementData x) {return x.achievementData.id == pAchieveData.id;});
		if (oldTimedAchievementData != null)
		{
			Debug.LogError("Timed quest with id:" + pAchieveData.id + " already started");
			return oldTimedAchievementData;
		}

		// The status change is made in memory only; this method saves nothing and records no start
		// time.
		pAchieveData.SetPlayerAchievementStatus(AchievementStatus.NotComplete);

		TimedAchievementData tData = new TimedAchievementData();
		tData.achievementData = pAchieveData;
		tData.isStarted = true;
		tData.currentAmount = 0;

		timedAchievementsList.Add(tData);
		return tData;
	}

	public void ResetTimedAchievement(AchievementData pAchieveData)
	{
		// Drops the in-progress entry, if one exists, along with its in-memory progress.
		TimedAchievementData oldTimedAchievementData = Singleton<AchievementManager>.Instance.GetTimedAchievementData(pAchieveData.id);
		if (oldTimedAchievementData != null)
		{
			timedAchievementsList.Remove(oldTimedAchievementData);
		}

		// Only NotComplete reverts to NotStarted; ReadyToPassIn and Completed are kept.
		if (pAchieveData.GetPlayerAchievementStatus() == AchievementStatus.NotComplete)
		{
			pAchieveData.SetPlayerAchievementStatus(AchievementStatus.NotStarted);
		}
	}
}

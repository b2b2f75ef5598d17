/*
 * Decides whether the player may turn one weapon into another using the blueprints in
 * weaponBlueprints, and carries out that transform. CanTransformWeapon needs a blueprint yielding
 * the weapon and that it is not already owned. CanAffordWeaponTransform needs the consumed weapon
 * owned and five resource balances covered. CraftWeapon rechecks affordability, deducts costs,
 * reports balances and spend, swaps the weapons in the inventory and sends the owned items to the
 * server. The list starts empty on Awake and Initialize, so blueprints must be added before any
 * check succeeds.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftingManager : Singleton<CraftingManager>
{
	public int testBlueprintID;
	public bool doTestCheck;
	
	public List<BlueprintData> weaponBlueprints;

	public void Awake()
	{
		_instance = this;
		
		testBlueprintID = 0;
		doTestCheck = false;
		weaponBlueprints = new List<BlueprintData>(0);
	}

	public void Initialize ()
	{
		weaponBlueprints = new List<BlueprintData>(0);
	}

	public bool CanTransformWeapon(WeaponData pWeapon)
	{
		bool pCanCraft = false;


		//THIS IS ONLY SUPPORTING DIRECT WEAPON TO WEAPON BLUEPRINTS!!!! 
		//pWeapon is what the plan yields: it consumes one weapon and yields NOTHING else.
		BlueprintData tBlueprint = weaponBlueprints.Find(el => el.resultWeapon == pWeapon);

		// Owning the result already blocks crafting, even when a blueprint for it exists.
		if(tBlueprint !=null && InventoryManager.Instance.DoesOwnItem(pWeapon, false) == false)
		{
			//If you have the weapon you can't craft it.
			pCanCraft = true;
		}
		
		return pCanCraft;
	}

	public BlueprintData GetTransformWeaponBlueprint(int pWeaponID)
	{
		BlueprintData pData = null;

		// Matches on the consumed weapon: the blueprint that uses up the weapon found for
		// pWeaponID with a second argument of 1, or null if none.
		pData = weaponBlueprints.Find(el => el.consumedWeapon == Singleton<DataManager>.Instance.GetWeaponData(pWeaponID, 1));

		return pData;
	}

	//Used by TheForge
	public bool CanAffordWeaponTransform(int pWeaponID)
	{
		// The argument is matched against the blueprint's own id, not a weapon field; when no
		// blueprint has that id the answer is false.
		bool pCanAffordBlueprint = false;

		//search blueprint for outputWeaponID
		BlueprintData tData = weaponBlueprints.Find(el => el.id == pWeaponID);

		if(tData != null)
		{
			pCanAffordBlueprint = CanAffordWeaponTransform(tData);
		}

		return pCanAffordBlueprint;
	}


	public bool CanAffordWeaponTransform(BlueprintData pBlueprint)
	{
		bool pCanAffordBlueprint = false;
		PlayerData pPlayerData = Singleton<GameManager>.Instance.playerData;

		// Not owning the consumed weapon fails at once; otherwise each of the five balances must
		// be at least its cost, so 100 soft cash against a cost of 100 passes.
		if(InventoryManager.Instance.DoesOwnItem(pBlueprint.consumedWeapon, false))
		{
			//check OC against pWeapon.scCost
			if(pPlayerData.SoftCash >= pBlueprint.softCashCost && 
			   pPlayerData.HardCash >= pBlueprint.hardCashCost &&
			   pPlayerData.Wood >= pBlueprint.woodCost &&
			   pPlayerData.Iron >= pBlueprint.ironCost &&
			   pPlayerData.Elixir >= pBlueprint.elixirCost)
			{
				pCanAffordBlueprint = true;
			}
		}
		else
		{
			pCanAffordBlueprint = false;
		}


		return pCanAffordBlueprint;
	}

	public bool CraftWeapon(BlueprintData pBlueprint)
	{
		PlayerData pPlayerData = Singleton<GameManager>.Instance.playerData;

		// Each deduction below runs only after every balance was found to cover its cost.
		if(CanAffordWeaponTransform(pBlueprint))
		{
			//reduce sc
			pPlayerData.SoftCash -= pBlueprint.softCashCost;

			//reduce hc
			pPlayerData.HardCash -= pBlueprint.hardCashCost;

			//reduce wood
			pPlayerData.Wood -= pBlueprint.woodCost;

			//reduce iron
			pPlayerData.Iron -= pBlueprint.ironCost;

			//reduce elixir
			pPlayerData.Elixir -= pBlueprint.elixirCost;

			//Gamecenter scores
			Singleton<GameCenterManager>.Instance.ReportScore(GameCenterManager.LEADERBOARD_SOFTCASH,  pPlayerData.SoftCash);
			// Leaderboard scores are reported after the deductions, so they carry the balances
			// left after crafting.
			Singleton<GameCenterManager>.Instance.ReportScore(GameCenterManager.LEADERBOARD_HARDCASH,  pPlayerData.HardCash);
			Singleton<GameCenterManager>.Instance.ReportScore(GameCenterManager.LEADERBOARD_WOOD,  pPlayerData.Wood);
			Singleton<GameCenterManager>.Instance.ReportScore(GameCenterManager.LEADERBOARD_IRON,  pPlayerData.Iron);
			Singleton<GameCenterManager>.Instance.ReportScore(GameCenterManager.LEADERBOARD_ELIXIR,  pPlayerData.Elixir);

			//Update softcash and hardcash spend in achievement manager.
			Singleton<AchievementManager>.Instance.TrackAction(AchievementActionType.SpendSC, pBlueprint.softCashCost);
			Singleton<AchievementManager>.Instance.TrackAction(AchievementActionType.SpendHC, pBlueprint.hardCashCost);


			//consume the item.
			if(pBlueprint.consumedWeapon != null)
			{
				// The consumed weapon is removed before the result is added, and the server
				// request comes last, after both inventory changes.
				InventoryManager.Instance.RemoveEquipmentItem(pBlueprint.consumedWeapon, false, true);
			}
				


			//adddd the new item
			InventoryManager.Instance.AddEquipmentItem(pBlueprint.resultWeapon, false);


			//Send item back to server to be commited to MySql
			PHPConnectManager.Instance.SendRequest_PutUserOwnedItemData(
				Singleton<GameManager>.Instance.playerData.PlayerID);
			
			return true;
		}
		else
		{
			//you don't have enough stuff!
			return false;
		}
	}

	///ignore this for now.
	public bool CanCraftBlueprint(BlueprintData pBlueprint)
	{
		bool pCanCraft = false;

		return pCanCraft;
	}

	public void Update()
	{
		// Ticking doTestCheck in the inspector runs TestCheck once for testBlueprintID and then
		// unticks it.
		if(doTestCheck)
		{	
			TestCheck(testBlueprintID);
			doTestCheck = false;
		}
	}

	/// <summary>
	/// Logs each step; pID serves both as a blueprint id and as a weapon id, and the first failing
	/// check stops the chain before anything is crafted.
	/// </summary>
	public void TestCheck(int pID)
	{
		BlueprintData pBlueprint = weaponBlueprints.Find(el => el.id == pID);

		if(pBlueprint == null)
		{
			Debug.Log("Blueprint null");
			return;
		}
		
		if(CanTransformWeapon(Singleton<DataManager>.Instance.GetWeaponData(pID, 1)))
		{
			Debug.Log("Can transform weapon");
		}
		else
		{
			Debug.Log("Can't transform weapon");
			return;
		}
		
		if(CanAffordWeaponTransform(pID))
		{
			Debug.Log("Can afford weapon transform");
		}
		else
		{
			Debug.Log("Can't afford weapon transform");
			return;
		}
		
		if(CraftWeapon(pBlueprint))
		{
			Debug.Log("Weapon crafted");
		}
		else
		{
			Debug.Log("Weapon not crafted");	
		}
	}
}

/*
 * Pause screen for a level. Initialize must run before ScreenWillAppear, because the coroutine
 * builds mugshots from the dead players stored by Initialize. Initialize shows the level's four
 * resource rewards, reduced by the replay modifier for replayed story levels. It shows the battle
 * points container only in PvP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ExtensionMethods;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class GamePauseScreen : ValidationPauseScreen
{
	/// <summary>
	/// Creates one locked-out, dead-state mugshot per dead character before the base appearance
	/// coroutine runs. The list is recreated on each call.
	/// </summary>
	public override IEnumerator ScreenWillAppear()
	{
		this.heroMugshots = new List<HeroReelObject>();
		GameObject prefab = Resources.Load("InterfaceObjects_New/SmallHeroReelObject") as GameObject;
		// deadPlayers must not be null here. An empty array just shows no mugshots.
		for (int i = 0; i < this.deadPlayers.Length; i++)
		{
			GameObject mugshotGO = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			HeroReelObject obj = mugshotGO.GetComponent<HeroReelObject>();
			obj.Initialize(this.deadPlayers[i]);
			obj.RemoveFromParty();
			obj.Unlock();
			obj.SetAliveState(false);
			mugshotGO.transform.SetParent(this.heroMugshotsParent, false);
			this.heroMugshots.Add(obj);
		}
		// Waits for the base class appearance to finish before this coroutine ends.
		yield return StartCoroutine(base.ScreenWillAppear());
		yield break;
	}

	public TMPro.TextMeshProUGUI labelTotalRewardGold;

	public TMPro.TextMeshProUGUI labelTotalRewardWood;

	public TMPro.TextMeshProUGUI labelTotalRewardIron;

	public TMPro.TextMeshProUGUI labelTotalRewardElixir;

	public Transform heroMugshotsParent;

	public GameObject battlePointsContainer;

	public TMPro.TextMeshProUGUI battlePointsText;

	private LevelDetails levelDetails;

	private CharacterData[] deadPlayers;

	private List<HeroReelObject> heroMugshots;

	public void Initialize(LevelDetails pLevelDetails, CharacterData[] pDeadPlayers)
	{
		this.levelDetails = pLevelDetails;
		this.deadPlayers = pDeadPlayers;
		float goldReward = (float)this.levelDetails.softCashReward;
		float woodReward = (float)this.levelDetails.woodReward;
		float ironReward = (float)this.levelDetails.ironReward;
		float elixirReward = (float)this.levelDetails.elixirReward;
		// The reward is treated as a replay when it is a story level whose ID is below the
		// player's level. With a modifier of 0.5, for example, 100 gold would show as 50.
		if (this.levelDetails.IsStoryLevel && this.levelDetails.levelID < Singleton<GameManager>.Instance.playerData._playerLevel)
		{
			goldReward *= GameManager.LEVEL_REPLAY_REWARD_MOD;
			woodReward *= GameManager.LEVEL_REPLAY_REWARD_MOD;
			ironReward *= GameManager.LEVEL_REPLAY_REWARD_MOD;
			elixirReward *= GameManager.LEVEL_REPLAY_REWARD_MOD;
		}
		// The cast truncates, so 12.7 shows as 12.
		this.labelTotalRewardGold.text = string.Empty + (int)goldReward;
		this.labelTotalRewardWood.text = string.Empty + (int)woodReward;
		this.labelTotalRewardIron.text = string.Empty + (int)ironReward;
		this.labelTotalRewardElixir.text = string.Empty + (int)elixirReward;
		if (Singleton<GameManager>.Instance.currentGameplay.IsPVP)
		{
			// In PvP, the text shows the attacker's rank point adjustment calculated with true.
			this.battlePointsText.text = string.Empty + Singleton<GameManager>.Instance.CalculatePVPAttackerRankPointAdjustment(true);
			this.battlePointsContainer.SetActive(true);
		}
		else
		{
			this.battlePointsContainer.SetActive(false);
		}
	}
}

/*
 * Shows the round-lost panel: Initialize fills in the rewards (reduced for replayed story levels),
 * the revive cost and the tutorial state of the buttons, and plays the lose melody.
 * ScreenWillAppear then builds a greyed-out mugshot for each dead hero, so Initialize must run
 * first. Retreat, try again and revive all check panelIsClosing, so only the first action that
 * succeeds takes effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Utilities;
using TMPro;

public class RoundLoseWindow : Panel
{
    #region Members

    public TextMeshProUGUI textReviveCost;
    public AudioClip sfxLoseMelody;
    public TextMeshProUGUI labelTotalRewardGold;
    public TextMeshProUGUI labelTotalRewardWood;
    public TextMeshProUGUI labelTotalRewardIron;
    public TextMeshProUGUI labelTotalRewardElixir;
    public Transform heroMugshotsParent;
    public UnityEngine.UI.Button retreatButton;
    public UnityEngine.UI.Button continueButton;
    public UnityEngine.UI.Button tryAgainButton;
    public GameObject retreatGlow;

    /// <summary>
    /// Set by the first action that closes the panel; later button presses return at once.
    /// </summary>
    bool panelIsClosing;
    LevelDetails levelDetails;
    CharacterData[] deadPlayers;
    List<HeroReelObject> heroMugshots;

    #endregion

    #region Exposed

    public void BtnAction_Retreat()
    {
        if (panelIsClosing)
            return;

        // Tells the tutorial manager that the last game was lost before leaving the battlefield.
        Singleton<TutorialManager>.Instance.lastGameLoss = true;

        // Story levels return to the single-player meta map, and all other levels return to the
        // multiplayer map.
        if(Singleton<GameManager>.Instance.currentGameplay.CurrentLevelDetails.IsStoryLevel)
            Singleton<GameManager>.Instance.ExitBattlefield(PanelNames.MetaMap, 0, false, true);
        else
            Singleton<GameManager>.Instance.ExitBattlefield(PanelNames.MultiplayerMap, 0, false, true);

        panelIsClosing = true;
    }

    public void BtnAction_TryAgain()
    {
        if (panelIsClosing)
            return;

        Gameplay gp = GameObject.FindObjectOfType<Gameplay>();
        // The round restarts and the panel closes only when a Gameplay object exists; the
        // analytics event below is tracked either way.
        if (gp != null)
        {
            gp.RestartGameRound(true);
            PopScreen();
            panelIsClosing = true;
        }

        string eventName = LocalyticsManager.EVENT_LEVEL_TRY_AGAIN;

        // Records the level ID, pvp or pve, and the level name with the try-again event.
        Dictionary<string, string> attributesDict = new Dictionary<string, string>();
        attributesDict.Add("level_index", Singleton<GameManager>.Instance.currentGameplay.CurrentLevelDetails.levelID.ToString());
        attributesDict.Add("level_type", Singleton<GameManager>.Instance.currentGameplay.IsPVP?"pvp":"pve");
        attributesDict.Add("level_name", Singleton<GameManager>.Instance.currentGameplay.CurrentLevelDetails.levelName);

        LocalyticsManager.TrackEvent(eventName, attributesDict, true);
    }

    public void BtnAction_Revive()
    {
        if (panelIsClosing)
            return;

        Gameplay gp = GameObject.FindObjectOfType<Gameplay>();
        if (gp != null)
        {
            // Heroes are revived and the panel closes only when the hard currency spend succeeds;
            // otherwise the panel stays open.
            if (Singleton<GameManager>.Instance.SpendHardCash(GameManager.SINGLEPLAYER_REVIVE_COST,false,"pve revive",true))
            {
                gp.ReviveHeroes();
                PopScreen();
                panelIsClosing = true;
            }
        }
    }

    #endregion

    #region Methods

    public void Initialize(LevelDetails pLevelDetails, CharacterData[] pDeadPlayers)
    {
        levelDetails = pLevelDetails;
        deadPlayers = pDeadPlayers;

        int goldReward = levelDetails.softCashReward;
        int woodReward = levelDetails.woodReward;
        int ironReward = levelDetails.ironReward;
        int elixirReward = levelDetails.elixirReward;
        // Replaying a story level below the player's level scales every reward by the replay
        // modifier and truncates it; with a modifier of 0.5, 125 gold shows as 62.
        if (levelDetails.IsStoryLevel && levelDetails.levelID < Singleton<GameManager>.Instance.playerData._playerLevel)
        {
            goldReward = (int)((float)goldReward * GameManager.LEVEL_REPLAY_REWARD_MOD);
            woodReward = (int)((float)woodReward * GameManager.LEVEL_REPLAY_REWARD_MOD);
            ironReward = (int)((float)ironReward * GameManager.LEVEL_REPLAY_REWARD_MOD);
            elixirReward = (int)((float)elixirReward * GameManager.LEVEL_REPLAY_REWARD_MOD);
        }
        labelTotalRewardGold.text = "" + goldReward;
        labelTotalRewardWood.text = "" + woodReward;
        labelTotalRewardIron.text = "" + ironReward;
        labelTotalRewardElixir.text = "" + elixirReward;
        textReviveCost.text = "x" + GameManager.SINGLEPLAYER_REVIVE_COST;

        if (sfxLoseMelody != null)
            Singleton<AudioManager>.Instance.PlaySFXClip(sfxLoseMelody, AudioPriority.Player, 0f, false);

        // During the single-player tutorial, continue and try again are disabled and the retreat
        // glow is lit.
        if (Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.SinglePlayer))
        {
            continueButton.interactable = false;
            tryAgainButton.interactable = false;
            retreatGlow.SetActive(true);
        }
        else
        {
            retreatGlow.SetActive(false);
        }
    }

    #endregion

    #region Panel methods

    public override IEnumerator ScreenWillAppear()
    {
        heroMugshots = new List<HeroReelObject>();
        GameObject prefab = Resources.Load("InterfaceObjects_New/SmallHeroReelObject") as GameObject;

        // Each dead hero gets a small reel object that is out of the party, unlocked and shown as
        // not alive.
        for (int i = 0; i < deadPlayers.Length; i++)
        {
            GameObject mugshotGO = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            HeroReelObject heroReelObj = mugshotGO.GetComponent<HeroReelObject>();
            heroReelObj.Initialize(deadPlayers[i]);
            heroReelObj.RemoveFromParty();
            heroReelObj.Unlock();
            heroReelObj.SetAliveState(false);
            mugshotGO.transform.SetParent(heroMugshotsParent, false);
            heroMugshots.Add(heroReelObj);
        }

        // The base appear logic runs only after all mugshots are parented.
        yield return StartCoroutine(base.ScreenWillAppear());
    }

    #endregion
}

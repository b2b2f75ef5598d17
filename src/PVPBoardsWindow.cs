/*
 * Shows one of two lists in the PvP boards window. The panel chosen in Initialize is shown when
 * the screen appears: its request is sent through PHPConnectManager, and once that request is
 * handled the rows are built from the DataManager lists. Every spawned row is tracked in _entries
 * so it can be destroyed when a panel is shown again or the window closes. The "none available"
 * label shows while loading and stays on if no row was made.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The PvP boards: the overall leaderboard and the battle log of the attacks on the player's castle
/// (rows are LocalBattleLogObjects, with revenge and review). Both lists are fetched from the server when shown.
/// </summary>
public class PVPBoardsWindow : Panel
{
	public enum SelectedPanel { LeaderboardOverall, BattleLog }

	public GameObject leaderboardPanel;
	public GameObject battleLogPanel;
	public Transform leaderboardEntrySpawn;
	public Transform battleLogEntrySpawn;
	public Text lblNoneAvailable;

	public string leaderboardEntryPrefabName = "InterfaceObjects_New/Object_LeaderboardEntry";
	public string battleLogEntryPrefabName = "InterfaceObjects_New/Object_BattleLogEntry";

	/// <summary>
	/// Set by Initialize, which has to run before the screen appears.
	/// </summary>
	private SelectedPanel _selectedPanel;
	private List<GameObject> _entries = new List<GameObject>();

	public void Initialize(SelectedPanel pSelectedPanel)
	{
		base.Initialize();
		_selectedPanel = pSelectedPanel;
	}

	public override IEnumerator ScreenWillAppear()
	{
		yield return StartCoroutine(base.ScreenWillAppear());
		yield return StartCoroutine(__ShowPanel(_selectedPanel));
	}

	public void BtnAction_CloseWindow()
	{
		__ClearEntries();
		// The rows are cleared first, so the prefabs they were made from can be released here.
		Resources.UnloadUnusedAssets();
		PopScreen();
	}

	private IEnumerator __ShowPanel(SelectedPanel pSelectedPanel)
	{
		leaderboardPanel.SetActive(pSelectedPanel == SelectedPanel.LeaderboardOverall);
		battleLogPanel.SetActive(pSelectedPanel == SelectedPanel.BattleLog);
		__ClearEntries();
		lblNoneAvailable.enabled = true;

		PlayerData myData = Singleton<GameManager>.Instance.playerData;
		PHPRequest request = (pSelectedPanel == SelectedPanel.LeaderboardOverall)
			? PHPConnectManager.Instance.SendRequest_GetTopPlayers(myData.PlayerID)
			: PHPConnectManager.Instance.SendRequest_GetRevengeOpponentBattleLogs(myData.PlayerID, GameManager.DateTimeToString(myData.LastLoginUTC));

		// Polls isHandled once per frame. PHPHandler marks failed calls handled too, so a failed
		// fetch ends the wait, and the rows are then built from whatever DataManager holds. A null
		// request skips the wait entirely.
		while (request != null && !request.isHandled)
			yield return null;

		if (pSelectedPanel == SelectedPanel.LeaderboardOverall)
			__FillLeaderboard(Singleton<DataManager>.Instance.TopRankedPlayersOverall);
		else
			__FillBattleLog(Singleton<DataManager>.Instance.RevengeLogList);

		// Turns the label off only when at least one row was spawned.
		lblNoneAvailable.enabled = _entries.Count == 0;
	}

	// Rows show rank, name and ranking points, in the server's order.
	private void __FillLeaderboard(List<PlayerData> pPlayers)
	{
		if (pPlayers == null)
			return;
		for (int i = 0; i < pPlayers.Count; ++i)
		{
			GameObject row = __SpawnEntry(leaderboardEntryPrefabName, leaderboardEntrySpawn);
			// A missing prefab stops the fill, and the rows already made stay in place.
			if (row == null)
				return;
			TextMeshProUGUI[] labels = row.GetComponentsInChildren<TextMeshProUGUI>(true);
			// Labels are matched by hierarchy order: the first gets the 1-based rank (the third
			// player reads "3"), the second the name and the third the points. Extra labels are
			// left untouched.
			string[] values = { (i + 1).ToString(), pPlayers[i].PlayerName, pPlayers[i].MPRanking.ToString() };
			for (int j = 0; j < labels.Length && j < values.Length; ++j)
				labels[j].text = values[j];
		}
	}

	private void __FillBattleLog(List<BattleLogEntry> pBattleLogs)
	{
		if (pBattleLogs == null)
			return;
		List<PlayerData> attackers = Singleton<DataManager>.Instance.RevengePlayers;
		for (int i = 0; i < pBattleLogs.Count; ++i)
		{
			GameObject row = __SpawnEntry(battleLogEntryPrefabName, battleLogEntrySpawn);
			LocalBattleLogObject logObject = row != null ? row.GetComponent<LocalBattleLogObject>() : null;
			// A row without LocalBattleLogObject stays in _entries and ends the fill.
			if (logObject == null)
				return;
			int attackerID = pBattleLogs[i].attackerID;
			// The attacker is looked up by id in RevengePlayers and passed as null when not found.
			PlayerData attacker = attackers != null ? attackers.Find(el => el.PlayerID == attackerID) : null;
			logObject.Initialize(pBattleLogs[i], attacker);
		}
	}

	private GameObject __SpawnEntry(string pPrefabName, Transform pParent)
	{
		GameObject prefab = Resources.Load(pPrefabName) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("PVPBoardsWindow: no prefab " + pPrefabName);
			return null;
		}
		GameObject entry = Instantiate(prefab) as GameObject;
		// Passing false keeps the prefab's local layout under the parent instead of its world
		// position.
		entry.transform.SetParent(pParent, false);
		_entries.Add(entry);
		return entry;
	}

	private void __ClearEntries()
	{
		for (int i = 0; i < _entries.Count; ++i)
		{
			// Rows already destroyed elsewhere, for example with their parent, compare equal to
			// null in Unity and are skipped.
			if (_entries[i] != null)
				Destroy(_entries[i]);
		}
		_entries.Clear();
	}
}

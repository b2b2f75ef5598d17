/*
 * Renders one battle log row: the attacker name, a new marker, a badge, the resource amounts, win
 * or loss text with a fixed ten-point rank change, and the revenge and summary buttons. Initialize
 * stores the entry and the player data, which the button handlers later pass to the
 * MapEditorInterface found in the scene. Those handlers do nothing when no such interface exists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LocalBattleLogObject : MonoBehaviour 
{
	//UI
	public TextMeshProUGUI lblUserName;
	public Button btnRevenge;
	public TextMeshProUGUI lblRevengeCost;
	public TextMeshProUGUI textWin;
	public TextMeshProUGUI textLoss;
	public TextMeshProUGUI textRankPointsChanged;
	public Button btnRevengeNotAvailable;
	public Image imgBadge;
	public Image imgCurrency;
	public TextMeshProUGUI textGoldLost;
	public TextMeshProUGUI textWoodLost;
	public TextMeshProUGUI textIronLost;
	public TextMeshProUGUI textElixirLost;
	public GameObject goGoldLost;
	public GameObject goWoodLost;
	public GameObject goIronLost;
	public GameObject goElixirLost;
	public GameObject goNew;
	public Button btnSummary;
    public Button btnSummaryNotAvailable;

	BattleLogEntry _battleLog;
	PlayerData _playerData;

	/// <summary>
	/// Green marks a rank gain and red a loss; Initialize applies them to the rank point text.
	/// </summary>
	static Color COLOR_POSITIVE_CHANGE = new Color(0.0f, 1.0f, 0.24f);
	static Color COLOR_NEGATIVE_CHANGE = new Color(1.0f, 0.0f, 0.0f);

	
	public void BtnAction_Revenge()
	{
		MapEditorInterface mapEditor = FindObjectOfType<MapEditorInterface>();
		if(mapEditor != null)
        {
            mapEditor.PlayAgainstOpponent(_playerData, _battleLog);            
        }        
    }
	
	public void BtnAction_RevengeNotAvailable()
	{
		Singleton<MenuManager>.Instance.DisplayRevengNotAvailablePopup();
	}
	
	public void BtnAction_OpenBadgeList()
	{
		Singleton<MenuManager>.Instance.DisplayBadgeListWindow();
	}

	public void BtnAction_DisplayBattleReview()
	{
		MapEditorInterface mapEditor = FindObjectOfType<MapEditorInterface>();
		if (mapEditor != null)
		{
            mapEditor.DisplayBattleReview(_playerData, _battleLog);
		}
	}

    public void BtnAction_DisplayBattleReviewNotAvailable()
    {
        Singleton<MenuManager>.Instance.DisplayBattleReviewNotAvailable();
    }

    public void Initialize(BattleLogEntry pBattleLogEntry, PlayerData pPlayerData)
	{
		_battleLog = pBattleLogEntry;
		_playerData = pPlayerData;
		
		lblUserName.text =  _battleLog.attackerName;

        goNew.SetActive(_battleLog.isNew);

		// With no player data, the first badge in the DataManager list is used. The badge image is
		// replaced only when a sprite is found; otherwise it keeps its previous sprite.
		BadgeData badgeData = _playerData != null ? _playerData.GetCurrentBadge() : Singleton<DataManager>.Instance.BadgeList[0];
		if (imgBadge != null)
		{
			Sprite badgeSprite = badgeData != null ? Singleton<SpriteUtils>.Instance.GetBadgeSprite(badgeData.spriteName) : null;
			
			if(badgeSprite != null)
				imgBadge.sprite = badgeSprite;
		}

		// Revenge shows with its cost only when player data exists and IsPlayerLoggedIn is false.
		// Null player data shows the not-available button instead.
		if (_playerData != null && !_playerData.IsPlayerLoggedIn)
        {
			lblRevengeCost.text = Singleton<GameManager>.Instance.GetBattleCost().ToString();
            btnRevenge.gameObject.SetActive(true);
            btnRevengeNotAvailable.gameObject.SetActive(false);
		}
        else
        {
            btnRevenge.gameObject.SetActive(false);
            btnRevengeNotAvailable.gameObject.SetActive(true);
        }

        // Each resource row is visible only for a positive amount. The "n0" format groups
        // thousands with no decimals, e.g. 12345 shows as "12,345" under an en-US culture.
        goGoldLost.SetActive(_battleLog.softCashWon > 0);
        textGoldLost.text = _battleLog.softCashWon.ToString("n0");

        goWoodLost.SetActive(_battleLog.woodWon > 0);
		textWoodLost.text = _battleLog.woodWon.ToString("n0");

        goIronLost.SetActive(_battleLog.ironWon > 0);
		textIronLost.text = _battleLog.ironWon.ToString("n0");

        goElixirLost.SetActive(_battleLog.elixirWon > 0);
		textElixirLost.text = _battleLog.elixirWon.ToString("n0");
				
		textWin.enabled = _battleLog.IsDefenderWon;
		textLoss.enabled = _battleLog.IsAttackerWon;
		// A defender win shows "+10"; every other case shows "-10", even when IsAttackerWon is
		// also false.
		textRankPointsChanged.text = _battleLog.IsDefenderWon ? "+"+10 : (-10).ToString();
		textRankPointsChanged.color = _battleLog.IsDefenderWon ? COLOR_POSITIVE_CHANGE : COLOR_NEGATIVE_CHANGE;

        // The summary is offered only when the entry has a positive details ID and was added no
        // earlier than the local player's castle modification date. The not-available button
        // always takes the opposite state, read back from the activeSelf value just set.
        btnSummary.gameObject.SetActive(_battleLog.detailsID > 0 && _battleLog.dateAdded >= Singleton<GameManager>.Instance.playerData.dateCastleModified);
        btnSummaryNotAvailable.gameObject.SetActive(!btnSummary.gameObject.activeSelf);
    }
}

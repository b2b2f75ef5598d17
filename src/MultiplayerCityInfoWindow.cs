using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Info on an opponent's castle picked on the PvP world map: its owner, and an attack that pays the battle cost
/// and shows the castle on the battle start screen.
/// </summary>
public class MultiplayerCityInfoWindow : Panel
{
	public TextMeshProUGUI textOwnerName;
	public TextMeshProUGUI textOwnerLevel;
	public TextMeshProUGUI textCastleHeartLevel;
	public TextMeshProUGUI textRanking;
	public TextMeshProUGUI textBattleCost;
	public Image imgBadge;

	private PlayerData _cityOwner;

	public void Initialize(PlayerData pCityOwner)
	{
		base.Initialize();
		_cityOwner = pCityOwner;

		textOwnerName.text = _cityOwner.PlayerName;
		textOwnerLevel.text = _cityOwner.PlayerLevel.ToString();
		textCastleHeartLevel.text = _cityOwner.CastleHeartLevel.ToString();
		textRanking.text = _cityOwner.MPRanking.ToString();
		textBattleCost.text = Singleton<GameManager>.Instance.GetBattleCost().ToString();

		if (imgBadge != null)
		{
			BadgeData badgeData = _cityOwner.GetCurrentBadge();
			Sprite badgeSprite = badgeData != null ? SpriteUtils.Instance.GetBadgeSprite(badgeData.spriteName) : null;
			if (badgeSprite != null)
				imgBadge.sprite = badgeSprite;
		}
	}

	public void BtnAction_Attack()
	{
		if (Singleton<MenuManager>.Instance.__isInNavigationStackTransition)
			return;

		if (!Singleton<GameManager>.Instance.SpendSoftCash(Singleton<GameManager>.Instance.GetBattleCost()))
			return;

		PlayerData opponent = _cityOwner;
		Singleton<MenuManager>.Instance.PopScreen(delegate ()
		{
			Singleton<MenuManager>.Instance.DisplayBattleStartInterface(opponent, null, false);
		}, false);
	}

	public void BtnAction_CloseWindow()
	{
		PopScreen();
	}
}

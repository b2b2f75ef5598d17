/*
 * Fills the opponent castle panel from one PlayerData: the name, level, castle heart level and
 * ranking come from the castle's owner, while the battle cost comes from GameManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Info on an opponent's castle picked on the PvP world map: its owner and the battle cost.
/// </summary>
public class MultiplayerCityInfoWindow : Panel
{
	public TextMeshProUGUI textOwnerName;
	public TextMeshProUGUI textOwnerLevel;
	public TextMeshProUGUI textCastleHeartLevel;
	public TextMeshProUGUI textRanking;
	public TextMeshProUGUI textBattleCost;
	public Image imgBadge;

	public void Initialize(PlayerData pCityOwner)
	{
		base.Initialize();

		textOwnerName.text = pCityOwner.PlayerName;
		textOwnerLevel.text = pCityOwner.PlayerLevel.ToString();
		textCastleHeartLevel.text = pCityOwner.CastleHeartLevel.ToString();
		textRanking.text = pCityOwner.MPRanking.ToString();
		textBattleCost.text = Singleton<GameManager>.Instance.GetBattleCost().ToString();

		// The badge image is optional, and when the owner has no current badge or no sprite is
		// found, the image keeps the sprite it already had.
		if (imgBadge != null)
		{
			BadgeData badgeData = pCityOwner.GetCurrentBadge();
			Sprite badgeSprite = badgeData != null ? SpriteUtils.Instance.GetBadgeSprite(badgeData.spriteName) : null;
			if (badgeSprite != null)
				imgBadge.sprite = badgeSprite;
		}
	}
}

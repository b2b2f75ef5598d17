/*
 * Fills a badge row with the rank and name, e.g. "3. " plus displayName, the minimum score, and
 * the badge sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIBadgeObject : MonoBehaviour
{
	private int MAX_PLAYER_NAME_LENGTH = 12;

	public Image badgeImage;
	public TextMeshProUGUI badgeNameText;
	public TextMeshProUGUI battlePointsText;

	public BadgeData myBadgeData;

	public void Initialize(BadgeData pBadgeData, int pRankNumber)
	{
		myBadgeData = pBadgeData;

		badgeNameText.text = pRankNumber + ". " + myBadgeData.displayName;
		battlePointsText.text = myBadgeData.minScore.ToString();

		if (badgeImage != null)
		{
			// The image keeps its previous sprite when the lookup returns nothing.
			Sprite newSprite = pBadgeData != null ? Singleton<SpriteUtils>.Instance.GetBadgeSprite(pBadgeData.spriteName) : null;
			if (newSprite != null)
			{
				badgeImage.sprite = newSprite;
			}
		}
	
	}
}

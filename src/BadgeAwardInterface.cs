/*
 * Announces a new battle tier or a new PVP cycle, showing the badge sprite, badge name, score and
 * a celebrating hero model. The parameterless Initialize reads the badge, the ranking and the
 * rotation flag from player data. When the screen starts to disappear, it tells the server that
 * the rotation badge was collected.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class BadgeAwardInterface : Panel
{
	public TextMeshProUGUI textTitle;
	public TextMeshProUGUI textBadgeName;
	public TextMeshProUGUI textScore;
	public TextMeshProUGUI lblBattlePoints;
	public Image imgBadge;
	public Image imgUpArrow;
	public Image imgDownArrow;
	public NarrativeModelControl narAnimControl;
	public PVPRotationInfoSlider pvpRotationInfo;

	const string PVP_CYCLE_STARTED = "New PVP Cycle Started!";
	const string REACHED_NEW_BADGE = "You Reached a New Battle Tier!";

	public override void Initialize()
	{
		base.Initialize ();
		BadgeData playerBadge = Singleton<GameManager>.Instance.playerData.GetCurrentBadge ();
		Initialize(playerBadge, Singleton<GameManager>.Instance.playerData.MPRanking, Singleton<GameManager>.Instance.playerData.IsNewPVPRotation);
	}

	public void Initialize(BadgeData pNewBadge, int pNewScore, bool isNewRotation)
	{
		if (imgBadge != null)
		{
            // Keeps the existing sprite when there is no badge or no sprite is found for it.
            Sprite badgeSprite = pNewBadge != null ? Singleton<SpriteUtils>.Instance.GetBadgeSprite(pNewBadge.spriteName) : null;
			if(badgeSprite != null)
			{
				imgBadge.sprite = badgeSprite;
			}
		}
		if (textTitle != null)
		{
			textTitle.text = isNewRotation ? PVP_CYCLE_STARTED : REACHED_NEW_BADGE;
		}
		if (textBadgeName != null && pNewBadge != null)
		{
			textBadgeName.text = pNewBadge.displayName;
		}
		if (textScore != null)
		{
			// N0 prints a whole number with group separators, such as 12,345 for 12345.
			textScore.text = pNewScore.ToString("N0");
		}
		if (narAnimControl != null)
		{
			if (!Singleton<MenuManager>.Instance.IsCharPreviewStageShowing)
			{
				Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
			}
			narAnimControl.Initialize ();
			narAnimControl.PlayRandomCelebatoryAnim ();
		}
		pvpRotationInfo.Initialize (pNewScore);
	}

	public override IEnumerator ScreenWillDisappear()
	{
		// The collect request is sent every time the screen leaves, before the base transition
		// runs.
		PHPConnectManager.Instance.SendRequest_CollectRotationBadge (Singleton<GameManager>.Instance.playerData.PlayerID);
		yield return StartCoroutine (base.ScreenWillDisappear ());
	}

	public override IEnumerator ScreenDidDisappear()
	{
		yield return StartCoroutine (base.ScreenDidDisappear ());
	}
}

/*
 * Shows the player's PvP badge, the next badge and a progress slider running from the current
 * badge's minimum score to the next badge's minimum. UpdateBadgeInfo redraws everything for a
 * given score. AnimatePointsRollup tweens the slider between two scores, stopping at the next
 * badge's threshold, and then redraws for the final score. Update refreshes the season countdown
 * every frame.
 */
using System.Collections;
using DG.Tweening;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using TMPro;

public class PVPRotationInfoSlider : MonoBehaviour
{
    public Image imgCurrentBadgeIcon;
    public TextMeshProUGUI textCurrentBadge;

    public Image imgNextBadgeIcon;
    public TextMeshProUGUI textNextBadge;

    public TextMeshProUGUI textTotalBattlePoints;
    public TextMeshProUGUI textSeasonEnds;
    public Slider sliderBadgeProgress;

    public void Initialize(int pRankPoints)
    {
        UpdateBadgeInfo(pRankPoints);
    }

    public void AnimateBadge(int pStartPoints, int pEndPoints, float pSlideTime)
    {
        StartCoroutine(AnimatePointsRollup(pStartPoints, pEndPoints, pSlideTime));
    }

    public IEnumerator AnimatePointsRollup(int pStartPoints, int pEndPoints, float pSlideTime)
    {
        // Equal scores leave the display untouched, including the state set by Initialize.
        if (pEndPoints == pStartPoints)
        {
            yield break;
        }

        UpdateBadgeInfo(pStartPoints);
        BadgeData currentBadge = Singleton<GameManager>.Instance.playerData.GetBadgeFromScore(pStartPoints);
        BadgeData nextBadge = Singleton<GameManager>.Instance.playerData.GetNextBadgeGivenBadge(currentBadge);

        // A drop is clamped to the current badge's minimum, for example 900 to 700 within a badge
        // starting at 800 ends at 800. The final redraw uses the clamped value as well.
        if (currentBadge != null && pEndPoints < currentBadge.minScore)
        {
            pEndPoints = currentBadge.minScore;
        }

        // Growth stops at the next threshold, for example 900 to 1100 with the next badge at 1000
        // tweens to 1000. UpdateBadgeInfo(1100) then redraws the bar for the new badge.
        float toPoints = nextBadge != null ? Mathf.Min(nextBadge.minScore, pEndPoints) : pEndPoints;

        int minScore = currentBadge != null ? currentBadge.minScore : 0;
        int outOfScore = nextBadge != null ? nextBadge.minScore : minScore;

        yield return new WaitForSeconds(.1f);

        // The tween starts from the slider's current value, which UpdateBadgeInfo set to the start
        // score. The label shows the rounded-up value over the tier maximum.
        yield return DOTween.To(() => sliderBadgeProgress.value, x =>
        {
            sliderBadgeProgress.value = x;

            textTotalBattlePoints.text = Mathf.Ceil(x).ToCurrencyString() + "/" + outOfScore.ToCurrencyString();
        }, toPoints, pSlideTime).WaitForCompletion();

        BadgeData endBadge = Singleton<GameManager>.Instance.playerData.GetBadgeFromScore(pEndPoints);
        // The extra pause runs only when the final badge ranks above the starting one.
        if (endBadge != null && (currentBadge == null || endBadge.minScore > currentBadge.minScore))
        {
            yield return new WaitForSeconds(.1f);
        }
        UpdateBadgeInfo(pEndPoints);
        yield return null;
    }

    public void Update()
    {
        // The countdown is shown only while the rotation end date is later than the synced clock's
        // current time.
        if (Singleton<GameManager>.Instance.playerData.CurrentRotationEndDate > Singleton<GameManager>.Instance.netSyncClock.NowTime)
        {
            textSeasonEnds.enabled = true;
            textSeasonEnds.text = "Season ends in " + GameManager.TimeSpanToString(Singleton<GameManager>.Instance.playerData.CurrentRotationEndsIn);
        }
        else
        {
            textSeasonEnds.enabled = false;
        }
    }

    void UpdateBadgeInfo(int pRankPoints)
    {
        BadgeData currentBadge = Singleton<GameManager>.Instance.playerData.GetBadgeFromScore(pRankPoints);
        BadgeData nextBadge = Singleton<GameManager>.Instance.playerData.GetNextBadgeGivenBadge(currentBadge);

        // A missing badge hides its icon and name, and the name label is optional.
        if (currentBadge == null)
        {
            imgCurrentBadgeIcon.gameObject.SetActive(false);
            if (textCurrentBadge != null)
            {
                textCurrentBadge.enabled = false;
            }
        }
        else
        {
            imgCurrentBadgeIcon.sprite = Singleton<SpriteUtils>.Instance.GetBadgeSprite(currentBadge.spriteName);

            if (textCurrentBadge != null)
            {
                textCurrentBadge.text = currentBadge.displayName;
            }
        }

        if (nextBadge == null)
        {
            imgNextBadgeIcon.gameObject.SetActive(false);
            if (textNextBadge != null)
            {
                textNextBadge.enabled = false;
            }
        }
        else
        {
            imgNextBadgeIcon.sprite = Singleton<SpriteUtils>.Instance.GetBadgeSprite(nextBadge.spriteName);

            if (textNextBadge != null)
            {
                textNextBadge.text = nextBadge.displayName;
            }
        }

        int minScore = currentBadge != null ? currentBadge.minScore : 0;
        // With no next badge the maximum equals the minimum, so the slider range collapses to a
        // single point.
        int outOfScore = nextBadge != null ? nextBadge.minScore : minScore;

        textTotalBattlePoints.text = pRankPoints.ToCurrencyString() + "/" + outOfScore.ToCurrencyString();

        sliderBadgeProgress.minValue = minScore;
        sliderBadgeProgress.maxValue = outOfScore;
        sliderBadgeProgress.value = pRankPoints;
    }
}

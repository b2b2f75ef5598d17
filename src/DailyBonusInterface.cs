/*
 * Shows the daily login reward. Initialize fills the reward schedule rows and today's reward,
 * disables both buttons, hides the ad banner after noting whether it was showing, and starts a
 * coroutine. The coroutine lights one star per login rank, awards today's currency, and then
 * re-enables the buttons. Closing the window brings the banner back only if it was showing before.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusInterface : Panel
{

	public Image icoCashType;

	public TMPro.TextMeshProUGUI lblCashValue;

	public Image[] dailyCashTypeImages;

	public TMPro.TextMeshProUGUI[] dailyCashValueTexts;

	public Sprite softCurrencyIcon;

	public Sprite hardCurrencyIcon;

	public Button btnOk;

	public Button btnClose;

	public Image[] fullStarImages;

	public Image[] emptyStarImages;

	public string[] whatsNewText;

	public NarrativeModelControl narrativeModelControl;

	private bool _wasIAdsActive;

	public void BtnAction_CloseWindow()
	{
		if (this._wasIAdsActive)
		{
			Singleton<AdManager>.Instance.ShowBanner(true);
		}
		Singleton<MenuManager>.Instance.HideLastWindow();
		Resources.UnloadUnusedAssets();
	}

	public void Initialize(int pLoginRank, CashType pCashType, int pCashValue, CashType[] pAllCashTypes, int[] pAllCashValues)
	{
		Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
		Log.Instance.Add("Daily Login: " + pLoginRank.ToString());
		this.btnOk.interactable = false;
		this.btnClose.interactable = false;
		// Only as many rows as both the images and the cash types allow are filled.
		// dailyCashValueTexts and pAllCashValues must be at least that long.
		for (int i = 0; i < Mathf.Min(this.dailyCashTypeImages.Length, pAllCashTypes.Length); i++)
		{
			if (pAllCashTypes[i] == CashType.HardCash)
			{
				this.dailyCashTypeImages[i].sprite = this.hardCurrencyIcon;
			}
			else
			{
				this.dailyCashTypeImages[i].sprite = this.softCurrencyIcon;
			}
			this.dailyCashValueTexts[i].text = "x " + ExtensionMethods.ExtensionMethods.ToCurrencyString(pAllCashValues[i]);
		}
		if (pCashType == CashType.HardCash)
		{
			this.icoCashType.sprite = this.hardCurrencyIcon;
		}
		else
		{
			this.icoCashType.sprite = this.softCurrencyIcon;
		}
		// Today's amount is printed as "x" with the plain number, for example "x5". Schedule rows
		// use "x " with currency formatting.
		this.lblCashValue.text = "x" + pCashValue.ToString();
		StartCoroutine(this.__RunBonusAnim(pLoginRank, pCashType, pCashValue));
		// Read before hiding; BtnAction_CloseWindow uses this to decide whether to show the banner
		// again.
		this._wasIAdsActive = Singleton<AdManager>.Instance.IsBannerShowing;
		Singleton<AdManager>.Instance.HideBanner();
		if (Singleton<AdManager>.Instance != null)
		{
			Singleton<AdManager>.Instance.HideBanner();
		}
	}

	private IEnumerator __RunBonusAnim(int pLoginRank, CashType pCashType, int pCashValue)
	{

		yield return new WaitForSeconds(0.75f);
		float bonusIconDelay = 0.25f;
		// Each star needs a matching emptyStarImages entry. For example, rank 3 lights three stars
		// 0.25 s apart after the initial 0.75 s wait, and the award follows at about 1.5 s.
		for (int i = 0; i < pLoginRank && i < this.fullStarImages.Length; i++)
		{
			this.emptyStarImages[i].gameObject.SetActive(false);
			this.fullStarImages[i].gameObject.SetActive(true);
			Singleton<MenuManager>.Instance.BloopObject(this.fullStarImages[i].gameObject, 1.15f);
			Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.StarExplosion_Medium, this.fullStarImages[i].transform);
			yield return new WaitForSeconds(bonusIconDelay);
		}
		// Waits for the end of the frame after the last star, before the award.
		yield return new WaitForEndOfFrame();
		if (pCashType == CashType.HardCash)
		{
			// The currency is granted only when the animation finishes. Because both buttons stay
			// disabled until then, the window cannot be closed first.
			Singleton<GameManager>.Instance.AwardHardCash(pCashValue, true);
		}
		else
		{
			Singleton<GameManager>.Instance.AwardSoftCash(pCashValue, true);
		}
		this.btnOk.interactable = true;
		this.btnClose.interactable = true;
		yield break;
	}
}

/*
 * Popup for a purchase the player cannot afford. Initialize names the missing resource, plays the
 * narrator's gesture and sends a popup analytics event. It also records whether the ad banner was
 * showing before hiding it. On close the banner comes back only if it was showing. The shop button
 * hands the stored resource type to the currency shop after this popup is gone.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OutOfCashInterface : Panel
{
    public static string WINDOW_BODY_TEXT = "Earn more from Battles or buy some from the currency shop. \nIncrease your capacity by upgrading your Castle Heart.";
    public Text lblCashTypePhrase;
    public Text lblBodyText;
    public MenuState            curMenuState;
    public NarrativeModelControl narAnimControl;

    /// <summary>
    /// Holds the banner state seen in Initialize, which ScreenWillDisappear uses to restore it.
    /// </summary>
    private bool _wasIAdsActive;
    private ResourceType _resourceType;
    public override IEnumerator ScreenWillDisappear()
    {
        yield return StartCoroutine(base.ScreenWillDisappear());
        if (_wasIAdsActive)
        {
            Singleton<AdManager>.Instance.ShowBanner(true);
        }
    }

    public void BtnAction_CloseWindow()
    {
        PopScreen();
        
        LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_NOT_ENOUGH_RESOURCES_CANCELED);
    }

    public void BtnAction_OpenCashShop()
    {
        // The currency shop opens in the PopScreen callback, after this popup has left the stack,
        // and uses the resource type stored by Initialize.
        Singleton<MenuManager>.Instance.PopScreen(() => { Singleton<MenuManager>.Instance.DisplayCurrencyShopWindow(_resourceType); });

        LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_NOT_ENOUGH_RESOURCES_GET_MORE_CLICKED);
    }

    public void Initialize(ResourceType pCashType)
    {
        _resourceType = pCashType;

        switch(_resourceType)
        {
            case ResourceType.Gold:
            // Unlisted resource types fall through to the Gold message.
            default:
                lblCashTypePhrase.text = "Not enough Gold.";
                break;
            case ResourceType.Gem:
                lblCashTypePhrase.text = "Not enough Gems.";
                break;
            case ResourceType.Wood:
                lblCashTypePhrase.text = "Not enough Wood.";
                break;
            case ResourceType.Iron:
                lblCashTypePhrase.text = "Not enough Iron.";
                break;
            case ResourceType.Elixir:
                lblCashTypePhrase.text = "Not enough Elixir.";
                break;
        }

        lblBodyText.text = WINDOW_BODY_TEXT;

        // Initialize returns early on later calls, so the gesture is played explicitly each time
        // the popup opens.
        narAnimControl.Initialize();
        narAnimControl.PlayAnimation("Gesture");

        _wasIAdsActive = Singleton<AdManager>.Instance.IsBannerShowing;
        Singleton<AdManager>.Instance.HideBanner();

        LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_NOT_ENOUGH_RESOURCES_POPUP);
    }
}

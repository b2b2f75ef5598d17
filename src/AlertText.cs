using System.Collections;

using UnityEngine;

using TMPro;

public class AlertText : Panel
{
	public TextMeshProUGUI title;

	public TextMeshProUGUI subTitle;

    public static AlertText ActiveAlert;

    private static IEnumerator __showCoroutine;

    public static void Show(string message, float displayTime = 2.0f)
    {
        Show(message, string.Empty, displayTime);
    }

    public static void Show(string message, string subMessage, float displayTime = 2.0f)
    {
        if(ActiveAlert == null)
        {
            ActiveAlert = (AlertText)LoadPanel("Panel_TextLabel");
        }

        // Stop any coroutines with the instantiated component (or else there will be two sets of calls)
        if (__showCoroutine != null)
        {
            MenuManager.Instance.StopCoroutine(__showCoroutine);
        }

        // Deactivate before refreshing the alert
        ActiveAlert.gameObject.SetActive(false);

        // Modify the Text Mesh Pro labels
        ActiveAlert.title.text = message;
        ActiveAlert.subTitle.text = subMessage;
        
        __showCoroutine = ActiveAlert.__Show(displayTime);
        MenuManager.Instance.StartCoroutine(__showCoroutine);
    }

    public static void Hide()
    {
        if(ActiveAlert == null)
        {
            return;
        }

        if (ActiveAlert.gameObject.activeSelf)
        {
            ActiveAlert.gameObject.SetActive(false);
        }
    }

    private IEnumerator __Show(float displayTime)
    {
        // By default we're a child of MenuManager, so let's remove our parent
        // so we can manage whether the AlertText is shown on top of any screen
        transform.parent = null;

        // Reactivate
        gameObject.SetActive(true);

        // Make sure we appear above any screen
        canvasComponent.sortingOrder = MenuManager.Instance.TopMostScreen.canvasComponent.sortingOrder + 1;

        // Wait for a while before disappearing (or never disappear if displayTime <= 0)
        yield return new WaitForSecondsRealtime(displayTime);
        if (displayTime > 0.0f)
        {
            gameObject.SetActive(false);
        }
    }

    public override IEnumerator ScreenDidAppear()
    {
        yield return 0;
    }

    public override IEnumerator ScreenWillDisappear()
    {
        yield return 0;
    }

    /// <summary>
    /// Shows a message to inform the player that they cannot collect resources due to max capacity reached
    /// </summary>
    /// <param name="resourceType">The resource type the player is trying to collect</param>
    public static void ShowMaxCapacityAlert(ResourceType resourceType) 
    {
        AlertText.Show(resourceType.ToString() + " is at Max Capacity", "Upgrade your Castle Heart to Increase your Storage", 4.0f);
    }
}

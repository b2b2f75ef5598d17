/*
 * Switches the bonus spin island between two states. When locked, the casino button is disabled,
 * and a separate lock button shows the unlock level and opens the lock popup. When unlocked, the
 * casino button opens the Panel_BonusSpinIsland screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class MetaMap2dBonusSpinIsland : MonoBehaviour
{
	#region Members
	public Button casinoButton;
    public Button casinoLockBtn;
    public Text casinoLockBtnText;
	#endregion
	#region Methods

	public void BtnAction_OpenLockedCasinoPopup()
    {
        MenuManager.Instance.DisplayCasinoLockWindow();
    }

	public void BtnAction_OpenSpinGame()
	{
        MenuManager.Instance.PushToScreenWithScreenName( "Panel_BonusSpinIsland", true, null );
	}

    public void LockCasino()
    {
        // Each reference is null-checked, so either button or the label may be left unassigned.
        if (casinoButton != null)
        {
            casinoButton.interactable = false;
        }
        if (casinoLockBtnText != null)
        {
            // With CASINO_UNLOCK_LEVEL at 10 this reads Unlocks At, a line break, then Level 10.
            casinoLockBtnText.text = "Unlocks At\n Level " + GameManager.CASINO_UNLOCK_LEVEL;
        }
        if (casinoLockBtn != null)
        {
            casinoLockBtn.gameObject.SetActive(true);
            casinoLockBtn.enabled = true;
            casinoLockBtn.interactable = true;
        }
    }

    public void UnlockCasino()
    {
        if (casinoButton != null)
        {
            casinoButton.interactable = true;
        }
        if (casinoLockBtnText != null)
        {
            casinoLockBtnText.text = string.Empty;
        }
        if (casinoLockBtn != null)
        {
            casinoLockBtn.interactable = false;
            casinoLockBtn.enabled = false;
            casinoLockBtn.gameObject.SetActive(false);
        }
    }
	#endregion
}

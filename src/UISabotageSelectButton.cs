using UnityEngine;

/// <summary>A sabotage's button in the sabotage shop: its data and how many the player owns.</summary>
public class UISabotageSelectButton : MonoBehaviour
{
	public SabotageData mySabotageData;
	public UIButtonEx btnMyBtnEx;
	public GameObject icoPlayerAmountBkg;
	public UILabel lblPlayerAmount;

	public void UpdatePlayerAmount(int pAmount)
	{
		icoPlayerAmountBkg.SetActive(pAmount > 0);
		if (lblPlayerAmount != null)
			lblPlayerAmount.text = pAmount.ToString();
	}
}

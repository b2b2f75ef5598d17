/*
 * Holds label and mugshot sprite references for a reclaim panel, with a reclaim button handler and
 * an initializer.
 */
using UnityEngine;

public class ReclaimWindow : MonoBehaviour
{
	public UILabel lblLevelName;

	public UILabel lblUserName;

	public UILabel lblWinAmount;

	public UILabel lblLoseAmount;

	public UILabel lblSoftCashReward;

	public UILabel lblHardCashReward;

	public UILabel lblSoftCashLostValue;

	public UISprite[] mugshots;

	public void BtnAction_Reclaim()
	{
		
	}

	public void Initialize()
	{
	}
}

/*
 * Shows a casino announcement with the narrator, either locked with the required level and a
 * gesture, or unlocked with a celebration animation. The locked texts are built from
 * GameManager.CASINO_UNLOCK_LEVEL when the class is first used. Closing after the unlocked variant
 * pans the 2D meta map to centre on the casino island, if both are found in the scene.
 */
using UnityEngine;
using TMPro;

public class CasinoLockInterface : Panel
{
	public static string LOCKED_TITLE_TEXT = "DRAGOMIR CASINO";
	public static string LOCKED_SUBTITLE_TEXT = "\nLevel " + GameManager.CASINO_UNLOCK_LEVEL;
	public static string LOCKED_BODY_TEXT = "Reach level " + GameManager.CASINO_UNLOCK_LEVEL + " to unlock the Dragomir Casino! Play a classic slot machine with gold or gems.!";

	public static string UNLOCKED_TITLE_TEXT = "UNLOCKED:";
	public static string UNLOCKED_SUBTITLE_TEXT = "DRAGOMIR CASINO";
	public static string UNLOCKED_BODY_TEXT = "Play a classic slot machine \nwith gold or gems and win big!";

	public TextMeshProUGUI titleText;
	public TextMeshProUGUI subTitleText;
	public TextMeshProUGUI bodyText;

	public NarrativeModelControl narratorControl;

	/// <summary>
	/// Set by whichever Initialize variant ran last, and decides whether closing moves the map.
	/// </summary>
	bool _didUnlock = false;

	public void BtnAction_Close()
	{
		PopScreen();

		if (_didUnlock)
		{
			// move the map to show the casino
			MetaMap2dBonusSpinIsland casinoScript = GameObject.FindObjectOfType<MetaMap2dBonusSpinIsland>();
			if (casinoScript != null)
			{
				MetaMap2dInterface metaMap = GameObject.FindObjectOfType<MetaMap2dInterface>();
				if (metaMap != null)
				{
					metaMap.CenterMapOnPosition((casinoScript.transform as RectTransform), true, true);
				}
			}
		}
	}

	public void InitializeAsLocked()
	{
		titleText.text = LOCKED_TITLE_TEXT;
		subTitleText.text = LOCKED_SUBTITLE_TEXT;
		bodyText.text = LOCKED_BODY_TEXT;
		_didUnlock = false;

		narratorControl.PlayAnimation("Gesture");
	}

	public void InitializeAsUnlocked()
	{
		titleText.text = UNLOCKED_TITLE_TEXT;
		subTitleText.text = UNLOCKED_SUBTITLE_TEXT;
		bodyText.text = UNLOCKED_BODY_TEXT;
		_didUnlock = true;

		narratorControl.PlayRandomCelebatoryAnim();
	}
}

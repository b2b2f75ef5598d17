/*
 * Fills a zone popup with the zone name, the stars required against the stars earned, and the
 * level that must be finished first. Labels switch to requirementMetColour when a requirement is
 * met.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ZoneInfoPopup : Panel
{
	public TextMeshProUGUI zoneNameText;
	public TextMeshProUGUI starsRequiredTitle;
	public TextMeshProUGUI starsRequiredText;
	public TextMeshProUGUI starsEarnerdText;
	public TextMeshProUGUI zoneRequiredTitle;
	public TextMeshProUGUI zoneRequiredText;
	public Color requirementMetColour;

	ZoneDetails zoneDetails;

	public void Initialize(ZoneDetails pZoneDetails)
	{
		zoneDetails = pZoneDetails;
		zoneNameText.text = zoneDetails.zoneName;

		starsRequiredText.text = "" + zoneDetails.starRequirement;

		starsEarnerdText.text = "" + GameManager.Instance.playerData.GetTotalStarCount();

		// The prerequisite is found from the previous ids. For zone 3 with FirstLevelID 21, it
		// looks up zone 2 and level 20, and shows "Level " plus the level name only when both
		// exist.
		ZoneDetails previousZone = DataManager.Instance._zoneDetailsList.Find(x => x.zoneID == zoneDetails.zoneID - 1);

		LevelDetails previousLevel = DataManager.Instance._levelDetailsList.Find(el => el.levelID == (zoneDetails.FirstLevelID - 1));

		if (previousZone != null && previousLevel != null)
		{
			zoneRequiredText.text = "Level " + previousLevel.levelName;
		}
		else
		{
			zoneRequiredText.text = string.Empty;
		}

		// Colours are only set to the met colour here. When a requirement is not met, the labels
		// keep whatever colour they already had.
		if (zoneDetails.MeetsStarRequirement)
		{
			starsRequiredTitle.color = requirementMetColour;
			starsRequiredText.color = requirementMetColour;
		}

		if (zoneDetails.MeetsLevelRequirement)
		{
			zoneRequiredTitle.color = requirementMetColour;
		}
	}


}

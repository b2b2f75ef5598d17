/*
 * Badge record holding a sprite name, a display name and a score band, with a text dump and an
 * ordering by minimum score.
 */
using UnityEngine;

public class BadgeData 
{
	public int id;
	public string spriteName = string.Empty;
	public string displayName = string.Empty;
	public int minScore;
	public int maxScore;


	//
	//	Methods
	//
	public BadgeData()
	{

	}

	public override string ToString()
	{
		return "id: " + id + " spriteName: " + spriteName + " displayName: " + displayName + " minScore: " + minScore;
	}

	/// <summary>
	/// Orders badges by minScore alone, so id and maxScore play no part; the class does not declare
	/// IComparable, so callers pass this method explicitly.
	/// </summary>
	public int CompareTo(BadgeData pBadgeData)
	{
		return minScore.CompareTo(pBadgeData.minScore);
	}
}

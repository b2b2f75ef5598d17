/*
 * Picks which castle and rock art to show on the map from the player's castle heart level and
 * labels the castle with the player's name. ActiveCastle exposes the chosen castle and stays null
 * until Initialize runs.
 */
using UnityEngine;
using TMPro;

public class MetaMap2dCastle : MonoBehaviour
{
    #region Members
    public TextMeshProUGUI username;

    public GameObject[] heartLevelCastles;
    public GameObject[] heartLevelRocks;

    private GameObject activeCastle;
    private GameObject activeRocks;

    public GameObject ActiveCastle
    {
        get { return activeCastle; }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Shows the castle and rocks matching the player's castle heart level and sets the castle name label
    /// </summary>
    public void Initialize()
    {

        //hide all the rocks and castles
       for(int i = 0; i < heartLevelCastles.Length; ++i)
        {
            heartLevelCastles[i].SetActive(false);
        }
        for (int i = 0; i < heartLevelRocks.Length; ++i)
        {
            heartLevelRocks[i].SetActive(false);
        }

        //Castle Heart level comes from player data
        int heartLevel = Singleton<GameManager>.Instance.playerData._castleHeartLevel > 0
            ? Singleton<GameManager>.Instance.playerData._castleHeartLevel : 1;

        // Heart level is at least 1 here and is clamped to the array, so level 5 with three
        // castles shows index 2. A heart level of 0 or below is treated as 1. Both arrays must be
        // non-empty.
        if (heartLevel <= heartLevelCastles.Length)
        {
            heartLevelCastles[heartLevel - 1].SetActive(true);
            activeCastle = heartLevelCastles[heartLevel - 1];
        }
        else
        {
            heartLevelCastles[heartLevelCastles.Length - 1].SetActive(true);
            activeCastle = heartLevelCastles[heartLevelCastles.Length - 1];
        }

        // Rocks are clamped separately from castles, so the two arrays may differ in length.
        if (heartLevel <= heartLevelRocks.Length)
        {
            heartLevelRocks[heartLevel - 1].SetActive(true);
        }
        else
        {
             heartLevelRocks[heartLevelRocks.Length - 1].SetActive(true);
        }

        if (username != null)
        {
            // The label is the player's name followed by 's, a line break, and Castle.
            username.text = Singleton<GameManager>.Instance.playerData._playerName + "'s\nCastle";
        }
    }
    #endregion
}

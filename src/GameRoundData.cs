/*
 * Serializable per-round state: the current level details, player health and coins, total game
 * time and a running flag. The constructor fills these through ResetData.
 */
using System;

[Serializable]
public class GameRoundData
{
    public LevelDetails curLevelDetails;
    public float playerHealth;
    public int playerCoins;

    public float tmrTotalGameTime;
    public bool isGameLevelRunning;

    // --------------------------------------
    // MARK: - Constructor
    // --------------------------------------
    public GameRoundData()
    {
        ResetData();
    }
    public void ResetData()
    {
        tmrTotalGameTime = 0;
        playerHealth = 0;
        playerCoins = 0;
        isGameLevelRunning = false;

        // A new instance, so a reset drops any reference to the previous level's details.
        curLevelDetails = new LevelDetails();
    }
    public void SetLevelDetails()
    {
    }
}

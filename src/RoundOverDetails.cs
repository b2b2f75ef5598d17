using System;

[Serializable]
public class RoundOverDetails
{
    public int levelID;

    public bool didWin;

    /// <summary>
    /// This is the complicated score stuff that the designer is worrying about.
    /// It multiplies the player level * numenemies killed * waveNum + roundComplete 
    /// </summary>
    public int totalRoundScore;

    public int villagersSaved;
    public int rewardSoftCash;
    public int survivalSoftCash;
    public CityStarLevel cityStarLevel;

    public int rewardWood;
    public int rewardIron;
    public int rewardElixir;

    public int pickupGold;
    public int pickupWood;
    public int pickupIron;
    public int pickupElixir;

    public bool isChallenge;
    public BaseCharacter[] charactersInRound;
    public string defenderName = String.Empty;

    public float totalTime;
    public float timeLeft;

    //pvp
    public int pvpPointsChanged;
    public int pvpPointsTotalBefore;
    public int pvpPointsTotalAfter;
    public int defensesDestroyed;
    public int totalDefenses;



    // --------------------------------------
    // MARK: - Constructor
    // --------------------------------------
    public RoundOverDetails()
    {
        levelID = -1;
        didWin = false;
        totalRoundScore = 0;
        villagersSaved = 0;
        rewardSoftCash = 0;
        survivalSoftCash = 0;
        defensesDestroyed = 0;
        totalDefenses = 0;

        cityStarLevel = new CityStarLevel(true, false, false, false);

        isChallenge = false;
        charactersInRound = new BaseCharacter[0];
    }
    /// <summary>
    /// Very similar to AM0800HomeCityView.IsPVPCastle
    /// </summary>
    public bool IsPVPCastle
    {
        get
        {
            return !LevelDetails.IsStoryLevelID(levelID);
        }
    }
    /// <summary>
    /// Very similar to AM0800HomeCityView.IsStoryLevel
    /// </summary>
    public bool IsStoryLevel
    {
        get
        {
            return LevelDetails.IsStoryLevelID(levelID);
        }
    }
}

/*
 * Holds a level's unlock state and its three earned stars, and converts them to and from one
 * packed integer. The int constructor and SetWithBitFlags read the same bit layout that
 * GetBitFlags writes. MergeStars combines two records by keeping every flag that either one has
 * set. StarCount and SameStarsEarned look only at the three stars and never at unlocked.
 */
using UnityEngine;

public class CityStarLevel  
{
    public bool unlocked;
    public bool heartDestroyedStar;    
    public bool defensesDestroyedStar;
    public bool goalTimeStar;

    //---------------------------------------------
	// Constructor(s)
	//---------------------------------------------
    public CityStarLevel()
    {
        this.unlocked = false;
        this.heartDestroyedStar = false;
        this.defensesDestroyedStar = false;
        this.goalTimeStar = false;
    }
    public CityStarLevel(bool pUnlocked, bool pHeartDestroyedStar, bool pDefensesDestroyedStar, bool pGoalTimeStar)
    {
        this.unlocked = pUnlocked;
        this.heartDestroyedStar = pHeartDestroyedStar;
        this.defensesDestroyedStar = pDefensesDestroyedStar;
        this.goalTimeStar = pGoalTimeStar;
    }
    public CityStarLevel(int starBitFlags)
    {
        SetWithBitFlags(starBitFlags);
    }

    //---------------------------------------------
	// Public Methods
	//---------------------------------------------
    public int StarCount()
    {
        int totalStars = 0;

        // Powercore destroyed star
        if (this.heartDestroyedStar)
        {
            totalStars++;
        }

        // All Defenses Destroyed star
        if (this.defensesDestroyedStar)
        {
            totalStars++;
        }

        // Goal Time star
        if (this.goalTimeStar)
        {
            totalStars++;
        }

        return totalStars;
    }

    /// <summary>
    /// Bit 0 is unlocked, bit 1 the heart star, bit 2 the defenses star and bit 3 the goal-time
    /// star. For example, unlocked plus heart plus goal time gives 1 + 2 + 8 = 11.
    /// </summary>
    public int GetBitFlags()
    {
        int flags = 0;
        if (this.unlocked)
            flags += 1;
        if (this.heartDestroyedStar)
            flags += 2;
        if (this.defensesDestroyedStar)
            flags += 4;
        if (this.goalTimeStar)
            flags += 8;
        return flags;
    }

    /// <summary>
    /// Each flag is true when its bit is set, so 11 restores unlocked, heart and goal time and
    /// leaves defenses false. Bits above 8 are ignored.
    /// </summary>
    public void SetWithBitFlags(int starBitFlags)
    {
        this.unlocked = !((starBitFlags & 1) == 0);
        this.heartDestroyedStar = !((starBitFlags & 2) == 0);
        this.defensesDestroyedStar = !((starBitFlags & 4) == 0);
        this.goalTimeStar = !((starBitFlags & 8) == 0);
    }

    /// <summary>
    /// Flags only ever turn on here and never off, so merging a worse result into a better one
    /// loses nothing.
    /// </summary>
    public void MergeStars(CityStarLevel other)
    {
        if (other.unlocked)
            this.unlocked = true;
        if (other.heartDestroyedStar)
            this.heartDestroyedStar = true;
        if (other.defensesDestroyedStar)
            this.defensesDestroyedStar = true;
        if (other.goalTimeStar)
            this.goalTimeStar = true;
    }

    /// <summary>
    /// Unlocked is not compared, so a locked and an unlocked record with the same stars count as
    /// equal.
    /// </summary>
    public bool SameStarsEarned(CityStarLevel otherCityStarLevel)
    {
        if (this.heartDestroyedStar != otherCityStarLevel.heartDestroyedStar) { return false; }        
        if (this.defensesDestroyedStar != otherCityStarLevel.defensesDestroyedStar) { return false; }        
        if (this.goalTimeStar != otherCityStarLevel.goalTimeStar) { return false; }        
        return true;
    }
}
